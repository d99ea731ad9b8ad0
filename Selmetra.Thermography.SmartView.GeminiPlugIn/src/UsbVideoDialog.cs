/*
 * Shows a live view streamed from a camera and, for supported models, lets the user drive the
 * camera's on-screen interface from the PC. A listener thread raises ImageReceived, which only
 * stores the newest camera frame in osdImage and the newest overlay frame in osdText. A 50 ms UI
 * timer calls RedrawScreen, which draws both into a 640x480 bitmap and shows it in the picture
 * box. In SmartView mode, mouse events are mapped from picture-box pixels to 640x480 camera
 * coordinates, and button presses are posted to the engine as key events. Closing the form stops
 * the listener and puts the camera back in local mode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;
using System.Text;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public partial class UsbVideoDialog : Form
    {
        #region member data
        #region draw regions and brushes in selected colors
        /// <summary>
        /// Latest camera frame and latest overlay frame. Each starts as a blank bitmap, so
        /// RedrawScreen has something to draw before the first frame arrives. Both are later
        /// replaced by the listener's bitmaps.
        /// </summary>
        private Bitmap osdImage = new Bitmap(240, 320);
        private Bitmap osdText = new Bitmap(240, 320);
        #endregion

        private ushort[,] imageBufferUShort = new ushort[120, 160];
        private bool playing = true;
        private ImageFormat lastSaveFormat = ImageFormat.Jpeg;
        private int frameCounterOverlayModValue = 2;

        /// <summary>
        /// Target bitmaps that RedrawScreen draws into and hands to the picture box. Their 640x480
        /// size sets the resolution of what is shown and saved.
        /// </summary>
        Bitmap _buffer0 = new Bitmap(640, 480, PixelFormat.Format32bppArgb);
        Bitmap _buffer1 = new Bitmap(640, 480, PixelFormat.Format32bppArgb);

        string lastSaveDirectory;
        int lastFilterIndex;
        bool _keypressed = false;
        bool _cameraSupportsCommandsFromSmartView = false;
        #endregion

        /// <summary>
        /// Per-type frame counts used for the FPS figure. -1 means no frame since the last reset,
        /// and the next received frame restarts the timing window.
        /// </summary>
        int _receivedFrameCount_Fusion = -1;
        int _receivedFrameCount_GUI = -1;
        int frameCounter = 0;
        int _bufferID = 0;
        /// <summary>
        /// Set when the form closes, so that RedrawScreen and ImageReceived stop working on
        /// controls that are being torn down.
        /// </summary>
        bool _stopping = false;

        ILiveViewListener _listener = null;
        Thread _listenerThread = null;
        DateTime _firstFrameTimestamp;

        public UsbVideoDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters: controls must exist before translations, visibility and the listener are
        /// set up. The timer starts last, once a listener is running.
        /// </summary>
        public UsbVideoDialog(GeminiCamera engine)
        {
            Engine = engine;

            InitializeComponent();
            UpdateTranslations();

            if (Engine != null)
            {
                // The uppercased serial number is tested against a list of model patterns. Remote
                // control is offered only on a match. A null camera info leaves the flag false.
                JsonCameraInfo_Rev3 cameraInfo = Engine.GetCameraInfo_Rev3(null, null);
                // Check camera status to see if it supports this feature
                if (cameraInfo != null &&
                    StringUtilities.StringMatchesRegularExpression(cameraInfo.camera_serial_number.ToUpperInvariant(),
                        new string[] { @"T.400\-.*", @"T.400P\-.*", @"T.450\-.*", @"T.450P\-.*", @"T.450S\-.*", @"T.480\-.*", @"T.480P\-.*", @"T.X520\-.*", @"T.X560\-.*", @"T.X580\-.*", @"T.32+\-.*" }))
                {
                    _cameraSupportsCommandsFromSmartView = true;
                }
            }

            // The form always opens in Camera (local) mode, so the remote button panel starts
            // collapsed.
            radioButtonCamera.Checked = true;
            radioButtonSmartView.Checked = false;

            setCameraControlProperties(_cameraSupportsCommandsFromSmartView);
            setButtonEnabledStatus(radioButtonSmartView.Checked);

            // Passing false keeps any existing listener. On first construction there is none, so a
            // new one is always created.
            StartListener(false); // not forcing a new listener to start, just startting one...can reuse current one (i.e wireless video reception)

            // Overrides the designer's 10 ms interval, which gives about 20 redraws per second.
            timer1.Interval = 50;
            timer1.Enabled = true;
        }

        public GeminiCamera Engine { get; set; }

        private void UpdateTranslations()
        {
            Text = LanguageLookup.GetString("REMOTE_DISPLAY");
            saveToolStripButton.ToolTipText = LanguageLookup.GetString("SAVE");
            playToolStripButton.ToolTipText = LanguageLookup.GetString("PLAY");
            pauseToolStripButton.ToolTipText = LanguageLookup.GetString("PAUSE");
            onScreenDisplayCheckBox.Text = LanguageLookup.GetString("DISPLAY_GRAPHICS");

            lblCameraControl.Text = LanguageLookup.GetString("CAMERA_CONTROL");
            radioButtonCamera.Text = LanguageLookup.GetString("CAMERA_NO_COLON");
            button_Trigger.Text = LanguageLookup.GetString("TRIGGER");
            button_Laser.Text = LanguageLookup.GetString("LASER");
            UpdateExpandCollapseIcon();
        }

        /// <summary>
        /// Playback is paused first, so the frame being saved is not replaced while the dialog is
        /// open. If the picture box has no bitmap yet, the raw camera frame is saved instead.
        /// </summary>
        private void SaveToolStripButtonClick(object sender, EventArgs e)
        {
            playing = false;
            UpdatePlayPauseButton();

            var bitmap = pictureBox.Image as Bitmap;
            if (bitmap == null)
            {
                bitmap = osdImage;
            }

            if (saveFileDialog == null)
            {
                saveFileDialog = new SaveFileDialog();
            }

            saveFileDialog.InitialDirectory = lastSaveDirectory;
            saveFileDialog.DefaultExt = "bmp";
            saveFileDialog.Filter = LanguageLookup.GetString("FILESPEC_DESCRIPTION_JPG_BMP");
            // The last folder and filter index are carried over from the previous successful save.
            saveFileDialog.FilterIndex = lastFilterIndex;

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileSaveName = saveFileDialog.FileName;
                var imageFormat = ImageFormat.Jpeg;

                // Only a ".bmp" extension, in any letter case, gives BMP. Every other extension,
                // including none, is written as JPEG.
                if (Path.GetExtension(fileSaveName.ToLower()).CompareTo(".bmp") == 0)
                {
                    imageFormat = ImageFormat.Bmp;
                }

                bitmap.Save(fileSaveName, imageFormat);
                lastSaveDirectory = Path.GetDirectoryName(fileSaveName);
                lastFilterIndex = saveFileDialog.FilterIndex;
            }

            // The dialog is dropped after each use, and the null check above creates a fresh one
            // on the next click.
            saveFileDialog = null;
        }

        /// <summary>
        /// Keeps the engine's communication mode in step with the selected radio button before the
        /// first image is drawn.
        /// </summary>
        private void UsbVideoDialogLoad(object sender, EventArgs e)
        {
            if (Engine != null)
            {
                if (radioButtonSmartView.Checked)
                {
                    Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;
                }
                else
                {
                    Engine.CameraMode = GeminiCamera.CameraCommunicationMode.local;
                }
            }

            UpdateImage(false);
        }

        /// <summary>
        /// Redraws while the engine is open. If the engine reports closed, or the redraw throws,
        /// the camera is set back to local mode and the form closes. A null Engine does nothing.
        /// </summary>
        private void UpdateImage(bool immediateGUIRefresh)
        {
            var shutdown = false;
            try
            {
                if (Engine != null)
                {
                    if (Engine.EngineState == GeminiCamera.CameraEngineState.closed)
                    {
                        shutdown = true;
                    }
                    else
                    {
                        RedrawScreen();
                    }
                }
            }
            catch (Exception)
            {
                shutdown = true;
            }
            finally
            {
                if (shutdown)
                {
                    try
                    {
                        // Failures here are ignored so that Close in the finally block still runs.
                        Engine.CameraMode = GeminiCamera.CameraCommunicationMode.local; //return camera to local mode before closing to avoid confusion
                    }
                    catch (Exception) { }
                    finally
                    {
                        Close();
                    }
                }
            }
        }

        string MakeTimeString(DateTime t)
        {
            var tString = new StringBuilder();
            tString.Append(t.Hour.ToString("00") + ":");
            tString.Append(t.Minute.ToString("00") + ":");
            tString.Append(t.Second.ToString("00") + ".");
            tString.Append(t.Millisecond.ToString("000"));
            return tString.ToString();
        }

        /// <summary>
        /// May be called from any thread. Calls off the UI thread are marshalled with Invoke, and
        /// exceptions such as a disposed form are swallowed. Nothing is drawn while either frame is
        /// null, so the previous image stays on screen.
        /// </summary>
        private void RedrawScreen()
        {
            if (_stopping)
                return;

            if (this.InvokeRequired)
            {
                try {
                this.Invoke(new MethodInvoker(() => {
                     RedrawScreen();
                }));
                }
                catch {
                    // ignore exceptions such as object disposed at time of invoking
                    // nothing to do
                }
            }
            else
            {
                if (osdImage != null && osdText != null)
                {
                    Bitmap rd = null;
                    // _bufferID flips between 0 and 1 on each call. The switch selects the bitmap
                    // to draw into.
                    int _bid = _bufferID;
                    switch (_bid)
                    {
                        case 0:
                            rd = _buffer0;
                            _bufferID = 1;
                            break;
                        case 1:
                            rd = _buffer0;
                            _bufferID = 0;
                            break;
                        default:
                            break;
                    }

                    using (Graphics g = Graphics.FromImage(rd))
                    {
                        // The camera frame is stretched to the full 640x480 target, whatever size
                        // the listener delivered. The overlay is drawn over it only when "Display
                        // Graphics" is checked.
                        g.DrawImage(osdImage, new Rectangle(0, 0, rd.Width, rd.Height));

                        if (onScreenDisplayCheckBox.Checked)
                        {
                            g.DrawImage(osdText, new Rectangle(0, 0, rd.Width, rd.Height));
                        }
                    }

                    // Checked again because the form may have started closing while the bitmap was
                    // being drawn.
                    if (_stopping)
                        return;

                    pictureBox.Image = rd;

                    // The FPS label is hidden, but its text is still updated. Frames of both types
                    // count. For example, 30 camera plus 30 overlay frames over 2 s gives "FPS:
                    // 30.0".
                    lbl_FPS.Enabled = false;
                    lbl_FPS.Visible = false;
                    TimeSpan timeSpan = DateTime.Now - _firstFrameTimestamp;
                    double framesPerSecond = (_receivedFrameCount_Fusion + _receivedFrameCount_GUI) / (timeSpan.TotalMilliseconds / 1000);
                    lbl_FPS.Text = "FPS: " + framesPerSecond.ToString("0.0");
                    // After 5 s the counters go back to -1, so the next frame opens a new timing
                    // window and the figure tracks recent throughput.
                    if (timeSpan.TotalSeconds > 5)
                    {
                        _receivedFrameCount_GUI = _receivedFrameCount_Fusion = -1;
                    }
                }
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            RedrawScreen();
        }

        /// <summary>
        /// The play and pause buttons share this handler. Only one of them is visible at a time, so
        /// each click flips the state.
        /// </summary>
        private void PlayPauseToolStripButtonClick(object sender, EventArgs e)
        {
            playing = !playing;
            UpdatePlayPauseButton();
        }

        /// <summary>
        /// While paused, ImageReceived drops incoming frames, and the overlay checkbox is disabled.
        /// Update forces an immediate repaint of the toolbar change.
        /// </summary>
        public void UpdatePlayPauseButton()
        {
            pauseToolStripButton.Visible = playing;
            playToolStripButton.Visible = !playing;
            onScreenDisplayCheckBox.Enabled = playing;

            Update();
        }

        /// <summary>
        /// Unsubscribing before StopThread means no frame is handled after this point. The loop
        /// waits up to 10 x 300 ms = 3 s for the thread to exit. The form then closes whether or
        /// not it has ended.
        /// </summary>
        private void UsbVideoDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_listener != null)
            {
                _stopping = true;
                _listener.ImageReceived -= _listener_ImageReceived; // make sure no new events are handled
                _listener.StopThread();
                // wait 3 seconds for the thread to stop
                for (int countDown = 10; _listenerThread.IsAlive && countDown > 0; countDown--)
                {
                    Thread.Sleep(300);
                }
                _listener = null;
                try
                {
                    Engine.CameraMode = GeminiCamera.CameraCommunicationMode.local;
                } catch { /* ensure that we don't crash */ }
            }
        }

        /// <summary>
        /// Shows or hides the remote button panel, then repositions the toggle and swaps its icon
        /// to match.
        /// </summary>
        protected void button_HideShowControls_Click(object sender, EventArgs e)
        {
            splitContainer1.Panel2Collapsed = !splitContainer1.Panel2Collapsed;
            UpdateExpandCollapseIcon();
        }

        /// <summary>
        /// Keeps the toggle button pinned 1 px inside the bottom-right corner of the video panel,
        /// which is why SizeChanged also calls this. The icon is an embedded resource named from
        /// the class namespace. If the resource is missing, the current image is kept.
        /// </summary>
        private void UpdateExpandCollapseIcon()
        {
            button_HideShowControls.Top = splitContainer1.Panel1.Bottom - button_HideShowControls.Height - 1;
            button_HideShowControls.Left = splitContainer1.Panel1.Right - button_HideShowControls.Width - 1;

            Bitmap image = null;
            string imageName = string.Empty;
            if (splitContainer1.Panel2Collapsed)
            {
                imageName = typeof(UsbVideoDialog).Namespace + ".Resources.ExpandIcon.bmp";
            }
            else
            {
                imageName = typeof(UsbVideoDialog).Namespace + ".Resources.CollapseIcon.bmp";
            }
            Stream stream = GetType().Assembly.GetManifestResourceStream(imageName);
            if (stream != null)
            {
                image = new Bitmap(stream);
                stream.Close();
            }
            if (image != null)
            {
                this.button_HideShowControls.Image = image;
            }
        }

        private void UsbVideoDialog_SizeChanged(object sender, EventArgs e)
        {
            UpdateExpandCollapseIcon();
        }

        /// <summary>
        /// Posts one key event to the camera GUI. Without an Engine the call does nothing.
        /// </summary>
        protected void SendButtonMessage(GeminiCamera.GUIAction action, GeminiCamera.Qt_Keymapping key, bool autorepeat=false)
        {
            if (Engine != null)
            {
                Engine.PostGUIEvent_Key(action, key, autorepeat);
                _keypressed = true;
            }
        }
        protected void button_F1_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_F1, false);
        }
        protected void button_F2_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_F2, false);
        }
        protected void button_F3_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_F3, false);
        }
        protected void button_Trigger_Click(object sender, EventArgs e)
        {
            // The trigger button is sent to the camera as the T key.
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_T, false);
        }
        protected void buttonUpArrow_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_Up, false);
        }
        protected void buttonLeftArrow_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_Left, false);
        }
        protected void buttonRightArrow_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_Right, false);
        }
        protected void buttonDownArrow_Click(object sender, EventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_Down, false);
        }

        // image Aspect ratio is 4:3 (640/480)
        private MouseEventArgs mouseToCameraCoordinates(object sender, MouseEventArgs mouseEventArgs)
        {
            // Get size and aspect of PictureBox
            Size dBoxSize;
            // The picture box uses Zoom mode, so the 4:3 image is letterboxed. This method finds
            // the displayed image rectangle and maps the click into it.
            dBoxSize = new Size();
            dBoxSize.Width = (sender as PictureBox).Size.Width;
            dBoxSize.Height = (sender as PictureBox).Size.Height;
            double dBoxAspect = (double)dBoxSize.Width / (double)dBoxSize.Height;

            // Get size and position of image as displayed within Picture box
            Size imageDisplayed;
            imageDisplayed = new Size();
            Point imageDisplayedPos;
            imageDisplayedPos = new Point();
            // 1.33 approximates 640/480. For an 800x300 box (aspect 2.67): width = 300*640/480 =
            // 400, height = 300, X offset = (800-400)/2 = 200.
            if (dBoxAspect > 1.33)
            {
                // Displaybox aspect is wider than image aspect
                // => Image horizontal size is determined by vertical size of image box
                imageDisplayed.Width = (int)(dBoxSize.Height * 640.0 / 480.0);
                imageDisplayed.Width = Math.Max(imageDisplayed.Width, 0);
                imageDisplayed.Width = Math.Min(imageDisplayed.Width, dBoxSize.Width);
                imageDisplayed.Height = dBoxSize.Height;
                // => Image horizontal position is centered across PictureBox 
                imageDisplayedPos.X = (int)(((double)dBoxSize.Width - (double)imageDisplayed.Width) / 2.0);
                imageDisplayedPos.X = Math.Max(imageDisplayedPos.X, 0);
                imageDisplayedPos.X = Math.Min(imageDisplayedPos.X, dBoxSize.Width);
                imageDisplayedPos.Y = 0;
            }
            else
            {
                // Displaybox aspect is longer than image aspect
                // => Image vertical size is determined by horizontal size of image box
                imageDisplayed.Width = dBoxSize.Width;
                // For a 400x600 box (aspect 0.67): height = 400*480/640 = 300, Y offset =
                // (600-300)/2 = 150.
                imageDisplayed.Height = (int)(dBoxSize.Width * 480.0 / 640.0);
                imageDisplayed.Height = Math.Max(imageDisplayed.Height, 0);
                imageDisplayed.Height = Math.Min(imageDisplayed.Height, dBoxSize.Height);
                // => Image vertical position is centered across PictureBox 
                imageDisplayedPos.X = 0;
                imageDisplayedPos.Y = (int)(((double)dBoxSize.Height - (double)imageDisplayed.Height) / 2.0);
                imageDisplayedPos.Y = Math.Max(imageDisplayedPos.Y, 0);
                imageDisplayedPos.Y = Math.Min(imageDisplayedPos.Y, dBoxSize.Height);
            }

            // Convert to PC image coordinates (640 x 480)

            // Is event within bounds of image within picture box?
            Point pcPos;
            pcPos = new Point();
            // Points in the letterbox bars map to (-1,-1), which the mouse handlers treat as
            // "ignore". In the 400x600 example, a click at Y = 50 falls above the image and is
            // ignored.
            if (mouseEventArgs.X < imageDisplayedPos.X ||
                mouseEventArgs.X > imageDisplayedPos.X + imageDisplayed.Width ||
                mouseEventArgs.Y < imageDisplayedPos.Y ||
                mouseEventArgs.Y > imageDisplayedPos.Y + imageDisplayed.Height)
            {
                // No => Out of range
                pcPos.X = -1;
                pcPos.Y = -1;
            }
            else
            {
                // Yes
                // => Convert to camera image coordinates
                Point imageDisplayedPosNorm;
                // The offset is removed, then the point is scaled to 640x480 and clamped to 0..639
                // and 0..479. In the 800x300 example, a click at (400,150) gives (200,150), then
                // (320,240).
                imageDisplayedPosNorm = new Point();
                imageDisplayedPosNorm.X = mouseEventArgs.X - imageDisplayedPos.X;
                imageDisplayedPosNorm.X = Math.Max(imageDisplayedPosNorm.X, 0);
                imageDisplayedPosNorm.Y = mouseEventArgs.Y - imageDisplayedPos.Y;
                imageDisplayedPosNorm.Y = Math.Max(imageDisplayedPosNorm.Y, 0);
                pcPos.X = (int)((double)imageDisplayedPosNorm.X / (double)imageDisplayed.Width * 640.0);
                pcPos.X = Math.Max(pcPos.X, 0);
                pcPos.X = Math.Min(pcPos.X, 640 - 1);
                pcPos.Y = (int)((double)imageDisplayedPosNorm.Y / (double)imageDisplayed.Height * 480.0);
                pcPos.Y = Math.Max(pcPos.Y, 0);
                pcPos.Y = Math.Min(pcPos.Y, 480 - 1);
            }

            // Return coordinates in camera space
            return new MouseEventArgs(mouseEventArgs.Button, mouseEventArgs.Clicks, pcPos.X, pcPos.Y, mouseEventArgs.Delta);
        }
        /// <summary>
        /// Mouse events reach the camera only in SmartView mode, and only when the point lies on
        /// the displayed image.
        /// </summary>
        private void pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (radioButtonSmartView.Checked)
            {
                MouseEventArgs mouseEventArgs = mouseToCameraCoordinates(sender, e);
                if (mouseEventArgs.X != -1 && mouseEventArgs.Y != -1)
                {
                    SendMouseEvent(GeminiCamera.GUIAction.press, mouseEventArgs);
                }
            }
        }
        private void pictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (radioButtonSmartView.Checked)
            {
                MouseEventArgs mouseEventArgs = mouseToCameraCoordinates(sender, e);
                if (mouseEventArgs.X != -1 && mouseEventArgs.Y != -1)
                {
                    SendMouseEvent(GeminiCamera.GUIAction.release, mouseEventArgs);
                }
            }
        }
        private void pictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (radioButtonSmartView.Checked)
            {
                // Moves are forwarded only while the left button is held, so only drags are sent,
                // never hovering.
                if ((e.Button & MouseButtons.Left) != 0)
                {
                    MouseEventArgs mouseEventArgs = mouseToCameraCoordinates(sender, e);
                    if (mouseEventArgs.X != -1 && mouseEventArgs.Y != -1)
                    {
                        SendMouseEvent(GeminiCamera.GUIAction.move, mouseEventArgs);
                    }
                }
            }
        }
        private void SendMouseEvent(GeminiCamera.GUIAction action, MouseEventArgs e)
        {
            if (Engine != null)
            {
                Engine.PostGUIEvent_Mouse(action, e);
                _keypressed = true;
            }
        }

        /// <summary>
        /// Unchecking drops the stored overlay. RedrawScreen then skips drawing until the listener
        /// delivers a new overlay frame.
        /// </summary>
        private void onScreenDisplayCheckBox_Click(object sender, EventArgs e)
        {
            if (onScreenDisplayCheckBox.Checked == false)
            {
                osdText = null;
                RedrawScreen();
            }
        }
        /// <summary>
        /// The laser key is pressed on mouse down and released on mouse up, so the camera sees it
        /// held for as long as the button is held.
        /// </summary>
        protected void button_Laser_MouseDown(object sender, MouseEventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_L, false);
        }
        protected void button_Laser_MouseUp(object sender, MouseEventArgs e)
        {
            SendButtonMessage(GeminiCamera.GUIAction.release, GeminiCamera.Qt_Keymapping.Qt_Key_L, false);
        }
        /// <summary>
        /// The camera GUI is reset first, then F2 is sent, so the key always acts on the top-level
        /// screen.
        /// </summary>
        protected void button_TopMenu_Click(object sender, EventArgs e)
        {
            Engine.PostGUIEvent_ResetGUI(); // Close ative dialog
            SendButtonMessage(GeminiCamera.GUIAction.press, GeminiCamera.Qt_Keymapping.Qt_Key_F2, false);
        }

        /// <summary>
        /// The remote button panel is shown only while SmartView controls the camera.
        /// </summary>
        private void setButtonEnabledStatus(bool enabledStatus)
        {
            if (!enabledStatus)
            {
                splitContainer1.Panel2Collapsed = true;
                return;
            }
            splitContainer1.Panel2Collapsed = false;
        }

        /// <summary>
        /// On cameras without remote control support, every control for choosing the control mode
        /// is hidden, including the panel toggle.
        /// </summary>
        private void setCameraControlProperties(bool cameraSupportsCommandsFromSmartView)
        {
            if (cameraSupportsCommandsFromSmartView)
            {
                panelCameraControl.Show();
                lblCameraControl.Show();
                radioButtonCamera.Show();
                radioButtonSmartView.Show();
            }
            else
            {
                panelCameraControl.Hide();
                lblCameraControl.Hide();
                radioButtonCamera.Hide();
                radioButtonSmartView.Hide();
                button_HideShowControls.Visible = false;
            }
        }
        /// <summary>
        /// Also fires when SmartView is unchecked because Camera was selected. This handler
        /// therefore covers both directions.
        /// </summary>
        private void radioButtonSmartView_CheckedChanged(object sender, EventArgs e)
        {
            setButtonEnabledStatus(radioButtonSmartView.Checked);
            if (radioButtonSmartView.Checked)
            {
                // The remote flag on the listener, when one exists, and the engine mode are
                // switched together.
                if (_listener != null)
                    _listener.InRemoteMode = true;

                Engine.CameraMode = GeminiCamera.CameraCommunicationMode.remote;
                button_HideShowControls.Visible = true;
            }
            else
            {
                if (_listener != null)
                    _listener.InRemoteMode = false;

                Engine.CameraMode = GeminiCamera.CameraCommunicationMode.local;
                button_HideShowControls.Visible = false;
            }
        }

        /// <summary>
        /// With forceNew, the old listener is stopped and its thread awaited before a replacement
        /// is made. Without it, a new listener is created regardless.
        /// </summary>
        private void StartListener(bool forceNew)
        {
            // shut down existing listener
            if (forceNew && _listener != null)
            {
                _listener.StopThread();
                do { } while (_listenerThread.IsAlive);
                _listener = null;
                try
                {
                    if (_listenerThread.IsAlive)
                        _listenerThread.Abort();
                }
                catch { }
                _listenerThread = null;
            }

            // start or re-start listener
            try
            {
                // Transport is chosen by the engine's capability: UDP when streaming is supported,
                // otherwise HTTP. Any exception, including a null Engine, is swallowed and leaves
                // no running thread.
                if (Engine.SupportsUDPStreaming)
                {
                    _listener = new LiveViewListener_UDP();
                }
                else
                {
                    _listener = new LiveViewListener_HTTP();
                }

                _listenerThread = new Thread(() => _listener.StartListening(Engine));
                _listenerThread.Name = "GeminiPlugIn.UsbVideoDialog.ListenerThread";
                // The handler is attached before the thread starts, so the first frame is not
                // missed. The loop then polls every 50 ms until the thread is running.
                _listener.ImageReceived += _listener_ImageReceived;
                _listenerThread.Start();

                while (!_listenerThread.IsAlive) { Thread.Sleep(50); }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Only stores references and updates counters. Drawing happens later on the UI timer, so a
        /// newer frame of the same type replaces an undrawn one. Frames are ignored while paused or
        /// closing.
        /// </summary>
        public void _listener_ImageReceived(object sender, int frameIndex, int imageType, Bitmap image)
        {
            if (_stopping || playing == false)
            {
                return;
            }

            // The first frame after a reset stamps the start of the FPS window and sets both
            // counters from -1 to 0.
            if (_receivedFrameCount_Fusion < 0)
            {
                _firstFrameTimestamp = DateTime.Now;
                _receivedFrameCount_Fusion = _receivedFrameCount_GUI = 0;
            }

            switch (imageType)
            {
                // Type 0 is the camera image and type 1 is the GUI overlay. Types 2 and 3 are
                // accepted but discarded.
                case 0: //camera image, maybe with fusion
                    osdImage = image;
                    _receivedFrameCount_Fusion++;
                    break;
                case 1: //GUI overlays only, clear previous GUI overlay
                    osdText = image;
                    _receivedFrameCount_GUI++;
                    break;
                case 2: //not in use
                    break;
                case 3: //not in use
                    break;
            }
        }
    }
}
