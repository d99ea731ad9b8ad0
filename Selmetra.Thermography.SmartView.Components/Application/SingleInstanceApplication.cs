using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// Runs the main form as a single-instance application: a second launch does not open a second
    /// window but hands its command line to the running one (StartupNextInstance) and ends.
    /// The hand-on goes through a named pipe keyed by the user and the program's path (Mono's base
    /// class keys its own by the assembly that declares this class, which every program built on
    /// Components would share).
    /// </summary>
    public class SingleInstanceApplication : WindowsFormsApplicationBase
    {
        private SingleInstanceApplication()
        {
            ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        public static void Run(Form form, StartupNextInstanceEventHandler startupHandler)
        {
            string[] commandLine = Environment.GetCommandLineArgs();
            string pipeName = PipeName(commandLine);
            if (HandOn(pipeName, commandLine))
                return;
            SingleInstanceApplication application = new SingleInstanceApplication();
            application.MainForm = form;
            if (startupHandler != null)
                application.StartupNextInstance += startupHandler;
            NamedPipeServerStream pipe = null;
            try
            {
                pipe = new NamedPipeServerStream(pipeName, PipeDirection.In);
            }
            catch (IOException)
            {
                // another first instance started at the same moment holds the name
            }
            if (pipe != null)
                application.ListenForNextInstances(pipe, form);
            try
            {
                application.Run(commandLine);
            }
            finally
            {
                if (pipe != null)
                    pipe.Dispose();
            }
        }

        private static string PipeName(string[] commandLine)
        {
            Assembly program = Assembly.GetEntryAssembly();
            string path = program != null ? program.Location : commandLine[0];
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(path).ToLowerInvariant()));
                return "SmartView" + Environment.UserName + BitConverter.ToString(hash, 0, 5).Replace("-", string.Empty);
            }
        }

        /// <summary>Gives the command line to a running instance; false when none answers.</summary>
        private static bool HandOn(string pipeName, string[] commandLine)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(200);
                    using (BinaryWriter writer = new BinaryWriter(client))
                    {
                        writer.Write(commandLine.Length);
                        foreach (string argument in commandLine)
                            writer.Write(argument);
                    }
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Each command line a later launch hands on raises StartupNextInstance on the main form's
        /// thread, once the form has a window. Ends when the pipe is closed at the end of Run.
        /// </summary>
        private void ListenForNextInstances(NamedPipeServerStream pipe, Form form)
        {
            Thread listener = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        pipe.WaitForConnection();
                        string[] commandLine;
                        using (BinaryReader reader = new BinaryReader(pipe, Encoding.UTF8, true))
                        {
                            commandLine = new string[reader.ReadInt32()];
                            for (int i = 0; i < commandLine.Length; i++)
                                commandLine[i] = reader.ReadString();
                        }
                        pipe.Disconnect();
                        SpinWait.SpinUntil(() => form.IsHandleCreated || form.IsDisposed, 5000);
                        if (form.IsDisposed || !form.IsHandleCreated)
                            continue;
                        StartupNextInstanceEventArgs args = new StartupNextInstanceEventArgs(new ReadOnlyCollection<string>(commandLine), true);
                        form.BeginInvoke((MethodInvoker)(() => OnStartupNextInstance(args)));
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (IOException)
                {
                }
                catch (InvalidOperationException)
                {
                    // the pipe or the form went away while the program ended
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }
    }
}
