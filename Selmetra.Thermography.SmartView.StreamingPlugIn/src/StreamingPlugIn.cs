/*
 * Adapts a shared streaming camera engine to the host's image-loader and camera-connection
 * contracts, and most image-loading members return empty or fixed values. StartFirmwareManager
 * starts StreamingCameraEngine and subscribes to its ConnectionChanged event. Each such change
 * runs ManagerConnectionChanged, which shows or hides a toolbar drop-down button, raises
 * CameraConnected or CameraDisconnected, and rebuilds the camera menu when the number of
 * discovered cameras changes. The menu lists cameras by serial, lets the user select one, and
 * offers a remote web display and an online analysis window for the selected device. Work arriving
 * off the UI thread is marshalled through Invoke on the toolbar button's parent control.
 */
using Selmetra.Controls.IrAnalysis;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.StreamingPlugIn.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using Selmetra.Thermography.SmartView.Base.Settings;

namespace Selmetra.Thermography.SmartView.StreamingPlugIn
{
    public class StreamingPlugIn : IDisposable, IImageLoaderPlugIn, ICameraConnection
    {
        /// <summary>
        /// Created in SetToolBarButton and attached as the button's drop-down; its Popup event
        /// rebuilds the items each time it opens.
        /// </summary>
        ContextMenu contextMenu = null;
        /// <summary>
        /// Loaded once from an embedded resource in the constructor; stays null if the resource is
        /// missing or reading it throws, and is handed out unchanged by ToolbarImage.
        /// </summary>
        private Icon cameraConnectedImage;
        private ToolBarButton _toolBarButton = null;
        /// <summary>
        /// Recreated on every menu rebuild, so this points at the item in the most recent menu;
        /// ShowIcon, HideIcon and CameraClick change its Enabled state.
        /// </summary>
        private MenuItem _remoteDisplay = null;
        /// <summary>
        /// Recreated alongside _remoteDisplay on each rebuild; null until the menu has been
        /// populated at least once.
        /// </summary>
        private MenuItem _onlineAnalysisDisplay = null;
        /// <summary>
        /// Makes the engine shutdown in Dispose(bool) run once, whether it is reached through
        /// Unload, Dispose or the finalizer.
        /// </summary>
        bool _disposed = false;
        public StreamingPlugIn()
        {
            // Any exception while reading the icon is swallowed, leaving cameraConnectedImage null
            // rather than failing plug-in construction.
            try
            {
                // The name must match the manifest resource name exactly;
                // GetManifestResourceStream returns null when no such resource exists, which the
                // check below handles.
                using (Stream stream = this.GetType().Assembly.GetManifestResourceStream("Selmetra.Thermography.SmartView.StreamingPlugIn.FoundStreamingDevice.ico"))
                {
                    if (stream != null)
                    {
                        cameraConnectedImage = new Icon(stream);
                        stream.Dispose();
                    }
                }
            }
            catch
            {
            }
        }
        string IImageLoaderPlugIn.Description
        {
            get { return "Streaming"; }
        }

        string IImageLoaderPlugIn.FileFilter
        {
            get { return String.Empty; }
        }

        ImageTypes IImageLoaderPlugIn.ImageType
        {
            // Zero cast to ImageTypes, so no image type value is reported.
            get { return 0; }
        }

        string IImageLoaderPlugIn.IRReferenceImageFileFilter
        {
            get { return String.Empty; }
        }

        string IImageLoaderPlugIn.Name
        {
            get { return "Streaming"; }
        }

        System.Version IImageLoaderPlugIn.Version
        {
            // Reports the version of the executing assembly, which is the assembly this plug-in is
            // compiled into.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
        }


        public bool PluginSupportedOnThisOS
        {
            get
            {
                return true;
            }
        }

        public bool PreventFirmwareUpdates
        {
            // Reports true on every read; the setter below discards the assigned value.
            get { return true; }
            set { }
        }

        public void CheckForFirmwareUpdates()
        {
        }

        public bool Unload()
        {
            // Disposing stops the shared engine and its scanning; success is reported
            // unconditionally.
            Dispose();
            return true;
        }

        public ImageLoadingConfidence GetConfidenceToLoadImage(object imageReference)
        {
            // Returns DontKnow for every reference, which matches LoadImage returning null for
            // every call.
            return ImageLoadingConfidence.DontKnow;
        }

        public List<IDownloadSource> GetDownloadSources()
        {
            return null;
        }

        public List<Control> GetPlugInPreferencesControls()
        {
            return null;
        }

        public List<IPlugInTool> GetPlugInTools()
        {
            return null;
        }

        public bool ImportIRBFile(string sourceFileName, ref string destinationFileName, Selmetra.Thermography.IRAccess.IDebuggingLogger log, bool showProgressBar)
        {
            return false;
        }

        public IsiImage LoadImage(object imageReference, Selmetra.Thermography.IRAccess.IDebuggingLogger log, bool showProgressBar)
        {
            return null;
        }

        public void SaveImage(IsiImage image, Selmetra.Thermography.IRAccess.IDebuggingLogger log, bool showProgressBar)
        {
        }

        public void SaveImageAs(IsiImage image, object imageReference, Selmetra.Thermography.IRAccess.IDebuggingLogger log, bool showProgressBar)
        {
        }

        public void ShowFirmwareUpdateDialog()
        {
        }


        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// The disposing flag is not consulted, so the finalizer path does the same work as an
        /// explicit Dispose: stop the engine class, then stop scanning on the instance if one still
        /// exists.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                StreamingCameraEngine.Stop();
                if (StreamingCameraEngine.Instance != null)
                    StreamingCameraEngine.Instance.StopScanning();
                _disposed = true;
            }
        }
        ~StreamingPlugIn()
        {
            // Dispose() does not suppress finalization, so this still runs after an explicit
            // Dispose; _disposed turns that second pass into a no-op.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Set true while the analysis window is open; both click handlers return immediately while
        /// it is true, so a second request is ignored until the first finishes.
        /// </summary>
        public bool CameraCommunicationInProgress
        {
            get; set;
        }
        public void StartFirmwareManager()
        {
            // Must run before IsCameraConnected, the CameraScanningActive setter and the click
            // handlers, since they dereference StreamingCameraEngine.Instance without first
            // checking it. Each call adds another ConnectionChanged subscription.
            StreamingCameraEngine.Start();
            StreamingCameraEngine.Instance.ConnectionChanged += new EventHandler(ManagerConnectionChanged);
        }
        public bool IsCameraConnected()
        {
            // True when the engine reports a connected device; throws if the engine has not been
            // started, because Instance is not checked.
            return (StreamingCameraEngine.Instance.ConnectedDevice != null);
        }

        public bool CameraScanningActive
        {
            get
            {
                // The getter tolerates a missing engine by reporting false; the setter starts
                // scanning only when it is not already active, while stopping is requested
                // unconditionally.
                if (StreamingCameraEngine.Instance != null)
                {
                    return StreamingCameraEngine.Instance.CameraScanningActive;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    if (!StreamingCameraEngine.Instance.CameraScanningActive)
                        StreamingCameraEngine.Instance.StartScanning();
                }
                else
                {
                    StreamingCameraEngine.Instance.StopScanning();
                }
            }
        }

        public EventHandler ExecuteTool
        {
            get
            {
                // A new delegate is built on each read; it points at ButtonClicked, which does
                // nothing, and SetToolBarButton stores it in the button's Tag.
                return new EventHandler(ButtonClicked);
            }
        }

        private void ButtonClicked(Object sender, EventArgs e)
        {
        }

        public ToolBarButton SetToolBarButton
        {
            // Write-only setter that takes ownership of the host's button. It turns the button
            // into a hidden drop-down with empty text and attaches a fresh context menu. The
            // button stays hidden until ShowIcon makes it visible.
            set
            {
                _toolBarButton = value;
                _toolBarButton.Style = ToolBarButtonStyle.DropDownButton;
                _toolBarButton.Text = "";
                _toolBarButton.ToolTipText = ToolTip;
                _toolBarButton.Tag = ExecuteTool;
                _toolBarButton.Visible = false;
                contextMenu = new ContextMenu();
                _toolBarButton.DropDownMenu = contextMenu;
                // Must come after DropDownMenu is assigned, because
                // populateToolBarButtonContextMenu reads the menu from tbButton.DropDownMenu.
                populateToolBarButtonContextMenu(ref _toolBarButton);
                // Rebuilding on every Popup keeps the camera list and the enabled states current
                // each time the user opens the drop-down.
                contextMenu.Popup += new EventHandler(contextMenu_Popup);
                EnableToolMenu();
            }
        }


        public Icon ToolbarImage
        {
            get
            {
                return cameraConnectedImage;
            }

        }
        public string ToolTip
        {
            get
            {
                // Localized text looked up by key, re-read on each access so it follows the
                // current language.
                return LanguageLookup.GetString("STREAMING_CAMERA_CONNECTED");
            }
        }
        private void contextMenu_Popup(object sender, EventArgs e)
        {
            populateToolBarButtonContextMenu(ref _toolBarButton);
            EnableToolMenu();
        }

        /// <summary>
        /// Empty body; SetToolBarButton and contextMenu_Popup call it after each rebuild.
        /// </summary>
        private void EnableToolMenu()
        {
        }

        /// <summary>
        /// used to detect a lost of connection to the camera
        ///  or a noticing of the connection
        ///  this will hide and show the toolmenu based on the state of things
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private int _lastConnectionCount = 0;
        public event EventHandler CameraConnected;
        public event EventHandler CameraDisconnected;
        public event EventHandler CameraRemoteSessionEstablished;
        public event EventHandler FirmwareUpdateFound;
        /// <summary>
        /// Does nothing unless scanning is active and the engine exists. The button is shown if any
        /// camera is discovered and hidden otherwise. If any camera reports IsConnected, the method
        /// returns early, so no events are raised and the menu is left as it is. Otherwise it
        /// raises CameraDisconnected, re-reads the list, and raises CameraConnected if cameras are
        /// present. Example: two cameras are discovered, neither connected, and the last count was
        /// 0. The button is shown, both events fire in that order, the count becomes 2 and the menu
        /// is rebuilt.
        /// </summary>
        private void ManagerConnectionChanged(object sender, EventArgs e)
        {
            if (CameraScanningActive)
            {
                if (StreamingCameraEngine.Instance != null)
                {
                    Collection<GEVCamera> cameras = StreamingCameraEngine.Instance.GetCurrentGevCameras();
                    if (cameras.Count > 0)
                    {
                        ShowIcon();
                    }
                    else
                    {
                        HideIcon();
                    }
                    bool atLeastOneConnected = false;
                    foreach (GEVCamera cam in cameras)
                    {
                        if (cam.IsConnected)
                        {
                            atLeastOneConnected = true;
                            break;
                        }
                    }
                    if (!atLeastOneConnected)
                    {
                        if (this.CameraDisconnected != null)
                            this.CameraDisconnected(this, null);
                    }
                    else
                    {
                        return;
                    }

                    // If the second fetch throws, the exception is dropped and the collection from
                    // the first fetch is used instead.
                    try
                    {
                        cameras = StreamingCameraEngine.Instance.GetCurrentGevCameras();
                    }
                    catch { }

                    if (cameras != null && cameras.Count > 0)
                    {
                        if (this.CameraConnected != null)
                            this.CameraConnected(this, null);
                    }
                    // The menu is rebuilt only when the count changes. A drop to zero stores 0 but
                    // leaves the old menu in place, so a later change from 0 to 1 triggers the
                    // rebuild. For example, going from 2 to 0 to 1 rebuilds only on the final
                    // step.
                    if (cameras != null && cameras.Count != _lastConnectionCount)
                    {
                        _lastConnectionCount = cameras.Count;

                        if (cameras.Count > 0)
                        {
                            // Menu items are created during the rebuild, so when this handler runs
                            // off the UI thread the work is marshalled to the button's parent
                            // control.
                            if (_toolBarButton != null && _toolBarButton.Parent != null && _toolBarButton.Parent.InvokeRequired)
                            {
                                _toolBarButton.Parent.Invoke(new MethodInvoker(delegate
                                {
                                    populateToolBarButtonContextMenu(ref _toolBarButton);
                                }));
                            }
                            else
                                populateToolBarButtonContextMenu(ref _toolBarButton);
                        }
                    }
                }

            }
        }
        /// <summary>
        /// hides the toolbar
        /// </summary>
        private void HideIcon()
        {
            // Off the UI thread, only the visibility change is marshalled, and any exception from
            // Invoke is swallowed. On the UI thread, both menu items are also disabled, which
            // requires the menu to have been populated so those fields are not null.
            if (_toolBarButton != null && _toolBarButton.Parent != null)
            {
                if (_toolBarButton.Parent.InvokeRequired)
                {
                    try
                    {
                        _toolBarButton.Parent.Invoke(new MethodInvoker(delegate
                        {
                            _toolBarButton.Visible = false;
                        }));
                    }
                    catch { }
                    return;
                }
                _remoteDisplay.Enabled = false;
                _onlineAnalysisDisplay.Enabled = false;
                _toolBarButton.Visible = false;

            }
        }
        /// <summary>
        /// shows the toolbar
        /// </summary>
        private void ShowIcon()
        {
            // On the UI thread, this only makes the button visible. Off it, the marshalled block
            // also recomputes the enabled states: both items start disabled. For the checked item
            // whose text equals the selected device's serial, online analysis is enabled, and
            // remote display is enabled when the device is a phantom or has a web UI. This is the
            // same rule applied in CameraClick and in the menu rebuild.
            if (_toolBarButton != null && _toolBarButton.Parent != null)
            {
                if (_toolBarButton.Parent.InvokeRequired)
                {
                    try
                    {
                        _toolBarButton.Parent.Invoke(new MethodInvoker(delegate
                        {
                            _toolBarButton.Visible = true;
                            // Starting from disabled means that when no checked item matches the
                            // selected device, both actions stay unavailable.
                            _remoteDisplay.Enabled = false;
                            _onlineAnalysisDisplay.Enabled = false;
                            if (StreamingCameraEngine.Instance != null && _toolBarButton != null && _toolBarButton.DropDownMenu != null)
                            {
                                GEVCamera camera = StreamingCameraEngine.Instance.SelectedDevice;
                                foreach (MenuItem mi in _toolBarButton.DropDownMenu.MenuItems)
                                {
                                    if (mi.Checked && camera != null && mi.Text == camera.CameraSerial)
                                    {
                                        if (EngineManager.IsPhantom(camera.Device))
                                        {
                                            _remoteDisplay.Enabled = true;
                                            _onlineAnalysisDisplay.Enabled = true;
                                        }
                                        else
                                        {
                                            if (StreamingCameraEngine.Instance.HasWebUI(camera.Device))
                                            {
                                                _remoteDisplay.Enabled = true;
                                                _onlineAnalysisDisplay.Enabled = true;
                                            }
                                            else
                                            {
                                                _remoteDisplay.Enabled = false;
                                                _onlineAnalysisDisplay.Enabled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }));
                    }
                    catch { }
                    return;
                }
                _toolBarButton.Visible = true;
            }
        }

        /// <summary>
        /// sets camera selection from tool bar button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CameraClick(object sender, EventArgs e)
        {
            // Works as a toggle keyed on the menu text, which is the camera serial. Clicking a
            // checked item closes the connection and unchecks it. Clicking an unchecked item
            // closes any current connection, selects the camera whose serial matches, checks the
            // item and sets the enabled states. Other items' check marks are not cleared here; the
            // next Popup rebuild recomputes them from SelectedDevice.
            if (StreamingCameraEngine.Instance != null)
            {
                MenuItem mi = sender as MenuItem;
                // The loop walks the siblings and acts on every item whose text equals the clicked
                // one, which includes the clicked item itself.
                foreach (MenuItem smi in mi.Parent.MenuItems)
                {
                    if (smi.Text == mi.Text)
                    {
                        if (smi.Checked)
                        {
                            StreamingCameraEngine.Instance.CloseCameraConnection();
                            smi.Checked = false;
                        }
                        else
                        {
                            StreamingCameraEngine.Instance.CloseCameraConnection();
                            Collection<GEVCamera> cameras = StreamingCameraEngine.Instance.GetCurrentGevCameras();
                            foreach (GEVCamera camera in cameras)
                            {
                                if (camera.CameraSerial == mi.Text)
                                {
                                    StreamingCameraEngine.Instance.SelectDevice(camera);
                                    smi.Checked = true;
                                    if (EngineManager.IsPhantom(camera.Device))
                                    {
                                        _remoteDisplay.Enabled = true;
                                        _onlineAnalysisDisplay.Enabled = true;
                                    }
                                    else
                                    {
                                        if (StreamingCameraEngine.Instance.HasWebUI(camera.Device))
                                        {
                                            _remoteDisplay.Enabled = true;
                                            _onlineAnalysisDisplay.Enabled = true;
                                        }
                                        else
                                        {
                                            _remoteDisplay.Enabled = false;
                                            _onlineAnalysisDisplay.Enabled = true;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// populates the tool bar button context menu informaton
        /// </summary>
        /// <param name="tbButton"></param>
        private void populateToolBarButtonContextMenu(ref ToolBarButton tbButton)
        {
            // Rebuilds the menu from scratch in a fixed order: a title item, one item per
            // discovered camera, a separator, remote display, online analysis, and a closing
            // separator. The title and online analysis items are enabled only when the selected
            // device appears in the list.
            ContextMenu menu = tbButton.DropDownMenu as ContextMenu;
            menu.MenuItems.Clear();
            string title = LanguageLookup.GetString("CAMERA");
            MenuItem MenutItemTitle = new MenuItem(title);
            menu.MenuItems.Add(MenutItemTitle);

            Collection<GEVCamera> cams = null;
            bool atLeastOneConnection = false;
            if (StreamingCameraEngine.Instance != null)
            {
                cams = StreamingCameraEngine.Instance.GetCurrentGevCameras();

                GEVCamera selectdev = StreamingCameraEngine.Instance.SelectedDevice;
                foreach (GEVCamera cam in cams)
                {
                    // Auto-selects when nothing is selected and exactly one camera is discovered.
                    // After 100 ms it re-reads the selection and re-selects once if it is still
                    // null; with the condition i < 1 the loop body runs at most once, so this adds
                    // at most 100 ms on the calling thread.
                    if (selectdev == null && cams.Count == 1)
                    {
                        StreamingCameraEngine.Instance.SelectDevice(cam);
                        for (int i = 0; selectdev == null && i < 1; i++)
                        {
                            Thread.Sleep(100);
                            selectdev = StreamingCameraEngine.Instance.SelectedDevice;
                            if (selectdev == null)
                                StreamingCameraEngine.Instance.SelectDevice(cam);
                        }
                    }
                    MenuItem mi = new MenuItem(cam.CameraSerial);
                    mi.Click += new EventHandler(CameraClick);
                    // Serials are compared with CompareTo, and a result of 0 counts as the
                    // selected camera; that sets the check mark and marks a connection as present.
                    if (selectdev != null && cam.CameraSerial.CompareTo(selectdev.CameraSerial) == 0)
                    {
                        mi.Checked = true;
                        atLeastOneConnection = true;
                    }
                    menu.MenuItems.Add(mi);
                }
            }
            MenutItemTitle.Enabled = atLeastOneConnection;
            // The short-circuit means SelectedDevice.Device is only read when a selected camera
            // was found in the list. Remote display is offered for phantom devices, or otherwise
            // for devices that report a web UI.
            bool remoteDisplayAvailable = atLeastOneConnection && EngineManager.IsPhantom(StreamingCameraEngine.Instance.SelectedDevice.Device);
            if (!remoteDisplayAvailable)
            {
                if (atLeastOneConnection && StreamingCameraEngine.Instance != null && StreamingCameraEngine.Instance.HasWebUI(StreamingCameraEngine.Instance.SelectedDevice.Device))
                    remoteDisplayAvailable = true;
            }

            //add a seperator 
            MenuItem mis = new MenuItem("-");
            // A WinForms MenuItem whose text is "-" is drawn as a separator line.
            menu.MenuItems.Add(mis);

            title = LanguageLookup.GetString("REMOTE_DISPLAY");
            _remoteDisplay = new MenuItem(title);
            _remoteDisplay.Enabled = remoteDisplayAvailable;
            _remoteDisplay.Click += new EventHandler(RemoteDisplayClick);
            menu.MenuItems.Add(_remoteDisplay);

            title = LanguageLookup.GetString("PHANTOM_ONLINE_ANALYSIS");
            // In WinForms menu text a single ampersand marks a mnemonic, so each one is doubled to
            // show it literally.
            title = title.Replace("&", "&&");
            _onlineAnalysisDisplay = new MenuItem(title);
            _onlineAnalysisDisplay.Enabled = atLeastOneConnection;
            _onlineAnalysisDisplay.Click += new EventHandler(ConnectAndOpenAnalysis);
            menu.MenuItems.Add(_onlineAnalysisDisplay);

            // add another "-"
            MenuItem mis2 = new MenuItem("-");
            menu.MenuItems.Add(mis2);
        }

        /// <summary>
        /// Runs one online analysis session at a time and returns immediately while one is in
        /// progress. CameraRemoteSessionEstablished is raised with non-null args at the start and
        /// with null args in the finally block, so listeners can tell the start from the end. The
        /// engine's ProcessAvailableCameraTimerEvents is set false for the duration and set back to
        /// true once the window closes.
        /// </summary>
        private void ConnectAndOpenAnalysis(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
            {
                Collection<GEVCamera> cameras = StreamingCameraEngine.Instance.GetCurrentGevCameras();
                if(StreamingCameraEngine.Instance != null && cameras.Count > 0)
                {
                    try
                    {
                        CameraCommunicationInProgress = true;
                        if (this.CameraRemoteSessionEstablished != null)
                            this.CameraRemoteSessionEstablished(this, new EventArgs());
                        StreamingCameraEngine.Instance.ProcessAvailableCameraTimerEvents = false;
                        
                        Control windowToActivate = this._toolBarButton.Parent;
                        // Walks up the parent chain from the toolbar to the nearest Form, which
                        // becomes the owner of the analysis window.
                        while(!(windowToActivate is Form))
                        {
                            windowToActivate = windowToActivate.Parent;
                        }

                        // Waits for the engine to come up, at most 5 tries of 100 ms each, so 500
                        // ms in total, before giving up with a message.
                        for (int loop = 5; loop > 0 && StreamingCameraEngine.Instance.Engine == null; loop--)
                        {
                            Thread.Sleep(100);
                        }

                        if (StreamingCameraEngine.Instance.Engine == null)
                        {
                            MessageBox.Show(LanguageLookup.GetString("STREAMING_COULD_NOT_CONNECT"));
                        }
                        else
                        {
                            // Exceptions from the analysis window are swallowed. The finally block
                            // still re-enables timer events and closes the camera connection, so
                            // every session ends disconnected.
                            try
                            {
                                ShowAnalysisWindow(windowToActivate);
                            }
                            catch (Exception)
                            {
                                // consume exception
                            }
                            finally
                            {
                                // Restarting these processes after analysis of image
                                StreamingCameraEngine.Instance.ProcessAvailableCameraTimerEvents = true;
                                StreamingCameraEngine.Instance.CloseCameraConnection();
                            }

                            // Requests a generation-0 collection once the window has closed and
                            // the connection has been released.
                            System.GC.Collect(0);
                        }
                    }
                    catch (WebException ex)
                    {
                        // Only a WebException whose HRESULT equals this specific value produces
                        // the message; any other WebException is swallowed silently.
                        int hresult = Marshal.GetHRForException(ex);
                        if (hresult == -2146233079)
                        {
                            MessageBox.Show(LanguageLookup.GetString("CAMERA_CONNECTION_TYPE_CHANGED"));
                        }
                    }
                    finally
                    {
                        // Runs on every path out of the try, including the 500 ms timeout, so the
                        // busy flag is cleared and listeners receive the end-of-session event.
                        CameraCommunicationInProgress = false;
                        if (this.CameraRemoteSessionEstablished != null)
                            this.CameraRemoteSessionEstablished(this, null);
                    }

                }
            }
        }
        // Mono host: the WPF analysis window (020), in a method of its own, so that the connection runs where WPF is absent.
        private void ShowAnalysisWindow(Control windowToActivate)
        {
            // Builds the analysis window from the host's default settings and the engine's Engine.
            // By default it opens centred on screen; when an owner Form is given, it is attached
            // through WindowInteropHelper and centred on that Form. ShowDialog blocks until the
            // window closes, and FreeResources runs even if construction of the owner link or the
            // dialog throws.
            IrAnalysisWindow analysisWindow = null;
            try
            {
                analysisWindow = new IrAnalysisWindow(global::Selmetra.Thermography.SmartView.Properties.Settings.Default, StreamingCameraEngine.Instance.Engine)
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                };
                // The only caller passes the nearest Form ancestor, so in that call this branch is
                // taken.
                if (windowToActivate is Form )
                {
                    WindowInteropHelper helper = new WindowInteropHelper(analysisWindow);
                    helper.Owner = windowToActivate.Handle;
                    analysisWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                analysisWindow.ShowDialog();
            }
            finally
            {
                if (analysisWindow != null)
                {
                    analysisWindow.FreeResources();
                }
            }
        }
        /// <summary>
        /// Needs an engine with a selected device. While running, the start event is raised and
        /// timer events are paused. A browser page is opened only when the device reports a web UI;
        /// otherwise nothing is shown but the pause and the end event still happen. The finally
        /// block re-enables timer events, clears the busy flag and raises the end event with null
        /// args.
        /// </summary>
        private void RemoteDisplayClick(object sender, EventArgs e)
        {
            if (!CameraCommunicationInProgress)
            {
                if (StreamingCameraEngine.Instance != null && StreamingCameraEngine.Instance.SelectedDevice != null)
                {
                    if (this.CameraRemoteSessionEstablished != null)
                        this.CameraRemoteSessionEstablished(this, new EventArgs());
                    StreamingCameraEngine.Instance.ProcessAvailableCameraTimerEvents = false;
                    try
                    {
                        if (StreamingCameraEngine.Instance.HasWebUI(StreamingCameraEngine.Instance.SelectedDevice.Device))
                        {
                            string siteAddress = StreamingCameraEngine.Instance.SelectedDevice.Location;
                            // The device's Location is used as the host part of the URL;
                            // Process.Start hands the URL to the system's default handler.
                            Process.Start("http://" + siteAddress + "/index.html");
                        }
                    }
                    catch (WebException ex)
                    {
                        int hresult = Marshal.GetHRForException(ex);
                        // As in ConnectAndOpenAnalysis, only this HRESULT value produces the
                        // connection-type message; other web errors are dropped.
                        if (hresult == -2146233079)
                        {
                            MessageBox.Show(LanguageLookup.GetString("CAMERA_CONNECTION_TYPE_CHANGED"));
                        }
                    }
                    finally
                    {
                        CameraCommunicationInProgress = false;
                        StreamingCameraEngine.Instance.ProcessAvailableCameraTimerEvents = true;
                        if (this.CameraRemoteSessionEstablished != null)
                            this.CameraRemoteSessionEstablished(this, null);
                    }

                }
            }
        }





        #region ICameraConnection Members

        /// <summary>
        /// Returns a new empty list on every call, so no device information is reported to the
        /// host.
        /// </summary>
        public List<ConnectedDeviceInfo> GetConnectedDeviceInfo()
        {
            return new List<ConnectedDeviceInfo>();
        }
        #endregion
    }
}
