/*
 * Writes firmware images to a camera through a RomDevice; Start is called once per instance,
 * normally on a worker thread. Start reads and checks the image files and picks a path from the
 * camera's version. Cameras at or above 1.0.7 enter firmware update mode, receive radio, language,
 * SPI and application images in that order, then leave the mode, while older cameras get the SPI
 * and application images written straight to flash addresses. Each upload helper turns any failure
 * into an exception, which Start catches to leave update mode, show a message and report failure.
 * Progress is bytes written over an estimated total, published through ProgressPercent, and
 * UploadFinished follows both success and caught failure.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Raylib.IO;
using Raylib.IO.USB;
using Raylib.IO.USB.Romulus;


using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;



namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    public class FirmwareUploader
    {
        /// <summary>
        /// Several helpers cast this to RomDeviceExt to reach memory, language, device-info and
        /// flash operations.
        /// </summary>
        readonly RomDevice engine;
        readonly string appFile;
        readonly string spiFile;
        readonly string radioFile;
        /// <summary>
        /// True only when both the constructor argument and RomulusCnxUpgrade.AllowUpgrades are
        /// true. When it is set, Start requires radio data and sets the RF_EN device flag.
        /// </summary>
        readonly bool enableCnx;
        /// <summary>
        /// One array per language image. Start treats the set as usable only when the outer array
        /// and every entry are non-null.
        /// </summary>
        readonly Byte[][] languageFilesData;

        int progressPercent;
        public int ProgressPercent
        {
            get { return progressPercent; }
            // Every assignment fires ProgressChanged on the assigning thread, even when the value
            // is unchanged. The sender and args are null, so listeners must read this property
            // back.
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

        VersionInfo _availableFirmwareVersion;
        VersionInfo _cameraFirmwareVersion;

        /// <summary>
        /// Compare returns a value of 0 or less when the camera is at 1.0.7 or newer. Those cameras
        /// take the update-mode path in Start, and older ones take the direct flash-address path.
        /// </summary>
        VersionInfo modernFirmwareVersionMark = new VersionInfo(1, 0, 7);
        /// <summary>
        /// Cameras older than 1.0.50 get oldFW = true on the radio erase and write calls.
        /// </summary>
        VersionInfo newRadioCmdFwVersion = new VersionInfo(1, 0, 50);

        public FirmwareUploader(RomDevice engine, string appFile, string spiFile, string radioFile, byte[][] languageFiles, VersionInfo availableFirmwareVersion, VersionInfo cameraFirmwareVersion, bool enableCnx)
        {
            this.engine = engine;
            this.appFile = appFile;
            this.spiFile = spiFile;
            this.radioFile = radioFile;
            this.languageFilesData = languageFiles;
            this._availableFirmwareVersion = availableFirmwareVersion;
            this._cameraFirmwareVersion = cameraFirmwareVersion;

            if (RomulusCnxUpgrade.AllowUpgrades == false)
            {
                this.enableCnx = false;
            }
            else
            {
                this.enableCnx = enableCnx;
            }
        }

        /// <summary>
        /// Converts a position into a whole percent by truncation. For example, Index 25,000 with
        /// MaxIndex 1,050,000 gives 2.38, stored as 2. A MaxIndex of zero or less is ignored, which
        /// avoids division by zero. The engine's DownloadProgress event also calls this during
        /// direct flash writes.
        /// </summary>
        private void DownloadProgress(Object sender, ProgressEventArgs e)
        {
            if (e.MaxIndex > 0)
            {
                float percent = ((float)e.Index / (float)e.MaxIndex) * 100.0F;
                ProgressPercent = (int)percent;
            }
        }

        public void Start()
        {
            Boolean success = true;
            // Set only once update mode is entered, so the catch block leaves the mode only when
            // it was actually entered.
            Boolean inUpdateMode = false;
            try
            {
                ProgressPercent = 0;

                byte[] spiData = null;
                byte[] appData = null;
                // Both paths are needed to read either file. A file whose signature fails is set
                // to null on its own, and either null blocks the main-image upload further down.
                if ((!String.IsNullOrEmpty(spiFile)) && (!String.IsNullOrEmpty(appFile)))
                {
                    spiData = File.ReadAllBytes(spiFile);
                    appData = File.ReadAllBytes(appFile);

                    Boolean isSpiStampGood = CheckStamp(spiData);
                    Boolean isAppStampGood = CheckStamp(appData);

                    // ignore bad data
                    if (isSpiStampGood == false) { spiData = null; }
                    if (isAppStampGood == false) { appData = null; }
                }

                byte[] radioData = null;
                Boolean isUploadMainFirmware = false;
                // Read errors are swallowed, so a missing or unreadable radio file simply skips
                // the radio step unless CNX is requested.
                if (!String.IsNullOrEmpty(radioFile))
                {
                    try
                    {
                        radioData = File.ReadAllBytes(radioFile);
                    }
                    catch
                    {
                        radioData = null;
                    }
                }

                if ((enableCnx) && (radioData == null))
                {
                    throw (new Exception("Could not find radio file data.  Can't enable CNX."));
                }

                // An empty array counts as valid here, and the language step then only erases the
                // stored languages.
                Boolean validLanguageFiles = (languageFilesData != null);
                for (int x = 0; ((validLanguageFiles == true) && (x < languageFilesData.Length));x++)
                {
                    if (languageFilesData[x] == null)
                    {
                        validLanguageFiles = false;
                    }
                }

                // Nothing is written unless a complete main set, radio data or the CNX request is
                // present. Otherwise Start goes straight to PowerDown.
                if ((spiData != null && appData != null && validLanguageFiles == true) || (radioData != null) || enableCnx)
                {
                    if( Compare(_cameraFirmwareVersion, modernFirmwareVersionMark) <= 0)
                    {
                        // newSize becomes the total of all byte counts to write, and ofsetSize is
                        // the running position passed to DownloadProgress.
                        int newSize = 0;
                        int ofsetSize = 0;
                        if (radioData != null)
                        {
                            newSize += radioData.Length;
                        }

                        // True when the main set is usable and the available version is newer than
                        // the camera's, which decides whether boot, main and language images are written at all.
                        if ((spiData != null) && (appData != null) && (validLanguageFiles == true) && (Compare(_availableFirmwareVersion, _cameraFirmwareVersion) < 0))
                        {
                            isUploadMainFirmware = true;
                            newSize += spiData.Length;
                            newSize += appData.Length;

                            if (languageFilesData != null)
                            {
                                foreach (byte[] languageFile in languageFilesData)
                                {
                                    if (languageFile != null)
                                    {
                                        newSize += languageFile.Length;
                                    }
                                }
                            }
                        }

                        ProgressPercent = 0;

                        // Example: radio 100,000, SPI 200,000 and application 700,000 bytes give
                        // newSize 1,000,000. The erase share is 50,000, so the total becomes
                        // 1,050,000. The report before entering the mode is at 25,000 (2 percent)
                        // and the report after is at 50,000 (4 percent).
                        int percentForErasing = (int)(newSize * .05);
                        newSize += percentForErasing;
                        ofsetSize += percentForErasing / 2; 

                        DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", ofsetSize, newSize));
                        // Auto touchup is switched off before the mode change, and nothing in this
                        // class switches it back on.
                        engine.SetAutoTouchup(false);
                        EnterFirmwareUpdateMode();
                        // Set after EnterFirmwareUpdateMode returns, so a failure to enter the
                        // mode does not trigger the exit attempt in the catch.
                        inUpdateMode = true;
                        ofsetSize += percentForErasing / 2; 
                        DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", ofsetSize, newSize));
                        if (radioData != null)
                        {
                            // The helper takes the position by value, so the caller advances
                            // ofsetSize by the full radio length afterwards.
                            UploadRadioFirmwareToCamera(radioData, ofsetSize, newSize, Compare(_cameraFirmwareVersion, newRadioCmdFwVersion) > 0);
                            ofsetSize += radioData.Length;
                        }
                        if (enableCnx)
                        {
                            EnableRfFeature();
                        }
                        // Languages go first, then SPI, then the application image. The language
                        // helper advances ofsetSize through ref, while the image helpers take it
                        // by value and the caller adds their lengths.
                        if (isUploadMainFirmware)
                        {
                            UploadLanguageFilesToCamera(languageFilesData, ref ofsetSize, newSize);
                            UploadFirmwareToCamera(spiData, RomDevice.FirmwareFileType.Spi, ofsetSize, newSize);
                            ofsetSize += spiData.Length;
                            UploadFirmwareToCamera(appData, RomDevice.FirmwareFileType.App, ofsetSize, newSize);
                            ofsetSize += appData.Length;
                        }
                        ExitFirmwareUpdateMode();
                        inUpdateMode = false;
                        // The 500 ms pause comes after leaving the mode, just before PowerDown.
                        System.Threading.Thread.Sleep(500);
                    }
                    else
                    {
                        // No update mode is used on this path. Progress comes from the engine's
                        // DownloadProgress events while each block is written.
                        UploadFirmwareToAddress(spiData, 0x00000000);
                        UploadFirmwareToAddress(appData, 0x00010000);
                    }
                }

                // Runs on every successful path, including when nothing qualified for upload.
                engine.PowerDown();
            }
            catch (Exception ex)
            {
                if (inUpdateMode)
                {
                    // Cleanup failures are ignored here, so the failure message and the
                    // UploadFinished event still follow.
                    try
                    {
                        ExitFirmwareUpdateMode();
                        engine.PowerDown();
                    }
                    catch
                    {
                    }
                }
                // Shown from the calling thread, normally the worker. DefaultDesktopOnly shows it
                // on the active desktop without an owner window.
                MessageBox.Show(LanguageLookup.GetString("MESSAGE_FAILED_TO_UPLOAD_FIRMWARE"), LanguageLookup.GetString("CAMERA_FIRMWARE"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                success = false;
            }

            // Raised with a null sender on the same thread that ran Start.
            if (UploadFinished != null)
            {
                UploadFinished(null, new UpdateCompleteEventArgs(success));
            }
        }

        /// <summary>
        /// Delegates signature checking to FirmwareInformation.CheckFileSignature. Start discards
        /// an image for which this returns false.
        /// </summary>
        protected Boolean CheckStamp(byte[] binaryData)
        {
            Boolean valid;
            valid = FirmwareInformation.CheckFileSignature(binaryData);

            return valid;
        }

        /// <summary>
        /// After the camera accepts the request, the method blocks for 4 seconds before returning.
        /// </summary>
        void EnterFirmwareUpdateMode()
        {
            Boolean success = true;
            success = engine.SetFirmwareUpdateMode(true);
            if (!success)
            {
                throw new Exception("SetFirmwareUpdateMode to true failed.");
            }
            System.Threading.Thread.Sleep(4000);


        }

        /// <summary>
        /// Throws if the camera rejects the request; on success it blocks for 1 second.
        /// </summary>
        void ExitFirmwareUpdateMode()
        {
            Boolean success;
            success = engine.SetFirmwareUpdateMode(false);
            if (!success)
            {
                throw new Exception("SetFirmwareUpdateMode to false failed.");
            }

            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Copies the image to the device buffer, then commits it to flash. Progress is reported at
        /// half the length after each step. For example, a 200,000-byte SPI image starting at
        /// 150,000 reports 250,000 and then 350,000. Any failure, including a false return from
        /// FirmwareToFlash, is replaced with a plain Exception for Start to catch.
        /// </summary>
        void UploadFirmwareToCamera(byte[] binData, RomDevice.FirmwareFileType firmwareFileType, int dataLengthStartingPoint, int dataLengthTotal)
        {

            Boolean result = false;
            int packets = binData.Length;

            try
            {
                engine.WriteFirmwareToBuffer(binData, binData.Length);

                dataLengthStartingPoint = dataLengthStartingPoint + binData.Length / 2;
                DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", dataLengthStartingPoint, dataLengthTotal));

                if (!engine.FirmwareToFlash(true, firmwareFileType))
                {
                    throw new Exception("Failed to upload Application to Flash Memory");
                }

                dataLengthStartingPoint = dataLengthStartingPoint + binData.Length / 2;
                DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", dataLengthStartingPoint, dataLengthTotal));

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }

            if (result == false)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Performs two read-modify-write passes on 4-byte device registers through RomDeviceExt.
        /// Each error is shown in a message box and swallowed, so the radio erase that follows is
        /// still attempted.
        /// </summary>
        void EnableRfFlashProgramming()
        {

            UInt32 noBytes = 4;
            Byte[] datai = new Byte[noBytes];
            RomDeviceExt ext;
            UInt32 AddressPinMux;
            UInt32 AddressGPIO_Direction2;

            ext = this.engine as RomDeviceExt;

            //Configure TOUCHUP (GPIO Out[2]) pin in pinmux configuration register
            try
            {
                AddressPinMux = 0x01C40010; //Pinmux_Select_Functions[4]
                ext.ReadMem(AddressPinMux, ref datai, noBytes, 0);
                Byte tByte;
                tByte = 0x3F; //0011_1111
                // Clears bits 0-5 of byte 3 and bits 6-7 of byte 2, then writes all four bytes
                // back.
                datai[3] &= (Byte)~(tByte);
                tByte = 0xC0; //1100_0000
                datai[2] &= (Byte)~(tByte);
                ext.WriteMem(AddressPinMux, ref datai, noBytes, 0);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error setting PinMux register: " + e.Message);
            }

            //Set this bit in  Pin_GPIO_Direction[3] register
            try
            {
                AddressGPIO_Direction2 = 0x01C67038; //Pin_GPIO_Directionchan2[3]
                ext.ReadMem(AddressGPIO_Direction2, ref datai, noBytes, 0);
                Byte tByte;
                tByte = 0x01; //0000_0001
                // Clears bit 0 of byte 1 of the second register and writes the word back.
                datai[1] &= (Byte)~(tByte);
                ext.WriteMem(AddressGPIO_Direction2, ref datai, noBytes, 0);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error setting direction register 23: " + e.Message);
            }
        }

        /// <summary>
        /// Prepares the pins, erases radio flash, then writes the whole image at offset 0, with
        /// oldFW picking the older command form. Progress advances by half the length after the
        /// erase and again after the write. Any failure is rethrown as a plain Exception.
        /// </summary>
        void UploadRadioFirmwareToCamera(byte[] binData, int dataLengthStartingPoint, int dataLengthTotal, Boolean oldFW)
        {
            Boolean result = false;
            int packets = binData.Length;

            try
            {
                EnableRfFlashProgramming();

                if (!engine.EraseRadioFlash(oldFW))
                {
                    throw new Exception("Failed to erase radio firmware Flash Memory");
                }

                dataLengthStartingPoint = dataLengthStartingPoint + binData.Length / 2;
                DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", dataLengthStartingPoint, dataLengthTotal));
                DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", dataLengthStartingPoint, dataLengthTotal));

                if (!engine.WriteRadioFlash(0, ref binData, (UInt32)binData.Length, 0, oldFW))
                {
                    throw new Exception("Failed to write radio firmware Flash Memory");
                }
                dataLengthStartingPoint = dataLengthStartingPoint + binData.Length / 2;
                DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Firmware code", dataLengthStartingPoint, dataLengthTotal));

                result = true;
            }
            catch (Exception ex)
            {
                result = false;

            }

            if (result == false)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Fails when any entry is null. Otherwise it erases every stored language and then writes
        /// each image in array order. After each write, the shared ref position advances by that
        /// image's length and progress is reported. An empty array erases and writes nothing.
        /// </summary>
        void UploadLanguageFilesToCamera(byte[][] binData, ref int dataLengthStartingPoint, int dataLengthTotal)
        {

            Boolean result = false;
            int noOptions = binData.Length;
            int i = 0;

            Boolean areFilesValid = false;

            areFilesValid = true;
            for (i = 0; i <= (binData.GetUpperBound(0)); i++)
            {
                if (binData[i] == null)
                {
                    areFilesValid = false;
                    break;
                }
            }

            if (areFilesValid == true)
            {
                try
                {
                    RomDeviceExt rext = this.engine as RomDeviceExt;

                    rext.EraseLanguages();

                    for (i = 0; i <= (binData.GetUpperBound(0)); i++)
                    {
                        if (binData[i] != null)
                        {
                            rext.WriteLanguage(binData[i]);
                            dataLengthStartingPoint = dataLengthStartingPoint + binData[i].Length;
                            DownloadProgress(null, new ProgressEventArgs(ProgressState.Delete, "Language Files", dataLengthStartingPoint, dataLengthTotal));
                        }
                    }
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }

            if (result == false)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Subscribes DownloadProgress to the engine's events only for this write. Removing a new
        /// delegate with the same target and method detaches the original subscription. A false
        /// write, an exception, or an engine that is not a RomDeviceExt all end in a thrown
        /// Exception.
        /// </summary>
        void UploadFirmwareToAddress(byte[] binData, UInt32 address)
        {
            ProgressPercent = 0;
            Boolean result = false;

            engine.DownloadProgress += new ProgressEventHandler(DownloadProgress);
            UInt32 fileSize = (UInt32)binData.Length;
            RomDeviceExt device = this.engine as RomDeviceExt;

            if (device != null)
            {
                try
                {
                    result = device.WriteFlash(address, ref binData, fileSize, 0);
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }
            engine.DownloadProgress -= new ProgressEventHandler(DownloadProgress);

            if (result == false)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Reads the device info, adds the RF_EN flag while keeping the other flags, and writes the
        /// record back.
        /// </summary>
        void EnableRfFeature()
        {
            RomDeviceExt device = this.engine as RomDeviceExt;
            Rom_DeviceInfo deviceInfo = device.ReadDeviceInfo();

            deviceInfo.Flags |= Rom_DeviceInfo_Flags.RF_EN;

            device.WriteDeviceInfo(deviceInfo);
        }

        /// <summary>
        /// Returns -1 when v1 is newer, 0 when equal and 1 when older, comparing Major, then Mid,
        /// then Minor. For example, Compare(1.0.12, 1.0.7) gives -1, and Compare(1.0.5, 1.0.7)
        /// gives 1.
        /// </summary>
        private int Compare(VersionInfo v1, VersionInfo v2)
        {
            int comp = 1;
            if (v1.Major > v2.Major)
            {
                comp = -1;
            }
            else if (v1.Major == v2.Major)
            {
                if (v1.Mid > v2.Mid)
                {
                    comp = -1;
                }
                else if (v1.Mid == v2.Mid)
                {
                    if (v1.Minor > v2.Minor)
                    {
                        comp = -1;
                    }
                    else if (v1.Minor == v2.Minor)
                    {
                        comp = 0;
                    }
                }
            }
            return comp;
        }
    }
}
