using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Base;
using Selmetra.Thermography.SmartView.Base.RenderingEngine;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Reporting.Docx;
using Selmetra.Thermography.SmartView.ReportingUI;
using Selmetra.Thermography.SmartView.Sources;
using Selmetra.Thermography.SmartView.WebUpdate;
using Selmetra.Thermography.Utils;
using Microsoft.VisualBasic.ApplicationServices;
using Nevron;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Selmetra.Thermography.SmartView.Properties;
using Settings = Selmetra.Thermography.SmartView.Properties.Settings;
using SciChart.Charting.Visuals;


namespace Selmetra.Thermography.SmartView
{
    public class MainForm : Form, IImageCaching
    {

        #region Constants
        /// <summary>
        /// Placed between the application title and the workspace file name by SetAppTitle.
        /// </summary>
        private const string appTitleSeparator = " - ";

        /// <summary>
        /// Element and attribute names of the per-window XML that Workspace_WorkspaceSaving writes
        /// and OpenImages(string[]) builds; OpenImage reads the same names back, so renaming one
        /// breaks reopening workspaces saved before the change.
        /// </summary>
        private const string imageNodeName = @"Image";
        private const string fileNameNodeName = @"FileName";

        private const string windowStateNodeName = @"WindowState";
        private const string locationNodeName = @"Location";
        private const string locationXAttribName = @"X";
        private const string locationYAttribName = @"Y";
        private const string sizeNodeName = @"Size";
        private const string sizeWidthAttribName = @"Width";
        private const string sizeHeightAttribName = @"Height";

        private const string zoomModeNodeName = @"Zoom";

        /// <summary>
        /// Key of the ReportConfigManager entry that the report wizard creates if it is missing and
        /// then reuses on every run.
        /// </summary>
        private const string wizardReportConfigName = @"Wizard";
        #endregion


        #region Manual data members

        /// <summary>
        /// Save decision kept across calls to PromptToSaveOneChildOfMany, so one answer can cover
        /// every window being closed; CloseAllImages sets it back to Prompt when it finishes.
        /// </summary>
        SaveAllFilesForm.SaveAllResult saveAllResult;
        /// <summary>
        /// True only while CloseAllImages runs, so child_FormClosing uses the many-windows prompt
        /// instead of the single-window one.
        /// </summary>
        bool closingAllForms;
        private FormConfigurationHelper formConfig;
        /// <summary>
        /// Created and shown only from the constructor when its date and region condition holds;
        /// otherwise it stays null.
        /// </summary>
        private SelmetraNews_Form _newsWindow;
        /// <summary>
        /// Update window of the current check; CheckForUpdates sets it and updateForm_FormClosed
        /// clears it.
        /// </summary>
        private WebUpdateForm updateForm = null;
        /// <summary>
        /// Backing field for MainFormActivityLog, which creates it on first use.
        /// </summary>
        private DebuggingLogger _mainFormActivityLog = null;
        /// <summary>
        /// Set when the update window reports an update as available, starting or downloaded; while
        /// it is true, camera plug-ins are told to hold back firmware updates.
        /// </summary>
        private bool _smartViewUpdateReady;
        /// <summary>
        /// Makes the 'update the application first' notice appear at most once per run.
        /// </summary>
        private bool _updateSmartViewFirstDialogShown;

        /// <summary>
        /// File of the image most recently tried or activated; static so that code outside this
        /// form can read it through CurrentFile.
        /// </summary>
        private static string currentFile = string.Empty;
        /// <summary>
        /// Static because Main reads these after the form's message loop has returned, to start the
        /// installer.
        /// </summary>
        private static bool updateDownloaded = false;
        private static string updateFilePath = string.Empty;
        #endregion


        /// <summary>
        /// Written by Workspace_ImageOpenRequested, OpenImages and OnImageViewerFormActivated.
        /// </summary>
        public static string CurrentFile
        {
            get { return currentFile; } 
            set { currentFile = value; }
        }


        /// <summary>
        /// Forwards to the shared WorkspaceManager workspace; MainForm_Load attaches this form's
        /// handlers to its events.
        /// </summary>
        public IWorkspace Workspace
        {
            get { return WorkspaceManager.Workspace; }
        }


        /// <summary>
        /// Entry point. It licenses the chart libraries, routes unhandled UI-thread exceptions to
        /// the error report dialog, sets the working directory to the install folder, reloads
        /// settings from a user-chosen file when one exists, runs the form, and afterwards installs
        /// any update the update window downloaded.
        /// </summary>
        [STAThread]
        static void Main()
        {
           
            // The library license is set and locked before any form or control is created.
            NLicense v14License = new NLicense("<NEVRON_LICENSE_KEY>");
            NLicenseManager.Instance.SetLicense(v14License);
            NLicenseManager.Instance.LockLicense = true;
            
            // SciChart is a WPF library: where WPF's assemblies are absent (Mono) no chart can be shown, and
            // the key is not set.
            try { SetSciChartLicense(); } catch (System.IO.FileNotFoundException) { }
            
            // Attached before any form runs, so an exception thrown in a UI event handler reaches
            // the report dialog instead of ending the process.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            // From here on, relative paths resolve against the install folder from the settings.
            System.Environment.CurrentDirectory = Settings.Default.InstallDir;
            string settingsPath = Settings.Default.userSelectedConfigFilePath;
            // A missing or unreadable user config file leaves the default settings in place,
            // because any exception from the reload is swallowed.
            try
            {
                if (System.IO.File.Exists(settingsPath))
                {
                    Settings.Default.ReloadFromFile(settingsPath);
                }
            }
            catch
            {
                // ignore exceptions caused by the config file
            }

            // Building the form applies the thread language and creates the menus before the
            // single-instance run starts.
            MainForm form = new MainForm();

            // Handle case when a subsequent instance of the app is invoked
            SingleInstanceApplication.Run(form, form.StartupNextInstanceHandler);

            // True only when the update window reported a downloaded update; it is checked after
            // the message loop has ended, so the form is already closed when the installer starts.
            if (updateDownloaded)
                installUpdate();
        }

        /// <summary>
        /// NoInlining keeps the SciChart type reference inside this method. A missing WPF assembly
        /// then shows up as a FileNotFoundException at the call in Main, where it is caught,
        /// instead of when Main itself is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetSciChartLicense()
        {
            SciChartSurface.SetRuntimeLicenseKey(@"<SCICHART_RUNTIME_LICENSE_KEY>");
        }

        private void statusBar_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Shows the exception message, the full exception text and the error URL in a modal
        /// dialog; the application keeps running after the dialog closes.
        /// </summary>
        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs tex)
        {
            // Here we at least need the exception caught so we don't just crash.
            using (frmErrorReport report = new frmErrorReport(tex.Exception.Message, tex.Exception.ToString(), WebUtils.ErrorURL))
                report.ShowDialog();
        }

        /// <summary>
        /// Runs when the application is launched again while this instance is running. The new
        /// launch's arguments are copied into an array and passed to OpenFilesFromCommandLine,
        /// which treats the first element as the executable path.
        /// </summary>
        private void StartupNextInstanceHandler(object sender, StartupNextInstanceEventArgs e)
        {
            string[] commandLineArgs = new string[e.CommandLine.Count];
            e.CommandLine.CopyTo(commandLineArgs, 0);

            OpenFilesFromCommandLine(commandLineArgs, this.MainFormActivityLog);
        }

        #region Manual members

        /// <summary>
        /// One rendering engine shared by the report wizard and the quick report's DocxProcessor.
        /// </summary>
        private RenderingEngine renderingEngine = new RenderingEngine();

        /// <summary>
        /// Registers the assembly resolver, applies the saved UI language or falls back to the
        /// closest supported OS language, then builds the controls and translates their texts. The
        /// language must be set before InitializeComponent and UpdateTranslations, so that
        /// LanguageLookup returns strings in that language.
        /// </summary>
        public MainForm() {
            // Failed assembly loads are answered from assemblies already loaded; see
            // CurrentDomain_AssemblyResolve.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            this.DoubleBuffered = true;
            // SetLanguage fails for a null language or an ArgumentException; the fallback language
            // is then written to the settings and applied.
            if (!SetLanguage(Settings.Default.Language))
            {
                Settings.Default.Language = Selmetra.Thermography.IRAccess.Language.OSLanguageHandler.GetClosestSupportedLanguage(System.Threading.Thread.CurrentThread);
                SetLanguage(Settings.Default.Language);
            }
            InitializeComponent();
            UpdateTranslations();

            // fileMenu_Popup looks these items up by name in mainMenu.MenuItems, so those lookups
            // fail if these names change.
            fileCloseAllMenuItem.Name = "fileCloseAllMenuItem";
            fileMenu.Name = "fileMenu";
            fileExportAllMenuItem.Name = "fileExportAllMenuItem";
            fileSaveAllMenuItem.Name = "fileSaveAllMenuItem";

            MarkerProperties.SetHelpTopicAndFileName("4.5 ", Settings.Default.HelpFileName);
            formConfig = new FormConfigurationHelper(this, new FormSettings());

            // The news window is created only while the current year, month and region match the
            // fixed values in this condition, and it is shown only if it reports that it can be.
            DateTime now = DateTime.Now;
            if (2022 == now.Year  && 5 == now.Month  && RegionInfo.CurrentRegion.DisplayName.Contains("United States"))
            {
                _newsWindow = new SelmetraNews_Form();
                if (_newsWindow.CanBeShown)
                    _newsWindow.Show(this);
            }

        }

        /// <summary>
        /// Replaces the designer's English texts with LanguageLookup strings for the current thread
        /// language. Separators stay '-' and zoom percentages are not translated. MainForm_Load
        /// sets the about item's text again to include the application title.
        /// </summary>
        private void UpdateTranslations()
        {
            this.editAllImagesMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_ALL_IMAGES_ELL");
            this.editMenu.Text = LanguageLookup.GetString("MENU_ITEM_EDIT");
            this.editMenuSeparator1.Text = "-";
            this.editMenuSeparator2.Text = "-";
            this.editPasteAnnotationsToAllImages.Text = LanguageLookup.GetString("PASTE_ANNOTATIONS_TO_ALL_IMAGES");
            this.editPreferencesMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_PREFERENCES_ELL");
            this.fileCloseAllMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_CLOSE_ALL_AMP");
            this.fileDownloadMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_DOWNLOAD");
            this.fileImportIRBFilesMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_IMPORT_IRB_FILES_AMP");
            this.fileMassExportCSVFile.Text = LanguageLookup.GetString("EXPORT_CSV") + "...";
            this.fileExitMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_EXIT");
            this.fileExportAllMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_EXPORT_ALL_ELL");
            this.fileMenu.Text = LanguageLookup.GetString("MENU_ITEM_FILE");
            this.fileMenuSeparator1.Text = "-";
            this.fileMenuSeparator2.Text = "-";
            this.fileMenuSeparator3.Text = "-";
            this.fileMenuSeparator4.Text = "-";
            this.fileMenuSeparator5.Text = "-";
            this.fileNewWorkspaceMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_NEW_WORKSPACE");
            this.fileOpenMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_OPEN_ELL");
            this.fileOpenWorkspaceMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_OPEN_WORKSPACE_ELL");
            this.fileSaveAllMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SAVE_ALL_AMP");
            this.fileSaveWorkspaceAsMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SAVE_WORKSPACE_AS_ELL");
            this.fileSaveWorkspaceMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SAVE_WORKSPACE");
            this.fileSearchMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SEARCH_ELL");
            this.helpAboutMenuItem.Text = LanguageLookup.GetString("ABOUT_APP_DO_NOT_TRANSLATE");
            this.helpContentsMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_CONTENTS_ELL");
            this.helpIndexMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_INDEX_ELL");
            this.helpMenu.Text = LanguageLookup.GetString("MENU_ITEM_HELP");
            this.helpMenuSeparator1.Text = "-";
            this.helpMenuSeparator2.Text = "-";
            this.helpRegisterMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_REGISTER_THERMAL_IMAGER_ELL");
            this.helpSearchMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_SEARCH_ELL");
            this.helpCheckForUpdatesMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_CHECK_FOR_UPDATES");
            this.helpLeaveFeedbackMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_LEAVE_FEEDBACK_ON_WEBSITE");
            this.helpTechnicalSupportMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_TECHNICAL_SUPPORT_ELL");
            this.reportMenu.Text = LanguageLookup.GetString("MENU_ITEM_REPORT");
            if (this.reportMenuSeparator != null)
            {
                this.reportMenuSeparator.Text = "-";
            }
            this.reportQuickMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_QUICK_REPORT");
            this.reportQuickReportSettingsMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_QUICK_REPORT_SETTINGS_ELL");
            this.reportWizardMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_WIZARD_ELL");
            this.reportConvertReportTemplateMenuItem.Text = LanguageLookup.GetString("CONVERT_REPORT_TEMPLATE_FILES");
            this.toolsMenu.Text = LanguageLookup.GetString("MENU_ITEM_TOOLS");
            this.viewMenu.Text = LanguageLookup.GetString("MENU_ITEM_VIEW");
            this.viewZoom.Text = LanguageLookup.GetString("MENU_ITEM_ZOOM");
            this.viewZoomAll100MenuItem.Text = "100%";
            this.viewZoomAll200MenuItem.Text = "200%";
            this.viewZoomAll25MenuItem.Text = "25%";
            this.viewZoomAll400MenuItem.Text = "400%";
            this.viewZoomAll50MenuItem.Text = "50%";
            this.viewZoomAllImages.Text = LanguageLookup.GetString("MENU_ITEM_ALL_IMAGES");
            this.viewZoomAllManualMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_MANUAL");
            this.viewZoomAllThumbnailMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_THUMBNAIL");
            this.windowArrangeIconsMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_ARRANGE_ICONS");
            this.windowCascadeMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_CASCADE");
            this.windowCloseAllMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_CLOSE_ALL_AMP");
            this.windowMenu.Text = LanguageLookup.GetString("MENU_ITEM_WINDOW");
            this.windowTileMenuItem.Text = LanguageLookup.GetString("MENU_ITEM_TILE");
            this._tbnOpenImages.ToolTipText = LanguageLookup.GetString("MENU_ITEM_OPEN_IMAGE_FILE");
            this._tbnSaveImage.ToolTipText = LanguageLookup.GetString("MENU_ITEM_SAVE_ACTIVE_IMAGE");
            this._tbnSaveAllImages.ToolTipText = LanguageLookup.GetString("MENU_ITEM_SAVE_ALL_IMAGES");
            this._tbnEditImage.ToolTipText = LanguageLookup.GetString("EDIT_ACTIVE_IMAGE");
            this._tbnQuickReport.ToolTipText = LanguageLookup.GetString("QUICK_REPORT_ON_ALL_IMAGES");
            this._tbnSearchImages.ToolTipText = LanguageLookup.GetString("SEARCH_FOR_IMAGE_FILES");
        }

        /// <summary>
        /// Returns true only when a non-null language was applied to the current thread. An
        /// ArgumentException counts as failure, and any other exception propagates to the caller.
        /// </summary>
        private bool SetLanguage(OSLanguageHandler language)
        {
            bool success = false;
            try
            {
                if (language != null)
                {
                    language.UseThisLanguageForThread(System.Threading.Thread.CurrentThread);
                    success = true;
                }
            }
            catch (ArgumentException)
            {
                success = false;
            }
            return success;

        }
        /// <summary>
        /// Besides the designer components, each image-loader plug-in that implements IDisposable
        /// is disposed together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                foreach (IImageLoaderPlugIn plugIn in ImageLoader.Plugins)
                {
                    if (plugIn is IDisposable)
                    {
                        ((IDisposable)(plugIn)).Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shows a splash screen while it loads the plug-in UI. It then makes sure the report
        /// settings objects exist, converts an old report history file, attaches the workspace
        /// events, and opens either the command-line files or the saved session workspace. Finally
        /// it sets the window title, the menu texts and the look of the MDI client.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e) {
            SplashScreen screen = new SplashScreen();
            screen.Show();
            screen.Refresh();

            // The open dialog offers the file types that the loader reports for the IsiImageMask
            // types.
            openFileDialog.Filter = ImageLoader.GetFileFilters(ImageTypes.IsiImageMask, false);

            foreach (IImageLoaderPlugIn plugIn in ImageLoader.Plugins)
            {
                // The plug-in with this name is skipped completely: no tools, download sources or
                // camera handlers are added for it.
                if (plugIn.Name != "FlexCam plugin") // BUILD 19 FIRMWARE UPDATE so FlexCam not loaded
                {
                    try
                    {
                        // The call order sets the toolbar layout: tool buttons first, then
                        // download buttons, then the camera button, each group after its own
                        // separator. An exception stops the remaining steps for this plug-in only.
                        LoadPlugInTools(plugIn);
                        LoadDownloadSources(plugIn);
                        LoadFirmwarePlugIns(plugIn);
                    }
                    catch
                    {
                        //Fail silently
                    }
                }
            }

            #region Initialization moved from initialize component

            // Ensure that reporting settings objects are initialized
            if (Settings.Default.ReportConfigManager == null) Settings.Default.ReportConfigManager = new ReportConfigManager();

            if (Settings.Default.ReportHistoryManager == null) Settings.Default.ReportHistoryManager = new ReportHistoryManager();

            if (Settings.Default.ReportSummaryFields == null) Settings.Default.ReportSummaryFields = new ReportSummary();

            // Convert an old-version Report Hisory file to new 3.6 and later format
            if (OldReportHistoryManager.ReportHistoryFileExists())
            {
                // Merges the old-format history into the current managers, then hides the old
                // file.
                OldReportHistoryManager.UpdateReportConfigManager(Settings.Default.ReportConfigManager);
                OldReportHistoryManager.UpdateReportHistoryManager(Settings.Default.ReportHistoryManager);
                OldReportHistoryManager.HideReportHistoryFile();
            }

            // Workspace events send image opening, workspace saving, close-all requests, window
            // arrangement and file name changes back to this form.
            Workspace.CloseAllRequested += new CancelEventHandler(Workspace_CloseAllRequested);
            Workspace.ImageOpenRequested += new WorkspaceManager.ImageOpenRequestedHandler(Workspace_ImageOpenRequested);
            Workspace.WorkspaceSaving += new WorkspaceManager.WorkspaceSavingHandler(Workspace_WorkspaceSaving);
            Workspace.WindowArrangementRequested += new WorkspaceManager.WindowArrangementRequestedHandler(Workspace_WindowArrangementRequested);
            Workspace.FileNameChanged += new EventHandler(Workspace_FileNameChanged);
            // Report, export and edit-all commands start disabled because no windows are open yet.
            UpdateMenuOptionsForAllOpenImages();
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Files on the command line take precedence over the session workspace. The workspace
            // is then marked clean, so the files just opened do not count as unsaved changes.
            if (OpenFilesFromCommandLine(commandLineArgs, MainFormActivityLog))
            {
                Workspace.Dirty = false;
            }
            else
            {
                // Open the temp workspace to keep the files open between sessions 
                Workspace.Open(Settings.Default.WorkspaceFile, true);
            }

            SetAppTitle();

            // Overrides the text set by UpdateTranslations with the about string, with %1 replaced
            // by the application title.
            this.helpAboutMenuItem.Text = LanguageLookup.GetString("ABOUT_PERCENT_1").Replace("%1", Settings.Default.AppTitle) + "...";
            // The register item is hidden when no registration website is configured;
            // RegisterProduct opens that website.
            if (Settings.Default.ProductRegistrationWebsite == null)
                helpRegisterMenuItem.Visible = false;

            // The MDI client area is one of the form's controls; it gets a gray background and is
            // repainted in full when it is resized.
            foreach (Control c in this.Controls)
            {
                MdiClient client = c as MdiClient;
                if (client != null)
                {
                    client.SizeChanged += new EventHandler(client_SizeChanged);
                    client.BackColor = Color.Gray;
                }
            }

            // Reads the web addresses that WebUtils exposes, such as the error and feedback
            // addresses used in this form.
            Selmetra.Thermography.SmartView.WebUpdate.WebUtils.ReadURLs();
            #endregion


            screen.Close();

            // bring focus back to this window. This is needed with 64-bit OS
            SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);

        }

        /// <summary>
        /// Calls Unload on each camera-connection plug-in; updateForm_FormClosed calls this before
        /// closing for a restart after an update.
        /// </summary>
        private void UnloadPlugins()
        {

            foreach (IImageLoaderPlugIn plugIn in ImageLoader.Plugins)
            {
                if (plugIn is ICameraConnection)
                {
                    (plugIn as ICameraConnection).Unload();
                }
            }
        }

        /// <summary>
        /// For camera-connection plug-ins, attaches the firmware and connection handlers. When the
        /// plug-in has a toolbar icon, it also adds a separator and a button and hands the button
        /// to the plug-in to manage. Any exception is swallowed.
        /// </summary>
        private void LoadFirmwarePlugIns(IImageLoaderPlugIn plugIn)
        {
            try
            {
                if (plugIn is ICameraConnection)
                {
                    ((ICameraConnection)plugIn).FirmwareUpdateFound += new EventHandler(FirmwareUpdateFound);
                    ((ICameraConnection)plugIn).CameraConnected += new EventHandler(CameraConnectedHandler);
                    ((ICameraConnection)plugIn).CameraDisconnected += new EventHandler(CameraDisconnectionHandler);
                    ((ICameraConnection)plugIn).CameraRemoteSessionEstablished += new EventHandler(MainForm_CameraRemoteSessionEstablished);

                    // All camera plug-ins share one image-list entry under this key: the first
                    // icon added is kept, and later plug-ins reuse it for their buttons.
                    const string cameraImagingImageKey = @"CameraConnected.icon";
                    Icon img = ((ICameraConnection)plugIn).ToolbarImage;
                    if (img != null)
                    {
                        //Separator before the button
                        ToolBarButton butSeparator = new ToolBarButton();
                        butSeparator.Style = ToolBarButtonStyle.Separator;
                        mainToolBar.Buttons.Add(butSeparator);

                        if (this.mainToolBarImages.Images.IndexOfKey(cameraImagingImageKey) < 0)
                        {
                            this.mainToolBarImages.Images.Add(cameraImagingImageKey, img);
                        }
                        ToolBarButton tlbButton = new ToolBarButton();
                        tlbButton.ToolTipText = ((ICameraConnection)plugIn).ToolTip;
                        tlbButton.ImageIndex = mainToolBarImages.Images.IndexOfKey(cameraImagingImageKey);

                        mainToolBar.Buttons.Add(tlbButton);

                        ((ICameraConnection)plugIn).SetToolBarButton = tlbButton;
                    }
                }
            }
            catch
            {
                //Fail silently
            }
        }

        /// <summary>
        /// A null EventArgs means the remote session ended, and any other value means it started.
        /// Camera scanning is turned off on every camera plug-in while a session is active and
        /// turned back on when it ends.
        /// </summary>
        void MainForm_CameraRemoteSessionEstablished(object sender, EventArgs e)
        {
            bool scanningActive;
            if (e == null)
                scanningActive = false;
            else
                scanningActive = true;

            foreach (IImageLoaderPlugIn plugIn in ImageLoader.Plugins)
            {
                ICameraConnection camera = plugIn as ICameraConnection;

                if (camera != null)
                {
                    camera.CameraScanningActive = !scanningActive;
                }
            }
        }

        /// <summary>
        /// Adds a toolbar button for each download source that has an image. The button's Tag holds
        /// the source's DownloadHandler, which _tlbFile_ButtonClick runs through DownloadImages. An
        /// exception skips only that source.
        /// </summary>
        private void LoadDownloadSources(IImageLoaderPlugIn plugIn)
        {
            List<IDownloadSource> downloadSources = plugIn.GetDownloadSources();
            bool separatorAdded = false;
            if (downloadSources != null)
            {
                foreach (IDownloadSource downloadSource in downloadSources)
                {
                    try
                    {
                        MenuItem menuItem = new MenuItem(downloadSource.MenuItemName);
                        menuItem.Tag = downloadSource.DownloadHandler;
                        menuItem.Click += new System.EventHandler(this.downloadSourceMenuItem_Click);

                        // The image key joins the source's runtime type name and its menu text, so
                        // each source gets its own entry in the image list.
                        String cameraImagingImageKey = downloadSource.GetType() + downloadSource.MenuItemName + ".icon";
                        Image img = downloadSource.ToolbarImage;
                        if (img != null)
                        {
                            // Only one separator is placed before all of this plug-in's download
                            // buttons.
                            if (!separatorAdded)
                            {
                                ToolBarButton separator = new ToolBarButton();
                                separator.Style = ToolBarButtonStyle.Separator;
                                mainToolBar.Buttons.Add(separator);
                                separatorAdded = true;
                            }
                            this.mainToolBarImages.Images.Add(cameraImagingImageKey, img);

                            ToolBarButton tlbButton = new ToolBarButton();
                            tlbButton.Text = downloadSource.MenuItemName;
                            tlbButton.ToolTipText = downloadSource.ToolTip;
                            tlbButton.Tag = downloadSource.DownloadHandler;
                            tlbButton.ImageKey = cameraImagingImageKey;
                            tlbButton.ImageIndex = mainToolBarImages.Images.IndexOfKey(cameraImagingImageKey);
                            mainToolBar.Buttons.Add(tlbButton);
                        }
                    }
                    catch
                    {
                        //Fail silently
                    }
                }
            }
        }

        /// <summary>
        /// Each tool becomes a Tools menu item that calls its ExecuteTool. If the tool has an
        /// image, it also gets a toolbar button whose Tag holds the same handler. The Tools menu
        /// starts hidden and becomes visible once any plug-in offers a tool.
        /// </summary>
        private void LoadPlugInTools(IImageLoaderPlugIn plugIn)
        {
            List<IPlugInTool> plugInTools = plugIn.GetPlugInTools();
            bool separatorAdded = false;
            if (plugInTools != null)
            {
                foreach (IPlugInTool tool in plugInTools)
                {
                    toolsMenu.Visible = true;

                    //Compose the menu item
                    MenuItem menuItem = new MenuItem(tool.MenuItemName, new System.EventHandler(tool.ExecuteTool));
                    this.toolsMenu.MenuItems.Add(menuItem);

                    //Compose the toolbar button
                    String cameraImagingImageKey = tool.GetType() + tool.MenuItemName + ".icon";
                    Image img = tool.ToolbarImage;
                    if (img != null)
                    {
                        if (!separatorAdded)
                        {
                            ToolBarButton separator = new ToolBarButton();
                            separator.Style = ToolBarButtonStyle.Separator;
                            mainToolBar.Buttons.Add(separator);
                            separatorAdded = true;
                        }
                        this.mainToolBarImages.Images.Add(cameraImagingImageKey, img);

                        ToolBarButton tlbButton = new ToolBarButton();
                        tlbButton.Text = tool.MenuItemName;
                        tlbButton.ToolTipText = tool.ToolTip;
                        // _tlbFile_ButtonClick calls this handler for any button that is not one
                        // of the built-in ones.
                        tlbButton.Tag = tool.ExecuteTool;
                        tlbButton.ImageKey = cameraImagingImageKey;
                        tlbButton.ImageIndex = mainToolBarImages.Images.IndexOfKey(cameraImagingImageKey);
                        mainToolBar.Buttons.Add(tlbButton);
                    }
                }
            }
        }

        private void Workspace_FileNameChanged(object sender, EventArgs e)
        {
            SetAppTitle();
        }

        /// <summary>
        /// Appends one Image element per image or video window to the workspace XML: file name,
        /// window state and, for normal windows, location and size. Numbers are written with the
        /// invariant culture so OpenImage can parse them on any locale. Image viewers also store
        /// their zoom mode; video players do not.
        /// </summary>
        private void Workspace_WorkspaceSaving(object sender, WorkspaceManager.WorkspaceSavingEventArgs e)
        {
            XmlDocument document = e.ConfigXml;
            foreach (System.Windows.Forms.Form frm in MdiChildren)
            {
                if (frm is ImageViewerForm)
                {
                    ImageViewerForm viewer = frm as ImageViewerForm;
                    XmlNode imageNode = document.CreateNode(XmlNodeType.Element, imageNodeName, string.Empty);

                    XmlNode fileNameNode = document.CreateNode(XmlNodeType.Element, fileNameNodeName, string.Empty);
                    fileNameNode.InnerText = ((IIsiImageFile)viewer.IsiImage).FileName;
                    imageNode.AppendChild(fileNameNode);

                    XmlNode windowStateNode = document.CreateNode(XmlNodeType.Element, windowStateNodeName, string.Empty);
                    windowStateNode.InnerText = viewer.WindowState.ToString();
                    imageNode.AppendChild(windowStateNode);

                    // Maximized or minimized windows store no bounds, so they reopen at the
                    // default position and size.
                    if (viewer.WindowState == FormWindowState.Normal)
                    {
                        //Save the window location
                        XmlNode locationNode = document.CreateNode(XmlNodeType.Element, locationNodeName, string.Empty);
                        XmlAttribute locationAttrib = document.CreateAttribute(locationXAttribName);
                        locationAttrib.InnerText = viewer.Location.X.ToString(CultureInfo.InvariantCulture);
                        locationNode.Attributes.Append(locationAttrib);
                        locationAttrib = document.CreateAttribute(locationYAttribName);
                        locationAttrib.InnerText = viewer.Location.Y.ToString(CultureInfo.InvariantCulture);
                        locationNode.Attributes.Append(locationAttrib);
                        imageNode.AppendChild(locationNode);

                        // Save the window size
                        XmlNode sizeNode = document.CreateNode(XmlNodeType.Element, sizeNodeName, string.Empty);
                        XmlAttribute sizeAttrib = document.CreateAttribute(sizeWidthAttribName);
                        sizeAttrib.InnerText = viewer.Size.Width.ToString(CultureInfo.InvariantCulture);
                        sizeNode.Attributes.Append(sizeAttrib);
                        sizeAttrib = document.CreateAttribute(sizeHeightAttribName);
                        sizeAttrib.InnerText = viewer.Size.Height.ToString(CultureInfo.InvariantCulture);
                        sizeNode.Attributes.Append(sizeAttrib);
                        imageNode.AppendChild(sizeNode);
                    }

                    // Save the zoom mode
                    XmlNode zoomNode = document.CreateNode(XmlNodeType.Element, zoomModeNodeName, string.Empty);
                    zoomNode.InnerText = viewer.Zoom.ToString();
                    imageNode.AppendChild(zoomNode);

                    e.ConfigXml.DocumentElement.AppendChild(imageNode);
                }
                else if (frm is VideoPlayer)
                {
                    VideoPlayer viewer = frm as VideoPlayer;
                    XmlNode imageNode = document.CreateNode(XmlNodeType.Element, imageNodeName, string.Empty);

                    XmlNode fileNameNode = document.CreateNode(XmlNodeType.Element, fileNameNodeName, string.Empty);
                    fileNameNode.InnerText = viewer.IsiImage.LoadableObject.File.FullPath;
                    imageNode.AppendChild(fileNameNode);

                    XmlNode windowStateNode = document.CreateNode(XmlNodeType.Element, windowStateNodeName, string.Empty);
                    windowStateNode.InnerText = viewer.WindowState.ToString();
                    imageNode.AppendChild(windowStateNode);

                    if (viewer.WindowState == FormWindowState.Normal)
                    {
                        //Save the window location
                        XmlNode locationNode = document.CreateNode(XmlNodeType.Element, locationNodeName, string.Empty);
                        XmlAttribute locationAttrib = document.CreateAttribute(locationXAttribName);
                        locationAttrib.InnerText = viewer.Location.X.ToString(CultureInfo.InvariantCulture);
                        locationNode.Attributes.Append(locationAttrib);
                        locationAttrib = document.CreateAttribute(locationYAttribName);
                        locationAttrib.InnerText = viewer.Location.Y.ToString(CultureInfo.InvariantCulture);
                        locationNode.Attributes.Append(locationAttrib);
                        imageNode.AppendChild(locationNode);

                        // Save the window size
                        XmlNode sizeNode = document.CreateNode(XmlNodeType.Element, sizeNodeName, string.Empty);
                        XmlAttribute sizeAttrib = document.CreateAttribute(sizeWidthAttribName);
                        sizeAttrib.InnerText = viewer.Size.Width.ToString(CultureInfo.InvariantCulture);
                        sizeNode.Attributes.Append(sizeAttrib);
                        sizeAttrib = document.CreateAttribute(sizeHeightAttribName);
                        sizeAttrib.InnerText = viewer.Size.Height.ToString(CultureInfo.InvariantCulture);
                        sizeNode.Attributes.Append(sizeAttrib);
                        imageNode.AppendChild(sizeNode);
                    }
                    if (e.ConfigXml.DocumentElement != null) e.ConfigXml.DocumentElement.AppendChild(imageNode);
                }
            }

        }


        /// <summary>
        /// Opens one window described by a workspace Image node after the memory check. The result
        /// and the already-loaded flag are discarded, and no logger is passed.
        /// </summary>
        private void Workspace_ImageOpenRequested(object sender, WorkspaceManager.ImageOpenEventArgs e)
        {
            bool alreadyLoaded = false;
            CurrentFile = GetFileName(e.ImageConfig);
            if (IsEnoughMemoryAvailableToOpenImage(GetFileName(e.ImageConfig)))
                this.OpenImage(e.ImageConfig, out alreadyLoaded, null);
        }

        /// <summary>
        /// A close-all raised by the workspace can be cancelled through e by the user's save
        /// answer.
        /// </summary>
        private void Workspace_CloseAllRequested(object sender, CancelEventArgs e)
        {
            CloseAllImages(e, MainFormActivityLog);
        }

        /// <summary>
        /// Unless closing is already cancelled, the workspace's Close decides through e whether the
        /// application may close.
        /// </summary>
        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                Workspace.Close(e);
            }
        }

        /// <summary>
        /// When the user closes an image viewer on its own, asks whether to save and, if not
        /// cancelled, detaches the image and unloads its file from the loader. During
        /// CloseAllImages, or when the close has another reason, the many-windows prompt is used
        /// instead. A closing video player is disposed and its file unloaded.
        /// </summary>
        private void child_FormClosing(object sender, FormClosingEventArgs e)
        {
            ImageViewerForm viewer = sender as ImageViewerForm;
            if (viewer != null)
            {
                if (e.CloseReason == CloseReason.UserClosing && !closingAllForms)
                {
                    PromptToSaveChild(viewer, e, MainFormActivityLog);
                    if (!e.Cancel)
                    {
                        IIsiImageFile file = viewer.IsiImage as IIsiImageFile;
                        if (file != null)
                        {
                            viewer.IsiImage = null;
                            ImageLoader.UnloadImage(file.FileName);
                        }
                    }
                }
                else
                {
                    PromptToSaveOneChildOfMany(viewer, e, MainFormActivityLog);
                }
            }
            else
            {
                if (sender is VideoPlayer)
                {
                    VideoPlayer player = sender as VideoPlayer;
                    IIsiImageFile file = player.IsiImage as IIsiImageFile;
                    player.Dispose();
                    player.Close();

                    if (file != null)
                    {
                        ImageLoader.UnloadImage(file.FileName);
                    }
                }
            }
            GC.Collect(0);
        }


        /// <summary>
        /// Asks Yes/No/Cancel only when the file is dirty. Yes saves and cancels the close if the
        /// save returns anything but OK; Cancel cancels the close; No lets the window close
        /// unsaved.
        /// </summary>
        private void PromptToSaveChild(ImageViewerForm viewer, FormClosingEventArgs e, IDebuggingLogger log)
        {
            IIsiImageFile file = viewer.IsiImage as IIsiImageFile;
            if (file != null)
            {
                if (file.Dirty)
                {
                    string message = LanguageLookup.GetString("SAVE_FILE_PERCENT_1").Replace("%1", file.FileName);
                    DialogResult result =
                      MessageBox.Show(message, LanguageLookup.GetString("FILE_MODIFIED"),
                                      MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result != DialogResult.Cancel)
                    {
                        if (result == DialogResult.Yes)
                        {
                            if (viewer.OnSave(log) != ImageSaveIssues.OK) e.Cancel = true;
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uses saveAllResult so one answer can cover many windows: SaveAll saves without asking,
        /// DontSaveAny closes without saving, and any other value shows the dialog for this file. A
        /// failed save cancels the close and sets saveAllResult to Cancel, which stops
        /// CloseAllImages. Example: if the user picks SaveAll on the first of three dirty images,
        /// the next two are saved without a dialog.
        /// </summary>
        private void PromptToSaveOneChildOfMany(ImageViewerForm viewer, FormClosingEventArgs e, IDebuggingLogger log)
        {
            IIsiImageFile file = viewer.IsiImage as IIsiImageFile;
            if (file != null)
            {
                if (file.Dirty)
                {
                    switch (saveAllResult)
                    {
                        case SaveAllFilesForm.SaveAllResult.SaveAll:
                            if (viewer.OnSave(log) == ImageSaveIssues.OK)
                            {
                                return;
                            }
                            e.Cancel = true;
                            saveAllResult = SaveAllFilesForm.SaveAllResult.Cancel;
                            break;
                        case SaveAllFilesForm.SaveAllResult.DontSaveAny:
                            return;
                        default:
                            string message = LanguageLookup.GetString("SAVE_FILE_PERCENT_1").Replace("%1", file.FileName);
                            saveAllResult = SaveAllFilesForm.ShowDialog(message);
                            switch (saveAllResult)
                            {
                                // SaveCurrent saves only this file; saveAllResult stays
                                // SaveCurrent, so the next dirty file shows the dialog again.
                                case SaveAllFilesForm.SaveAllResult.SaveCurrent:
                                case SaveAllFilesForm.SaveAllResult.SaveAll:
                                    if (viewer.OnSave(MainFormActivityLog) == ImageSaveIssues.OK)
                                    {
                                        return;
                                    }
                                    e.Cancel = true;
                                    saveAllResult = SaveAllFilesForm.SaveAllResult.Cancel;
                                    break;

                                case SaveAllFilesForm.SaveAllResult.Cancel:
                                    e.Cancel = true;
                                    break;

                                // The window closes unsaved, and the next dirty file is asked
                                // about again.
                                case SaveAllFilesForm.SaveAllResult.DontSaveCurrent:
                                default:
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handlers added in NewImageViewerForm or NewVideoForm, disposes the window
        /// and recomputes menu states for the windows still open.
        /// </summary>
        private void child_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form child = sender as Form;
            if (child != null)
            {
                child.FormClosed -= new FormClosedEventHandler(child_FormClosed);
                child.FormClosing -= new FormClosingEventHandler(child_FormClosing);
                child.Dispose();
            }
            UpdateMenuOptionsForAllOpenImages();
            GC.Collect(0);
        }

        /// <summary>
        /// Saves the settings once the form has closed, then disposes the report history manager if
        /// it is disposable.
        /// </summary>
        private void MainForm_Closed(object sender, System.EventArgs e)
        {
            Settings.Default.Save();

            if (Settings.Default.ReportHistoryManager is IDisposable) ((IDisposable)Settings.Default.ReportHistoryManager).Dispose();
        }

        /// <summary>
        /// Repaints the whole MDI client area after it is resized.
        /// </summary>
        private void client_SizeChanged(object sender, EventArgs e)
        {
            Control client = sender as Control;
            client.Invalidate();
        }

        /// <summary>
        /// Answers a failed assembly load with an already loaded assembly whose full display name
        /// equals the requested name exactly. Otherwise it returns null and the load fails.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().ToString() == args.Name)
                    return assembly;
            }
            return null;
        }


        /// <summary>
        /// Built-in buttons are matched by reference first. Any other button is a plug-in button
        /// whose Tag is either a tool's EventHandler or a download source's DownloadHandler; hidden
        /// plug-in buttons do nothing.
        /// </summary>
        private void _tlbFile_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {

            if (e.Button == _tbnOpenImages)
            {
                this.OpenImages(MainFormActivityLog);
                return;
            }

            if (e.Button == _tbnSaveImage)
            {
                this.SaveImage(MainFormActivityLog);
                return;
            }

            if (e.Button == _tbnSaveAllImages)
            {
                this.SaveAllImages(MainFormActivityLog);
                return;
            }

            if (e.Button == _tbnEditImage)
            {
                this.EditImage();
                return;
            }

            if (e.Button == _tbnQuickReport)
            {
                this.RunQuickReport();
                return;
            }

            if (e.Button == _tbnSearchImages)
            {
                this.SearchForImages();
                return;
            }

            // Both casts are tried; only the one matching the Tag's delegate type is non-null.
            EventHandler handler = e.Button.Tag as EventHandler;
            Selmetra.Thermography.SmartView.Components.DownloadHandler download = e.Button.Tag as Selmetra.Thermography.SmartView.Components.DownloadHandler;
            if (e.Button.Visible)
            {
                if (handler != null)
                {
                    handler(this, new EventArgs());
                }
                else if (download != null)
                {
                    this.DownloadImages(download);
                }
            }

        }

        private void _mniFileSearch_Click(object sender, EventArgs e)
        {
            this.SearchForImages();
        }

        private void _mniFileOpen_Click(object sender, EventArgs e) {
            this.OpenImages(MainFormActivityLog);
        }

        private void _mniFileSaveAll_Click(object sender, EventArgs e) {
            this.SaveAllImages(MainFormActivityLog);
        }

        private void _mniFileExportAll_Click(object sender, EventArgs e)
        {
            this.ExportAllImages();
        }

        /// <summary>
        /// LoadDownloadSources stores the handler in the menu item's Tag.
        /// </summary>
        private void downloadSourceMenuItem_Click(object sender, EventArgs e)
        {
            MenuItem mniFileDownload = sender as MenuItem;
            if (mniFileDownload != null)
            {
                Selmetra.Thermography.SmartView.Components.DownloadHandler downloadHandler = mniFileDownload.Tag as Selmetra.Thermography.SmartView.Components.DownloadHandler;
                if (downloadHandler != null)
                {
                    this.DownloadImages(downloadHandler);
                }
            }
        }

        private void _mniFileImportIRBFilesMenuItem_Click(object sender, EventArgs e)
        {
            this.ImportIRBFiles(MainFormActivityLog);
        }

        private void _mniFileMassExportIS2ToCSVFilesMenuItem_Click(object sender, System.EventArgs e)
        {
            this.MassExportIS2Files();
        }

        private void _mniFileNewWorkspace_Click(object sender, EventArgs e) {
            this.NewWorkspace();
        }

        private void _mniFileOpenWorkspace_Click(object sender, EventArgs e) {
            this.OpenWorkspace();
        }

        private void _mniFileSaveWorkspace_Click(object sender, EventArgs e) {
            this.SaveWorkspace();
        }

        private void _mniFileSaveWorkspaceAs_Click(object sender, EventArgs e) {
            this.SaveWorkspaceAs();
        }

        private void _mniFileExit_Click(object sender, EventArgs e) {
            this.ExitApplication();
        }

        private void _mniEditAllImages_Click(object sender, EventArgs e) {
            this.EditAllImages();
        }

        private void _mniEditPreferences_Click(object sender, EventArgs e) {
            this.EditPreferences();
        }

        private void _mniViewZoomAllManual_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.ZoomManual);
        }

        private void _mniViewZoomAllThumbnail_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.ZoomThumbnail);
        }

        private void _mniViewZoomAll25_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.Zoom25);
        }

        private void _mniViewZoomAll50_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.Zoom50);
        }

        private void _mniViewZoomAll100_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.Zoom100);
        }

        private void _mniViewZoomAll200_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.Zoom200);
        }

        private void _mniViewZoomAll400_Click(object sender, EventArgs e) {
            this.ZoomAll(ImageViewerForm.ZoomMode.Zoom400);
        }

        private void reportQuickReportSettingsMenuItem_Click(object sender, System.EventArgs e)
        {
            this.EditQuickReportSettings();
        }


        /// <summary>
        /// Runs the Quick Report
        /// </summary>
        private void reportQuickMenuItem_Click(object sender, System.EventArgs e)
        {
            this.RunQuickReport();
        }

        private void reportConvertReportTemplateMenuItem_Click(object sender, System.EventArgs e)
        {
            this.RunReportTemplateConversion();

        }


        private void docxProcessor_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.QuickReportCompleted(e);
        }

        /// <summary>
        /// Only values strictly between 0 and 100 move the bar, which stays inside its default 0 to
        /// 100 range; the bar is redrawn only when the value changes.
        /// </summary>
        private void docxProcessor_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if ((e.ProgressPercentage > 0) && (e.ProgressPercentage < 100))
            {
                if (progressBar.Value != e.ProgressPercentage)
                {
                    progressBar.Value = e.ProgressPercentage;
                    progressBar.Invalidate();
                }
            }
        }

        /// <summary>
        /// Scales the overall value by 10 and truncates it for the bar; for example, 4.56 gives 45.
        /// </summary>
        void pdf_ProgressChanged(double current, double overall)
        {
            if (progressBar.Value != (int)(overall * 10))
            {
                progressBar.Value = (int)(overall * 10);
                progressBar.Invalidate();
            }
        }

        private void reportWizardMenuItem_Click(object sender, System.EventArgs e)
        {
            this.RunReportWizard();
        }

        private void windowCascade_Click(object sender, EventArgs e)
        {
            this.CascadeWindows();
        }

        private void windowTileMenuItem_Click(object sender, EventArgs e)
        {
            this.TileWindows();
        }

        private void windowArrange_Click(object sender, EventArgs e)
        {
            this.ArrangeIcons();
        }

        private void windowCloseAll_Click(object sender, EventArgs e)
        {
            this.CloseAllImages(new CancelEventArgs(), MainFormActivityLog);
        }

        private void _mniHelpContents_Click(object sender, EventArgs e) {
            this.ShowHelpContents();
        }

        private void _mniHelpIndex_Click(object sender, EventArgs e) {
            this.ShowHelpIndex();
        }

        private void _mniHelpSearch_Click(object sender, EventArgs e) {
            this.ShowHelpSearch();
        }

        private void _mniHelpTechSupport_Click(object sender, EventArgs e) {
            this.ShowTechSupport();
        }

        private void _mniHelpRegister_Click(object sender, EventArgs e) {
            this.RegisterProduct();
        }

        private void _mniHelpAbout_Click(object sender, EventArgs e) {
            this.ShowHelpAbout();
        }

        private void helpLeaveFeedbackMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenFeedBackWebPage();
        }

        private void SearchForImages()
        {
        }

        /// <summary>
        /// Shows a message naming the file and returns false in two cases. One is when the managed
        /// heap is still above the fixed limit after collecting. The other is when a
        /// MemoryFailPoint reservation fails: 100 MB for movie files (.IS3 or .AVI) or 10 MB for
        /// others. For movies, a failed reservation is retried once after a forced collection.
        /// </summary>
        public bool IsEnoughMemoryAvailableToOpenImage(string fileName)
        {
            bool result = true;
            int minSize = 10;
            bool movie = false;

            string ext = Path.GetExtension(fileName);
            // The comparison ignores case, so '.is3' and '.Avi' also count as movies.
            if (String.Compare(ext, ".IS3", true) == 0 || String.Compare(ext, ".AVI", true) == 0)
            {
                movie = true;
                minSize = 100;
            }

            System.GC.Collect(0); //do scavenger collection for unreferenced large objects

            // If the heap is over the limit, waits one second, forces a collection and waits for
            // it to finish; the check below then reads the total without forcing another
            // collection.
            if (System.GC.GetTotalMemory(true) + minSize > 1200000000)
            { //~1.2Gig, total allocated bytes don't believe OS available bytes, cuz it messes with virtual mem
                Thread.Sleep(1000);

                System.GC.Collect(0, GCCollectionMode.Forced); //with finalizers
                System.GC.GetTotalMemory(true);    //this blocks until actually garbage collected
            }

            if (System.GC.GetTotalMemory(false) + minSize > 1200000000)
            { //if still not clean then show an error

                result = false;
            }


            if (movie)
            {
                if (!CanGetMemory(100))
                {
                    System.GC.Collect(0, GCCollectionMode.Forced);
                    if (!CanGetMemory(100))
                    {
                        result = false;
                    }
                }
            }
            else
            {

                if (!CanGetMemory(10))
                {
                    result = false;
                }

            }

            if (result == false)
            {
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_COULD_NOT_OPEN_THE_FOLLOWING_FILE_S")
                                + " " + fileName);
            }

            return result;
        }

        /// <summary>
        /// Tries to reserve the given number of megabytes with MemoryFailPoint and releases the
        /// reservation at once. Returns false only when the runtime reports insufficient memory; a
        /// runtime without MemoryFailPoint support counts as having enough.
        /// </summary>
        public bool CanGetMemory(int megabytes)
        {
            MemoryFailPoint mfp = null;
            try
            {
                mfp = new MemoryFailPoint(megabytes);
            }
            catch (System.InsufficientMemoryException)
            {
                return false;
            }
            catch (NotImplementedException)
            {
                // a runtime without memory gates (Mono) cannot test the reservation
            }
            finally
            {
                if (mfp != null)
                    mfp.Dispose();
            }
            return true;
        }


        /// <summary>
        /// Starts the open dialog in the saved image folder. After OK it opens all selected files
        /// and remembers the folder of the first one. Exceptions from the dialog or from opening
        /// are swallowed.
        /// </summary>
        private void OpenImages(IDebuggingLogger log)
        {
            openFileDialog.InitialDirectory = Settings.Default.InfraredImageFolder;
            openFileDialog.FileName = "";
            openFileDialog.Title = LanguageLookup.GetString("MENU_ITEM_OPEN");
            try
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.OpenImages(openFileDialog.FileNames, log);
                    Settings.Default.InfraredImageFolder = Path.GetDirectoryName(openFileDialog.FileName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wraps each file name in an Image node with 100% zoom and no window bounds, the same
        /// shape Workspace_WorkspaceSaving writes, so both paths share
        /// OpenImages(List&lt;XmlNode&gt;). An empty array opens nothing and shows no message.
        /// </summary>
        public void OpenImages(string[] fileNamesParam, Selmetra.Thermography.IRAccess.IDebuggingLogger log)
        {
            XmlDocument document = new XmlDocument();
            List<XmlNode> imageNodes = new List<XmlNode>();
            foreach (string fileName in fileNamesParam)
            {
                XmlNode imageNode = document.CreateNode(XmlNodeType.Element, imageNodeName, string.Empty);
                imageNodes.Add(imageNode);

                XmlNode fileNameNode = document.CreateNode(XmlNodeType.Element, fileNameNodeName, string.Empty);
                fileNameNode.InnerText = fileName;
                imageNode.AppendChild(fileNameNode);

                XmlNode zoomeNode = document.CreateNode(XmlNodeType.Element, zoomModeNodeName, string.Empty);
                zoomeNode.InnerText = ImageViewerForm.ZoomMode.Zoom100.ToString();
                imageNode.AppendChild(zoomeNode);
            }

            this.OpenImages(imageNodes, log);
        }


        /// <summary>
        /// Splits the nodes into groups of ten, opens each file in turn, then reports already-open
        /// and failed files in one or two message boxes. Example: 23 nodes give groups of 10, 10
        /// and 3, and fewer than 10 nodes form a single group. A file refused by the memory check
        /// counts as could-not-open.
        /// </summary>
        private void OpenImages(List<XmlNode> imageNodesParam, Selmetra.Thermography.IRAccess.IDebuggingLogger log)
        {
            string alreadyOpen = string.Empty;
            string couldNotOpen = string.Empty;

            int numOfFilesPerIterations = 10;

            List<List<XmlNode>> fileGroups = new List<List<XmlNode>>();

            // A list of exactly 10 nodes takes the loop path and still forms one group.
            if (imageNodesParam.Count < numOfFilesPerIterations)
            {
                fileGroups.Add(imageNodesParam);
            }
            else
            {
                int current = 0;
                while (current < imageNodesParam.Count)
                {
                    int count = Math.Min(numOfFilesPerIterations, (imageNodesParam.Count - current));

                    List<XmlNode> nextGroup = new List<XmlNode>();
                    for (int j = 0; j < count; j++)
                    {
                        nextGroup.Add(imageNodesParam[current + j]);
                    }

                    fileGroups.Add(nextGroup);
                    current += count;
                }
            }

            List<XmlNode> leftovers = new List<XmlNode>();
            foreach (List<XmlNode> nodeSet in fileGroups)
            {
                foreach (XmlNode imageNode in nodeSet)
                {
                    bool opened = false;
                    bool alreadyloaded = false;
                    // CurrentFile is set before the memory check, so it names the file being tried
                    // even if that file is not opened.
                    CurrentFile = GetFileName(imageNode);
                    string next = GetFileName(imageNode);
                    if (IsEnoughMemoryAvailableToOpenImage(next))
                        opened = this.OpenImage(imageNode, out alreadyloaded, log);
                    if (alreadyloaded)
                    {
                        if (!string.IsNullOrEmpty(next))
                        {
                            alreadyOpen += next + Environment.NewLine;
                        }
                    }
                    else if (!opened)
                    {
                        leftovers.Add(imageNode);
                        if (!string.IsNullOrEmpty(next))
                        {
                            couldNotOpen += next + Environment.NewLine;
                        }
                    }
                }
            }

            // When both lists are non-empty, one combined message is shown and the method returns
            // early, so the separate messages below each cover only one list.
            if (!string.IsNullOrEmpty(alreadyOpen) && !string.IsNullOrEmpty(couldNotOpen))
            {
                MessageBox.Show(
                  LanguageLookup.GetString("MESSAGE_FILE_OPERATION_FILE_ALREADY_OPEN") + ":" + Environment.NewLine +
                  Environment.NewLine + alreadyOpen + Environment.NewLine + Environment.NewLine +
                  LanguageLookup.GetString("MESSAGE_COULD_NOT_OPEN_THE_FOLLOWING_FILE_S") + Environment.NewLine + Environment.NewLine + couldNotOpen,
                  Application.ProductName);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                return;
            }
            else if (!string.IsNullOrEmpty(alreadyOpen))
            {
                MessageBox.Show(
                  LanguageLookup.GetString("MESSAGE_FILE_OPERATION_FILE_ALREADY_OPEN") + ":" + Environment.NewLine + Environment.NewLine + alreadyOpen,
                  Application.ProductName);
            }

            if (!string.IsNullOrEmpty(couldNotOpen))
            {
                MessageBox.Show(
                  LanguageLookup.GetString("MESSAGE_COULD_NOT_OPEN_THE_FOLLOWING_FILE_S") + Environment.NewLine + Environment.NewLine + couldNotOpen,
                  Application.ProductName);
                string lastErrorMessage = string.Empty;
                if (log.LogData.Length > 0) lastErrorMessage = log.LogData.ToString();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Loads the named file and shows it in a new image viewer, restoring zoom, size (manual
        /// zoom only), window state and location from the node. Returns true only if a window was
        /// shown. alreadyLoaded is true only when the file is both in the loader cache and shown in
        /// an open viewer. Any exception makes the result false.
        /// </summary>
        private bool OpenImage(XmlNode imageNode, out bool alreadyLoaded, Selmetra.Thermography.IRAccess.IDebuggingLogger log)
        {
            bool displayImage = false;
            alreadyLoaded = false;

            Cursor currentCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            try
            {
                bool allowOpen = true;
                string fileName = GetFileName(imageNode);

                // Empty, whitespace-only or non-existent paths are refused; an exception from
                // File.Exists also refuses the file.
                if (string.IsNullOrEmpty(fileName) || string.IsNullOrWhiteSpace(fileName)) allowOpen = false;

                try
                {
                    if (fileName.Length == 0 || !File.Exists(fileName)) allowOpen = false;
                }
                catch
                {
                    allowOpen = false;
                }

                if (allowOpen)
                {
                    IsiImage image = null;

                    // A cache hit alone does not block opening: the file is loaded again unless a
                    // viewer already shows it.
                    if (!CheckImageCache(fileName))
                    {
                        image = ImageLoader.LoadImage(fileName, log, true);
                        displayImage = image != null;
                    }
                    else
                    {
                        foreach (System.Windows.Forms.Form frm in MdiChildren)
                        {
                            ImageViewerForm viewer = frm as ImageViewerForm;
                            if (viewer != null)
                            {
                                IIsiImageFile file = viewer.IsiImage as IIsiImageFile;

                                // Upper-casing both names with the invariant culture makes
                                // C:\A.IS2 and c:\a.is2 match.
                                if (String.Compare(fileName.ToUpperInvariant(), file.FileName.ToUpperInvariant()) == 0)
                                {
                                    alreadyLoaded = true;
                                    break;
                                }
                            }
                        }
                        if (!alreadyLoaded)
                        {
                            image = ImageLoader.LoadImage(fileName, log, true);
                            displayImage = image != null;
                        }
                    }

                    if (displayImage)
                    {
                        ImageViewerForm child = NewImageViewerForm();
                        child.IsiImage = image;

                        XmlNode zoomModeNode = imageNode.SelectSingleNode(zoomModeNodeName);
                        if (zoomModeNode != null)
                        {
                            // The zoom text is parsed as an enum name, as ZoomMode.ToString writes
                            // it; an unknown name throws and the open fails.
                            child.Zoom = (ImageViewerForm.ZoomMode)Enum.Parse(typeof(ImageViewerForm.ZoomMode), zoomModeNode.InnerText);
                        }

                        // Size is read only for manual zoom; a missing attribute leaves that
                        // dimension at 0.
                        if (child.Zoom == ImageViewerForm.ZoomMode.ZoomManual)
                        {
                            Size size = new Size();
                            XmlNode sizeNode = imageNode.SelectSingleNode(sizeNodeName);
                            if (sizeNode != null)
                            {
                                XmlAttribute widthAttrib = sizeNode.Attributes[sizeWidthAttribName];
                                if (widthAttrib != null)
                                {
                                    size.Width = int.Parse(widthAttrib.InnerText, CultureInfo.InvariantCulture);
                                }
                                XmlAttribute heightAttrib = sizeNode.Attributes[sizeHeightAttribName];
                                if (heightAttrib != null)
                                {
                                    size.Height = int.Parse(heightAttrib.InnerText, CultureInfo.InvariantCulture);
                                }
                            }
                            child.Size = size;
                        }

                        XmlNode windowStateNode = imageNode.SelectSingleNode(windowStateNodeName);
                        if (windowStateNode != null)
                        {
                            child.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), windowStateNode.InnerText);
                        }

                        // A Location node switches the window to manual placement; without one,
                        // the window opens at the default start position.
                        Point location = new Point();
                        XmlNode locationNode = imageNode.SelectSingleNode(locationNodeName);
                        if (locationNode != null)
                        {
                            XmlAttribute xAttrib = locationNode.Attributes[locationXAttribName];
                            if (xAttrib != null)
                            {
                                location.X = int.Parse(xAttrib.InnerText, CultureInfo.InvariantCulture);
                            }
                            XmlAttribute yAttrib = locationNode.Attributes[locationYAttribName];
                            if (yAttrib != null)
                            {
                                location.Y = int.Parse(yAttrib.InnerText, CultureInfo.InvariantCulture);
                            }
                            child.StartPosition = FormStartPosition.Manual;
                            child.Location = location;
                        }

                        // The palette's fixed-image flag and the temperature unit follow the
                        // current preferences, not anything stored in the node.
                        IRadiometricPalette radiometricPalette = image as IRadiometricPalette;
                        if (radiometricPalette != null)
                        {
                            radiometricPalette.IsFixedImage = Settings.Default.FixedImage;
                        }

                        SetTemperatureUnitsForImage(image, Settings.Default.TemperatureUnit);

                        // MdiParent is set before Show so the window opens inside this form.
                        child.MdiParent = this;

                        child.Show();
                        child.Refresh();
                    }
                }
            }
            catch
            {
                displayImage = false;
            }

            // The cursor is reset here so it is restored even when an error occurred opening a file.
            this.Cursor = currentCursor;

            // Runs whether or not the open succeeded, so menu states always match the open
            // windows.
            UpdateMenuOptionsForAllOpenImages();

            GC.Collect(0);
            return displayImage;
        }

        /// <summary>
        /// Replaces the cache entry of a file-backed image under its file name and ignores any
        /// other object. This is part of IImageCaching.
        /// </summary>
        public void UpdateImageCache(object o)
        {
            IsiImage image = o as IsiImage;
            if (image != null)
            {
                IIsiImageFile irImage = image as IIsiImageFile;
                if (irImage != null)
                {
                    ImageLoader.Cache.Update(irImage.FileName, image);
                }
            }
        }

        /// <summary>
        /// Returns true only when the cache holds an IsiImage under the key; a null key gives
        /// false.
        /// </summary>
        private bool CheckImageCache(string key)
        {
            bool found = false;
            if (key != null)
            {
                object item = ImageLoader.Cache.Peek(key);
                found = item is IsiImage;
            }

            return found;
        }

        /// <summary>
        /// Creates a viewer with its closing, closed, edit-menu and activation handlers attached;
        /// child_FormClosed detaches the first two. It also enables the File 'all' items, since a
        /// window is about to exist.
        /// </summary>
        private ImageViewerForm NewImageViewerForm()
        {
            ImageViewerForm imageViewerForm = new ImageViewerForm();
            imageViewerForm.FormClosing += new FormClosingEventHandler(child_FormClosing);
            imageViewerForm.FormClosed += new FormClosedEventHandler(child_FormClosed);
            imageViewerForm.EditMenuPopup += new EventHandler(OnEditMenuPopup);
            imageViewerForm.Activated += new EventHandler(OnImageViewerFormActivated);

            fileCloseAllMenuItem.Enabled = true;
            fileExportAllMenuItem.Enabled = true;
            fileSaveAllMenuItem.Enabled = true;

            return imageViewerForm;
        }

        private VideoPlayer NewVideoForm()
        {
            VideoPlayer videoForm = new VideoPlayer();
            videoForm.FormClosing += new FormClosingEventHandler(child_FormClosing);
            videoForm.FormClosed += new FormClosedEventHandler(child_FormClosed);

            fileCloseAllMenuItem.Enabled = true;
            fileExportAllMenuItem.Enabled = true;
            fileSaveAllMenuItem.Enabled = true;

            return videoForm;
        }

        /// <summary>
        /// Records the active window's file as CurrentFile and enables export for that window only
        /// when it shows an IR, PIP or streaming image.
        /// </summary>
        private void OnImageViewerFormActivated(object sender, EventArgs e)
        {
            ImageViewerForm imageViewerForm = sender as ImageViewerForm;
            if (imageViewerForm != null && imageViewerForm.IsiImage != null)
            {
                CurrentFile = ((IIsiImageFile)imageViewerForm.IsiImage).FileName;
            }
            if (imageViewerForm != null && imageViewerForm.IsiImage != null)
            {
                ImageTypes imageType = imageViewerForm.IsiImage.ImageType;
                if (imageType == ImageTypes.IRImage || imageType == ImageTypes.PIP || imageType == ImageTypes.Streaming)
                {
                    imageViewerForm.FileExportEnabled = true;
                    return;
                }
            }

            imageViewerForm.FileExportEnabled = false;
        }

        /// <summary>
        /// Enables 'paste annotations to all images' only when the clipboard holds 'TreeHandle'
        /// data and an open viewer shows an IR, PIP or streaming image. The item is found by text,
        /// so both menus must use the same translated text.
        /// </summary>
        private void OnEditMenuPopup(object sender, EventArgs e)
        {
            MenuItem editMenu = sender as MenuItem;

            if (editMenu != null)
            {
                foreach (MenuItem subMenu in editMenu.MenuItems)
                {
                    if (subMenu.Text == editPasteAnnotationsToAllImages.Text)
                    {
                        IDataObject dataObject = Clipboard.GetDataObject();
                        bool clipBoardHasTreeData = (dataObject != null) && dataObject.GetDataPresent("TreeHandle");
                        List<IsiImage> images = GetOpenImagesForReporting(false);
                        bool imagesAvailable = images.Count > 0;
                        bool isSomeImageIr = false;
                        foreach (IsiImage image in images)
                        {
                            ImageTypes imageType = image.ImageType;
                            if (imageType == ImageTypes.IRImage || imageType == ImageTypes.PIP || imageType == ImageTypes.Streaming)
                            {
                                isSomeImageIr = true;
                                break;
                            }
                        }

                        subMenu.Enabled = clipBoardHasTreeData && imagesAvailable && isSomeImageIr;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text of the FileName child node, or an empty string when the node has no
        /// such child.
        /// </summary>
        private string GetFileName(XmlNode imageNode)
        {
            string fileNameString = string.Empty;
            XmlNode fileNameNode = imageNode.SelectSingleNode(fileNameNodeName);
            if (fileNameNode != null)
            {
                fileNameString = fileNameNode.InnerText;
            }
            return fileNameString;
        }


        /// <summary>
        /// Saves only the active window, and only if it is an image viewer; the save result is not
        /// checked.
        /// </summary>
        private void SaveImage(IDebuggingLogger log)
        {
            Form frm = ActiveMdiChild;
            if (frm != null)
            {
                ImageViewerForm viewer = frm as ImageViewerForm;
                if (viewer != null)
                {
                    viewer.OnSave(log);
                }
            }
        }

        /// <summary>
        /// Saves every image viewer, then lists in one warning the files whose save returned
        /// anything but OK. Viewers without a file-backed image are left out of the list.
        /// </summary>
        private void SaveAllImages(IDebuggingLogger log)
        {
            List<string> cantSave = new List<string>();

            foreach (System.Windows.Forms.Form frm in this.MdiChildren)
            {
                ImageViewerForm viewer = frm as ImageViewerForm;

                if (viewer != null)
                {
                    if (viewer.SaveImage(log) != ImageSaveIssues.OK)
                    {
                        IsiImage image = viewer.IsiImage;

                        if (image != null)
                        {
                            IIsiImageFile file = image as IIsiImageFile;
                            if (file != null)
                            {
                                cantSave.Add(file.FileName);
                            }
                        }
                    }
                }
            }

            if (cantSave.Count > 0)
            {
                string cantSaveMessage = LanguageLookup.GetString("MESSAGE_COULD_NOT_SAVE_THE_FOLLOWING_FILE_S");
                cantSaveMessage = cantSaveMessage + Environment.NewLine + Environment.NewLine;
                foreach (string fName in cantSave)
                {
                    cantSaveMessage = cantSaveMessage + fName + Environment.NewLine;
                }
                MessageBox.Show(cantSaveMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void EditImage()
        {
            System.Windows.Forms.Form frm = ActiveMdiChild;
            if (frm != null)
            {
                ImageViewerForm viewer = frm as ImageViewerForm;
                if (viewer != null && viewer.IsiImage != null)
                {
                    viewer.EditImage();
                }
            }
        }

        /// <summary>
        /// Passes the exportable, non-streaming images of the open viewers to ImageExportManager,
        /// which handles the prompting.
        /// </summary>
        private void ExportAllImages()
        {
            ImageExportManager.PromptAndExport(this.GetOpenImagesForExporting());
        }

        /// <summary>
        /// Fills the dialog with the saved folders and flag, writes them back on OK, and opens the
        /// converted files the dialog reports.
        /// </summary>
        private void ImportIRBFiles(IDebuggingLogger log)
        {
            using (IRBImportDialog dialog = new IRBImportDialog())
            {
                dialog.IrbImageSourceFolder = Settings.Default.IrbImageSourceFolder;
                dialog.ConvertedIrbImageDestinationFolder = Settings.Default.ConvertedIrbImageDestinationFolder;
                dialog.OpenConvertedIRBFileFlag = Settings.Default.OpenConvertedIRBFileFlag;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Settings.Default.IrbImageSourceFolder = dialog.IrbImageSourceFolder;
                    Settings.Default.ConvertedIrbImageDestinationFolder = dialog.ConvertedIrbImageDestinationFolder;
                    Settings.Default.OpenConvertedIRBFileFlag = dialog.OpenConvertedIRBFileFlag;

                    string[] fileNames = dialog.ImportedFileNames;
                    if (fileNames != null && fileNames.Length > 0)
                    {
                        this.OpenImages(fileNames, MainFormActivityLog);
                    }
                }
            }
        }

        /// <summary>
        /// The switch copies the unit preference into the dialog's unit, using Celsius for any
        /// other value; only the two folders are written back on OK.
        /// </summary>
        private void MassExportIS2Files()
        {
            Selmetra.Thermography.IRAccess.TemperatureUnit tempUnit = Settings.Default.TemperatureUnit;
            Selmetra.Thermography.IRAccess.TemperatureUnit selectedTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
            switch (tempUnit)
            {
                case Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius:
                    selectedTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
                    break;
                case Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit:
                    selectedTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit;
                    break;
                case Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin:
                    selectedTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin;
                    break;
            }
            IS2ExportDialog dialog = new IS2ExportDialog(selectedTempUnit);

            using (dialog)
            {
                dialog.IrbImageSourceFolder = Settings.Default.IrbImageSourceFolder;
                dialog.ConvertedImageDestinationFolder = Settings.Default.ConvertedIrbImageDestinationFolder;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Settings.Default.IrbImageSourceFolder = dialog.IrbImageSourceFolder;
                    Settings.Default.ConvertedIrbImageDestinationFolder = dialog.ConvertedImageDestinationFolder;
                }
            }
        }

        /// <summary>
        /// Each workspace command saves the settings after the workspace call, then collects
        /// generation 0 under a wait cursor.
        /// </summary>
        private void NewWorkspace()
        {
            Workspace.New();
            Settings.Default.Save();
            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            GC.Collect(0); //do scavenger collection for unreferenced large objects
            Cursor.Current = currentCursor;
        }

        private void OpenWorkspace()
        {
            Workspace.Open();
            Settings.Default.Save();
            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            GC.Collect(0); //do scavenger collection for unreferenced large objects
            Cursor.Current = currentCursor;
        }

        private void SaveWorkspace()
        {
            Workspace.Save();
            Settings.Default.Save();
            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            GC.Collect(0); //do scavenger collection for unreferenced large objects
            Cursor.Current = currentCursor;
        }

        private void SaveWorkspaceAs()
        {
            Workspace.SaveAs();
            Settings.Default.Save();
            Cursor currentCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            GC.Collect(0); //do scavenger collection for unreferenced large objects
            Cursor.Current = currentCursor;
        }

        private void ExitApplication() {
            this.Close();
        }

        /// <summary>
        /// Edits the active image and the other open IR and PIP images together, with the active
        /// one first. Images that implement neither ISimplePalette nor IEmissivity are dropped; if
        /// none remain, a message is shown instead.
        /// </summary>
        private void EditAllImages()
        {
            List<IsiImage> images = GetOpenImagesForEditingStartingWithActive();

            for (int i = 0; i < images.Count; i++)
            {
                IsiImage img = images[i];
                if (!(img is ISimplePalette) && !(img is IEmissivity))
                {
                    // i is stepped back after a removal so the element that moved into slot i is
                    // checked as well. Example: from [A, B], removing A sets i to -1, and the next
                    // pass checks B at index 0.
                    images.Remove(img);
                    i--;
                }
            }

            if (images.Count > 0)
            {
                GlobalEditorForm editor = new GlobalEditorForm();
                using (editor)
                {
                    editor.Images = images;
               
                    editor.ShowDialog();
                }

                
            }
            else
            {
                MessageBox.Show(LanguageLookup.GetString("NO_OPEN_FILES_CAN_BE_EDITED"),
                                Application.ProductName);
            }
        }

        /// <summary>
        /// Reads the fixed-image and unit settings before the dialog and pushes them to open images
        /// only when the dialog changed them.
        /// </summary>
        private void EditPreferences() {
            Selmetra.Thermography.IRAccess.TemperatureUnit tempUnit = Settings.Default.TemperatureUnit;
            bool fixedImage = Settings.Default.FixedImage;
            PreferencesForm pref = new PreferencesForm();
            using (pref) {
                if (pref.ShowDialog() == DialogResult.OK) {
                    if (fixedImage != Settings.Default.FixedImage) {
                        this.SetFixedImageForAllImages(Settings.Default.FixedImage);
                    }
                    if (tempUnit != Settings.Default.TemperatureUnit) {
                        this.SetTemperatureUnitsForAllImages(Settings.Default.TemperatureUnit);
                    }
                }
            }
        }

        /// <summary>
        /// The switch copies the unit, defaulting to Celsius, and it is then applied to each
        /// reportable open image (IR, PIP or IR movie).
        /// </summary>
        private void SetTemperatureUnitsForAllImages(Selmetra.Thermography.IRAccess.TemperatureUnit newTempUnits)
        {

            Selmetra.Thermography.IRAccess.TemperatureUnit newUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
            switch (newTempUnits)
            {
                case Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius:
                    newUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
                    break;
                case Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit:
                    newUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit;
                    break;
                case Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin:
                    newUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin;
                    break;
            }

            List<IsiImage> images = GetOpenImagesForReporting(true);
            foreach (IsiImage image in images)
            {
                SetTemperatureUnitsForImage(image, newUnit);
            }

        }

        private void SetTemperatureUnitsForImage(IsiImage image, Selmetra.Thermography.IRAccess.TemperatureUnit tu)
        {
        }

        /// <summary>
        /// Sets IsFixedImage on each reportable open image that has a radiometric palette.
        /// </summary>
        private void SetFixedImageForAllImages(bool fixedImage)
        {

            List<IsiImage> images = GetOpenImagesForReporting(true);
            foreach (IsiImage image in images)
            {
                if (image is IRadiometricPalette)
                {
                    ((IRadiometricPalette)image).IsFixedImage = fixedImage;
                }
            }
        }

        /// <summary>
        /// Applies the zoom to every image viewer; choosing thumbnail also tiles the windows
        /// afterwards.
        /// </summary>
        private void ZoomAll(ImageViewerForm.ZoomMode mode) {
            foreach (System.Windows.Forms.Form frm in this.MdiChildren) {
                ImageViewerForm viewer = frm as ImageViewerForm;
                if (viewer != null) {
                    viewer.Zoom = mode;
                }
            }
            if (mode == ImageViewerForm.ZoomMode.ZoomThumbnail) {
                this.TileWindows();
            }
        }

        /// <summary>
        /// Write-only switch for the whole Report menu and the quick report button. Reports clear
        /// it while they run and set it again when they finish.
        /// </summary>
        private bool SetEnableReportMenuOptions
        {
            set
            {
                reportMenu.Enabled = value;
                _tbnQuickReport.Enabled = value;
            }
        }


        /// <summary>
        /// Open the Quick Report Settings dialog and save changes to the quick report template file
        /// </summary>
        private void EditQuickReportSettings()
        {
            EditQuickReportSettings_detail();
        }

        /// <summary>
        /// Runs the template conversion first when required, and returns that dialog's result if it
        /// is not OK. Otherwise it shows the quick report settings form and, on OK, stores the
        /// chosen template name. The returned result tells RunQuickReport whether the user
        /// confirmed a template.
        /// </summary>
        private DialogResult EditQuickReportSettings_detail()
        {
            // If the report configuration settings file is from an older version, convert it
            if (ReportTemplateConversionDialog.IsReportConversionRequired(Settings.Default.reportTemplateFolder))
            {
                DialogResult rtcDialogResult = DialogResult.OK;
                ReportTemplateConversionDialog convDialog = new ReportTemplateConversionDialog();
                using (convDialog)
                {
                    rtcDialogResult = convDialog.ShowDialog();
                }

                if (rtcDialogResult != DialogResult.OK)
                    return rtcDialogResult;
            }

            // Okay to proceed with edit
            DialogResult result = DialogResult.Cancel;

            QuickReportSettingsForm qcSettingsForm = new QuickReportSettingsForm(Settings.Default.ReportConfigManager, Settings.Default.ReportHistoryManager);
            qcSettingsForm.ReportTemplateFolder = Settings.Default.reportTemplateFolder;
            qcSettingsForm.ActiveTemplateName = Settings.Default.QuickReportTemplateName;
            using (qcSettingsForm)
            {
                result = qcSettingsForm.ShowDialog();
                if (DialogResult.OK == result)
                {
                    Settings.Default.QuickReportTemplateName = qcSettingsForm.ActiveTemplateName;

                }
            }

            return result;
        }


        /// <summary>
        /// Runs the Report Wizard
        /// </summary>
        private void RunReportWizard()
        {
            // If the report configuration settings file is from an older version, convert it
            if (ReportTemplateConversionDialog.IsReportConversionRequired(Settings.Default.reportTemplateFolder))
            {
                // The template conversion must finish with OK before the wizard runs; any other
                // result ends the command.
                DialogResult rtcDialogResult = DialogResult.OK;
                ReportTemplateConversionDialog convDialog = new ReportTemplateConversionDialog();
                using (convDialog)
                {
                    rtcDialogResult = convDialog.ShowDialog();
                }

                if (rtcDialogResult != DialogResult.OK) return;
            }

            // Report commands stay disabled while the wizard is open.
            this.SetEnableReportMenuOptions = false;

            using (Reporter localReporter = new Reporter())
            {
                // Check if a ReportConfig exists for the Wizard Report
                string wizardTemplate = Settings.Default.WizardTemplateName;
                // The Wizard config is created from the template's info when the saved template is
                // known, otherwise without it.
                IReportTemplateInfo wizardTemplateInfo = localReporter.GetReportTemplateInfo(wizardTemplate);
                if (wizardTemplateInfo != null)
                    Settings.Default.ReportConfigManager.CreateIfMissing(wizardReportConfigName, wizardTemplateInfo);
                else
                    Settings.Default.ReportConfigManager.CreateIfMissing(wizardReportConfigName);

                IReportConfig reportConfig = null;
                string reportTemplateFile = null;

                using (ReportWizard wizard = new ReportWizard())
                {
                    wizard.RenderingEngine = this.renderingEngine;
                    wizard.AvailableImages = GetOpenImagesSorted();
                    wizard.ReportHistoryManager = Settings.Default.ReportHistoryManager;
                    wizard.ReportConfig = (IReportConfig)Settings.Default.ReportConfigManager[wizardReportConfigName];
                    // The wizard config's temperature units are reset to the current preference on
                    // every run.
                    wizard.ReportConfig.TempUnits = Settings.Default.TemperatureUnit;
                    wizard.ActiveTemplateName = wizardTemplate;
                    wizard.ImageCache = ImageLoader.Cache;
                    wizard.DefaultTempUnit = Settings.Default.TemperatureUnit;

                    if (wizard.ShowDialog() == DialogResult.OK)
                    {
                        List<IsiImage> images = wizard.SelectedImages;
                        reportConfig = wizard.ReportConfig;
                        reportTemplateFile = wizard.ActiveTemplateName;
                    }

                    // Brings each process the wizard started to the front; an
                    // InvalidOperationException, such as one from a process that has already
                    // exited, is ignored.
                    try
                    {
                        foreach (Process proc in wizard.processesStarted)
                        {
                            if (proc != null)
                            {
                                SetForegroundWindow(proc.MainWindowHandle);
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {

                    }

                }

            }

            this.SetEnableReportMenuOptions = true;
        }


        /// <summary>
        /// Runs the Quick Report
        /// </summary>
        private void RunQuickReport()
        {

            // If the report configuration settings file is from an older version, convert it
            if (ReportTemplateConversionDialog.IsReportConversionRequired(Settings.Default.reportTemplateFolder))
            {
                // Same template conversion gate as the wizard: any result other than OK ends the
                // command.
                DialogResult rtcDialogResult = DialogResult.OK;
                ReportTemplateConversionDialog convDialog = new ReportTemplateConversionDialog();
                using (convDialog)
                {
                    rtcDialogResult = convDialog.ShowDialog();
                }

                if (rtcDialogResult != DialogResult.OK) return;
            }

            // Nothing happens when the reporter supports no templates.
            Reporter localReporter = new Reporter();
            List<ReportTemplateFileInfo> supportedReports = localReporter.SupportedReports();

            if (supportedReports.Count == 0) return;

            ReportConfigManager reportConfigManager = (ReportConfigManager)Settings.Default.ReportConfigManager;
            ReportHistoryManager reportHistoryManager = (ReportHistoryManager)Settings.Default.ReportHistoryManager;

            string reportTemplateFile = string.Empty;
            bool templateFound = false;
            // Finds the saved quick report template by display name to get its file.
            if (!String.IsNullOrEmpty(Settings.Default.QuickReportTemplateName))
            {
                foreach (ReportTemplateFileInfo info in supportedReports)
                {
                    if (info.DisplayName == Settings.Default.QuickReportTemplateName)
                    {
                        templateFound = true;
                        reportTemplateFile = info.Filename;
                        break;
                    }
                }
            }

            // When no template matches or its file is missing, the settings dialog opens.
            // Cancelling it ends the command; after OK, the lookup is repeated with the newly
            // chosen name.
            if ((supportedReports.Count == 0)
                || (reportTemplateFile.Length == 0)
                || (!templateFound)
                 || (!File.Exists(reportTemplateFile)))
            {
                DialogResult result = this.EditQuickReportSettings_detail();
                if (DialogResult.OK != result)
                {
                    return;
                }

                foreach (ReportTemplateFileInfo info in supportedReports)
                {
                    if (info.DisplayName == Settings.Default.QuickReportTemplateName)
                    {
                        templateFound = true;
                        reportTemplateFile = info.Filename;
                        break;
                    }
                }
            }

            // A report is built only when there is a template name and at least one reportable
            // image, taken in the current window sort order.
            if (!String.IsNullOrEmpty(Settings.Default.QuickReportTemplateName))
            {
                List<IsiImage> images = GetOpenImagesSorted();

                if (images.Count > 0)
                {
                    // Create a Docx Processor for the report generation
                    docxProcessor = new DocxProcessor();
                    // Each run uses a new processor with the designer's defaults, with the
                    // progress and completion handlers attached again.
                    docxProcessor.DefaultDistanceUnit = Selmetra.Thermography.IRAccess.MeasurementUnitSystem.Imperial;
                    docxProcessor.DefaultTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
                    docxProcessor.ErrorMessage = "";
                    docxProcessor.ParentLanguage = "";
                    docxProcessor.ReportSettings = null;
                    docxProcessor.WarningMessage = "";
                    docxProcessor.WorkerReportsProgress = true;
                    docxProcessor.WorkerSupportsCancellation = true;
                    docxProcessor.ProgressChanged += new ProgressChangedEventHandler(docxProcessor_ProgressChanged);
                    docxProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(docxProcessor_RunWorkerCompleted);

                    try
                    {
                        // The bar is shown before setup. If setup throws, the bar is hidden again
                        // and the exception is rethrown to Application_ThreadException.
                        progressBar.Value = 0;
                        progressBar.Visible = true;
                        docxProcessor.ErrorMessage = String.Empty;

                        // The output file is a temporary file name with its extension changed to
                        // .docx.
                        String outputPDFFileName = Path.ChangeExtension(Path.GetTempFileName(), ".docx");

                        docxProcessor.RenderingEngine = this.renderingEngine;
                        docxProcessor.TemplateFile = reportTemplateFile;
                        docxProcessor.ParentLanguage = Settings.Default.Language.UICulture.ToString();
                        docxProcessor.DefaultTempUnit = Settings.Default.TemperatureUnit;
                        docxProcessor.DefaultDistanceUnit = Settings.Default.MeasurementSystem;
                        docxProcessor.OutputFileName = outputPDFFileName;
                        // Create or reuse the ReportConfig for the Quick Report configuration
                        Settings.Default.ReportConfigManager.CreateIfMissing(Settings.Default.QuickReportTemplateName);
                        // The report settings are the config stored under the template's display
                        // name, created just before if it did not exist.
                        docxProcessor.ReportSettings = Settings.Default.ReportConfigManager[Settings.Default.QuickReportTemplateName] as IXMLReportSettings;
                        List<string> files = new List<string>();
                        foreach (IsiImage image in images)
                        {
                            files.Add(((IIsiImageFile)image).FileName);
                        }

                        // Images go to the processor as file names together with the shared image
                        // cache.
                        docxProcessor.IS2FileList = files;
                        docxProcessor.ImageCache = ImageLoader.Cache;
                        docxProcessor.SeverityInfoData = Settings.Default.SeverityInfo;
                    }

                    catch
                    {
                        progressBar.Visible = false;
                        progressBar.Value = 0;
                        throw;
                    }

                    // Report commands stay disabled until QuickReportCompleted enables them again.
                    // RunWorkerAsync returns at once, and the report is built on a worker thread.
                    this.SetEnableReportMenuOptions = false;
                    docxProcessor.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread when the worker ends. It optionally fills in table-of-contents
        /// page numbers by rendering a PDF, moves the DOCX into the export folder under a
        /// time-stamped name, and makes a PDF when requested. It then opens the results if
        /// launching is on, and offers a save dialog for each result not opened. While a save
        /// dialog is shown, its file is held open read-only. The finally block resets the bar,
        /// re-enables report commands and closes any streams still open.
        /// </summary>
        private void QuickReportCompleted(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            string pdfType =
                  Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("PDF") + " (*.pdf)|*.pdf";
            string wordType =
                  Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("DOCUMENT") + " (*.docx)|*.docx";

            // To insure that all FileStream objects are closed correctly if a
            // crash occurs. 
            Dictionary<string, FileStream> openFilestreams = new Dictionary<string, FileStream>();

            // From Progress Bar Percentage
            progressBar.Value = 25;
            try
            {
                // On cancel, the processor's error message is shown and no file is moved or
                // offered; the finally block still runs.
                if (e.Cancelled)
                {
                    if (docxProcessor.ErrorMessage != null)
                    {
                        MessageBox.Show(docxProcessor.ErrorMessage);
                    }

                    return;
                }


                // Create the PDF from the DOCX file if the Table of Contents
                // is Included
                bool pdfCreationOK;
                string pdfFile = Path.ChangeExtension(docxProcessor.OutputFileName, ".pdf");
                // Page numbers come from a first PDF rendering: the entries are located in that
                // PDF and written into a new DOCX that replaces the original, and the PDF is then
                // deleted.
                if (Settings.Default.ReportConfigManager[Settings.Default.QuickReportTemplateName].IncTableOfContents)
                {
                    pdfCreationOK = Tools.GeneratePdf(docxProcessor.OutputFileName, pdfFile);
                    if (pdfCreationOK && File.Exists(pdfFile))
                    {
                        Tools.GetPageNumber(pdfFile, docxProcessor.TocEntries);
                        DocxTagTranslator translator = new DocxTagTranslator();
                        String outputPDFFileName = Path.ChangeExtension(Path.GetTempFileName(), ".docx");
                        translator.InsertTOCPageNumbers(docxProcessor.OutputFileName, docxProcessor.TocEntries, outputPDFFileName);

                        progressBar.Value = 50;
                        try
                        {
                            // If the delete or the move fails, the DOCX stays as it was before the
                            // page numbers were added.
                            File.Delete(docxProcessor.OutputFileName);
                            File.Move(outputPDFFileName, docxProcessor.OutputFileName);
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (File.Exists(pdfFile)) File.Delete(pdfFile);
                        }
                        catch
                        {
                            // non essential cleanup operation
                        }

                    }

                }

                // move the output back to an app permanent file for the dialog compatibility
                String permanentName =
                    Settings.Default.ReportExportFolder + System.IO.Path.DirectorySeparatorChar +
                    LanguageLookup.GetString("DOCUMENT") + " " + DateTime.Now.ToString("yyMMddhhmmss") + ".docx";

                // The target is created and deleted first, then the output is copied there. Any
                // failure leaves OutputFileName pointing at the temporary file. The name is the
                // translated 'DOCUMENT' text, a space and a yyMMddhhmmss stamp.
                try
                {
                    using (FileStream fs = File.Create(permanentName))
                    {
                        fs.Close();
                        fs.Dispose();
                        File.Delete(permanentName);
                    }
                    File.Copy(docxProcessor.OutputFileName, permanentName);
                    File.Delete(docxProcessor.OutputFileName);
                    docxProcessor.OutputFileName = permanentName;
                }
                catch { }

                // Slot 0 holds the main result and slot 1 the optional PDF; empty strings mark
                // unused slots.
                string[] fileNames = new string[] { docxProcessor.OutputFileName, String.Empty };
                string[] fileTypes = new string[] { wordType, String.Empty };

                // If PDF output is requested, convert the report into PDF, keeping the
                // DOCX report available when both formats are wanted
                if (Settings.Default.ReportOutputFormat == ReportGenerationOutputFormats.PDF
                    || Settings.Default.ReportOutputFormat == ReportGenerationOutputFormats.BOTH)
                {
                    // The PDF is written next to the DOCX under the same name with a .pdf
                    // extension.
                    pdfFile = Path.ChangeExtension(docxProcessor.OutputFileName, ".pdf");
                    pdfCreationOK = Tools.GeneratePdf(docxProcessor.OutputFileName, pdfFile);

                    // The DOCX case cannot occur inside this if. With BOTH, the PDF becomes a
                    // second file; with PDF, it replaces the DOCX. If the PDF fails, only the DOCX
                    // remains.
                    switch (Settings.Default.ReportOutputFormat)
                    {
                        case ReportGenerationOutputFormats.DOCX:
                            break;
                        case ReportGenerationOutputFormats.BOTH:
                            if (pdfCreationOK)
                            {
                                fileNames[1] = pdfFile;
                                fileTypes[1] = pdfType;
                            }
                            break;
                        case ReportGenerationOutputFormats.PDF:
                            if (pdfCreationOK)
                            {
                                fileNames[0] = pdfFile;
                                fileTypes[0] = pdfType;
                                // The intermediate DOCX file is no longer needed.
                                try
                                {
                                    File.Delete(docxProcessor.OutputFileName);
                                }
                                catch { }
                            }
                            break;
                        default:
                            break;
                    }
                }

                progressBar.Value = 75;

                // To launch the report in the OS default PDF viewer or w-editor
                if (Settings.Default.LaunchReportOnCompletion)
                {
                    // Each existing, non-empty file is opened with its default program. Opened
                    // files and empty files are set to null, so they are not offered for saving
                    // below. Example: BOTH with launching on opens two files and shows no save
                    // dialog.
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        bool launched = false;
                        if (fileNames[i].Length > 0)
                        {
                            if (File.Exists(fileNames[i]) && new FileInfo(fileNames[i]).Length > 0)
                            {
                                try
                                {
                                    Process proc = Process.Start(fileNames[i]);
                                    launched = true;
                                    if (proc != null)
                                    {
                                        SetForegroundWindow(proc.MainWindowHandle);
                                    }
                                }
                                catch (Exception)
                                {
                                    launched = false;
                                }
                            }
                            else if (File.Exists(fileNames[i]) && new FileInfo(fileNames[i]).Length == 0)
                            {
                                //error ocurred date not saved by docx processor, close this file and skip it in the save process.
                                fileNames[i] = null;
                            }
                        }
                        if (launched)
                        {
                            fileNames[i] = null;
                        }
                    }
                }

                // Holds each remaining file open for reading while the save dialogs run; each
                // stream is closed right after its dialog, before the file is copied or deleted.
                foreach (string fileName in fileNames)
                {
                    if (!String.IsNullOrEmpty(fileName) && !openFilestreams.ContainsKey(fileName) && File.Exists(fileName))
                    {
                        try
                        {
                            FileStream stream = File.OpenRead(fileName);
                            openFilestreams.Add(fileName, stream);
                        }
                        catch
                        {
                            //fail silently
                        }
                    }

                }
                for (int i = 0; i < fileNames.Length; i++)
                {
                    // Each remaining file gets its own save dialog filtered to its type. OK copies
                    // the file to the chosen path and deletes the source; Cancel deletes the file.
                    if (!String.IsNullOrEmpty(fileNames[i]) && File.Exists(fileNames[i]) && fileNames[i].Length > 0)
                    {
                        DialogResult result = DialogResult.Cancel;
                        try
                        {
                            saveFileDialog.InitialDirectory = Settings.Default.ReportExportFolder;
                            saveFileDialog.Title = LanguageLookup.GetString("SAVE_REPORT");
                            saveFileDialog.FileName = string.Empty;
                            saveFileDialog.Filter = fileTypes[i];
                            result = saveFileDialog.ShowDialog(this);
                        }
                        finally
                        {
                            if (openFilestreams.ContainsKey(fileNames[i]))
                            {
                                try
                                {
                                    openFilestreams[fileNames[i]].Close();
                                    openFilestreams[fileNames[i]].Dispose();
                                    openFilestreams.Remove(fileNames[i]);
                                }
                                catch
                                {
                                    //fail silently if not open, nothing to close/dispose
                                }
                            }
                        }

                        if (result == DialogResult.OK)
                        {
                            // Choosing the file's own path leaves it in place. An existing file at
                            // a different target is deleted first, because File.Copy without the
                            // overwrite flag fails on an existing file.
                            if (fileNames[i].CompareTo(saveFileDialog.FileName) != 0 && !openFilestreams.ContainsKey(saveFileDialog.FileName))
                            {
                                if (File.Exists(saveFileDialog.FileName))
                                {
                                    try
                                    {
                                        File.Delete(saveFileDialog.FileName);
                                    }
                                    catch
                                    {
                                        //fail silently
                                    }
                                }
                                if (File.Exists(fileNames[i])) //sometimes the delete results in the OS taking a while to decide the file is gone...so double check
                                {
                                    File.Copy(fileNames[i], saveFileDialog.FileName);
                                    try
                                    {
                                        File.Delete(fileNames[i]);
                                    }
                                    catch
                                    {
                                        //fail silently
                                    }
                                }
                            }

                            string dir = Path.GetDirectoryName(saveFileDialog.FileName);
                            // The chosen folder becomes the next default export folder and is
                            // saved at once.
                            Settings.Default.ReportExportFolder = dir;
                            Settings.Default.Save();
                        }
                        else
                        {
                            try
                            {
                                File.Delete(fileNames[i]);
                            }
                            catch
                            {
                                //fail silently
                            }
                        }

                    }
                }
            }
            finally
            {
                // These resets run after success, cancel and failure alike.
                progressBar.Visible = false;
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
                this.SetEnableReportMenuOptions = true;

                //To guarantee that all open files are closed correctly.
                if (openFilestreams.Count > 0)
                {
                    foreach (KeyValuePair<string, FileStream> item in openFilestreams)
                    {
                        item.Value.Close();
                        item.Value.Dispose();
                    }
                }
            }

        }

        /// <summary>
        /// Shows the template conversion dialog on request; its result is not used.
        /// </summary>
        private void RunReportTemplateConversion()
        {
            ReportTemplateConversionDialog rtcDialog = new ReportTemplateConversionDialog();
            using (rtcDialog)
            {
                rtcDialog.ShowDialog();
            }


        }

        private void OpenSavedReport()
        {
        }

        /// <summary>
        /// Requests for arrangements other than cascade and tile are ignored.
        /// </summary>
        private void Workspace_WindowArrangementRequested(object sender, WindowArrangement desiredArrangement)
        {
            switch (desiredArrangement)
            {
                case WindowArrangement.Cascaded:
                    this.CascadeWindows();
                    break;
                case WindowArrangement.Tiled:
                    this.TileWindows();
                    break;
            }
        }

        /// <summary>
        /// Places windows in sort order from the top-left corner, each 32 pixels right of and below
        /// the previous one. It starts again at the origin when the next window would pass the
        /// bottom of the client area. Each window is activated in turn, so the last one ends up on
        /// top. Example: with a height of 600 and windows 300 tall, y runs 0, 32, ... 288, then 320
        /// + 300 &gt; 600 resets to 0.
        /// </summary>
        private void CascadeWindows()
        {
            Size size = this.ClientSize;

            Point location = new Point(0, 0);
            foreach (Form child in this.GetSortedChildForms())
            {
                if ((location.Y + child.Size.Height) > size.Height)
                {
                    location.X = 0;
                    location.Y = 0;
                }
                child.Location = new Point(location.X, location.Y);
                location.Y += 32;
                location.X += 32;
                child.Activate();
            }
        }

        /// <summary>
        /// Fills rows from left to right in sort order. A window that would pass the right edge
        /// starts a new row one pixel below the tallest window so far, and minimized windows do not
        /// advance x. Example: with a width of 800 and 300x200 windows, x runs 0, 301, then 602 +
        /// 300 &gt; 800 moves the third window to x 0, y 201.
        /// </summary>
        private void TileWindows()
        {
            Size size = this.ClientSize;

            Point location = new Point(0, 0);
            int rowHeight = 0;
            foreach (Form child in this.GetSortedChildForms())
            {
                if ((location.X + child.Size.Width) > size.Width)
                {
                    location.X = 0;
                    location.Y = rowHeight + 1;
                }
                child.Location = new Point(location.X, location.Y);
                if (child.WindowState != FormWindowState.Minimized)
                {
                    location.X = location.X + child.Size.Width + 1;
                }
                rowHeight = Math.Max(rowHeight, location.Y + child.Size.Height);
            }
        }


        private void ArrangeIcons() {
            this.LayoutMdi(System.Windows.Forms.MdiLayout.ArrangeIcons);
        }

        /// <summary>
        /// Returns windows sorted by image time or by window text, as the sort setting says, or in
        /// MdiChildren order for any other setting.
        /// </summary>
        private Form[] GetSortedChildForms()
        {
            switch (Settings.Default.ImageSortMode)
            {
                case ImageSortMode.ImageTime:
                    return this.GetTimeSortedChildForms();
                case ImageSortMode.FileName:
                    return this.GetAlphabeticalSortedChildForms();
                default:
                    return this.MdiChildren;
            }
        }

        /// <summary>
        /// Selection sort on a copy of the window list. Each pass picks the remaining viewer with
        /// the earliest image time and clears its slot. Windows without an image time are appended
        /// at the end in their original order. For equal times the lower index goes first, because
        /// only a strictly earlier time replaces the pick.
        /// </summary>
        private Form[] GetTimeSortedChildForms()
        {
            int formCount = this.MdiChildren.Length;
            Form[] result = new Form[formCount];
            Form[] sorter = (Form[])this.MdiChildren.Clone();
            bool allSorted = false;
            int position = 0;
            while (!allSorted)
            {
                // find the time of the oldest remaining photo
                DateTime smallestTime = DateTime.MinValue;
                int newestIndex = -1;
                for (int i = 0; i < formCount; i++)
                {
                    Form child = sorter[i];
                    if (child != null)
                    {
                        ImageViewerForm viewer = child as ImageViewerForm;
                        if (viewer != null)
                        {
                            IImageInfo info = viewer.IsiImage as IImageInfo;
                            if (info != null)
                            {
                                DateTime creationTime = info.ImageTime;
                                if (newestIndex == -1 || creationTime < smallestTime)
                                {
                                    smallestTime = creationTime;
                                    newestIndex = i;
                                }
                            }
                        }
                    }
                }
                if (newestIndex == -1)
                {
                    allSorted = true;
                }
                else
                {
                    // Add the form to the result
                    result[position++] = sorter[newestIndex];
                    sorter[newestIndex] = null;
                }
            }
            for (int i = 0; i < formCount; i++)
            {
                // add in any stragglers
                if (sorter[i] != null)
                {
                    result[position++] = sorter[i];
                    sorter[i] = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Selection sort by window text using StrCmpLogicalW, which compares digit runs as
        /// numbers, so 'IR2' comes before 'IR10'. If that call throws, for example where shlwapi is
        /// absent, that comparison falls back to culture-sensitive String.Compare, which puts
        /// 'IR10' before 'IR2'. A pick with empty text is replaced by whichever window follows it.
        /// </summary>
        private Form[] GetAlphabeticalSortedChildForms()
        {
            int formCount = this.MdiChildren.Length;
            Form[] result = new Form[formCount];
            Form[] sorter = (Form[])this.MdiChildren.Clone();
            int position = 0;
            string lastString;
            int lastIndex;
            do
            {
                lastString = null;
                lastIndex = -1;
                for (int i = 0; i < formCount; i++)
                {
                    Form child = sorter[i];
                    if (child != null)
                    {
                        string curString = child.Text;
                        if (string.IsNullOrEmpty(lastString))
                        {
                            lastString = curString;
                            lastIndex = i;
                        }
                        else
                        {
                            try
                            {
                                if (StrCmpLogicalW(lastString, curString) > 0)
                                {
                                    lastString = curString;
                                    lastIndex = i;
                                }
                            }
                            catch
                            {
                                if (String.Compare(curString, lastString) < 0)
                                {
                                    lastString = curString;
                                    lastIndex = i;
                                }
                            }
                        }
                    }
                }
                if (lastIndex != -1)
                {
                    result[position++] = sorter[lastIndex];
                    sorter[lastIndex] = null;
                }

            } while (lastIndex != -1);

            return result;

        }

        /// <summary>
        /// Closes windows one at a time from the front of the list, marking the workspace dirty
        /// first and using the shared save answer for image viewers. A Cancel answer stops the
        /// loop, sets e.Cancel and leaves the remaining windows open. After the loop, even when
        /// cancelled, the image cache is cleared, the flags are reset and the menus updated.
        /// </summary>
        private void CloseAllImages(CancelEventArgs e, IDebuggingLogger log) {
            this.Workspace.Dirty = true;
            closingAllForms = true;
            int attemptCount = 0;
            // MdiChildren is read again on each pass, so once the first window closes, the next
            // one moves to index 0.
            while (this.MdiChildren.Length != 0)
            {
                if (this.MdiChildren[0] is ImageViewerForm)
                {
                    ImageViewerForm viewer = MdiChildren[0] as ImageViewerForm;

                    // A synthetic UserClosing event is passed to the prompt; its Cancel flag is
                    // never read here, only saveAllResult is.
                    FormClosingEventArgs closingEvent = new FormClosingEventArgs(CloseReason.UserClosing, false);
                    PromptToSaveOneChildOfMany(viewer, closingEvent, log);

                    if (saveAllResult != SaveAllFilesForm.SaveAllResult.Cancel)
                    {
                        // The image is detached and its file unloaded from the loader before the
                        // viewer is disposed and closed.
                        IIsiImageFile file = viewer.IsiImage as IIsiImageFile;
                        viewer.IsiImage = null;
                        if (file != null)
                        {
                            ImageLoader.UnloadImage(file.FileName);
                        }
                        viewer.Dispose();
                        viewer.Close();
                    }

                    if (saveAllResult == SaveAllFilesForm.SaveAllResult.Cancel)
                    {
                        e.Cancel = true;
                        if (attemptCount > 0)
                        {
                            GC.Collect(0);
                        }
                        break;
                    }
                    attemptCount++;
                }
                else if (this.MdiChildren[0] is VideoPlayer)
                {
                    // Video players are not asked about saving; each closes unless an earlier
                    // answer was Cancel.
                    if (saveAllResult != SaveAllFilesForm.SaveAllResult.Cancel)
                    {
                        VideoPlayer viewer = MdiChildren[0] as VideoPlayer;
                        IIsiImageFile file = viewer.IsiImage as IIsiImageFile;
                        viewer.IsiImage = null;
                        if (file != null)
                        {
                            ImageLoader.UnloadImage(file.FileName);
                        }
                        viewer.Dispose();
                        viewer.Close();
                    }

                    if (saveAllResult == SaveAllFilesForm.SaveAllResult.Cancel)
                    {
                        e.Cancel = true;
                        if (attemptCount > 0)
                        {
                            GC.Collect(0);
                        }
                        break;
                    }
                    attemptCount++;
                }
                else
                {
                    System.Windows.Forms.Form frm = MdiChildren[0];
                    if (frm != null)
                    {
                        try
                        {
                            frm.Close();
                        }
                        catch
                        {
                            // Some form do not close when called, e.g. SplashScreen
                        }
                        frm = null;
                    }
                }
            }

            // Cleared even when closing was cancelled, so the images of windows still open are
            // removed from the cache as well.
            ImageLoader.Cache.Clear();
            GC.Collect();

            closingAllForms = false;
            saveAllResult = SaveAllFilesForm.SaveAllResult.Prompt;
            UpdateMenuOptionsForAllOpenImages();
        }

        private void ShowHelpContents() {
            PDFHelp.ShowHelp(this, Settings.Default.HelpFileName, 2);
        }

        private void ShowHelpIndex() {
            PDFHelp.ShowHelpIndex(this, Settings.Default.HelpFileName);
        }

        /// <summary>
        /// Search opens the same help contents view as the Contents item.
        /// </summary>
        private void ShowHelpSearch() {
            this.ShowHelpContents();
        }

        private void ShowTechSupport() {
        }

        private void ShowHelpAbout() {
            AboutForm about = new AboutForm();
            using (about) {
                about.ShowDialog();
            }
        }

        private void VisitWebsite() {
            System.Diagnostics.Process.Start(Settings.Default.CompanyWebsite);
        }

        private void RegisterProduct() {
            System.Diagnostics.Process.Start(Settings.Default.ProductRegistrationWebsite);
        }

        /// <summary>
        /// With forReporting false, returns the image of every image viewer; with true, only IR,
        /// PIP and IR movie images.
        /// </summary>
        private List<IsiImage> GetOpenImagesForReporting(bool forReporting)
        {
            List<IsiImage> images = new List<IsiImage>();
            foreach (System.Windows.Forms.Form frm in this.MdiChildren)
            {
                if (frm is ImageViewerForm)
                {
                    ImageViewerForm viewer = frm as ImageViewerForm;
                    IsiImage image = viewer.IsiImage;

                    bool use = true;
                    if (forReporting && (!this.CanUseInReporting(image)))
                    {
                        use = false;
                    }

                    if (use)
                    {
                        images.Add(viewer.IsiImage);
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// Returns only the exportable images that are not streaming images.
        /// </summary>
        private List<IsiImage> GetOpenImagesForExporting()
        {
            List<IsiImage> images = new List<IsiImage>();
            foreach (System.Windows.Forms.Form frm in this.MdiChildren)
            {
                if (frm is ImageViewerForm)
                {
                    ImageViewerForm viewer = frm as ImageViewerForm;
                    IsiImage image = viewer.IsiImage;

                    bool use = true;
                    if ((!image.Exportable) || image.ImageType == ImageTypes.Streaming)
                    {
                        use = false;
                    }

                    if (use)
                    {
                        images.Add(viewer.IsiImage);
                    }
                }
            }
            return images;
        }

        private List<IsiImage> GetOpenImages()
        {
            List<IsiImage> images = new List<IsiImage>();
            foreach (System.Windows.Forms.Form frm in this.MdiChildren)
            {
                if (frm is ImageViewerForm)
                {
                    ImageViewerForm viewer = frm as ImageViewerForm;
                    IsiImage image = viewer.IsiImage;
                    images.Add(viewer.IsiImage);
                }
            }

            return images;
        }


        /// <summary>
        /// Reportable images in window sort order; the wizard and quick report use this so report
        /// order follows the sort setting.
        /// </summary>
        private List<IsiImage> GetOpenImagesSorted()
        {
            List<IsiImage> images = new List<IsiImage>();
            foreach (System.Windows.Forms.Form frm in this.GetSortedChildForms())
            {
                if (frm is ImageViewerForm)
                {
                    ImageViewerForm viewer = frm as ImageViewerForm;
                    IsiImage image = viewer.IsiImage;

                    if (this.CanUseInReporting(image))
                    {
                        images.Add(viewer.IsiImage);
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// Puts the active viewer's image first when it is IR or PIP, then adds the other IR and
        /// PIP images in window order; returns an empty list when no window is active.
        /// </summary>
        private List<IsiImage> GetOpenImagesForEditingStartingWithActive()
        {
            List<IsiImage> images = new List<IsiImage>();
            if (ActiveMdiChild != null)
            {
                List<IsiImage> activeAndInactiveImages = GetOpenImages();
                ImageViewerForm activeMdiChild = ActiveMdiChild as ImageViewerForm;
                if (activeMdiChild != null)
                {
                    IsiImage activeImage = activeMdiChild.IsiImage;
                    if (CanUseInEditing(activeImage))
                    {
                        images.Add(activeImage);
                        activeAndInactiveImages.Remove(activeImage);
                    }
                }
                foreach (IsiImage image in activeAndInactiveImages)
                {
                    if (CanUseInReporting(image) && CanUseInEditing(image))
                    {
                        images.Add(image);
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// IR, PIP and IR movie images count for reporting; CanUseInEditing leaves out movies.
        /// </summary>
        private bool CanUseInReporting(IsiImage image)
        {
            bool use = false;

            switch (image.ImageType)
            {
                case ImageTypes.IRImage:
                case ImageTypes.PIP:
                case ImageTypes.IRMovie:
                    use = true;
                    break;
            }
            return use;
        }

        private bool CanUseInEditing(IsiImage image)
        {
            bool use = false;

            switch (image.ImageType)
            {
                case ImageTypes.IRImage:
                case ImageTypes.PIP:
                    use = true;
                    break;
            }
            return use;
        }

        /// <summary>
        /// Builds the title from the application title, the separator, and either the workspace
        /// file name without its folder or the translated 'unnamed' text in angle brackets.
        /// Example: for a workspace file C:\jobs\site.xml the title ends with ' - site.xml'.
        /// </summary>
        private void SetAppTitle()
        {
            string title = Settings.Default.AppTitle;
            title += appTitleSeparator;

            if (string.IsNullOrEmpty(Workspace.FileName))
            {
                title += "<" + LanguageLookup.GetString("FILENAME_UNNAMED") + ">";
            }
            else
            {
                string fileTitle = Path.GetFileName(Workspace.FileName);
                title += fileTitle;
            }
            this.Text = title;
        }

        /// <summary>
        /// Recomputes menu states from all image viewers. Report items need any reportable image,
        /// and Export All needs any exportable, non-streaming image. Edit All Images needs an
        /// editable image and an IR or PIP image, which need not be the same one.
        /// </summary>
        private void UpdateMenuOptionsForAllOpenImages()
        {
            bool reportable = false;
            bool exportable = false;
            bool editable = false;
            bool editableImageType = false;
            foreach (System.Windows.Forms.Form frm in this.MdiChildren)
            {
                if (frm is ImageViewerForm)
                {
                    ImageViewerForm viewer = frm as ImageViewerForm;
                    if (viewer.IsiImage != null)
                    {
                        if (viewer.IsiImage.Reportable)
                        {
                            reportable = true;
                        }
                        if ((viewer.IsiImage.Exportable) && (viewer.IsiImage.ImageType != ImageTypes.Streaming))
                        {
                            exportable = true;
                        }
                        if (viewer.IsiImage.Editable)
                        {
                            editable = true;
                        }
                        if (viewer.IsiImage.ImageType == ImageTypes.IRImage || viewer.IsiImage.ImageType == ImageTypes.PIP)
                        {
                            editableImageType = true;
                        }
                    }
                }
            }
            this.reportWizardMenuItem.Enabled = reportable;
            this.reportQuickMenuItem.Enabled = reportable;
            this.reportQuickReportSettingsMenuItem.Enabled = reportable;
            this.fileExportAllMenuItem.Enabled = exportable;
            this.editAllImagesMenuItem.Enabled = editable && editableImageType;
        }

        /// <summary>
        /// Under Mono the menu shown with an image window open is a copy (merged with that window's menu,
        /// made once per window) that later changes of these items do not reach: it takes their states as it opens.
        /// </summary>
        private void menuWithImageCommands_Popup(object sender, EventArgs e)
        {
            // Items are matched by text because the merged copy holds different MenuItem objects
            // than these fields.
            MenuItem[] imageCommands = { reportWizardMenuItem, reportQuickMenuItem, reportQuickReportSettingsMenuItem, fileExportAllMenuItem, editAllImagesMenuItem };
            foreach (MenuItem item in ((MenuItem)sender).MenuItems)
                foreach (MenuItem own in imageCommands)
                    if (item.Text == own.Text)
                        item.Enabled = own.Enabled;
        }

        /// <summary>
        /// OpenFilesFromCommandLine - Open any files on the command line in separate MDI forms
        /// </summary>


        public bool OpenFilesFromCommandLine(string[] commandLineArguments, Selmetra.Thermography.IRAccess.IDebuggingLogger log)
        {
            // Every argument after the first is treated as a file name. Returns true when there is
            // at least one, even if none of them opens.
            bool hascommandLine = commandLineArguments.Length > 1;

            //Parse the commandline, open known images files; 1st.arg is our exe path
            if (hascommandLine)
            {
                string exePath = commandLineArguments[0];
                List<string> fileNamesParam = new List<string>(commandLineArguments);
                fileNamesParam.Remove(exePath);

                this.OpenImages(fileNamesParam.ToArray(), log);
            }

            return hascommandLine;
        }

        /// <summary>
        /// Calls the handler and shows each image it returns in its own viewer at 100% zoom; a null
        /// list does nothing.
        /// </summary>
        private void DownloadImages(Selmetra.Thermography.SmartView.Components.DownloadHandler handler)
        {
            if (handler != null)
            {
                List<IsiImage> list = handler();
                if (list != null)
                {
                    this.Refresh();
                    foreach (IsiImage image in list)
                    {
                        ImageViewerForm imageViewerForm = NewImageViewerForm();
                        imageViewerForm.IsiImage = image;
                        imageViewerForm.MdiParent = this;
                        imageViewerForm.Show();
                        imageViewerForm.Zoom = ImageViewerForm.ZoomMode.Zoom100;
                        imageViewerForm.Refresh(); // Bug fix for the image not drawing until after a new image is opened.
                    }
                }
            }
        }

        /// <summary>
        /// Pastes the clipboard annotations into every image viewer, passing false for sameReport.
        /// </summary>
        private void PasteAll_Click(object sender, System.EventArgs e)
        {
            //copy from open forms
            bool sameReport = false;
            for (int i = 0; i < MdiChildren.Length; i++)
            {
                if (MdiChildren[i] is ImageViewerForm)
                    ((ImageViewerForm)MdiChildren[i]).PasteAll(sameReport);
            }
        }

        /// <summary>
        /// Enables or disables the Edit menu entry at position 1, depending on whether the
        /// clipboard holds 'TreeHandle' data.
        /// </summary>
        private void editMenu_Popup(object sender, System.EventArgs e)
        {
            IDataObject data = new DataObject();
            if (Clipboard.GetDataObject().GetDataPresent("TreeHandle"))
            {
                mainMenu.MenuItems[1].MenuItems[1].Enabled = true;
            }
            else
            {
                mainMenu.MenuItems[1].MenuItems[1].Enabled = false;
            }
        }

        /// <summary>
        /// Dropped files are opened as images. Any other drop is passed to every image viewer's
        /// drag-drop handler with newSrc set to false.
        /// </summary>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            // get file names in string array formatted 
            // every element contains one filename
            string[] fileNames = (String[])e.Data.GetData(DataFormats.FileDrop);


            // count number of filenames to be dropped
            if (fileNames != null && fileNames.Length > 0)
                this.OpenImages(fileNames, MainFormActivityLog);
            else
            {
                // new move branch
                bool newSrc = false;
                for (int i = 0; i < MdiChildren.Length; i++)
                {
                    if (MdiChildren[i] is ImageViewerForm)
                    {
                        ((ImageViewerForm)MdiChildren[i]).imageCtrl_DragDrop2(newSrc, sender, e);
                    }
                }
                // end move branch                   
            }
        }

        /// <summary>
        /// DragEnter and DragOver use the same rule, so the effect stays the same throughout the
        /// drag.
        /// </summary>
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = GetDragDropEffect(e);
        }

        /// <summary>
        /// Always tells the drag to continue.
        /// </summary>
        private void MainForm_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Continue;
        }

        private void MainForm_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = GetDragDropEffect(e);
        }

        /// <summary>
        /// For 'TreeHandle' data, prefers Copy and falls back to Move; key-state bit 4 (Shift)
        /// forces Move when Move is allowed. For 'FileName' data, uses Link if it is offered, else
        /// Copy. Any other data gives None. If an exception occurs, file data falls back to Link.
        /// Example: with Copy and Move allowed and Shift held, the effect is Move.
        /// </summary>
        private DragDropEffects GetDragDropEffect(DragEventArgs e)
        {
            DragDropEffects effect = DragDropEffects.None;

            try
            {
                if (e.Data.GetDataPresent("TreeHandle"))
                {
                    //Is it also allowed to move it
                    bool moveAllowed = (e.AllowedEffect & DragDropEffects.Move) != 0;

                    if ((e.AllowedEffect & DragDropEffects.Copy) != 0)
                    {
                        effect = DragDropEffects.Copy;
                    }
                    else if (moveAllowed)
                    {
                        effect = DragDropEffects.Move;
                    }

                    //Check special key combinations to override effect.
                    if ((e.KeyState & 4) != 0 && moveAllowed)
                    {
                        effect = DragDropEffects.Move;
                    }
                }
                else if (e.Data.GetDataPresent("FileName"))
                {
                    // A drop source that offers no link (X11's drag and drop offers copy only) gets a copy.
                    effect = (e.AllowedEffect & DragDropEffects.Link) != 0 ? DragDropEffects.Link : DragDropEffects.Copy;
                }
            }
            catch
            {
                if (e.Data.GetDataPresent("FileName"))
                {
                    effect = DragDropEffects.Link;
                }
            }
            return effect;
        }

        /// <summary>
        /// Enables Save All, Export All and Close All when any image viewer or video player is
        /// open, and disables them otherwise. Each time the menu opens, this replaces the Export
        /// All state set by UpdateMenuOptionsForAllOpenImages.
        /// </summary>
        private void fileMenu_Popup(object sender, EventArgs e)
        {
            int childCount = 0;

            foreach (Form f in this.MdiChildren)
            {

                if (f is ImageViewerForm)
                {
                    childCount++;
                }
                if (f is VideoPlayer)
                {
                    childCount++;
                }
            }
            if (childCount == 0)
            {
                this.mainMenu.MenuItems["fileMenu"].MenuItems["fileSaveAllMenuItem"].Enabled = false;
                this.mainMenu.MenuItems["fileMenu"].MenuItems["fileExportAllMenuItem"].Enabled = false;
                this.mainMenu.MenuItems["fileMenu"].MenuItems["fileCloseAllMenuItem"].Enabled = false;

            }
            else
            {
                this.mainMenu.MenuItems["fileMenu"].MenuItems["fileSaveAllMenuItem"].Enabled = true;
                this.mainMenu.MenuItems["fileMenu"].MenuItems["fileExportAllMenuItem"].Enabled = true;
                this.mainMenu.MenuItems["fileMenu"].MenuItems["fileCloseAllMenuItem"].Enabled = true;
            }
        }

        /// <summary>
        /// Flag shared by the update window's events and the camera firmware handlers.
        /// </summary>
        public bool SmartViewUpdateReady
        {
            get { return _smartViewUpdateReady; }
            set { _smartViewUpdateReady = value; }
        }

        /// <summary>
        /// While an application update is pending, blocks the camera's firmware update and shows
        /// the notice once. Otherwise it lets the camera show its own firmware dialog.
        /// </summary>
        private void FirmwareUpdateFound(object sender, EventArgs e)
        {
            ICameraConnection camera = sender as ICameraConnection;
            if (SmartViewUpdateReady)
            {
                if (camera != null)
                {
                    camera.PreventFirmwareUpdates = true;
                }
                if (!_updateSmartViewFirstDialogShown)
                {
                    string title = LanguageLookup.GetString("CAMERA_FIRMWARE");
                    MessageBox.Show(LanguageLookup.GetString("MESSAGE_A_FIRMWARE_UPDATE_IS_AVAILABLE_UPDATE_SMARTVIEW_FIRST"),
                        title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    _updateSmartViewFirstDialogShown = true;
                }
            }
            else
            {
                if (camera != null) camera.ShowFirmwareUpdateDialog();
            }
        }

        private void CameraDisconnectionHandler(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A newly connected camera is blocked from firmware updates while an application update is
        /// pending; otherwise it is asked to check for one.
        /// </summary>
        private void CameraConnectedHandler(object sender, EventArgs e)
        {
            ICameraConnection camera = sender as ICameraConnection;
            if (SmartViewUpdateReady)
            {
                if (camera != null)
                {
                    camera.PreventFirmwareUpdates = true;
                }
            }
            else
            {
                if (camera != null) camera.CheckForFirmwareUpdates();
            }
        }


        /// <summary>
        /// Clears the pending flag and shows a modeless update window. The window's events set the
        /// flag again, and its closing decides between a restart and a new camera firmware check.
        /// showFeedBack is true for the menu command and false at startup. Exceptions are
        /// swallowed.
        /// </summary>
        private void CheckForUpdates(bool showFeedBack)
        {
            try
            {
                SmartViewUpdateReady = false;
                updateForm = new WebUpdateForm(showFeedBack);
                updateForm.FormClosed += new FormClosedEventHandler(updateForm_FormClosed);
                updateForm.UpdateAvailable += new EventHandler(updateForm_UpdateAvailable);
                updateForm.UpdateDownloadStarting += new EventHandler(updateForm_UpdateDownloadStarting);
                updateForm.UpdateDownloadCompleted += new EventHandler(updateForm_UpdateDownloadCompleted);
                updateForm.Show();
            }
            catch
            {
                //fail silently if deployment/GetErrorMode() does not exists this code is not deployed/clickonce as such
            }
        }

        /// <summary>
        /// Once the window is visible, starts the firmware manager of each camera plug-in, skipping
        /// the same named plug-in as MainForm_Load, and checks for updates if that setting is on.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // bring focus back to this window. This is needed with 64-bit OS
            SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);

            foreach (IImageLoaderPlugIn plugIn in ImageLoader.Plugins)
            {
                if (!(plugIn.Name == "FlexCam plugin")) // BUILD 19 FIRMWARE UPDATE so FlexCam not loaded
                {
                    if (plugIn is ICameraConnection)
                    {
                        ((ICameraConnection)plugIn).StartFirmwareManager();
                    }
                }
            }

            if (Settings.Default.CheckForUpdatesOnStartup)
            {
                this.CheckForUpdates(false);
            }
        }

        private void _mniHelpCheckForUpdates_Click(object sender, EventArgs e)
        {
            this.CheckForUpdates(true);
        }

        /// <summary>
        /// Copies the download result and installer path into the static fields that Main reads. A
        /// restart request unloads the camera plug-ins and closes the main form, after which Main
        /// starts the installer. Otherwise cameras check their firmware again using the current
        /// pending flag.
        /// </summary>
        private void updateForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                updateDownloaded = updateForm.UpdatesDownloaded;
                bool restartSmartView = updateForm.RestartSmartView;
                updateFilePath = updateForm.UpdateFilepath;
                updateForm.FormClosed -= new FormClosedEventHandler(updateForm_FormClosed);
                updateForm = null;
                if (restartSmartView)
                {
                    this.UnloadPlugins();
                    this.Close();
                    return;
                }
                else
                {
                    this.CheckPluginsForUpdates();
                }
            }
            catch
            {
                //fail silently
            }
        }

        /// <summary>
        /// Removing the handler before adding it avoids a second subscription alongside the one
        /// added in LoadFirmwarePlugIns.
        /// </summary>
        private void CheckPluginsForUpdates()
        {
            foreach (IImageLoaderPlugIn plugIn in ImageLoader.Plugins)
            {
                ICameraConnection camera = plugIn as ICameraConnection;
                if (camera != null)
                {
                    camera.FirmwareUpdateFound -= new EventHandler(FirmwareUpdateFound);
                    camera.FirmwareUpdateFound += new EventHandler(FirmwareUpdateFound);
                    camera.PreventFirmwareUpdates = SmartViewUpdateReady;
                    camera.CheckForFirmwareUpdates();
                }
            }
        }

        /// <summary>
        /// This handler and the next two each set the pending flag and then unsubscribe themselves,
        /// so each acts at most once per update window.
        /// </summary>
        private void updateForm_UpdateAvailable(object sender, EventArgs e)
        {
            try
            {
                SmartViewUpdateReady = true;
                updateForm.UpdateAvailable -= new EventHandler(updateForm_UpdateAvailable);
            }
            catch
            {
                //Fail silently
            }
        }

        private void updateForm_UpdateDownloadStarting(object sender, EventArgs e)
        {
            try
            {
                SmartViewUpdateReady = true;
                updateForm.UpdateDownloadStarting -= new EventHandler(updateForm_UpdateDownloadStarting);
            }
            catch
            {
                //Fail silently
            }
        }

        private void updateForm_UpdateDownloadCompleted(object sender, EventArgs e)
        {
            try
            {
                SmartViewUpdateReady = true;
                updateForm.UpdateDownloadCompleted -= new EventHandler(updateForm_UpdateDownloadCompleted);
            }
            catch
            {
                //Fail silently
            }
        }

        /// <summary>
        /// Windows NT major version, or 0 on other platforms; installUpdate requests elevation when
        /// it is above 5.
        /// </summary>
        static int OSMajorVersion
        {
            get
            {
                OperatingSystem osInfo = Environment.OSVersion;
                if (osInfo.Platform == PlatformID.Win32NT)
                    return osInfo.Version.Major;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Created on first use with the Transport area and the application-error level; the same
        /// logger is passed to the open and save calls in this form.
        /// </summary>
        public DebuggingLogger MainFormActivityLog
        {
            get
            {
                if (_mainFormActivityLog == null)
                {
                    _mainFormActivityLog = new DebuggingLogger();
                    _mainFormActivityLog.LoggingArea = DebugLogArea.Transport;
                    _mainFormActivityLog.LoggingLevel = DebugLogLevels.AppErrors;
                }
                return _mainFormActivityLog;
            }
            set
            {
                _mainFormActivityLog = value;
            }
        }

        /// <summary>
        /// Starts the downloaded installer according to its extension. .exe runs directly, with the
        /// 'runas' verb when the OS major version is above 5. .msi and .msp go to msiexec with /i
        /// or /p and the quoted path. Other extensions, an empty path or any exception do nothing,
        /// and extensions are matched case-sensitively.
        /// </summary>
        private static void installUpdate()
        {
            try
            {
                if (updateFilePath.Length > 0)
                {
                    string ext = System.IO.Path.GetExtension(updateFilePath);
                    string args = string.Empty;
                    switch (ext)
                    {
                        default: break;
                        case ".exe":
                            ProcessStartInfo psInfo = new ProcessStartInfo(updateFilePath);
                            if (OSMajorVersion > 5)
                            {
                                psInfo.UseShellExecute = true;
                                psInfo.Verb = "runas";
                            }
                            Process process = Process.Start(psInfo);
                            // Waits until the installer's UI is idle, then polls every 100 ms
                            // while it is running but not responding.
                            process.WaitForInputIdle(-1);

                            while (!process.HasExited && !process.Responding)
                            {
                                Thread.Sleep(100);
                            }

                            if (!process.HasExited)
                            {
                                try
                                {
                                    IntPtr mwHandle = process.MainWindowHandle;
                                    if (mwHandle != IntPtr.Zero)
                                    {
                                        // -1 as the insert-after handle makes the installer window
                                        // topmost. Flag 0x0001 keeps its size and 0x0040 shows it,
                                        // so the x and y of 0 move it to the screen's top-left.
                                        SetWindowPos(mwHandle, -1, 0, 0, 0, 0, 0x0001 | 0x0040);
                                    }
                                }
                                catch { }
                            }
                            break;
                        case ".msi":
                            args = "/i \"" + updateFilePath + "\"";
                            Process.Start("msiexec", args);
                            break;
                        case ".msp":
                            args = "/p \"" + updateFilePath + "\"";
                            Process.Start("msiexec", args);
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the feedback address with the shell when one is configured; failures are ignored.
        /// </summary>
        private void OpenFeedBackWebPage()
        {
            string URL = WebUtils.FeedBackURL;
            if (!string.IsNullOrEmpty(URL))
            {
                try
                {
                    Process.Start(URL);
                }
                catch { }//Fail silent
            }
        }

        /// <summary>
        /// Win32 window positioning, used by installUpdate to raise the installer window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowPos(
            IntPtr hWnd,           // window handle
            int hWndInsertAfter,   // placement-order handle
            int x,                 // horizontal position
            int Y,                 // vertical position
            int cx,                // width
            int cy,                // height
            int wFlags);           // window positioning flags

        /// <summary>
        /// Brings a window to the front after loading, after the wizard, and when reports are
        /// launched.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Windows' logical string comparison, used to sort windows by title with digit runs
        /// compared as numbers.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(String strA, String strB);

        #endregion


        #region initialization
        /// <summary>
        /// Container for designer components such as the main menu and image list; Dispose releases
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem fileMenu;
        private System.Windows.Forms.MenuItem fileSearchMenuItem;
        private System.Windows.Forms.MenuItem fileOpenMenuItem;
        private System.Windows.Forms.MenuItem fileSaveAllMenuItem;
        private System.Windows.Forms.MenuItem fileMenuSeparator2;
        private System.Windows.Forms.MenuItem fileNewWorkspaceMenuItem;
        private System.Windows.Forms.MenuItem fileOpenWorkspaceMenuItem;
        private System.Windows.Forms.MenuItem fileSaveWorkspaceMenuItem;
        private System.Windows.Forms.MenuItem fileSaveWorkspaceAsMenuItem;
        private System.Windows.Forms.MenuItem fileMenuSeparator3;
        private System.Windows.Forms.MenuItem fileExitMenuItem;
        private System.Windows.Forms.MenuItem editMenu;
        private System.Windows.Forms.MenuItem editAllImagesMenuItem;
        private System.Windows.Forms.MenuItem editMenuSeparator2;
        private System.Windows.Forms.MenuItem editPreferencesMenuItem;
        private System.Windows.Forms.MenuItem viewMenu;
        private System.Windows.Forms.MenuItem viewZoom;
        private System.Windows.Forms.MenuItem reportMenu;
        private System.Windows.Forms.MenuItem reportWizardMenuItem;
        private System.Windows.Forms.MenuItem reportQuickMenuItem;
        private System.Windows.Forms.MenuItem toolsMenu;
        private System.Windows.Forms.MenuItem windowMenu;
        private System.Windows.Forms.MenuItem windowCascadeMenuItem;
        private System.Windows.Forms.MenuItem windowTileMenuItem;
        private System.Windows.Forms.MenuItem windowArrangeIconsMenuItem;
        private System.Windows.Forms.MenuItem windowCloseAllMenuItem;
        private System.Windows.Forms.MenuItem helpMenu;
        private System.Windows.Forms.MenuItem helpContentsMenuItem;
        private System.Windows.Forms.MenuItem helpIndexMenuItem;
        private System.Windows.Forms.MenuItem helpSearchMenuItem;
        private System.Windows.Forms.MenuItem helpMenuSeparator1;
        private System.Windows.Forms.MenuItem helpCheckForUpdatesMenuItem;
        private System.Windows.Forms.MenuItem helpTechnicalSupportMenuItem;
        private System.Windows.Forms.MenuItem helpRegisterMenuItem;
        private System.Windows.Forms.MenuItem helpMenuSeparator2;
        private System.Windows.Forms.MenuItem helpAboutMenuItem;
        private System.Windows.Forms.ToolBar mainToolBar;
        private System.Windows.Forms.ToolBarButton _tbnOpenImages;
        private System.Windows.Forms.ToolBarButton _tbnSaveImage;
        private System.Windows.Forms.ToolBarButton _tbnSaveAllImages;
        private System.Windows.Forms.ToolBarButton _tbnEditImage;
        private System.Windows.Forms.ToolBarButton _tbnQuickReport;
        private System.Windows.Forms.ToolBarButton _tbnSearchImages;
        private System.Windows.Forms.ImageList mainToolBarImages;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.MenuItem reportMenuSeparator;
        private System.Windows.Forms.MenuItem reportQuickReportSettingsMenuItem;
        private System.Windows.Forms.MenuItem viewZoomAllImages;
        private System.Windows.Forms.MenuItem viewZoomAllManualMenuItem;
        private System.Windows.Forms.MenuItem viewZoomAllThumbnailMenuItem;
        private System.Windows.Forms.MenuItem viewZoomAll25MenuItem;
        private System.Windows.Forms.MenuItem viewZoomAll50MenuItem;
        private System.Windows.Forms.MenuItem viewZoomAll100MenuItem;
        private System.Windows.Forms.MenuItem viewZoomAll200MenuItem;
        private System.Windows.Forms.MenuItem viewZoomAll400MenuItem;
        private System.Windows.Forms.MenuItem fileExportAllMenuItem;
        private System.Windows.Forms.MenuItem fileDownloadMenuItem;
        private System.Windows.Forms.MenuItem fileMenuSeparator1;
        private System.Windows.Forms.MenuItem editPasteAnnotationsToAllImages;
        private System.Windows.Forms.MenuItem editMenuSeparator1;
        private System.Windows.Forms.MenuItem fileMenuSeparator4;
        /// <summary>
        /// Designer-created processor; RunQuickReport replaces it with a new one on each run.
        /// </summary>
        private Selmetra.Thermography.SmartView.Reporting.Docx.DocxProcessor docxProcessor;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.MenuItem helpLeaveFeedbackMenuItem;
        private System.Windows.Forms.MenuItem reportConvertReportTemplateMenuItem;
        private System.Windows.Forms.MenuItem fileCloseAllMenuItem;
        private System.Windows.Forms.MenuItem fileImportIRBFilesMenuItem;
        private System.Windows.Forms.MenuItem fileMassExportCSVFile;
        private System.Windows.Forms.MenuItem fileMenuSeparator5;

        /// <summary>
        /// Builds the menus, toolbar, dialogs, status bar and progress bar, and wires their events.
        /// The texts here are English defaults that UpdateTranslations replaces. MergeOrder values
        /// set where these items go when an image window's menu is merged into this one.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.fileMenu = new System.Windows.Forms.MenuItem();
            this.fileSearchMenuItem = new System.Windows.Forms.MenuItem();
            this.fileOpenMenuItem = new System.Windows.Forms.MenuItem();
            this.fileSaveAllMenuItem = new System.Windows.Forms.MenuItem();
            this.fileCloseAllMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMenuSeparator1 = new System.Windows.Forms.MenuItem();
            this.fileExportAllMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMenuSeparator4 = new System.Windows.Forms.MenuItem();
            this.fileDownloadMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMenuSeparator5 = new System.Windows.Forms.MenuItem();
            this.fileImportIRBFilesMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMassExportCSVFile = new System.Windows.Forms.MenuItem();
            this.fileMenuSeparator2 = new System.Windows.Forms.MenuItem();
            this.fileNewWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
            this.fileOpenWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
            this.fileSaveWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
            this.fileSaveWorkspaceAsMenuItem = new System.Windows.Forms.MenuItem();
            this.fileMenuSeparator3 = new System.Windows.Forms.MenuItem();
            this.fileExitMenuItem = new System.Windows.Forms.MenuItem();
            this.editMenu = new System.Windows.Forms.MenuItem();
            this.editAllImagesMenuItem = new System.Windows.Forms.MenuItem();
            this.editMenuSeparator1 = new System.Windows.Forms.MenuItem();
            this.editPasteAnnotationsToAllImages = new System.Windows.Forms.MenuItem();
            this.editMenuSeparator2 = new System.Windows.Forms.MenuItem();
            this.editPreferencesMenuItem = new System.Windows.Forms.MenuItem();
            this.viewMenu = new System.Windows.Forms.MenuItem();
            this.viewZoom = new System.Windows.Forms.MenuItem();
            this.viewZoomAllImages = new System.Windows.Forms.MenuItem();
            this.viewZoomAllManualMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomAllThumbnailMenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomAll25MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomAll50MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomAll100MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomAll200MenuItem = new System.Windows.Forms.MenuItem();
            this.viewZoomAll400MenuItem = new System.Windows.Forms.MenuItem();
            this.reportMenu = new System.Windows.Forms.MenuItem();
            this.reportQuickReportSettingsMenuItem = new System.Windows.Forms.MenuItem();
            this.reportQuickMenuItem = new System.Windows.Forms.MenuItem();
            this.reportWizardMenuItem = new System.Windows.Forms.MenuItem();
            this.reportConvertReportTemplateMenuItem = new System.Windows.Forms.MenuItem();
            this.toolsMenu = new System.Windows.Forms.MenuItem();
            this.windowMenu = new System.Windows.Forms.MenuItem();
            this.windowCascadeMenuItem = new System.Windows.Forms.MenuItem();
            this.windowTileMenuItem = new System.Windows.Forms.MenuItem();
            this.windowArrangeIconsMenuItem = new System.Windows.Forms.MenuItem();
            this.windowCloseAllMenuItem = new System.Windows.Forms.MenuItem();
            this.helpMenu = new System.Windows.Forms.MenuItem();
            this.helpContentsMenuItem = new System.Windows.Forms.MenuItem();
            this.helpIndexMenuItem = new System.Windows.Forms.MenuItem();
            this.helpSearchMenuItem = new System.Windows.Forms.MenuItem();
            this.helpMenuSeparator1 = new System.Windows.Forms.MenuItem();
            this.helpCheckForUpdatesMenuItem = new System.Windows.Forms.MenuItem();
            this.helpLeaveFeedbackMenuItem = new System.Windows.Forms.MenuItem();
            this.helpTechnicalSupportMenuItem = new System.Windows.Forms.MenuItem();
            this.helpRegisterMenuItem = new System.Windows.Forms.MenuItem();
            this.helpMenuSeparator2 = new System.Windows.Forms.MenuItem();
            this.helpAboutMenuItem = new System.Windows.Forms.MenuItem();
            this.reportMenuSeparator = new System.Windows.Forms.MenuItem();
            this.mainToolBar = new System.Windows.Forms.ToolBar();
            this._tbnOpenImages = new System.Windows.Forms.ToolBarButton();
            this._tbnSaveImage = new System.Windows.Forms.ToolBarButton();
            this._tbnSaveAllImages = new System.Windows.Forms.ToolBarButton();
            this._tbnEditImage = new System.Windows.Forms.ToolBarButton();
            this._tbnQuickReport = new System.Windows.Forms.ToolBarButton();
            this._tbnSearchImages = new System.Windows.Forms.ToolBarButton();
            this.mainToolBarImages = new System.Windows.Forms.ImageList(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.docxProcessor = new Selmetra.Thermography.SmartView.Reporting.Docx.DocxProcessor();
            this.SuspendLayout();

            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenu,
            this.editMenu,
            this.viewMenu,
            this.reportMenu,
            this.toolsMenu,
            this.windowMenu,
            this.helpMenu});
            // 
            // fileMenu
            // 
            this.fileMenu.Index = 0;
            this.fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileSearchMenuItem,
            this.fileOpenMenuItem,
            this.fileSaveAllMenuItem,
            this.fileCloseAllMenuItem,
            this.fileMenuSeparator1,
            this.fileExportAllMenuItem,
            this.fileMenuSeparator4,
            this.fileDownloadMenuItem,
            this.fileMenuSeparator5,
            this.fileImportIRBFilesMenuItem,
            this.fileMassExportCSVFile,
            this.fileMenuSeparator2,
            this.fileNewWorkspaceMenuItem,
            this.fileOpenWorkspaceMenuItem,
            this.fileSaveWorkspaceMenuItem,
            this.fileSaveWorkspaceAsMenuItem,
            this.fileMenuSeparator3,
            this.fileExitMenuItem});
            this.fileMenu.MergeOrder = 100;
            this.fileMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileMenu.Tag = "File";
            this.fileMenu.Text = "&File";
            this.fileMenu.Click += new System.EventHandler(this.fileMenu_Popup);
            this.fileMenu.Popup += new System.EventHandler(this.fileMenu_Popup);
            this.fileMenu.Popup += new System.EventHandler(this.menuWithImageCommands_Popup);
            // 
            // fileSearchMenuItem
            // 
            this.fileSearchMenuItem.Index = 0;
            this.fileSearchMenuItem.MergeOrder = 110;
            this.fileSearchMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileSearchMenuItem.Text = "Searc&h...";
            this.fileSearchMenuItem.Visible = false;
            this.fileSearchMenuItem.Click += new System.EventHandler(this._mniFileSearch_Click);
            // 
            // fileOpenMenuItem
            // 
            this.fileOpenMenuItem.Index = 1;
            this.fileOpenMenuItem.MergeOrder = 120;
            this.fileOpenMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileOpenMenuItem.Text = "&Open...";
            this.fileOpenMenuItem.Click += new System.EventHandler(this._mniFileOpen_Click);
            // 
            // fileSaveAllMenuItem
            // 
            this.fileSaveAllMenuItem.Index = 2;
            this.fileSaveAllMenuItem.MergeOrder = 130;
            this.fileSaveAllMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileSaveAllMenuItem.Text = "Save A&ll ";
            this.fileSaveAllMenuItem.Click += new System.EventHandler(this._mniFileSaveAll_Click);
            // 
            // fileCloseAllMenuItem
            // 
            this.fileCloseAllMenuItem.Index = 3;
            this.fileCloseAllMenuItem.MergeOrder = 140;
            this.fileCloseAllMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileCloseAllMenuItem.Text = "&Close All";
            this.fileCloseAllMenuItem.Click += new System.EventHandler(this.windowCloseAll_Click);
            // 
            // fileMenuSeparator1
            // 
            this.fileMenuSeparator1.Index = 4;
            this.fileMenuSeparator1.MergeOrder = 141;
            this.fileMenuSeparator1.Text = "-";
            this.fileMenuSeparator1.Visible = false;
            // 
            // fileExportAllMenuItem
            // 
            this.fileExportAllMenuItem.Index = 5;
            this.fileExportAllMenuItem.MergeOrder = 150;
            this.fileExportAllMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileExportAllMenuItem.Text = "&Export All...";
            this.fileExportAllMenuItem.Click += new System.EventHandler(this._mniFileExportAll_Click);
            // 
            // fileMenuSeparator4
            // 
            this.fileMenuSeparator4.Index = 6;
            this.fileMenuSeparator4.MergeOrder = 309;
            this.fileMenuSeparator4.Text = "-";
            this.fileMenuSeparator4.Visible = false;
            // 
            // fileDownloadMenuItem
            // 
            this.fileDownloadMenuItem.Index = 7;
            this.fileDownloadMenuItem.MergeOrder = 310;
            this.fileDownloadMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileDownloadMenuItem.Text = "&Download";
            this.fileDownloadMenuItem.Visible = false;
            // 
            // fileMenuSeparator5
            // 
            this.fileMenuSeparator5.Index = 8;
            this.fileMenuSeparator5.MergeOrder = 311;
            this.fileMenuSeparator5.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileMenuSeparator5.Text = "-";
            // 
            // fileImportIRBFilesMenuItem
            // 
            this.fileImportIRBFilesMenuItem.Index = 9;
            this.fileImportIRBFilesMenuItem.MergeOrder = 312;
            this.fileImportIRBFilesMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileImportIRBFilesMenuItem.Text = "Import IRB File(s)...";
            this.fileImportIRBFilesMenuItem.Click += new System.EventHandler(this._mniFileImportIRBFilesMenuItem_Click);
            // 
            // fileMassExportCSVFile
            // 
            this.fileMassExportCSVFile.Index = 10;
            this.fileMassExportCSVFile.MergeOrder = 313;
            this.fileMassExportCSVFile.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileMassExportCSVFile.Text = "Mass Export IS2 File(s) to CSV...";
            this.fileMassExportCSVFile.Click += new System.EventHandler(this._mniFileMassExportIS2ToCSVFilesMenuItem_Click);
            // 
            // fileMenuSeparator2
            // 
            this.fileMenuSeparator2.Index = 11;
            this.fileMenuSeparator2.MergeOrder = 500;
            this.fileMenuSeparator2.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileMenuSeparator2.Text = "-";
            // 
            // fileNewWorkspaceMenuItem
            // 
            this.fileNewWorkspaceMenuItem.Index = 12;
            this.fileNewWorkspaceMenuItem.MergeOrder = 510;
            this.fileNewWorkspaceMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileNewWorkspaceMenuItem.Text = "&New Workspace";
            this.fileNewWorkspaceMenuItem.Click += new System.EventHandler(this._mniFileNewWorkspace_Click);
            // 
            // fileOpenWorkspaceMenuItem
            // 
            this.fileOpenWorkspaceMenuItem.Index = 13;
            this.fileOpenWorkspaceMenuItem.MergeOrder = 520;
            this.fileOpenWorkspaceMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileOpenWorkspaceMenuItem.Text = "Open &Workspace...";
            this.fileOpenWorkspaceMenuItem.Click += new System.EventHandler(this._mniFileOpenWorkspace_Click);
            // 
            // fileSaveWorkspaceMenuItem
            // 
            this.fileSaveWorkspaceMenuItem.Index = 14;
            this.fileSaveWorkspaceMenuItem.MergeOrder = 530;
            this.fileSaveWorkspaceMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileSaveWorkspaceMenuItem.Text = "Sa&ve Workspace";
            this.fileSaveWorkspaceMenuItem.Click += new System.EventHandler(this._mniFileSaveWorkspace_Click);
            // 
            // fileSaveWorkspaceAsMenuItem
            // 
            this.fileSaveWorkspaceAsMenuItem.Index = 15;
            this.fileSaveWorkspaceAsMenuItem.MergeOrder = 540;
            this.fileSaveWorkspaceAsMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileSaveWorkspaceAsMenuItem.Text = "Save Wor&kspace As...";
            this.fileSaveWorkspaceAsMenuItem.Click += new System.EventHandler(this._mniFileSaveWorkspaceAs_Click);
            // 
            // fileMenuSeparator3
            // 
            this.fileMenuSeparator3.Index = 16;
            this.fileMenuSeparator3.MergeOrder = 900;
            this.fileMenuSeparator3.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileMenuSeparator3.Text = "-";
            // 
            // fileExitMenuItem
            // 
            this.fileExitMenuItem.Index = 17;
            this.fileExitMenuItem.MergeOrder = 910;
            this.fileExitMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.fileExitMenuItem.Text = "E&xit";
            this.fileExitMenuItem.Click += new System.EventHandler(this._mniFileExit_Click);
            // 
            // editMenu
            // 
            this.editMenu.Index = 1;
            this.editMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.editAllImagesMenuItem,
            this.editMenuSeparator1,
            this.editPasteAnnotationsToAllImages,
            this.editMenuSeparator2,
            this.editPreferencesMenuItem});
            this.editMenu.MergeOrder = 200;
            this.editMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editMenu.Text = "&Edit";
            this.editMenu.Popup += new System.EventHandler(this.OnEditMenuPopup);
            this.editMenu.Popup += new System.EventHandler(this.menuWithImageCommands_Popup);
            // 
            // editAllImagesMenuItem
            // 
            this.editAllImagesMenuItem.Index = 0;
            this.editAllImagesMenuItem.MergeOrder = 110;
            this.editAllImagesMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editAllImagesMenuItem.Text = "&All Images...";
            this.editAllImagesMenuItem.Click += new System.EventHandler(this._mniEditAllImages_Click);
            // 
            // editMenuSeparator1
            // 
            this.editMenuSeparator1.Index = 1;
            this.editMenuSeparator1.MergeOrder = 200;
            this.editMenuSeparator1.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editMenuSeparator1.Text = "-";
            // 
            // editPasteAnnotationsToAllImages
            // 
            this.editPasteAnnotationsToAllImages.Index = 2;
            this.editPasteAnnotationsToAllImages.MergeOrder = 210;
            this.editPasteAnnotationsToAllImages.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editPasteAnnotationsToAllImages.Text = "Paste annotations to all images";
            this.editPasteAnnotationsToAllImages.Click += new System.EventHandler(this.PasteAll_Click);
            // 
            // editMenuSeparator2
            // 
            this.editMenuSeparator2.Index = 3;
            this.editMenuSeparator2.MergeOrder = 300;
            this.editMenuSeparator2.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editMenuSeparator2.Text = "-";
            // 
            // editPreferencesMenuItem
            // 
            this.editPreferencesMenuItem.Index = 4;
            this.editPreferencesMenuItem.MergeOrder = 310;
            this.editPreferencesMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.editPreferencesMenuItem.Text = "&Preferences...";
            this.editPreferencesMenuItem.Click += new System.EventHandler(this._mniEditPreferences_Click);
            // 
            // viewMenu
            // 
            this.viewMenu.Index = 2;
            this.viewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewZoom});
            this.viewMenu.MergeOrder = 300;
            this.viewMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewMenu.Text = "&View";
            // 
            // viewZoom
            // 
            this.viewZoom.Index = 0;
            this.viewZoom.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewZoomAllImages});
            this.viewZoom.MergeOrder = 150;
            this.viewZoom.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoom.Text = "&Zoom";
            // 
            // viewZoomAllImages
            // 
            this.viewZoomAllImages.Index = 0;
            this.viewZoomAllImages.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewZoomAllManualMenuItem,
            this.viewZoomAllThumbnailMenuItem,
            this.viewZoomAll25MenuItem,
            this.viewZoomAll50MenuItem,
            this.viewZoomAll100MenuItem,
            this.viewZoomAll200MenuItem,
            this.viewZoomAll400MenuItem});
            this.viewZoomAllImages.MergeOrder = 110;
            this.viewZoomAllImages.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAllImages.Text = "All Images";
            // 
            // viewZoomAllManualMenuItem
            // 
            this.viewZoomAllManualMenuItem.Index = 0;
            this.viewZoomAllManualMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAllManualMenuItem.RadioCheck = true;
            this.viewZoomAllManualMenuItem.Text = "&Manual";
            this.viewZoomAllManualMenuItem.Click += new System.EventHandler(this._mniViewZoomAllManual_Click);
            // 
            // viewZoomAllThumbnailMenuItem
            // 
            this.viewZoomAllThumbnailMenuItem.Index = 1;
            this.viewZoomAllThumbnailMenuItem.MergeOrder = 10;
            this.viewZoomAllThumbnailMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAllThumbnailMenuItem.RadioCheck = true;
            this.viewZoomAllThumbnailMenuItem.Text = "&Thumbnail";
            this.viewZoomAllThumbnailMenuItem.Click += new System.EventHandler(this._mniViewZoomAllThumbnail_Click);
            // 
            // viewZoomAll25MenuItem
            // 
            this.viewZoomAll25MenuItem.Index = 2;
            this.viewZoomAll25MenuItem.MergeOrder = 25;
            this.viewZoomAll25MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAll25MenuItem.RadioCheck = true;
            this.viewZoomAll25MenuItem.Text = "&25%";
            this.viewZoomAll25MenuItem.Click += new System.EventHandler(this._mniViewZoomAll25_Click);
            // 
            // viewZoomAll50MenuItem
            // 
            this.viewZoomAll50MenuItem.Index = 3;
            this.viewZoomAll50MenuItem.MergeOrder = 50;
            this.viewZoomAll50MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAll50MenuItem.RadioCheck = true;
            this.viewZoomAll50MenuItem.Text = "&50%";
            this.viewZoomAll50MenuItem.Click += new System.EventHandler(this._mniViewZoomAll50_Click);
            // 
            // viewZoomAll100MenuItem
            // 
            this.viewZoomAll100MenuItem.Index = 4;
            this.viewZoomAll100MenuItem.MergeOrder = 100;
            this.viewZoomAll100MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAll100MenuItem.RadioCheck = true;
            this.viewZoomAll100MenuItem.Text = "&100%";
            this.viewZoomAll100MenuItem.Click += new System.EventHandler(this._mniViewZoomAll100_Click);
            // 
            // viewZoomAll200MenuItem
            // 
            this.viewZoomAll200MenuItem.Index = 5;
            this.viewZoomAll200MenuItem.MergeOrder = 200;
            this.viewZoomAll200MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAll200MenuItem.RadioCheck = true;
            this.viewZoomAll200MenuItem.Text = "&200%";
            this.viewZoomAll200MenuItem.Click += new System.EventHandler(this._mniViewZoomAll200_Click);
            // 
            // viewZoomAll400MenuItem
            // 
            this.viewZoomAll400MenuItem.Index = 6;
            this.viewZoomAll400MenuItem.MergeOrder = 400;
            this.viewZoomAll400MenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.viewZoomAll400MenuItem.RadioCheck = true;
            this.viewZoomAll400MenuItem.Text = "&400%";
            this.viewZoomAll400MenuItem.Click += new System.EventHandler(this._mniViewZoomAll400_Click);
            // 
            // reportMenu
            // 
            this.reportMenu.Index = 3;
            this.reportMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.reportQuickReportSettingsMenuItem,
            this.reportQuickMenuItem,
            this.reportWizardMenuItem,
            this.reportConvertReportTemplateMenuItem});
            this.reportMenu.MergeOrder = 400;
            this.reportMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.reportMenu.Text = "&Report";
            this.reportMenu.Popup += new System.EventHandler(this.menuWithImageCommands_Popup);
            // 
            // reportQuickReportSettingsMenuItem
            // 
            this.reportQuickReportSettingsMenuItem.Index = 0;
            this.reportQuickReportSettingsMenuItem.MergeOrder = 110;
            this.reportQuickReportSettingsMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.reportQuickReportSettingsMenuItem.Text = "Quick Report &Settings...";
            this.reportQuickReportSettingsMenuItem.Click += new System.EventHandler(this.reportQuickReportSettingsMenuItem_Click);
            // 
            // reportQuickMenuItem
            // 
            this.reportQuickMenuItem.Index = 1;
            this.reportQuickMenuItem.MergeOrder = 120;
            this.reportQuickMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.reportQuickMenuItem.Text = "&Quick Report";
            this.reportQuickMenuItem.Click += new System.EventHandler(this.reportQuickMenuItem_Click);
            // 
            // reportWizardMenuItem
            // 
            this.reportWizardMenuItem.Index = 2;
            this.reportWizardMenuItem.MergeOrder = 140;
            this.reportWizardMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.reportWizardMenuItem.Text = "&Wizard...";
            this.reportWizardMenuItem.Click += new System.EventHandler(this.reportWizardMenuItem_Click);
            // 
            // reportConvertReportTemplateMenuItem
            // 
            this.reportConvertReportTemplateMenuItem.Index = 3;
            this.reportConvertReportTemplateMenuItem.MergeOrder = 150;
            this.reportConvertReportTemplateMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.reportConvertReportTemplateMenuItem.Text = "&Convert Report Template Files...";
            this.reportConvertReportTemplateMenuItem.Click += new System.EventHandler(this.reportConvertReportTemplateMenuItem_Click);

            // 
            // toolsMenu
            // 
            this.toolsMenu.Index = 4;
            this.toolsMenu.MergeOrder = 500;
            this.toolsMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.toolsMenu.Text = "&Tools";
            this.toolsMenu.Visible = false;
            // 
            // windowMenu
            // 
            this.windowMenu.Index = 5;
            this.windowMenu.MdiList = true;
            this.windowMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.windowCascadeMenuItem,
            this.windowTileMenuItem,
            this.windowArrangeIconsMenuItem,
            this.windowCloseAllMenuItem});
            this.windowMenu.MergeOrder = 900;
            this.windowMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.windowMenu.Text = "&Window";
            // 
            // windowCascadeMenuItem
            // 
            this.windowCascadeMenuItem.Index = 0;
            this.windowCascadeMenuItem.MergeOrder = 110;
            this.windowCascadeMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.windowCascadeMenuItem.Text = "&Cascade";
            this.windowCascadeMenuItem.Click += new System.EventHandler(this.windowCascade_Click);
            // 
            // windowTileMenuItem
            // 
            this.windowTileMenuItem.Index = 1;
            this.windowTileMenuItem.MergeOrder = 130;
            this.windowTileMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.windowTileMenuItem.Text = "&Tile";
            this.windowTileMenuItem.Click += new System.EventHandler(this.windowTileMenuItem_Click);
            // 
            // windowArrangeIconsMenuItem
            // 
            this.windowArrangeIconsMenuItem.Index = 2;
            this.windowArrangeIconsMenuItem.MergeOrder = 140;
            this.windowArrangeIconsMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.windowArrangeIconsMenuItem.Text = "&Arrange Icons";
            this.windowArrangeIconsMenuItem.Click += new System.EventHandler(this.windowArrange_Click);
            // 
            // windowCloseAllMenuItem
            // 
            this.windowCloseAllMenuItem.Index = 3;
            this.windowCloseAllMenuItem.MergeOrder = 150;
            this.windowCloseAllMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.windowCloseAllMenuItem.Text = "Close A&ll";
            this.windowCloseAllMenuItem.Click += new System.EventHandler(this.windowCloseAll_Click);
            // 
            // helpMenu
            // 
            this.helpMenu.Index = 6;
            this.helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.helpContentsMenuItem,
            this.helpIndexMenuItem,
            this.helpSearchMenuItem,
            this.helpMenuSeparator1,
            this.helpCheckForUpdatesMenuItem,
            this.helpLeaveFeedbackMenuItem,
            this.helpTechnicalSupportMenuItem,
            this.helpRegisterMenuItem,
            this.helpMenuSeparator2,
            this.helpAboutMenuItem});
            this.helpMenu.MergeOrder = 1000;
            this.helpMenu.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpMenu.Text = "&Help";
            // 
            // helpContentsMenuItem
            // 
            this.helpContentsMenuItem.Index = 0;
            this.helpContentsMenuItem.MergeOrder = 110;
            this.helpContentsMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpContentsMenuItem.Text = "&Contents...";
            this.helpContentsMenuItem.Click += new System.EventHandler(this._mniHelpContents_Click);
            // 
            // helpIndexMenuItem
            // 
            this.helpIndexMenuItem.Index = 1;
            this.helpIndexMenuItem.MergeOrder = 120;
            this.helpIndexMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpIndexMenuItem.Text = "&Index...";
            this.helpIndexMenuItem.Click += new System.EventHandler(this._mniHelpIndex_Click);
            // 
            // helpSearchMenuItem
            // 
            this.helpSearchMenuItem.Index = 2;
            this.helpSearchMenuItem.MergeOrder = 130;
            this.helpSearchMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpSearchMenuItem.Text = "&Search...";
            this.helpSearchMenuItem.Click += new System.EventHandler(this._mniHelpSearch_Click);
            // 
            // helpMenuSeparator1
            // 
            this.helpMenuSeparator1.Index = 3;
            this.helpMenuSeparator1.MergeOrder = 200;
            this.helpMenuSeparator1.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpMenuSeparator1.Text = "-";
            // 
            // helpCheckForUpdatesMenuItem
            // 
            this.helpCheckForUpdatesMenuItem.Index = 4;
            this.helpCheckForUpdatesMenuItem.MergeOrder = 210;
            this.helpCheckForUpdatesMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpCheckForUpdatesMenuItem.Text = "Check For &Updates";
            this.helpCheckForUpdatesMenuItem.Click += new System.EventHandler(this._mniHelpCheckForUpdates_Click);
            // 
            // helpLeaveFeedbackMenuItem
            // 
            this.helpLeaveFeedbackMenuItem.Index = 5;
            this.helpLeaveFeedbackMenuItem.MergeOrder = 220;
            this.helpLeaveFeedbackMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpLeaveFeedbackMenuItem.Text = "&Leave feedback on website";
            this.helpLeaveFeedbackMenuItem.Click += new System.EventHandler(this.helpLeaveFeedbackMenuItem_Click);
            // 
            // helpTechnicalSupportMenuItem
            // 
            this.helpTechnicalSupportMenuItem.Index = 6;
            this.helpTechnicalSupportMenuItem.MergeOrder = 230;
            this.helpTechnicalSupportMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpTechnicalSupportMenuItem.Text = "&Technical Support...";
            this.helpTechnicalSupportMenuItem.Visible = false;
            this.helpTechnicalSupportMenuItem.Click += new System.EventHandler(this._mniHelpTechSupport_Click);
            // 
            // helpRegisterMenuItem
            // 
            this.helpRegisterMenuItem.Index = 7;
            this.helpRegisterMenuItem.MergeOrder = 240;
            this.helpRegisterMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpRegisterMenuItem.Text = "&Register Thermal Imager...";
            this.helpRegisterMenuItem.Click += new System.EventHandler(this._mniHelpRegister_Click);
            // 
            // helpMenuSeparator2
            // 
            this.helpMenuSeparator2.Index = 8;
            this.helpMenuSeparator2.MergeOrder = 300;
            this.helpMenuSeparator2.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpMenuSeparator2.Text = "-";
            // 
            // helpAboutMenuItem
            // 
            this.helpAboutMenuItem.Index = 9;
            this.helpAboutMenuItem.MergeOrder = 310;
            this.helpAboutMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.helpAboutMenuItem.Text = "[About app] - Do not translate";
            this.helpAboutMenuItem.Click += new System.EventHandler(this._mniHelpAbout_Click);
            // 
            // reportMenuSeparator
            // 
            this.reportMenuSeparator.Index = -1;
            this.reportMenuSeparator.MergeOrder = 200;
            this.reportMenuSeparator.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
            this.reportMenuSeparator.Text = "-";
            // 
            // mainToolBar
            // 
            this.mainToolBar.AutoSize = false;
            this.mainToolBar.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.mainToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this._tbnOpenImages,
            this._tbnSaveImage,
            this._tbnSaveAllImages,
            this._tbnEditImage,
            this._tbnQuickReport,
            this._tbnSearchImages});
            this.mainToolBar.ButtonSize = new System.Drawing.Size(16, 16);
            this.mainToolBar.Divider = false;
            this.mainToolBar.DropDownArrows = true;
            this.mainToolBar.ImageList = this.mainToolBarImages;
            this.mainToolBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mainToolBar.Location = new System.Drawing.Point(0, 0);
            this.mainToolBar.Name = "mainToolBar";
            this.mainToolBar.ShowToolTips = true;
            this.mainToolBar.Size = new System.Drawing.Size(792, 28);
            this.mainToolBar.TabIndex = 0;
            this.mainToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this._tlbFile_ButtonClick);
            // 
            // _tbnOpenImages
            // 
            this._tbnOpenImages.ImageIndex = 0;
            this._tbnOpenImages.Name = "_tbnOpenImages";
            this._tbnOpenImages.ToolTipText = "Open image file";
            // 
            // _tbnSaveImage
            // 
            this._tbnSaveImage.ImageIndex = 1;
            this._tbnSaveImage.Name = "_tbnSaveImage";
            this._tbnSaveImage.ToolTipText = "Save active image";
            // 
            // _tbnSaveAllImages
            // 
            this._tbnSaveAllImages.ImageIndex = 2;
            this._tbnSaveAllImages.Name = "_tbnSaveAllImages";
            this._tbnSaveAllImages.ToolTipText = "Save all images";
            // 
            // _tbnEditImage
            // 
            this._tbnEditImage.ImageIndex = 3;
            this._tbnEditImage.Name = "_tbnEditImage";
            this._tbnEditImage.ToolTipText = "Edit active image";
            // 
            // _tbnQuickReport
            // 
            this._tbnQuickReport.ImageIndex = 4;
            this._tbnQuickReport.Name = "_tbnQuickReport";
            this._tbnQuickReport.ToolTipText = "Quick report on all images";
            // 
            // _tbnSearchImages
            // 
            this._tbnSearchImages.ImageIndex = 5;
            this._tbnSearchImages.Name = "_tbnSearchImages";
            this._tbnSearchImages.ToolTipText = "Search for image files";
            this._tbnSearchImages.Visible = false;
            // 
            // mainToolBarImages
            // 
            this.mainToolBarImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mainToolBarImages.ImageStream")));
            this.mainToolBarImages.TransparentColor = System.Drawing.SystemColors.Control;
            this.mainToolBarImages.Images.SetKeyName(0, "tbImgKey_0");
            this.mainToolBarImages.Images.SetKeyName(1, "tbImgKey_1");
            this.mainToolBarImages.Images.SetKeyName(2, "tbImgKey_2");
            this.mainToolBarImages.Images.SetKeyName(3, "tbImgKey_3");
            this.mainToolBarImages.Images.SetKeyName(4, "tbImgKey_4");
            this.mainToolBarImages.Images.SetKeyName(5, "tbImgKey_5");
            // 
            // openFileDialog
            // 
            this.openFileDialog.Multiselect = true;
            // 
            // statusBar
            // 
            this.statusBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.statusBar.Location = new System.Drawing.Point(0, 230);
            this.statusBar.Name = "statusBar";
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(792, 21);
            this.statusBar.TabIndex = 6;
            this.statusBar.Click += new System.EventHandler(this.statusBar_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar.Location = new System.Drawing.Point(671, 230);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(100, 21);
            this.progressBar.TabIndex = 8;
            this.progressBar.Visible = false;
            // 
            // docxProcessor
            // 
            this.docxProcessor.DefaultDistanceUnit = Selmetra.Thermography.IRAccess.MeasurementUnitSystem.Imperial;
            this.docxProcessor.DefaultTempUnit = Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius;
            this.docxProcessor.ErrorMessage = "";
            this.docxProcessor.ParentLanguage = "";
            this.docxProcessor.ReportSettings = null;
            this.docxProcessor.WarningMessage = "";
            this.docxProcessor.WorkerReportsProgress = true;
            this.docxProcessor.WorkerSupportsCancellation = true;
            this.docxProcessor.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.docxProcessor_ProgressChanged);
            this.docxProcessor.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.docxProcessor_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.ClientSize = new System.Drawing.Size(792, 251);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.mainToolBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Menu = this.mainMenu;
            this.Name = "MainForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Closed += new System.EventHandler(this.MainForm_Closed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.MainForm_DragOver);
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.MainForm_QueryContinueDrag);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// On resize, repaints the MDI parent if there is one, this form, and each direct child
        /// control, each one invalidated, updated and refreshed immediately.
        /// </summary>
        void MainForm_SizeChanged(object sender, EventArgs e)
        {
            if (this.MdiParent != null)
            {
                this.MdiParent.Invalidate();
                this.MdiParent.Update();
                this.MdiParent.Refresh();
            }
            this.Invalidate();
            this.Update();
            this.Refresh();

            foreach (Control control in this.Controls)
            {
                control.Invalidate();
                control.Update();
                control.Refresh();
            }
        }
    }
}
