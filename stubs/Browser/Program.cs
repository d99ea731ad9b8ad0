// Stand-in for the web browser (IExplore.exe) that the program starts to show help pages and web pages.
// It opens nothing: it appends the arguments it was started with, as one line, to the file named by the
// environment variable BROWSER_STANDIN_LOG, or else to IExplore.log beside itself.
using System;
using System.IO;

namespace Browser
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			string log = Environment.GetEnvironmentVariable("BROWSER_STANDIN_LOG");
			if (string.IsNullOrEmpty(log))
				log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IExplore.log");
			File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
		}
	}
}
