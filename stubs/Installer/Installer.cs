// Stand-in for the SmartView installer that WebUpdateForm downloads and MainForm.installUpdate()
// starts after the main window has closed: it installs nothing and records that it ran, appending
// the time, its own path and its arguments to Installer.log in its working folder (the program's
// install folder, which MainForm.Main makes the current folder).
using System;
using System.IO;
using System.Reflection;

namespace Stubs.Installer
{
    static class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "Installer.log"),
                DateTime.Now.ToString("s") + " ran " + Assembly.GetEntryAssembly().Location + " " +
                string.Join(" ", args) + Environment.NewLine);
        }
    }
}
