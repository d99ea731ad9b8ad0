/*
 * Runs a camera firmware update on a worker thread and reports its progress. Start pauses the
 * EngineManager's camera-list refresh and hands the zip stream to a FirmwareUpdater, which calls
 * back into this object as its ProgressIndication. It then reboots the camera, raises
 * UploadFinished and restarts the manager, whether or not the upload succeeded. Progress is
 * published through ProgressPercent, whose setter raises ProgressChanged on the calling thread, so
 * UI subscribers have to marshal to their own thread.
 */
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.GeminiPlugIn;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Raylib.IO;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class FirmwareUploader : ProgressIndication
    {
        readonly EngineManager manager;
        readonly GeminiCamera engine;
        MemoryStream zipFilestream;
        int progressPercent;
        VersionInfo _availableFirmwareVersion;
        VersionInfo _cameraFirmwareVersion;

        public FirmwareUploader(EngineManager manager, GeminiCamera engine, MemoryStream zipFilestream, VersionInfo availableFirmwareVersion, VersionInfo cameraFirmwareVersion)
        {
            this.manager = manager;
            this.engine = engine;
            this.zipFilestream = zipFilestream;

            _availableFirmwareVersion = availableFirmwareVersion;
            _cameraFirmwareVersion = cameraFirmwareVersion;
        }

        /// <summary>
        ///     <para> Current percent progress indication. </para>
        /// </summary>
        public int ProgressPercent
        {
            get
            {
                return progressPercent;
            }
            set
            {
                progressPercent = value;
                // Raised with a null sender and null arguments on every set, even when the value
                // has not changed.
                ProgressChanged?.Invoke(null, null);
            }
        }

        /// <summary>
        ///     <para> Fires when progress indicator changes. </para>
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        ///     <para> Fires when upload is complete. </para>
        /// </summary>
        public event EventHandler UploadFinished;

        /// <summary>
        /// Converts an index into a whole percent by truncation, so Index 30 of MaxIndex 120 gives
        /// 25. A MaxIndex of zero or less is skipped, which avoids dividing by zero.
        /// </summary>
        void DownloadProgress(object sender, Raylib.IO.ProgressEventArgs e)
        {
            if(e.MaxIndex > 0)
            {
                var percent = (float)e.Index / (float)e.MaxIndex * 100.0f;
                ProgressPercent = (int)percent;
            }
        }

        /// <summary>
        ///     <para> Runs in a seperate thread. </para>
        /// </summary>
        public void Start()
        {
            // Camera-list polling is stopped before the upload and is only resumed at the end of
            // Start, after manager.Restart.
            manager.StopRefreshingAvailableCamerasList();
            manager.ProcessAvailableCameraTimerEvents = false;
            Thread.Sleep(1000);

            try
            {
                FirmwareUpdater updater = new FirmwareUpdater(manager.Engine.DeviceType, manager.Engine.HWConfig, zipFilestream, null);
                this.zipFilestream = null; // take copy and clear for safety.

                ProgressPercent = 0;
                try
                {
                    Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                    // Errors from the upload itself are passed on, so the failure message is shown
                    // before UploadFinished fires.
                    updater.UpdateCamera_Rev3(manager.Engine, true, this);
                }
                finally
                {
                    updater = null;
                    GC.Collect(0, GCCollectionMode.Forced);
                    GC.GetTotalMemory(true);
                    // The reboot is attempted even when the upload throws, and its own errors are
                    // ignored so the original exception still reaches the outer catch.
                    try { engine.Reboot(); } catch(Exception) { }
                }
            }
            catch (Exception ex)
            {
                // Shown from the worker thread with DefaultDesktopOnly. Once it is dismissed the
                // code below still runs, so UploadFinished also fires after a failure.
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"), LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }

            if (UploadFinished != null)
            {
                UploadFinished(null, null);
            }

            manager.Restart();
            manager.ProcessAvailableCameraTimerEvents = true;
            manager.StartRefreshingAvailableCamerasList();
        }

        public enum FirmwareTarget { Unknown, Engine, CameraMainBoard, Aptina, VLCM };
    }
}
