namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using Selmetra.Thermography.IRAccess.Language;
    using Selmetra.Thermography.SmartView.WebUpdate;
    using Raylib.IO.USB;
    using Raylib.IO.USB.Romulus;

    /// <summary>
    /// Provides GUI for enabling the wireless radio feature of a connected camera
    /// </summary>
    public class EnableRadioForm : Form
    {
        // To handle an UpdateInProgress event
        /// <summary>
        /// Provides a delegate handler for specifying the <see cref="EnableRadioForm.InProgressHandler"/> method
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Selmetra.Thermography.SmartView.RomulusPlugIn.UpdateEventArgs"/> instance containing the event data.</param>
        public delegate void InProgressHandler(object sender, UpdateEventArgs e);

        private bool isUpdating;
        public InProgressHandler UpdateInProgressEventHandler;
        /// <summary>
        /// Gets or sets the application eclair file's path.
        /// </summary>
        /// <value>The app file.</value>
        public string AppFile { get; set; }
        public VersionInfo AvailableFirmwareVersion;
        public VersionInfo CameraFirmwareVersion;
        /// <summary>
        /// Gets or sets the connected Raylib engine.
        /// </summary>
        /// <value>The engine.</value>
        public RomDevice Engine { get; set; }
        /// <summary>
        /// Gets or sets the radio firmware file's path.
        /// </summary>
        /// <value>The SPI file.</value>
        public string SpiFile { get; set; }
        /// <summary>
        /// Gets or sets the radio application firmware file's path.
        /// </summary>
        /// <value>The radio file.</value>
        public string RadioFile { get; set; }
        /// <summary>
        /// Gets or sets the language files byte arrays [0..3].
        /// </summary>
        public byte[][] LanguageFiles { get; set; }

        public bool IsUpdateInProgress
        {
            get
            {
                return this.isUpdating;
            }
        }
        private FirmwareUploader uploader;

        private const int batteryNumStatusReadTries = 3;
        private const int batteryStatusReadDelay_ms = 330;
        private const int batteryMinimumCharge = 34;
        private const double batteryChargingCurrentThreshold_amps = -0.05;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnableRadioForm"/> class.
        /// </summary>
        public EnableRadioForm()
        {
            deviceInfo = null;

            InitializeComponent();
            updateButton.Enabled = false;
            textBoxAuthResult.Visible = false;
            textBoxProgress.Enabled = false;
            textBoxDisconnectWarning.Visible = false;
            linkCnxIntro.Visible = false;
            labelSeperator1.AutoSize = false;
            labelSeperator1.Height = 2;
            labelSeperator1.BorderStyle = BorderStyle.Fixed3D;
            labelSeperator2.AutoSize = false;
            labelSeperator2.Height = 2;
            labelSeperator2.BorderStyle = BorderStyle.Fixed3D;
            UpdateTranslations();
            this.isUpdating = false;
            UpdateInProgressEventHandler = null;
        }

        private void UpdateTranslations()
        {
            // Internationalize
            this.Text = LanguageLookup.GetString("ENABLE_CNX");
            SetTextBoxText(ref this.textBox1, LanguageLookup.GetString("MESSAGE_VISIT_SELMETRA_WEBSITE_FOR_AUTHORIZATION_CODE"));
            this.CancelButton.Text = LanguageLookup.GetString("CANCEL");
            this.updateButton.Text = LanguageLookup.GetString("ENABLE_CNX");
            this.textBoxAuthCodeMessage.Text = LanguageLookup.GetString("LABEL_CNX_ENTER_AUTHORIZATION_CODE");
            this.labelAuthRequestWebsite.Text = LanguageLookup.GetString("LABEL_CNX_AUTHORIZATION_REQUEST_WEBSITE");
            SetTextBoxText(ref this.textBoxProgress, LanguageLookup.GetString("LABEL_CNX_ENABLE_PROGRESS"));
            this.labelCameraSerialNum.Text = LanguageLookup.GetString("LABEL_CAMERA_SERIAL_NUMBER");

            this.linkCnxRequest.Text = Selmetra.Thermography.SmartView.WebUpdate.WebUtils.RadioEnableRequestURL;
            this.linkCnxIntro.Visible = false;

        }

        /// <summary>
        /// Show the form
        /// Shows the <see cref="EnableRadioForm"/> form
        /// </summary>
        /// <returns>DialogResult</returns>
        new public DialogResult ShowDialog()
        {
            try
            {
                this.deviceInfo = this.Engine.ReadDeviceInfo();
                string tmpSerialString = "";
                if (this.deviceInfo != null)
                {
                    tmpSerialString = this.deviceInfo.SerialNo;
                }
                this.textActualSerialNum.Text = tmpSerialString;
                this.textActualSerialNum.Visible = true;
            }
            catch
            {
                this.textActualSerialNum.Text = "";
                this.textActualSerialNum.Visible = false;
            }

            return base.ShowDialog();


        }

        private void SetUpdating(bool updating)
        {
            this.isUpdating = updating;
            if (this.UpdateInProgressEventHandler != null)
            {
                UpdateEventArgs args = new UpdateEventArgs(updating);
                this.UpdateInProgressEventHandler(this, args);
            }
        }

        /// <summary>
        /// Changes the text box to read only.
        /// </summary>
        /// <param name="box">The text box.</param>
        /// <param name="text">The text to set the text box to.</param>
        private void SetTextBoxText(ref TextBox box, string text)
        {
            // Allow newlines to be dynamically inserted into text, use "\\n".
            box.Lines = text.Split(new string[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries);
            box.ReadOnly = true;
        }

        /// <summary>
        /// Determines whether the power conditions are okay for update.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if power is okay for update; otherwise, <c>false</c>.
        /// </returns>
        private bool IsPowerOkForUpdate()
        {
            BatteryData battery = new BatteryData();
            try
            {
                // This loop attempts to read battery levels until finding a non-cached value (i.e. not in an ADC Acquisition cycle)
                for (int x = 0; x < batteryNumStatusReadTries; x++)
                {
                    Engine.GetBatteryData(ref battery);
                    if (battery.Status == 0xDEAD && x < batteryNumStatusReadTries - 1)
                    {
                        Thread.Sleep(batteryStatusReadDelay_ms);
                        continue;
                    }
                    // if battery status reads good, check the charge value instead to compensate for lag on plugging cable into camera connector.
                    if (!(battery.ChargeLevel < batteryMinimumCharge && battery.Current < batteryChargingCurrentThreshold_amps))
                    {
                        break;
                    }
                    // Not enough power to run the update
                    throw new Exception("Firmware Upgrade Prevented: Battery is low and AC is not plugged in");
                }
            }
            catch
            {
                // Not enough power to run the update
                return false;
            }
            return true;
        }


        /// <summary>
        /// Determines whether or not the authorization code is correct
        /// </summary>
        /// <param name="codeToTest">The hexadecimal-string value to test.</param>
        /// <returns>
        /// 	<c>true</c> if good; otherwise, <c>false</c>.
        /// </returns>
        private bool VerifyAuthCode(string codeToTest)
        {
            // get rid of white spaces at beginning or end of the string
            codeToTest = codeToTest.Trim();

            if ((codeToTest.Length & 0x1) == 0x1)
            {
                // code is not of even length - can't convert to an integer!
                return false;
            }

            bool retValue = false;
            // convert from ASCII to binary 
            try
            {
                byte[] codeBytes = new byte[codeToTest.Length / 2];

                for (int x = 0; x < codeToTest.Length; x += 2)
                {
                    string tstr = codeToTest.Substring(x, 2);
                    codeBytes[x / 2] = Byte.Parse(tstr, System.Globalization.NumberStyles.HexNumber);
                }

                // get the serial number and append "_CNXUPDT".  Hash the result and compare against code
                string hashStr = Engine.ReadDeviceInfo().SerialNo;
                hashStr += "_CNXUPDT";
                ASCIIEncoding asciiEncoder = new ASCIIEncoding();
                byte[] toHash = asciiEncoder.GetBytes(hashStr);

                // hash the value and compare it with the code entered into textBoxAuthCode
                if (FirmwareInformation.TestRawDataCheckSum_SHA256(toHash, codeBytes, 5))
                {
                    retValue = true;
                }
            }
            catch (Exception)
            {
                retValue = false;
            }
            return retValue;
        }

        private void OpenCnxAuthorizationRequestSite()
        {
            // Make sure the URL isn't empty
            if (!String.IsNullOrEmpty(WebUtils.RadioEnableRequestURL))
            {
                try
                {
                    string model = "";
                    string region = "";
                    string serial = "";

                    if (this.deviceInfo != null)
                    {
                        model = this.deviceInfo.DeviceName;
                        serial = this.deviceInfo.SerialNo;
                        if ((this.deviceInfo.Flags & 1u) != 0u)
                        {
                            region = "9";
                        }
                        else
                        {
                            region = "30";
                        }
                    }


                    string url = WebUtils.RadioEnableRequestURL + "?language=" + LanguageLookup.OSCurrentUICulture + "&sn=" + serial + "&model=" + model + "&rate=" + region + "&feature=CNXWireless";


                    // only proceed if we have a non-null, non-empty request URL and address
                    if (!String.IsNullOrEmpty(WebUtils.RadioEnableRequestURL) &&
                        !String.IsNullOrEmpty(url) &&
                        url.StartsWith("http://activation.example/radio-enable"))
                    {
                        System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
                        System.Diagnostics.ProcessStartInfo myProcessStartInfo = new System.Diagnostics.ProcessStartInfo(url);
                        myProcess.StartInfo = myProcessStartInfo;
                        myProcess.Start();
                    }
                }
                catch
                {
                }
            }
        }

        private void OpenCnxIntroductionSite()
        {
            string requestUrl = WebUtils.RadioEnableRequestURL;

            // only proceed if we have a non-null, non-empty request URL and address
            if (!String.IsNullOrEmpty(requestUrl) && requestUrl.StartsWith("http://activation.example/radio-enable"))
            {
                try
                {
                    System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
                    System.Diagnostics.ProcessStartInfo myProcessStartInfo = new System.Diagnostics.ProcessStartInfo(requestUrl);
                    myProcess.StartInfo = myProcessStartInfo;
                    myProcess.Start();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the UpdateButton control
        /// Overrides the base Control UpdateButtonClick function
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UpdateButtonClick(object sender, EventArgs e)
        {
            // Check the code to see if it's correct...
            if (this.VerifyAuthCode(textBoxAuthCode.Text))
            {
                this.SetUpdating(true);     // Need to wait until after the auth code is verified or the MIU Driver can start downloading the firmware prematurely
                if (!IsPowerOkForUpdate())
                {
                    MessageBox.Show(LanguageLookup.GetString("MESSAGE_CHARGE_BATTERY_OR_CONNECT_AC_POWER"),
                                    LanguageLookup.GetString("CAMERA_FIRMWARE"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation,
                                    MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly);
                    this.SetUpdating(false);     // release the update lock
                    return;
                }

                SetTextBoxText(ref textBoxAuthResult, LanguageLookup.GetString("MESSAGE_CNX_AUTHORIZATION_CODE_IS_GOOD"));
                textBoxAuthResult.Visible = true;


                textBoxProgress.Enabled = true;
                this.updateButton.Text = LanguageLookup.GetString("UPDATING");
                this.updateButton.Enabled = false;
                this.CancelButton.Enabled = false;
                this.ActiveControl = this.progressBar;

                SetTextBoxText(ref this.textBoxProgress, LanguageLookup.GetString("MESSAGE_ENABLING_CNX_FEATURE"));
                SetTextBoxText(ref this.textBoxDisconnectWarning, LanguageLookup.GetString("MESSAGE_DO_NOT_DISCONNECT"));
                textBoxDisconnectWarning.Visible = true;

                // Begin the update 
                this.uploader = new FirmwareUploader(this.Engine, this.AppFile, this.SpiFile, this.RadioFile, this.LanguageFiles,
                                                     AvailableFirmwareVersion, CameraFirmwareVersion, true);
                this.uploader.ProgressChanged += new EventHandler(this.UploaderProgressChanged);
                this.uploader.UploadFinished += new FirmwareUploader.UploadFinishedHandler(UploaderUploadFinished);

                Thread uploaderThread = new Thread(this.uploader.Start);
                uploaderThread.Start();
            }
            else
            {
                SetTextBoxText(ref textBoxAuthResult, LanguageLookup.GetString("MESSAGE_CNX_AUTHORIZATION_CODE_IS_BAD"));
                textBoxAuthResult.Visible = true;
                this.ActiveControl = this.textBoxAuthCode;

            }
        }

        /// <summary>
        /// Handles the UploadFinished event of the Uploader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UploaderUploadFinished(object sender, UpdateCompleteEventArgs e)
        {
            if (textBox1.InvokeRequired)
            {
                // Use Invoke to post the update event on the correct thread (Windows Forms Thread)
                this.Invoke(new MethodInvoker(delegate
                {
                    if (e.updateSuccessful)
                    {
                        this.textBoxProgress.Text = LanguageLookup.GetString("MESSAGE_CNX_FEATURE_ENABLED");
                        this.linkCnxIntro.Visible = true;
                    }
                    else
                    {
                        this.textBoxProgress.Text = LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE");
                        this.linkCnxIntro.Visible = false;
                    };
                    this.updateButton.Text = LanguageLookup.GetString("FINISHED");
                    this.CancelButton.Text = LanguageLookup.GetString("CLOSE");
                    this.CancelButton.Enabled = true;

                    this.textBoxDisconnectWarning.Visible = false;
                    this.SetUpdating(false);
                }));
            }
            else
            {
                if (e.updateSuccessful)
                {
                    this.textBoxProgress.Text = LanguageLookup.GetString("MESSAGE_CNX_FEATURE_ENABLED");
                    this.linkCnxIntro.Visible = true;
                }
                else
                {
                    this.textBoxProgress.Text = LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE");
                    this.linkCnxIntro.Visible = false;
                };
                this.updateButton.Text = LanguageLookup.GetString("FINISHED");
                this.CancelButton.Text = LanguageLookup.GetString("CLOSE");
                this.CancelButton.Enabled = true;

                this.textBoxDisconnectWarning.Visible = false;
                this.SetUpdating(false);

            }
        }

        /// <summary>
        /// Handles the ProgressChanged event of the Uploader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UploaderProgressChanged(object sender, EventArgs e)
        {
            if (this.uploader != null && uploader.ProgressPercent >= 0 && uploader.ProgressPercent <= 100)
            {
                SetProgress(this.uploader.ProgressPercent);
            }
        }

        /// <summary>
        /// Invokes a Delegate to set the progress with the given percent.
        /// </summary>
        /// <param name="percent">The percent.</param>
        private void SetProgress(int percent)
        {
            if (this.progressBar.InvokeRequired)
            {
                // Use Invoke to post the update event on the correct thread (Windows Forms Thread)
                this.Invoke(new MethodInvoker(delegate
                {
                    this.progressBar.Value = percent;
                }));
            }
            else
            {
                this.progressBar.Value = percent;
            }
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closes the <see cref="EnableRadioForm"/> form.
        /// </summary>
        public new void Close()
        {
            if (this.InvokeRequired)
            {
                // Use Invoke to post the update event on the correct thread (Windows Forms Thread)
                this.Invoke(new MethodInvoker(this.Close));
            }
            else
            {
                this.SetUpdating(false);
                base.Close();
            }
        }

        /// <summary>
        /// Safely invokes the Bring To Front command on this form.
        /// </summary>
        public void BringToFrontThreadSafe()
        {
            if (this.InvokeRequired)
            {
                // Use Invoke to post the update event on the correct thread (Windows Forms Thread)
                this.Invoke(new MethodInvoker(this.BringToFrontThreadSafe));
                return;
            }
            this.BringToFront();
        }

        private Rom_DeviceInfo deviceInfo;

        private void textBoxAuthCode_TextChanged(object sender, EventArgs e)
        {
            this.updateButton.Enabled = true;
            this.textBoxAuthResult.Visible = false;
        }

        private void textBoxAuthCode_Leave(object sender, EventArgs e)
        {
        }

        private void linkCnxRequest_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.OpenCnxAuthorizationRequestSite();
        }

        private void linkCnxIntro_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.OpenCnxIntroductionSite();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CancelButton = new System.Windows.Forms.Button();
            this.updateButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBoxAuthCodeMessage = new System.Windows.Forms.TextBox();
            this.textBoxAuthCode = new System.Windows.Forms.TextBox();
            this.linkCnxRequest = new System.Windows.Forms.LinkLabel();
            this.labelAuthRequestWebsite = new System.Windows.Forms.Label();
            this.labelSeperator1 = new System.Windows.Forms.Label();
            this.labelSeperator2 = new System.Windows.Forms.Label();
            this.textBoxProgress = new System.Windows.Forms.TextBox();
            this.textBoxAuthResult = new System.Windows.Forms.TextBox();
            this.linkCnxIntro = new System.Windows.Forms.LinkLabel();
            this.labelCameraSerialNum = new System.Windows.Forms.Label();
            this.textActualSerialNum = new System.Windows.Forms.TextBox();
            this.textBoxDisconnectWarning = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(12, 445);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 6;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // updateButton
            // 
            this.updateButton.Location = new System.Drawing.Point(12, 228);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(116, 23);
            this.updateButton.TabIndex = 5;
            this.updateButton.Text = "Enable CNX";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.UpdateButtonClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 416);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(410, 23);
            this.progressBar.TabIndex = 7;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(410, 89);
            this.textBox1.TabIndex = 8;
            this.textBox1.Text = "Instructions\r\nLine 2\r\nLine 2\r\nLine 4\r\nLine 5";
            // 
            // textBoxAuthCodeMessage
            // 
            this.textBoxAuthCodeMessage.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxAuthCodeMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxAuthCodeMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxAuthCodeMessage.Location = new System.Drawing.Point(12, 179);
            this.textBoxAuthCodeMessage.Multiline = true;
            this.textBoxAuthCodeMessage.Name = "textBoxAuthCodeMessage";
            this.textBoxAuthCodeMessage.ReadOnly = true;
            this.textBoxAuthCodeMessage.Size = new System.Drawing.Size(227, 20);
            this.textBoxAuthCodeMessage.TabIndex = 8;
            this.textBoxAuthCodeMessage.Text = "Auth Code:";
            // 
            // textBoxAuthCode
            // 
            this.textBoxAuthCode.Location = new System.Drawing.Point(12, 202);
            this.textBoxAuthCode.MaxLength = 20;
            this.textBoxAuthCode.Name = "textBoxAuthCode";
            this.textBoxAuthCode.Size = new System.Drawing.Size(176, 20);
            this.textBoxAuthCode.TabIndex = 9;
            this.textBoxAuthCode.TextChanged += new System.EventHandler(this.textBoxAuthCode_TextChanged);
            this.textBoxAuthCode.Leave += new System.EventHandler(this.textBoxAuthCode_Leave);
            // 
            // linkCnxRequest
            // 
            this.linkCnxRequest.AutoSize = true;
            this.linkCnxRequest.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkCnxRequest.Location = new System.Drawing.Point(223, 102);
            this.linkCnxRequest.Name = "linkCnxRequest";
            this.linkCnxRequest.Size = new System.Drawing.Size(92, 16);
            this.linkCnxRequest.TabIndex = 10;
            this.linkCnxRequest.TabStop = true;
            this.linkCnxRequest.Text = "link goes here";
            this.linkCnxRequest.VisitedLinkColor = System.Drawing.Color.Blue;
            this.linkCnxRequest.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCnxRequest_LinkClicked);
            // 
            // labelAuthRequestWebsite
            // 
            this.labelAuthRequestWebsite.AutoSize = true;
            this.labelAuthRequestWebsite.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelAuthRequestWebsite.Location = new System.Drawing.Point(9, 102);
            this.labelAuthRequestWebsite.Name = "labelAuthRequestWebsite";
            this.labelAuthRequestWebsite.Size = new System.Drawing.Size(160, 16);
            this.labelAuthRequestWebsite.TabIndex = 11;
            this.labelAuthRequestWebsite.Text = "Auth Request Web Label:";
            // 
            // labelSeperator1
            // 
            this.labelSeperator1.Location = new System.Drawing.Point(12, 154);
            this.labelSeperator1.Name = "labelSeperator1";
            this.labelSeperator1.Size = new System.Drawing.Size(413, 22);
            this.labelSeperator1.TabIndex = 12;
            this.labelSeperator1.Text = "labelSeperator1";
            // 
            // labelSeperator2
            // 
            this.labelSeperator2.Location = new System.Drawing.Point(12, 280);
            this.labelSeperator2.Name = "labelSeperator2";
            this.labelSeperator2.Size = new System.Drawing.Size(413, 15);
            this.labelSeperator2.TabIndex = 12;
            this.labelSeperator2.Text = "labelSeperator2";
            // 
            // textBoxProgress
            // 
            this.textBoxProgress.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxProgress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxProgress.Location = new System.Drawing.Point(12, 298);
            this.textBoxProgress.Multiline = true;
            this.textBoxProgress.Name = "textBoxProgress";
            this.textBoxProgress.ReadOnly = true;
            this.textBoxProgress.Size = new System.Drawing.Size(406, 51);
            this.textBoxProgress.TabIndex = 13;
            this.textBoxProgress.Text = "Message CNX Progress\r\nLine 2\r\nLine 3\r\nLine 4";
            // 
            // textBoxAuthResult
            // 
            this.textBoxAuthResult.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxAuthResult.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxAuthResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxAuthResult.Location = new System.Drawing.Point(194, 179);
            this.textBoxAuthResult.Multiline = true;
            this.textBoxAuthResult.Name = "textBoxAuthResult";
            this.textBoxAuthResult.ReadOnly = true;
            this.textBoxAuthResult.Size = new System.Drawing.Size(224, 98);
            this.textBoxAuthResult.TabIndex = 14;
            this.textBoxAuthResult.Text = "Authorization Result";
            // 
            // linkCnxIntro
            // 
            this.linkCnxIntro.AutoSize = true;
            this.linkCnxIntro.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkCnxIntro.Location = new System.Drawing.Point(9, 352);
            this.linkCnxIntro.Name = "linkCnxIntro";
            this.linkCnxIntro.Size = new System.Drawing.Size(92, 16);
            this.linkCnxIntro.TabIndex = 10;
            this.linkCnxIntro.TabStop = true;
            this.linkCnxIntro.Text = "link goes here";
            this.linkCnxIntro.VisitedLinkColor = System.Drawing.Color.Blue;
            this.linkCnxIntro.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCnxIntro_LinkClicked);
            // 
            // labelCameraSerialNum
            // 
            this.labelCameraSerialNum.AutoSize = true;
            this.labelCameraSerialNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCameraSerialNum.Location = new System.Drawing.Point(9, 126);
            this.labelCameraSerialNum.Name = "labelCameraSerialNum";
            this.labelCameraSerialNum.Size = new System.Drawing.Size(85, 16);
            this.labelCameraSerialNum.TabIndex = 11;
            this.labelCameraSerialNum.Text = "Camera S/N:";
            // 
            // textActualSerialNum
            // 
            this.textActualSerialNum.Location = new System.Drawing.Point(226, 125);
            this.textActualSerialNum.Name = "textActualSerialNum";
            this.textActualSerialNum.ReadOnly = true;
            this.textActualSerialNum.Size = new System.Drawing.Size(142, 20);
            this.textActualSerialNum.TabIndex = 15;
            // 
            // textBoxDisconnectWarning
            // 
            this.textBoxDisconnectWarning.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxDisconnectWarning.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxDisconnectWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxDisconnectWarning.Location = new System.Drawing.Point(12, 376);
            this.textBoxDisconnectWarning.Multiline = true;
            this.textBoxDisconnectWarning.Name = "textBoxDisconnectWarning";
            this.textBoxDisconnectWarning.ReadOnly = true;
            this.textBoxDisconnectWarning.Size = new System.Drawing.Size(406, 35);
            this.textBoxDisconnectWarning.TabIndex = 13;
            this.textBoxDisconnectWarning.Text = "Do not disconnect message.\r\nLine 2";
            // 
            // EnableRadioForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 474);
            this.ControlBox = false;
            this.Controls.Add(this.textActualSerialNum);
            this.Controls.Add(this.textBoxAuthResult);
            this.Controls.Add(this.textBoxDisconnectWarning);
            this.Controls.Add(this.textBoxProgress);
            this.Controls.Add(this.labelSeperator2);
            this.Controls.Add(this.labelSeperator1);
            this.Controls.Add(this.labelCameraSerialNum);
            this.Controls.Add(this.labelAuthRequestWebsite);
            this.Controls.Add(this.linkCnxIntro);
            this.Controls.Add(this.linkCnxRequest);
            this.Controls.Add(this.textBoxAuthCode);
            this.Controls.Add(this.textBoxAuthCodeMessage);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "EnableCnxForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "EnableCnxForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components;
        private Button CancelButton;
        private Button updateButton;
        private ProgressBar progressBar;
        private TextBox textBox1;
        private TextBox textBoxAuthCodeMessage;
        private TextBox textBoxAuthCode;
        private LinkLabel linkCnxRequest;
        private Label labelAuthRequestWebsite;
        private Label labelSeperator1;
        private Label labelSeperator2;
        private TextBox textBoxProgress;
        private TextBox textBoxAuthResult;
        private LinkLabel linkCnxIntro;
        private Label labelCameraSerialNum;
        private TextBox textActualSerialNum;
        private TextBox textBoxDisconnectWarning;
    }
}
