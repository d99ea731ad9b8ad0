using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.WebUpdate;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public partial class EnableRadioForm : Form
    {
        public enum EnableType
        {
            WiFi,
            BluetoothClassic,
            BluetoothLowEnergy,
            CNX
        }
        #region Class Fields

        private bool isUpdating;

        public InProgressHandler UpdateInProgressEventHandler;

        public delegate void InProgressHandler(object sender, UpdateEventArgs e);

        /// <summary>
        /// The firmware version found on the fileSystem
        /// </summary>
        public VersionInfo AvailableFirmwareVersion;

        /// <summary>
        /// The current version found on the camera.
        /// </summary>
        public VersionInfo CameraFirmwareVersion;

        /// <summary>
        /// Object that does the actual uploading
        /// </summary>
        private FirmwareUploader uploader;

        /// <summary>Battery must be at least this charged to allow enabling radio transmitter.</summary>
        private const int batteryMinimumCharge = 34;
        /// <summary>Battery is only charging if the charge current is less than this value.</summary>
        private const double batteryChargingCurrentThreshold_amps = -0.05;
        #endregion

        JsonCameraInfo_Rev3 _camInfo = null;

        private const int batteryNumStatusReadTries = 3;
        private const int batteryStatusReadDelay_ms = 330;

        #region Class Properties

        /// <summary>
        /// The Gemini Engine Object
        /// </summary>
        public GeminiCamera Engine { get; set; }

        /// <summary>
        /// The type of the Enable request - otherwise defaults to the CNX Wireless one
        /// </summary>
        public EnableType EnableWirelessType { get; set; }

        public bool IsUpdateInProgress => isUpdating;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public EnableRadioForm(EnableType enableType)
        {
            EnableWirelessType = enableType;

            _camInfo = null;
            // load the default strings in the ControlProperties file  
            InitializeComponent();
            updateButton.Enabled = false;
            UpdateTranslations();
            isUpdating = false;
            UpdateInProgressEventHandler = null;
        }

        /// <summary>
        /// Update all the controls with text strings from the current languagpack
        /// </summary>
        private void UpdateTranslations()
        {
            this.Text = LanguageLookup.GetString("ENABLE_RADIO_WIFI");    //$NON-NLS-1$
            updateButton.Text = LanguageLookup.GetString("ENABLE_RADIO_WIFI");    //$NON-NLS-1$
            updateButton.Enabled = true;
            CancelButton.Text = LanguageLookup.GetString("CANCEL");    //$NON-NLS-1$
            this.labelCameraSerialNum.Text = LanguageLookup.GetString("LABEL_CAMERA_SERIAL_NUMBER");  //$NON-NLS-1$
        }

        public new DialogResult ShowDialog()
        {
            try
            {
                _camInfo = Engine.GetCameraInfo_Rev3();

                string camSN = "";

                if (_camInfo != null)
                {
                    camSN = _camInfo.camera_serial_number;
                }
                textActualSerialNum.Text = camSN;
                textActualSerialNum.Visible = true;
            }
            catch
            {
                textActualSerialNum.Text = "";
                textActualSerialNum.Visible = false;
            }

            return base.ShowDialog();
        }

        private void SetUpdating(bool updating)
        {
            isUpdating = updating;
            if (UpdateInProgressEventHandler != null)
            {
                UpdateEventArgs args = new UpdateEventArgs(updating);
                UpdateInProgressEventHandler(this, args);
            }
        }

        private void SetTextBoxText(ref TextBox box, string text)
        {
            box.Lines = text.Split(new string[] {"\\n"}, StringSplitOptions.RemoveEmptyEntries);
            box.ReadOnly = true;
        }

        private bool IsPowerOkForUpdate()
        {
            return true;
        }

        private bool VerifyAuthCode(string codeToTest)
        {
            codeToTest = codeToTest.Trim();
            if ((codeToTest.Length & 1) == 1)
            {
                // must be an even number of hex digits
                return false;
            }

			bool isValid = false;
            try
            {
                byte[] secretByteArray = new byte[codeToTest.Length/2];
                for (int i = 0; i < codeToTest.Length; i +=2) // for each byte
                {
					secretByteArray[i/2] = byte.Parse(codeToTest.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                }

                _camInfo = Engine.GetCameraInfo_Rev3();

                EnableType[] supportedTypes = new EnableType[]
                {
                    EnableType.WiFi,
                    EnableType.BluetoothClassic, 
                    EnableType.BluetoothLowEnergy, 
                    EnableType.CNX
                };

                foreach(EnableType type in supportedTypes)
                {                    
                    string camSN = _camInfo.camera_serial_number;
                    camSN += GetSecretStringForEnableRequest(EnableWirelessType);

                    bool isKeyValid = FirmwareInformation.TestRawDataCheckSum_SHA256(new ASCIIEncoding().GetBytes(camSN), secretByteArray, 5);
                    if (isKeyValid)
                    {
                        isValid = true;
                    }
                }
            }
            catch (Exception)
            {
                isValid = false;
            }
			return isValid;
        }

      	EnableType[] VerifyAuthCode_MultiRadio(string codeToTest)
      	{
          	var features = new System.Collections.Generic.SortedSet<EnableType>();
          	codeToTest = codeToTest.Trim();          	

            if ((codeToTest.Length & 1) != 1)
            {
	            try
	            {
	                byte[] hash = new byte[codeToTest.Length / 2];
	                
	                for (int i = 0; i < codeToTest.Length; i += 2) // for each byte
	                    hash[i / 2] = byte.Parse(codeToTest.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);

	                _camInfo = Engine.GetCameraInfo_Rev3();

		            var variants = new System.Collections.Generic.List<EnableType[]>();
		            
	                variants.Add(new EnableType[] {EnableType.WiFi});
	                variants.Add(new EnableType[] {EnableType.BluetoothClassic});
	                variants.Add(new EnableType[] {EnableType.BluetoothLowEnergy});
	                variants.Add(new EnableType[] {EnableType.CNX});
	                
	                variants.Add(new EnableType[] {EnableType.WiFi, EnableType.BluetoothClassic});
	                variants.Add(new EnableType[] {EnableType.WiFi, EnableType.BluetoothLowEnergy});
	                variants.Add(new EnableType[] {EnableType.WiFi, EnableType.CNX}); 
	                variants.Add(new EnableType[] {EnableType.BluetoothClassic, EnableType.BluetoothLowEnergy});
	                variants.Add(new EnableType[] {EnableType.BluetoothClassic, EnableType.CNX});
	                variants.Add(new EnableType[] {EnableType.BluetoothLowEnergy, EnableType.CNX});

	                variants.Add(new EnableType[] {EnableType.WiFi, EnableType.BluetoothClassic, EnableType.BluetoothLowEnergy});
	                variants.Add(new EnableType[] {EnableType.WiFi, EnableType.BluetoothLowEnergy, EnableType.CNX});
	                variants.Add(new EnableType[] {EnableType.BluetoothClassic, EnableType.BluetoothLowEnergy, EnableType.CNX});

	                variants.Add(new EnableType[] {EnableType.WiFi, EnableType.BluetoothClassic, EnableType.BluetoothLowEnergy, EnableType.CNX});

	                foreach (var currentVariant in variants) {
	                    string sn = _camInfo.camera_serial_number;
	                    
	                    foreach (var feature in currentVariant) {
                            sn += GetSecretStringForEnableRequest(feature);
                            sn += ",";
	                    }
                        
	                    bool isKeyValid = FirmwareInformation.TestRawDataCheckSum_SHA256(new ASCIIEncoding().GetBytes(sn.ToUpper()), hash, 5);
	                    if (isKeyValid)
	                    {
		                    foreach (var feature in currentVariant) {
			                    features.Add(feature);
		                    }
		                    
	                        break;
	                    }
	                }
	            }
	            catch (Exception)
	            {
					features.Clear();
	            }
            }
            
            var ret = new EnableType[features.Count];
            features.CopyTo(ret);
            return ret;
      	}

        private void OpenCnxAuthorizationRequestSite()
        {
            if (!string.IsNullOrEmpty(WebUtils.RadioEnableRequestURL))
            {
                try
                {
                    string cameraModel = "";
                    string cameraFrameRate = "";
                    string cameraSerialNumber = "";
                    bool hasCameraInfo = false;

                    if (_camInfo != null)
                    {
                        CameraInfo_Mir engineInfo = null;

                        try
                        {
                            engineInfo = Engine.GetEngineInfo();
                            cameraSerialNumber = _camInfo.camera_serial_number;
                            if (cameraSerialNumber.ToUpper().StartsWith("TI32S"))
                            {
                                hasCameraInfo = false;
                            }
                            else
                            {
                                switch (engineInfo.EngineModelNumber)
                                {
                                    case 150:
                                    case 200:
                                    case 300:
                                    case 400:
                                    case 450:
                                    case 480:
                                    case 500:
                                    case 520:
                                    case 560:
                                    case 580:
                                        string[] chunks = cameraSerialNumber.Split(new char[]{'-'});
                                        if (chunks.Length >= 1)
                                            cameraModel = chunks[0];
                                        break;

                                    default:
                                        cameraModel = "Ti" + engineInfo.EngineModelNumber.ToString();
                                        break;
                                }

                                switch (engineInfo.EngineFrameRate)
                                {
                                    case 30:
                                    case 60:
                                        cameraFrameRate = engineInfo.EngineFrameRate.ToString();
                                        break;
                                    default:
                                        cameraFrameRate = "9";
                                        break;
                                }
                            }
                        }
                        catch
                        {
                            hasCameraInfo = false;
                        }

                        if (!hasCameraInfo)
                        {
                            JsonCameraInfo_Rev3 camInfo = Engine.GetCameraInfo_Rev3();
                            if (camInfo != null)
                            {
                                cameraSerialNumber = camInfo.camera_serial_number;
                                string[] chunks = cameraSerialNumber.Split(new char[] {'-'});
                                if (chunks.Length >= 1)
                                    cameraModel = chunks[0];
                                cameraFrameRate = camInfo.camera_frame_rate.ToString();
                                if ("0" == cameraFrameRate)
                                {
                                    switch (cameraModel.ToUpperInvariant())
                                    {
                                        case "TIS10":
                                        case "TIS20":
                                        case "TIS40":                                        
                                        case "TIS50":
                                        case "TIS60":
                                            cameraFrameRate = "9";
                                            break;
                                        case "TIS45":
                                        case "TIS55":
                                        case "TIS65":
                                        case "TIS75":
                                            cameraFrameRate = "9";
                                            break;
                                    }
                                }
                                hasCameraInfo = true;
                            }
                        }
                    }

                    if (hasCameraInfo)
                    {
                        string featureParameter = GetFeatureStringForEnableRequest(EnableWirelessType);

                        string urlString = WebUtils.RadioEnableRequestURL +
                                       "?language=" + LanguageLookup.OSCurrentUICulture +
                                       "&sn=" + cameraSerialNumber + 
                                       "&model=" + cameraModel + 
                                       "&rate=" + cameraFrameRate + 
                                       "&feature=" + featureParameter;
                        System.Text.RegularExpressions.Regex integrity = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9]*$");
                        if (!string.IsNullOrEmpty(urlString) &&
                            !string.IsNullOrEmpty(WebUtils.RadioEnableRequestURL) &&
                            urlString.StartsWith("http://radio-enable.example/IG-GLOBAL-TI-2015-WICERTS-GLOBAL-LP-ENABLE-1-A") &&
                            integrity.IsMatch(cameraSerialNumber) && integrity.IsMatch(cameraModel) && integrity.IsMatch(cameraFrameRate) &&
                            urlString.EndsWith(featureParameter) &&
                            !string.IsNullOrEmpty(featureParameter))
                        {

                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                            p.StartInfo = new System.Diagnostics.ProcessStartInfo(urlString);
                            p.Start();
                        }
                    }
                }
                catch
                {
                    // do nothing.
                }
            }
        }

        private string GetFeatureStringForEnableRequest(EnableType featureType)
        {
            string featureParameter = string.Empty;
            switch (featureType)
            {
                case EnableType.WiFi:
                    featureParameter = "Wifi";
                    break;
                case EnableType.BluetoothClassic:
                    featureParameter = "BTC";
                    break;
                case EnableType.BluetoothLowEnergy:
                    featureParameter = "BLE";
                    break;
                case EnableType.CNX:
                    featureParameter = "CNXWireless";
                    break;
            }

            return featureParameter;
        }

        private string GetSecretStringForEnableRequest(EnableType featureType)
        {
            string secretCode = string.Empty;
            switch (featureType)
            {
                case EnableType.WiFi:
                    secretCode = "<WIFI_SECRET>";
                    break;
                case EnableType.BluetoothClassic:
                    secretCode = "<BTC_SECRET>";
                    break;
                case EnableType.BluetoothLowEnergy:
                    secretCode = "<BLE_SECRET>";
                    break;
                case EnableType.CNX:
                    secretCode = "<CNX_SECRET>";
                    break;
            }

            return secretCode;
        }

        private void UpdateButtonClick(object sender, EventArgs e)
        {
            SetUpdating(true);
            updateButton.Text = LanguageLookup.GetString("UPDATING");   //$NON-NLS-1$
            updateButton.Enabled = false;
            CancelButton.Enabled = false;

            Engine.EnableRadio(EnableType.WiFi);
            Engine.EnableRadio(EnableType.CNX);
            Engine.EnableRadio(EnableType.BluetoothClassic);
            Engine.EnableRadio(EnableType.BluetoothLowEnergy);

            ActiveControl = progressBar;
            UploaderUploadFinished(null, new UpdateCompleteEventArgs(true));            
            
            Engine.EnableBootImmediate(false);
            Engine.Reboot();
            Thread.Sleep(1000);
            Close();
        }

        /// <summary>
        /// Event handler for GeminiUpdater Upload Finished event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Event arguements, contains boolean indicating whether update was successful</param>
        private void UploaderUploadFinished(object sender, UpdateCompleteEventArgs e)
        {            
            updateButton.Text = LanguageLookup.GetString("FINISHED");   //$NON-NLS-1$
            CancelButton.Text = LanguageLookup.GetString("CLOSE");  //$NON-NLS-1$
            CancelButton.Enabled = true;
            
            SetUpdating(false);
        }

        private void UploaderProgressChanged(object sender, EventArgs e)
        {
            if (uploader != null && uploader.ProgressPercent >= 0 && uploader.ProgressPercent <= 100)
            {
                SetProgress(uploader.ProgressPercent);
            }
        }

        private void SetProgress(int percent)
        {
            if (progressBar.InvokeRequired)
            {
	            this.Invoke(new MethodInvoker(() =>
	            {
		            progressBar.Value = percent;
	            }));
            }
            else
            {
	            progressBar.Value = percent;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        public new void Close()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(Close));
            }
            else
            {
                SetUpdating(false);
                base.Close();
            }
        }

        public void BringToFrontThreadSafe()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(BringToFrontThreadSafe));
            }
            else
            {
            }
        }

        private void textBoxAuthCode_TextChanged(object sender, EventArgs e)
        {
            updateButton.Enabled = true;
        }

        private void textBoxAuthCode_Leave(object sender, EventArgs e)
        {
        }

        private void linkCnxRequest_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenCnxAuthorizationRequestSite();
        }

        private void linkCnxIntro_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

        }
    }
}
