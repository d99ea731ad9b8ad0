/*
 * Holds one firmware image with its source and SD-card file names, label, target address, order
 * and flags. It derives the per-element data that FirmwareList writes to an SD card:
 * GenerateDspManifestBytes builds the element's 16-byte manifest record, and ComputeSDKey(salt)
 * passes Data to the static overload that FirmwareList also calls for the manifest key. The
 * version helpers extract a dotted revision from the label and compare revision lists component by
 * component.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

#endregion

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
	/// <summary>
	/// Firmware information that gets downloaded in a strata package.  This consider also its new location on the unit.
	/// </summary>
    public class FirmwareElement
    {
        protected string filename;
        protected string sdFilename;
        protected string label;
        protected int address;
        protected int order;
        protected byte[] data;
        protected bool mspFlag;
        protected bool reset;
        protected string dspRev;

        public string DspRev
        {
            get { return dspRev; }
            set
            {
                // The pattern takes any one character followed by three dot-separated groups of
                // one or two digits, and the first match is kept, so the label "Main 10.4.12"
                // yields " 10.4.12" with its leading space. With no match, matchHwsw[0] throws
                // ArgumentOutOfRangeException.
                System.Text.RegularExpressions.MatchCollection matchHwsw =
                    System.Text.RegularExpressions.Regex.Matches(value, @".\d{1,2}\.\d{1,2}\.\d{1,2}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                dspRev = matchHwsw[0].Value.ToString();
            }
        }

        public FirmwareElement(XmlReader xmlReader, Firmware firmware)
        {

        }

        public FirmwareElement(string key, byte[] data)
        {

        }

        public FirmwareElement(byte[] entry, string baseDirectory)
        {

        }

        public string Filename { get { return filename; } }
        public string SdFilename { get { return sdFilename; } }
        public string Label { get { return label; } }
        public int Address { get { return address; } set { address = value; } }
        public int Order { get { return order; } }
        public byte[] Data { get { return data; } }
        public int Size { get { return Data.Length; } }
        public bool MspFlag { get { return mspFlag; } set { mspFlag = value; } }
        /// <summary>
        /// Each element is either MSP or DSP; the two flags are never both true.
        /// </summary>
        public bool DspFlag { get { return !mspFlag; } }
        public bool Reset { get { return reset; } set { reset = value; } }
                   
        public static byte[] ComputeSDKey(int salt, byte[] data)
        {
            return null;
        }

        public override string ToString()
        {
            // For example "Boot (boot.bin -> DSP Flash Bank 3)".
            return Label + " (" + Filename + " -> " + (MspFlag ? "MSP Memory at " : "DSP Flash Bank ") + Address + ")";
        }

        public byte[] ComputeSDKey(int salt)
        {
            return ComputeSDKey(salt, Data);
        }

        public byte[] GenerateDspManifestBytes()
        {
            // SdFilename must be at most 16 characters or the loop throws
            // IndexOutOfRangeException; characters past index 11 are overwritten by the fields
            // below, and each char is cut to its low byte.
            byte[] bytes = new byte[16];
            for (int  i = 0; i < SdFilename.Length; i++)
            {
                bytes[i] = (byte)SdFilename[i];
            }
            // MSP record: byte 12 is the address high byte, byte 13 is 3 with reset and 1 without,
            // and bytes 14-15 hold the data length big-endian, so Data must not be null and
            // lengths above 65535 lose their high bits.
            if (MspFlag)
            {
                bytes[12] = (byte)(Address >> 8);
                bytes[13] = (byte)(reset ? 3 : 1);
                bytes[14] = (byte)(Size >> 8);
                bytes[15] = (byte)(Size);
            }
            else
            {
                // DSP record: bytes 12-13 are zero and the address goes big-endian into 14-15, so
                // address 0x1234 gives 00 00 12 34.
                bytes[12] = 0x00;
                bytes[13] = 0x00;
                bytes[14] = (byte)(Address >> 8);
                bytes[15] = (byte)(Address);
            }
            return bytes;
        }

        public bool IsVersionNewer(string _dspRev)
        {
            // This overwrites dspRev from Label, so Label must contain a dotted revision or the
            // setter throws; the result is true for any difference, older as well as newer.
            this.DspRev = this.Label;
            return (this.DspRev != _dspRev);
        }

        public static bool IsDspVersionNewer(int count, System.Collections.Generic.List<double> actualVer, System.Collections.Generic.List<double> verLimit)
        {
            // Compares component by component from index count: the first larger actual entry
            // returns true, a smaller one returns false, and all-equal returns false. verLimit
            // must have at least as many entries as actualVer. Example: [1,2,5] against [1,2,3] is
            // equal at indices 0 and 1, then 5 > 3 gives true.
            if (count < actualVer.Count)
            {
                if (actualVer[count] > verLimit[count])
                {
                    return true;
                }
                else if (actualVer[count] == verLimit[count])
                {
                    count++;
                    return ((count < actualVer.Count) && IsDspVersionNewer(count, actualVer, verLimit));
                }
            }

            return false;
        }
    }
}
