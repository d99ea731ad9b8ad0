/*
 * Describes a firmware container: it names a manifest file and a zip password as constants and
 * exposes a map from file name to byte content through FileContents. It also declares lookups of
 * FirmwareList objects by name or by hardware configuration id; FirmwareList.LoadParents calls the
 * lookup by name to resolve a list's parent.
 */
#region Using directives

using System.Collections.Generic;
using Ionic.Zip;

#endregion

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    public class Firmware
    {
        const string ManifestFilename = "manifest.xml";
        const string ZipPassword = "<zip-password>";

        System.Collections.Generic.Dictionary<string,byte[]> fileContents;
        

        #region Init/Destroy

        public Firmware(string filename)
        {
        }
        #endregion // Init/Destroy

        #region Public Methods

        public Dictionary<string, byte[]> FileContents
        {
            get
            {
                return fileContents;
            }
        }

        public FirmwareList GetListByName(string name)
        {
            return null;
        }

        public FirmwareList GetListByHwConfig(int configId)
        {
            return null;
        }

        #endregion // Public Methods

        #region Private methods

        void FindFileListInMFFile()
        {
        }

        void ParseXmlManifest()
        {

        }

        
        #endregion // Private methods

        #region Private Data
        #pragma warning disable 169
        #pragma warning disable CS0169
        /// <summary>
        /// Three 16-bit fields in declaration order: file type, flash address and configuration id.
        /// </summary>
        public struct  fileInfoMF
        {
	        public ushort fileType;
	        public ushort flashAddress;
	        public ushort configID;
        };
        #endregion //Private Data
    }
}
