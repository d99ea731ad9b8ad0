/*
 * Turns manifest JSON into a list of software modules, each with its files. Both entry points wrap
 * the input in the JSON reader from JsonReaderWriterFactory, which presents JSON as XML, and the
 * modules are then picked out with XPath. ComboToolEngine counts the modules, and EngineManager
 * uses their file names and target file names to upload firmware.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    public class ManifestReader
    {
        public List<SWModule> ReadSWModules(string manifest)
        {
            //wrap our manifest string as UTF-8 bytes so our json reader can consume the byte[]
            //XmlDictionaryReader with an additional XML-aware data accessor available to support deserialization
            XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(manifest), new XmlDictionaryReaderQuotas());
            return readSWModules(jsonReader);
        }

        public List<SWModule> ReadSWModules(Stream stream)
        {
            //XmlDictionaryReader with an additional XML-aware data accessor available to support deserialization
            XmlDictionaryReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(stream, new XmlDictionaryReaderQuotas());
            return readSWModules(jsonReader);
        }


        /// <summary>
        /// The JSON reader maps the top-level object to a root element and each array entry to an
        /// item child, so swmodules/item selects each entry of the swmodules array. Example:
        /// {"swmodules":[{"id":"a","version":"1.0","installtime":30,"files":[]}]} gives one module
        /// with no files and installTimeSec 30. A missing swmodules key gives an empty list. A
        /// module or file lacking one of the read keys makes the Value access throw, and
        /// installtime must convert to an Int32.
        /// </summary>
        private List<SWModule> readSWModules(XmlDictionaryReader xmlDictionaryReader)
        {
            List<SWModule> lstMods = new List<SWModule>();
            XElement root = XElement.Load(xmlDictionaryReader);
            foreach (XElement e in root.XPathSelectElements("swmodules/item"))
            {
                SWModule mod = new SWModule();

                foreach (XElement files in e.XPathSelectElements("files/item"))
                {
                    ModuleFileInfo mfi = new ModuleFileInfo();
                    mfi.md5sum = files.XPathSelectElement("md5sum").Value;
                    mfi.name = files.XPathSelectElement("name").Value;
                    mfi.targetfilename = files.XPathSelectElement("targetfilename").Value;
                    mod.files.Add(mfi);
                }

                mod.id = e.XPathSelectElement("id").Value;
                mod.installTimeSec = System.Convert.ToInt32(e.XPathSelectElement("installtime").Value);
                mod.version = e.XPathSelectElement("version").Value;

                lstMods.Add(mod);
            }
            return lstMods;
        }


        /// <summary>
        /// File.ReadAllText reads the whole file, detecting the encoding from a byte-order mark and
        /// otherwise using UTF-8; the text can then be passed to ReadSWModules.
        /// </summary>
        public string ReadJSONFile(string filename)
        {
            string fileContents = System.IO.File.ReadAllText(filename);
            return fileContents;
        }

        #region Data structures

        public class SWModule
        {
            public string id;
            public string version;
            //attribute in format a.b.c.d
            public int installTimeSec;
            //attribute specifies units in seconds
            public List<ModuleFileInfo> files = new List<ModuleFileInfo>();
        }

        /// <summary>
        /// A struct, so each ModuleFileInfo added to a list is a copy.
        /// </summary>
        public struct ModuleFileInfo
        {
            public string md5sum;
            public string name;
            public string targetfilename;
        }

        #endregion
    }
}
