/*
 * A list of FirmwareElement objects forming one firmware configuration, with a label, an abstract
 * flag, a configuration id and an optional parent list name. LoadParents merges in elements from
 * the parent chain obtained through a Firmware, keeping the child's own entries where SD names
 * collide. GenerateSdCardImage then writes each element's data and key file, followed by a
 * combined manifest of 16-byte records in list order and a key for that manifest.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

#endregion

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class FirmwareList : System.Collections.Generic.List<FirmwareElement>
    {
        protected string label;
        protected bool abstractFlag;
        protected int configId;
        protected string parent;

        public FirmwareList(string sdManifestFilename)
        {

        }

        public FirmwareList(string key, byte[] value)
        {
        }

        internal FirmwareList(XmlReader xmlReader, Firmware firmware)
        {

        }

        public string Label { get { return label; } }
        public bool AbstractFlag { get { return abstractFlag; } }
        public int ConfigId { get { return configId; } set { configId = value; } }
        internal string Parent { get { return parent; } }

        #region Public Methods

        public void GenerateSdCardImage(string directory, int salt)
        {
            Directory.CreateDirectory(directory);
            MemoryStream overallManifest = new MemoryStream();
            foreach (FirmwareElement element in this)
            {
                // Names are uppercased on disk and the key file swaps the extension: "dsp01.bin"
                // writes DSP01.BIN and DSP01.KEY. A name with no dot makes LastIndexOf return -1
                // and Substring throw, and elements sharing a base name share one key file, the
                // later one overwriting the earlier.
                string actualFilename = element.SdFilename.ToUpper();
                string altKeyFilename = actualFilename.Substring(0, actualFilename.LastIndexOf('.')) + ".KEY";

                File.WriteAllBytes(Path.Combine(directory, actualFilename), element.Data);
                File.WriteAllBytes(Path.Combine(directory, altKeyFilename), element.ComputeSDKey(salt));
                // Records are appended in list order, so the manifest's record order follows the
                // element order of this list.
                overallManifest.Write(element.GenerateDspManifestBytes(), 0, 16);
            }

            // The manifest key is computed over all concatenated records, so it can only be
            // generated after every element has been written to the stream.
            byte[] manifestData = overallManifest.ToArray();

            File.WriteAllBytes(Path.Combine(directory, "FLUKETI.MF"), manifestData);
            File.WriteAllBytes(Path.Combine(directory, "FLUKETI.KEY"), FirmwareElement.ComputeSDKey(salt, manifestData));
        }

        /// <summary>
        /// Output is a header line with the label, config id and "(abstract)" when flagged, then a
        /// blank line, then one line per element.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Firmware: " + this.Label);
            result.Append(" / config: " + this.ConfigId);
            if (this.AbstractFlag) { result.Append(" (abstract)"); }
            result.AppendLine();
            result.AppendLine();
            foreach (FirmwareElement element in this)
            {
                result.AppendLine(element.ToString());
            }
            return result.ToString();
        }

        /// <summary>
        /// Finds a firmware element based on the SD filename instead of the normal filename (will include leading zero's in DSP firmware namin)
        /// </summary>
        /// <param name="name">The SD card filename</param>
        /// <returns>The firmware element or null if not found.</returns>
        public FirmwareElement GetElementBySdName(string name)
        {
            // The comparison is exact and case-sensitive, unlike the uppercased names written to
            // disk, and the first match wins.
            foreach (FirmwareElement element in this)
            {
                if (element.SdFilename == name)
                {
                    return element;
                }
            }
            return null;
        }

        #endregion // Public Methods

        #region Internal Methods

        internal void LoadParents(Firmware firmware)
        {
            if (Parent == null) { return; } // this firmware list has no parent
            FirmwareList parentList = firmware.GetListByName(Parent);
            // The parent resolves its own ancestors first, so elements from the whole chain are
            // gathered; the chain must not loop back, since parent is cleared only after this call
            // returns.
            parentList.LoadParents(firmware);
            foreach (FirmwareElement element in parentList)
            {
                // Elements already present by SD name are kept, so a child overrides its
                // ancestors, and inherited elements are appended after the child's own.
                if (this.GetElementBySdName(element.SdFilename) == null)
                {
                    this.Add(element);
                }
            }
            // Clearing parent makes later calls return at once, so the merge runs only once per
            // list.
            this.parent = null;
        }

        #endregion // Internal methods
    }
}
