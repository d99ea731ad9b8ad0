/*
 * Runs one update check and, if the user agrees, downloads an update file, reporting through a
 * small form and a tray icon. Shown calls StartActions, which prepares the temp folder and calls
 * CheckForUpdates; that fetches the release list synchronously, and
 * HandleUpdateFileDownloadResults stores the first release newer than the installed version. The
 * state field then decides what the OK and Cancel buttons do: OK starts an asynchronous WebClient
 * download whose progress and completion handlers update the form. Afterwards the caller reads
 * UpdatesDownloaded, UpdateFilepath and RestartSmartView. The busy flag blocks closing while work
 * is pending, so CloseUpdate and CloseMessage are the exits that clear it.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using System.Security.Principal;

using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.WebUpdate
{
    public partial class WebUpdateForm : Form
    {
        #region External Event Declarations

        /// <summary>
        /// Raised with this form as sender and null args when the release list holds a version
        /// newer than the installed one, before the user is asked.
        /// </summary>
        public event EventHandler UpdateAvailable;
        /// <summary>
        /// Raised at the start of StartDownload, before any handler is attached or the state
        /// changes to Downloading.
        /// </summary>
        public event EventHandler UpdateDownloadStarting;
        /// <summary>
        /// Raised only on a download that was neither cancelled nor failed, after UpdatesDownloaded
        /// becomes true and before the user is asked to restart.
        /// </summary>
        public event EventHandler UpdateDownloadCompleted;
        #endregion

        private const string UPDATE_LIST_FILE_NAME = "updates.xml";
        private const string TEMP_FOLDER = "SmartView Updates\\";
        private const string APP_SUBFOLDER = "\\Selmetra\\SmartView";
        private const string VERSION_FILE = "version.cfg";
        private const string WEB_URL_FILE = "net.cfg";
        private const string TIMEOUT_ERR_MSG = "Timeout";
        private const string LOST_CONNECTION_ERR_MSG = "Lost Connection!";
        private const string DOWNLOAD_CANCELED_ERR_MSG = "Canceled!";
        private const string TOP_NODE_NAME = "SmartViewReleases";
        private const string RELEASE_NODE_NAME = "Release";
        private const string RELEASE_ATTRIBUTE = "Version";
        private const string UPDATE_FILE_NODE_NAME = "UpdateFile";

        #region private enum UpdateState
        /// <summary>
        /// Drives what the buttons, timer and completion handlers do: CheckForUpdates (start, and
        /// again once an update is found), DownloadingUpdateFile while the list is fetched,
        /// CommitUpdates while the user is asked, Downloading, then DownloadComplete or
        /// DownloadCanceled, and Close at any exit.
        /// </summary>
        private enum UpdateState
        {
            CheckForUpdates,
            CommitUpdates,
            Downloading,
            DownloadingUpdateFile,
            DownloadCanceled,
            DownloadComplete,
            Close
        }

        #endregion
        #region private fields
        /// <summary>
        /// Also gates the Shown handler, so StartActions runs only while this is still
        /// CheckForUpdates.
        /// </summary>
        private UpdateState state;
        private string appDataFolder;
        private string tempFolder;
        /// <summary>
        /// Stays empty unless a newer release is found; StartActions uses the empty value to mean
        /// the program is up to date.
        /// </summary>
        private string updateFileName = String.Empty;
        /// <summary>
        /// Set to the temp folder plus the release's file name, then replaced by its full path once
        /// that path is shown to lie inside the temp folder.
        /// </summary>
        private string targetFile = String.Empty;
        private WebClient webClient;
        private bool updatesDownloaded;
        private bool restartSmartView;
        private TextWriterTraceListener updateLog;
        /// <summary>
        /// While true, WebUpdateForm_FormClosing cancels every close; set when the check or the
        /// download starts and cleared only by CloseUpdate and CloseMessage.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Counts timer ticks since the last progress or completion event; tmTimeBase_Tick cancels
        /// the download once it passes 300.
        /// </summary>
        private int timeoutCount;
        private bool statusFeedBack;

        private string currentVersion;
        /// <summary>
        /// Re-entrancy guard for client_DownloadProgressChanged while it pumps the message loop.
        /// </summary>
        private bool doEvents;
        /// <summary>
        /// Base window title, kept so SetText can prefix a percentage and the plain title can be
        /// restored later.
        /// </summary>
        private string text;
        #endregion

        #region constructor
        public WebUpdateForm(bool StatusFeedBack)
        {
            InitializeComponent();
            UpdateTranslations();
            text = this.Text;
            // The update log goes to Update.log in APP_SUBFOLDER under the machine-wide
            // application data folder.
            appDataFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + APP_SUBFOLDER;
            statusFeedBack = StatusFeedBack;
            webClient = new WebClient();
            // Must be created before CurrentInstalledVersion runs, since that method writes to
            // this log.
            updateLog = new TextWriterTraceListener(appDataFolder + "\\Update.log");
            // The caller's Show() shows the form: shown here, Mono raises Shown (the check) at once, before
            // the version below is read and before the caller's handlers are attached.
            currentVersion = CurrentInstalledVersion();

            state = UpdateState.CheckForUpdates;
        }
        #endregion

        #region form handlers
        /// <summary>
        /// A close while busy is refused; if the user asked for it, the window goes to the tray
        /// instead, so an unfinished check or download keeps running.
        /// </summary>
        private void WebUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (busy && e.CloseReason == CloseReason.UserClosing)
                    SendToTray();

                e.Cancel = busy;
            }
            catch { }

        }
        /// <summary>
        /// Flushes and closes the log so every line written during the run reaches Update.log.
        /// </summary>
        private void WebUpdateForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {

                this.updateLog.Flush();
                this.updateLog.Close();
            }
            catch { }

        }
        private void WebUpdateForm_Click(object sender, EventArgs e)
        {
            SendToTray();
        }
        /// <summary>
        /// Maximizing is undone at once and minimizing hides the window into the tray, so the
        /// fixed-size form has only normal and tray states.
        /// </summary>
        private void WebUpdateForm_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Maximized)
                this.WindowState = FormWindowState.Normal;
            else if (this.WindowState == FormWindowState.Minimized)
                SendToTray();
        }
        private void WebUpdateForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // The check state guard keeps a later Shown, such as one after ReturnFromTray,
                // from starting the check again.
                if (state == UpdateState.CheckForUpdates)
                {
                    // Without status feedback the form stays hidden during the check, and the user
                    // sees it only if an update is found.
                    if (statusFeedBack)
                        Refresh();
                    else
                        Visible = false;
                    StartActions();
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the Downloading state reacts; each tick with no progress counts toward the timeout.
        /// </summary>
        private void tmTimeBase_Tick(object sender, EventArgs e)
        {
            switch (state)
            {
                case UpdateState.Downloading:

                    try
                    {
                        // With the timer's default 100 ms interval, 300 ticks is about 30 s
                        // without progress; the cancel leaves state at Downloading, so
                        // client_DownloadFileCompleted reports a download error rather than a user
                        // cancel.
                        if (++timeoutCount > 300)
                            webClient.CancelAsync();

                    }
                    catch { }
                    break;
                default:
                    break;
            }

        }
        #endregion

        #region private form controls

        /// <summary>
        /// The OK button's action depends on the state: in CommitUpdates it starts the download and
        /// hides to the tray with a balloon shown for 1000 ms; in DownloadComplete it records that
        /// a restart was chosen; in any other state it just closes.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            TopMost = false;
            switch (state)
            {
                case UpdateState.CommitUpdates:
                    StartDownload();
                    SendToTray();
                    niUpdates.BalloonTipText = LanguageLookup.GetString("DOWNLOAD_STARTED_STR") + LanguageLookup.GetString("ELL");
                    niUpdates.ShowBalloonTip(1000);
                    break;
                case UpdateState.DownloadComplete:
                    restartSmartView = true;
                    Visible = false;
                    state = UpdateState.Close;
                    CloseUpdate();
                    break;

                default:
                    CloseUpdate();
                    break;
            }
        }

        /// <summary>
        /// Cancel sets DownloadCanceled before CancelAsync so the completion handler shows the
        /// cancelled message instead of a download error; in other states without a case the button
        /// does nothing.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            TopMost = false;
            switch (state)
            {
                case UpdateState.Downloading:
                    state = UpdateState.DownloadCanceled;
                    webClient.CancelAsync();
                    break;

                case UpdateState.CommitUpdates:
                    CloseUpdate();
                    break;

                case UpdateState.DownloadComplete:
                    Visible = false;
                    CloseUpdate();
                    break;

                default:
                    break;
            }

        }

        private void niUpdates_DoubleClick(object sender, EventArgs e)
        {
            ReturnFromTray();
        }

        #endregion
        #region private methods

        /// <summary>
        /// Both buttons start hidden; Confirmation or CloseMessage shows them when there is a
        /// choice to make.
        /// </summary>
        private void UpdateTranslations()
        {
            Text = LanguageLookup.GetString("WEB_UPDATE");
            text = this.Text;

            lbStatus.Text = LanguageLookup.GetString("WU_TRYING_TO_CONNECT");
            btnOK.Text = LanguageLookup.GetString("YES");
            btnCancel.Text = LanguageLookup.GetString("NO");
            btnOK.Visible = false;
            btnCancel.Visible = false;
        }

        private void Confirmation(string Msg)
        {

        }

        /// <summary>
        /// Marshals itself to the UI thread when needed, then brings the form back from the tray
        /// with a two-button question; "%1" in the message becomes a line break.
        /// </summary>
        private void Confirmation(string Msg, string okStr, string cancelStr)
        {
            if (lbStatus.InvokeRequired)
            {   // Runs on non-UI thread in order to update Form
                this.Invoke(new SetTextAndButtonStringCallback(Confirmation), new object[] { Msg, okStr, cancelStr });
                return;
            }
            ReturnFromTray();
            lbStatus.Text = Msg.Replace("%1", Environment.NewLine);
            progressBar1.Visible = false;
            lbStatus.BringToFront();
            btnOK.Text = okStr;
            btnCancel.Text = cancelStr;
            // Buttons are centred on the thirds of the client width: with 294 px and 100 px
            // buttons, OK sits at 98 - 50 = 48 and Cancel at 196 - 50 = 146.
            btnOK.Left = this.ClientSize.Width / 3 - btnOK.Width / 2;
            btnCancel.Left = (2 * this.ClientSize.Width / 3) - btnOK.Width / 2;

            btnOK.Visible = true;
            btnCancel.Visible = true;
            TopMost = true;
        }

        /// <summary>
        /// Ends the run with a single OK button: state becomes Close and busy is cleared, so the
        /// next OK click, through the default branch of btnOK_Click, closes the form.
        /// </summary>
        private void CloseMessage(string Msg)
        {
            try
            {
                if (lbStatus.InvokeRequired)
                {   // Runs on non-UI thread in order to update Form
                    this.Invoke(new SetTextCallback(CloseMessage), new object[] { Msg });
                    return;
                }
                state = UpdateState.Close;
                busy = false;
                Text = this.text;
                ReturnFromTray();
                lbStatus.Text = Msg.Replace("%1", Environment.NewLine);
                btnOK.Text = LanguageLookup.GetString("OK");
                progressBar1.Visible = false;
                btnCancel.Visible = false;
                btnOK.Visible = true;
                // Centred: (294 - 100) / 2 = 97 with the designed sizes.
                btnOK.Left = (this.ClientSize.Width - btnOK.Width) / 2;
                TopMost = true;



            }
            catch { }

        }

        /// <summary>
        /// Clearing busy first is required, otherwise WebUpdateForm_FormClosing would cancel this
        /// Close.
        /// </summary>
        public void CloseUpdate()
        {
            try
            {
                if (this.lbStatus.InvokeRequired)
                {   // Runs on non-UI thread in order to update Form
                    this.Invoke(new SimpleCallback(CloseUpdate), new object[] { });
                    return;
                }
                busy = false;
                this.state = UpdateState.Close;
                this.Close();

            }
            catch { }
        }

        /// <summary>
        /// Shows download progress in both the title and the tray tooltip, e.g. 42 gives "42% - "
        /// followed by the base title.
        /// </summary>
        private void SetText()
        {
            this.Text = progressBar1.Value.ToString() + "% - " + text;
            this.niUpdates.Text = this.Text;
        }

        /// <summary>
        /// Empties the temp folder without removing it; a failure on one entry is logged and the
        /// loop goes on with the rest.
        /// </summary>
        private void CleanUpTempFolder()
        {
            foreach (string file in Directory.GetFiles(tempFolder))
            {
                try
                {
                    // The flag is known to be set here, so the XOR clears it and File.Delete can
                    // remove the file.
                    if ((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        File.SetAttributes(file, File.GetAttributes(file) ^ FileAttributes.ReadOnly);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    updateLog.WriteLine("CleanUpTempFolder error deleting file:'" + file + "' Exception:" + ex.Message);
                }
            }
            foreach (string file in Directory.GetDirectories(tempFolder))
            {
                try
                {
                    Directory.Delete(file, true);
                }
                catch (Exception ex)
                {
                    updateLog.WriteLine("CleanUpTempFolder error deleting dir:'" + file + "' Exception:" + ex.Message);
                }
            }
        }

        private void SendToTray()
        {
            this.Visible = false;
            niUpdates.Visible = true;
        }

        private void ReturnFromTray()
        {
            niUpdates.Visible = false;
            this.Visible = true;
            WindowState = FormWindowState.Normal;
            this.TopMost = true;
        }

        /// <summary>
        /// Reads the installed version from VERSION_FILE beside the executable and falls back to
        /// "0.0" when the file is missing or unreadable, so any listed release above 0.0 counts as
        /// newer. "Version=2.1.3" yields "2.1.3", while text with a second '=' splits into three
        /// pieces and is returned whole, which PerformUpdate then fails to parse.
        /// </summary>
        private string CurrentInstalledVersion()
        {
            string ret = "0.0";

            // Read the version file
            string verFile = Path.Combine(Application.StartupPath, VERSION_FILE);
            if (File.Exists(verFile))
            {
                try
                {
                    ret = File.ReadAllText(verFile).Trim();
                    if (ret.StartsWith("Version="))
                    {
                        string[] pieces = ret.Split('=');
                        if (pieces.Length == 2)
                            ret = pieces[1];
                    }
                }
                catch (Exception ex)
                {
                    updateLog.WriteLine("Error reading version.cfg : " + ex.Message);
                    ret = "0.0";
                }
            }
            else
            {
                updateLog.WriteLine("Program version file " + verFile + " not found");
            }


            return ret;
        }



        /// <summary>
        /// Runs on the UI thread from the Shown handler, so the window does not repaint until the
        /// synchronous list download returns.
        /// </summary>
        private void StartActions()
        {
            AppDomain currentDomain = Thread.GetDomain();
            currentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsPrincipal currentPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;

            /**
             * Create a temp folder to store the download for manipulation;
             * if it already exists, clean it up
             */

            tempFolder = System.IO.Path.GetTempPath() + TEMP_FOLDER;

            // An existing folder is emptied so files from an earlier run are not mixed with this
            // one.
            if (Directory.Exists(tempFolder))
                CleanUpTempFolder();
            else
            {
                try
                {
                    Directory.CreateDirectory(tempFolder);

                }
                catch (Exception ex)
                {
                    updateLog.WriteLine("StartActions error creating dir:'" + tempFolder + "' Exception:" + ex.Message);
                }

            }

            // A Close state here means CheckForUpdates already ended the run through CloseMessage
            // or CloseUpdate.
            CheckForUpdates();
            if (state == UpdateState.Close)
                return;

            int sleepTime = 100;
            // Waits at most 2000 / 100 = 20 rounds of 100 ms while the list is still being
            // handled; when an update was found the state is already back to CheckForUpdates and
            // the loop does not run.
            int maxcountdown = 2000 / sleepTime;
            while (maxcountdown-- > 0 && UpdateState.DownloadingUpdateFile == state)
            {
                Thread.Yield();
                Thread.Sleep(sleepTime);
            }

            // An empty updateFileName covers both an up-to-date program and a list with no usable
            // release.
            if (String.IsNullOrEmpty(updateFileName))
            {
                updateLog.WriteLine("Program up to date. No update done");
                state = UpdateState.Close;
                if (statusFeedBack)
                    CloseMessage(LanguageLookup.GetString("PROGRAM_IS_UP_TO_DATE_STR"));
                else
                    CloseUpdate();
            }
            else
            {
                string Msg = LanguageLookup.GetString("NEW_UPDATES_AVAILABLE_STR");
                state = UpdateState.CommitUpdates;
                Confirmation(Msg, LanguageLookup.GetString("YES"), LanguageLookup.GetString("NO"));
            }
        }

        /// <summary>
        /// Any exception while opening ConnectionCheckURL, such as no network or a failed name
        /// lookup, counts as offline; the stream is only opened and disposed, never read.
        /// </summary>
        private bool IsConnectedToInternet()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead(WebUtils.ConnectionCheckURL))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the release list synchronously into the temp folder, then parses it in place;
        /// every failure path ends the run through CloseMessage with status feedback or CloseUpdate
        /// without it.
        /// </summary>
        private void CheckForUpdates()
        {

            updateLog.WriteLine(DateTime.Now.ToString("MM/dd/yy hh:mm:ss") + " Check for updates");
            updateLog.IndentLevel++;
            if (IsConnectedToInternet() == false)
            {

                updateLog.WriteLine(DateTime.Now.ToString("MM/dd/yy hh:mm:ss") + " Not connected to the internet.");
                if (statusFeedBack)
                    CloseMessage(LanguageLookup.GetString("CONNECTION_ERROR_STR"));
                else
                    CloseUpdate();
                return;
            }

            try
            {
                busy = true;
                state = UpdateState.DownloadingUpdateFile;
                // WebUpdateURL is used as a prefix, so it must end with its own separator for the
                // file name to join correctly.
                webClient.DownloadFile(WebUtils.WebUpdateURL + UPDATE_LIST_FILE_NAME,
                    tempFolder + UPDATE_LIST_FILE_NAME);
                HandleUpdateFileDownloadResults("");
            }
            catch (Exception ex)
            {
                if (updateLog != null)
                    updateLog.WriteLine("Check for updates Exception: " + ex.Message);
                if (statusFeedBack)
                    CloseMessage(LanguageLookup.GetString("CONNECTION_ERROR_STR"));
                else
                    CloseUpdate();
            }
        }

        private void client_DownloadUpdateFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                timeoutCount = 0;
                string ErrMsg = "";

                if (e.Cancelled)
                {
                    ErrMsg = DOWNLOAD_CANCELED_ERR_MSG;
                }
                else if (e.Error != null)
                {
                    ErrMsg = e.Error.Message;
                }
                else
                {
                    if (state == UpdateState.DownloadCanceled)
                    {
                        ErrMsg = DOWNLOAD_CANCELED_ERR_MSG;
                    }
                }

                HandleUpdateFileDownloadResults(ErrMsg);
            }
            catch { }
        }

        /// <summary>
        /// An empty errMsg means the list file is present: releases are checked in document order
        /// and the first one newer than currentVersion is taken, not necessarily the newest. Any
        /// exception while parsing is swallowed and ends the search.
        /// </summary>
        private void HandleUpdateFileDownloadResults(string errMsg)
        {
            try
            {
                if (errMsg == "")
                {
                    string xmlList = File.ReadAllText(tempFolder + UPDATE_LIST_FILE_NAME);
                    if (xmlList != null)
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null resolver keeps LoadXml from fetching any external DTD or entity.
                        doc.XmlResolver = null;
                        doc.LoadXml(xmlList);
                        XmlNode node = doc.SelectSingleNode(TOP_NODE_NAME);
                        if (node != null)
                        {
                            XmlNodeList releaseNodes = node.SelectNodes(RELEASE_NODE_NAME);
                            foreach (XmlNode release in releaseNodes)
                            {
                                if (PerformUpdate(release.Attributes[RELEASE_ATTRIBUTE].Value.Trim(), currentVersion))
                                {
                                    updateFileName = release.SelectSingleNode(UPDATE_FILE_NODE_NAME).InnerText;
                                    if (UpdateAvailable != null)
                                        UpdateAvailable(this, null);
                                    // Returning to CheckForUpdates ends the wait loop in
                                    // StartActions early.
                                    if (this.state == UpdateState.DownloadingUpdateFile)
                                        state = UpdateState.CheckForUpdates;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (updateLog != null)
                        updateLog.WriteLine(" failed: " + errMsg);
                    CleanUpTempFolder();
                    if (state == UpdateState.DownloadCanceled)
                        CloseMessage(LanguageLookup.GetString("DOWNLOAD_CANCELED_STR"));
                    else
                        CloseMessage(LanguageLookup.GetString("FILE_DOWNLOAD_ERR_STR"));
                }
            }
            catch { }
        }

        /**
         * This function parses the two version numbers to determine
         * if an upgrade should be done.
         */
        private bool PerformUpdate(string updateVersion, string currentVersion)
        {
            try
            {
                // create version objects
                Version current, update;
                current = new Version(currentVersion);
                update = new Version(updateVersion);
                if (update.Major > current.Major)
                    return true;
                if (update.Major == current.Major && update.Minor > current.Minor)
                    return true;
                if (update.Major == current.Major && update.Minor == current.Minor && update.Build > current.Build)
                    return true;
                if (update.Major == current.Major && update.Minor == current.Minor && update.Build == current.Build && update.Revision > current.Revision)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Attaches the progress and completion handlers, switches the form to a progress view with
        /// only Cancel, and starts the asynchronous download; the timer starts here so stalls are
        /// counted from the first moment.
        /// </summary>
        private void StartDownload()
        {
            if (UpdateDownloadStarting != null)
                UpdateDownloadStarting(this, null);

            busy = true;
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            updateLog.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            updateLog.IndentLevel++;
            state = UpdateState.Downloading;
            tmTimeBase.Enabled = true;
            progressBar1.Visible = true;
            btnOK.Visible = false;
            btnCancel.Text = btnCancel.Text = LanguageLookup.GetString("CANCEL");
            btnCancel.Left = (this.ClientSize.Width - btnCancel.Width) / 2;
            lbStatus.Text = LanguageLookup.GetString("DOWNLOAD_STARTED_STR") + LanguageLookup.GetString("ELL");

            updateLog.Write("download: " + updateFileName);
            targetFile = tempFolder + updateFileName;
            timeoutCount = 0;
            try
            {
                // Both paths are resolved before comparing, so a file name such as "..\x.exe" that
                // climbs out of the temp folder is logged and the run closed instead of
                // downloaded.
                string fullTarget = Path.GetFullPath(targetFile);
                string fullTempFolder = Path.GetFullPath(tempFolder);
                // The trailing separator keeps a sibling such as "SmartView Updates2" from passing
                // the prefix test.
                if (!fullTempFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullTempFolder += Path.DirectorySeparatorChar;
                if (!fullTarget.StartsWith(fullTempFolder, StringComparison.OrdinalIgnoreCase))
                {
                    updateLog.WriteLine("StartDownload error file '" + updateFileName + "' is outside of '" + tempFolder + "'");
                    CloseUpdate();
                    return;
                }
                targetFile = fullTarget;
                // Starts only after the path check; the result arrives in
                // client_DownloadFileCompleted.
                webClient.DownloadFileAsync(new Uri(WebUtils.WebUpdateURL + updateFileName), targetFile);
            }
            catch (Exception ex)
            {
                updateLog.WriteLine("StartDownload error file '" + updateFileName + "' Exception:" + ex.Message);
                CloseUpdate();
            }

        }

        /// <summary>
        /// Each event resets the stall count; the percentage is clamped to the bar's maximum before
        /// being shown.
        /// </summary>
        private void client_DownloadProgressChanged(Object sender, DownloadProgressChangedEventArgs e)
        {
            if (doEvents)
                return;
            timeoutCount = 0;
            progressBar1.Value = Math.Min(e.ProgressPercentage, progressBar1.Maximum);
            SetText();
            if (Visible)
                this.Invalidate();
            // Application.DoEvents can dispatch another progress event while this one runs; the
            // flag makes such nested calls return at once.
            doEvents = true;
            Application.DoEvents();
            doEvents = false;
        }


        /// <summary>
        /// Reduces the result to one message: cancelled, the library's error text, or empty for
        /// success. A cancel with state DownloadCanceled came from the Cancel button; a timeout
        /// cancel leaves state at Downloading and so shows the download error.
        /// </summary>
        private void client_DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            timeoutCount = 0;
            String ErrMsg = "";

            if (e.Cancelled)
            {
                ErrMsg = DOWNLOAD_CANCELED_ERR_MSG;
            }
            else if (e.Error != null)
            {
                ErrMsg = e.Error.Message;
            }
            else
            {
                if (state == UpdateState.DownloadCanceled)
                {
                    ErrMsg = DOWNLOAD_CANCELED_ERR_MSG;
                }
            }

            if (ErrMsg == "")
            {
                updateLog.WriteLine(" completed!");
                this.Text = text;
                ShowInTaskbar = false;
                state = UpdateState.DownloadComplete;
                // Left true even when the user picks Later, so the caller can still use the
                // downloaded file.
                updatesDownloaded = true;
                if (UpdateDownloadCompleted != null)
                    UpdateDownloadCompleted(this, null);
                Confirmation(LanguageLookup.GetString("DOWNLOADED_SUCCESSFULLY_STR"),
                           LanguageLookup.GetString("NOW"), LanguageLookup.GetString("LATER"));
            }
            else
            {
                updateLog.WriteLine(" failed: " + ErrMsg);
                // The failed or partial file is removed along with everything else in the temp
                // folder.
                CleanUpTempFolder();
                if (state == UpdateState.DownloadCanceled)
                    CloseMessage(LanguageLookup.GetString("DOWNLOAD_CANCELED_STR"));
                else
                    CloseMessage(LanguageLookup.GetString("FILE_DOWNLOAD_ERR_STR"));
            }
        }
        #endregion
        #region public properties
        /// <summary>
        /// True only after OK in the DownloadComplete state.
        /// </summary>
        public bool RestartSmartView
        {
            get
            {
                return restartSmartView;
            }
        }
        public bool UpdatesDownloaded
        {
            get
            {
                return updatesDownloaded;
            }
        }
        /// <summary>
        /// Empty until StartDownload runs; after a successful path check it holds the full path of
        /// the downloaded file.
        /// </summary>
        public string UpdateFilepath
        {
            get { return targetFile; }
        }
        #endregion
        #region delegates
        /// <summary>
        /// Delegates used with Invoke so calls from other threads run the same method on the UI
        /// thread.
        /// </summary>
        private delegate void SetTextCallback(string text);
        private delegate void SetTextAndButtonStringCallback(string text, string btn1, string btn2);
        private delegate void SimpleCallback();
        #endregion
    }


}
