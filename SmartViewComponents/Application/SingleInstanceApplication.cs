using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// Runs the main form as a single-instance application: a second launch does not open a second
    /// window but hands its command line to the running one (StartupNextInstance) and ends.
    /// </summary>
    public class SingleInstanceApplication : WindowsFormsApplicationBase
    {
        private SingleInstanceApplication()
        {
            IsSingleInstance = true;
            ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        public static void Run(Form form, StartupNextInstanceEventHandler startupHandler)
        {
            SingleInstanceApplication application = new SingleInstanceApplication();
            application.MainForm = form;
            if (startupHandler != null)
                application.StartupNextInstance += startupHandler;
            application.Run(Environment.GetCommandLineArgs());
        }
    }
}
