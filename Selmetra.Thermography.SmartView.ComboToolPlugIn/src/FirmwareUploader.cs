/*
 * Uploads a firmware package to a device over the serial link in one blocking call to Start. Start
 * passes the manifest contents to RemoteCommand_QMANIFEST and reads the software modules from the
 * string it returns. It then reboots the device, waits for the serial port to come back and pushes
 * every module file, taken from the zip archive, through PutFileExecutor. An exception thrown in
 * those steps shows a failure message box, and UploadFinished is raised at the end either way with
 * the success flag. ProgressChanged carries no data, so listeners read ProgressPercent themselves.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using Selmetra.Thermography.IRAccess.Language;
using System.Windows.Forms;
using Ionic.Zip;


namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
	public class FirmwareUploader
	{
        private readonly EngineManager _manager;
        private readonly string ioPortName;
		private readonly string _zipFilename;
		private readonly string _manifestFileContents;

		private Int32 progressPercent;
		
		public FirmwareUploader(EngineManager manager, string zipFilename, string manifestFileContents)
		{
			_manager = manager;
			_zipFilename = zipFilename;
			_manifestFileContents = manifestFileContents;
		}

		public EngineManager Manager
		{
			get
			{
				return _manager;
			}
		}
		/// <summary>
		/// The setter raises ProgressChanged on every assignment, even when the value is unchanged,
		/// with a null sender and null arguments.
		/// </summary>
		public Int32 ProgressPercent
		{
			get
			{
				return progressPercent;
			}
			set
			{
				progressPercent = value;
				if (ProgressChanged != null)
				{
					ProgressChanged(null, null);
				}
			}
		}

		public event EventHandler ProgressChanged;

		public delegate void UploadFinishedHandler(object sender, UpdateCompleteEventArgs e);
		public event UploadFinishedHandler UploadFinished;

		void DownloadProgress(object sender, ProgressEventArgs e)
		{
			if (e.MaxIndex > 0)
			{
				float percentage = ((float)e.Index / (float)e.MaxIndex) * 100.0f;
				ProgressPercent = (int)percentage;
			}
		}
		public void Start()
		{
            // Starts true and is cleared only by the catch, so a null or empty module list, which
            // skips the reboot and the upload, still reports success.
            bool isSuccessfulUpdate = true;
			try
			{
				// Raises ProgressChanged so listeners start from zero.
				ProgressPercent = 0;

				ManifestReader mr = new ManifestReader();
				string qmanifestDestFilename = Manager.Engine.RemoteCommand_QMANIFEST(_manifestFileContents, QManifestCommand.ManifestMode.SaveManifestCopy);
				List<ManifestReader.SWModule> swModuleList = mr.ReadSWModules(qmanifestDestFilename);
				if ((swModuleList != null) && (swModuleList.Count > 0))
				{
                    // The reboot happens only once a non-empty module list is in hand; the
                    // 2-second pause that follows comes before the first port check.
                    Manager.Engine.RemoteCommand_REBOOT();
                    Thread.Sleep(2000);
                    // The reboot drops the serial link, so this retries once a second until the
                    // port reopens; after 500 tries (about 8 minutes, as long as a file upload is
                    // given) the update fails.
                    int reopenAttempts = 500;
                    while (!Manager.Engine.ComboTool_SerialPort.IsOpen)
                    {
                        if (reopenAttempts-- == 0)
                        {
                            throw new System.IO.IOException("The device did not reopen its serial port after the reboot");
                        }
                        Thread.Sleep(1000);
                        try
                        {
                            Manager.Engine.ReopenConnection();
                        }
                        catch
                        {
                        }
                    }
                    // IsOpen only reports that a port object exists again (see
                    // SerialPortHelper.IsOpen); this 5-second pause follows before any file is
                    // sent.
                    Thread.Sleep(5000);

                    // DotNetZip archive opened once for all files and disposed after the last one;
                    // a missing or unreadable zip throws into the catch below.
                    using (ZipFile zip1 = new ZipFile(_zipFilename))
					{
						foreach (ManifestReader.SWModule mod in swModuleList)
						{
							foreach (ManifestReader.ModuleFileInfo fi in mod.files)
							{
                                // Files go in manifest order, module by module.
                                // GetFileContentsFromZip returns null when no entry matches or
                                // extraction fails, and that null is passed on unchanged.
                                ExecutePutFile(
                                   GetFileContentsFromZip(zip1, fi.name),
                                   fi.targetfilename,
                                   Manager.Engine.ComboTool_SerialPort);
                                // A 100-second pause follows every file, so three files add five
                                // minutes of waiting.
                                Thread.Sleep(100000);
                                }
						}
					}
				}

			}
			catch (Exception)
			{
                // Shown from whatever thread runs Start; DefaultDesktopOnly puts the box on the
                // active desktop without an owner window.
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"),
                    LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				isSuccessfulUpdate = false;

			}

            // Raised on both paths with a null sender.
            if (UploadFinished != null)
			{
				UploadFinished(null, new UpdateCompleteEventArgs(isSuccessfulUpdate));
			}
		}
		/// <summary>
		/// Matches the full entry path case-insensitively, so fw/app.bin finds FW/App.bin, and
		/// keeps scanning after a match, so the last matching entry wins. The entry is extracted
		/// into memory, rewound and copied into an array of its uncompressed size. Returns null
		/// when nothing matches or any step throws.
		/// </summary>
		static byte[] GetFileContentsFromZip(ZipFile package, string absoluteAddressWithinZip)
		{
			byte[] contents = null;
			try
			{
				foreach (ZipEntry entry in package.Entries)
				{
					if (entry == null)
						continue;

					if (entry.FileName.ToUpper().CompareTo(absoluteAddressWithinZip.ToUpper()) == 0)
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							entry.Extract(memoryStream);
							memoryStream.Seek(0L, SeekOrigin.Begin);

							contents = new Byte[entry.UncompressedSize];

							memoryStream.Read(contents, 0, (int)entry.UncompressedSize);

						}
					}
				}
			}
			catch (Exception)
			{
				contents = null;
			}

			return contents;
		}

        public static void ReportProgress(int value)
        {
            string time = "[" + DateTime.Now.Ticks.ToString() + "] ";
        }

        /// <summary>
        /// Static, so it is shared by all instances and replaced by each ExecutePutFile call.
        /// </summary>
        private static CancellationTokenSource _cts;

        /// <summary>
        /// Waits up to 500 one-second polls, about 8 minutes, then cancels an unfinished upload
        /// and waits for it to stop; 5119 is passed through to UploadAsync unchanged.
        /// </summary>
        private static void ExecutePutFile(byte[] sourceData, string destPath, SerialPortHelper serialIO)
        {
            // A new executor per file, over the same serial helper.
            var putFileExecutor = new PutFileExecutor(serialIO);
            _cts = new CancellationTokenSource();
            var timeBefore = DateTime.Now.Ticks;

            // The call returns a task at once. This thread then waits on it by polling IsCompleted
            // and never reads its result, so a faulted or timed-out upload is not rethrown here,
            // and Start moves on to the next file.
            var tokenTask = putFileExecutor.UploadAsync(sourceData, destPath, null, 5119, _cts.Token);
            tokenTask.ContinueWith(t =>
            {
                if (t.Result != -1)
                {
                    var timeAfter = DateTime.Now.Ticks;
                    var interval = new TimeSpan(timeAfter - timeBefore);
                    var str = new System.Text.StringBuilder();
                    str.Append(t.Result + " bytes transferred in ");
                    if (interval.Hours > 0) { str.Append(interval.Hours + "h"); }
                    if (interval.Minutes > 0) { str.Append(interval.Minutes + "m"); }
                    if (interval.Seconds > 0) { str.Append(interval.Seconds + "s"); }
                    if (interval.Milliseconds > 0) { str.Append(interval.Milliseconds + "msec"); }
                    if (interval.TotalSeconds > 0) { str.Append(" (" + (t.Result / interval.TotalSeconds) + " bytes / second)"); }
                }
            });
            int timeout = 500;
            while (!tokenTask.IsCompleted && timeout > 0)
			{
                Thread.Sleep(1000);
                timeout--;
            }
            if (!tokenTask.IsCompleted)
            {
                _cts.Cancel();
                // the upload stops after the chunk it is sending; the next file waits for that
                while (!tokenTask.IsCompleted)
                {
                    Thread.Sleep(100);
                }
            }
        }
	}

}
