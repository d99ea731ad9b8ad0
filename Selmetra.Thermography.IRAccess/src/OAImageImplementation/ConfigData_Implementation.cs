using System;
using System.Xml;
using System.Collections.Generic;
using Selmetra;
using Selmetra.Thermography;
using System.Linq;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Generic data container for app specific serialization.
    /// </summary>
    public class ConfigData_Implementation : IConfigDataContainer
    {

        #region Member variables
        int _numConfigItems;
        Dictionary<string, string> _configData;
        #endregion Member variables

        public static ConfigData_Implementation New(string sourceData)
        {
            ConfigData_Implementation instance = new ConfigData_Implementation();
            instance.Load(sourceData);
            return instance;
        }

        /// <summary>
        /// Element names of the XML form: ConfigData holding ConfigDataItem elements, each with a
        /// key and a value child.
        /// </summary>
        string configDataNodeName = "ConfigData";
        string configDataItemNodeName = "ConfigDataItem";
        string configDataItemKeyNodeName = "ConfigDataItemKey";
        string configDataItemValueNodeName = "ConfigDataItemValue";

        #region housekeeping methods

        private ConfigData_Implementation()
        {
        }
        ~ConfigData_Implementation()
        {
        }

        /// <summary>
        /// Deserialize data
        /// </summary>
        protected bool Load(string sourceData)
        {
            bool fRet = true;

            _configData = new Dictionary<string, string>();

            if (!String.IsNullOrEmpty(sourceData))
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(sourceData);

                string configDataNodeSelectionString = "/" + this.configDataNodeName + "/" + this.configDataItemNodeName;

                XmlNodeList configDataNodeList = xml.SelectNodes(configDataNodeSelectionString);
                if (configDataNodeList != null && configDataNodeList.Count > 0)
                {
                    foreach (XmlNode item in configDataNodeList)
                    {
                        string key = string.Empty;
                        string value = string.Empty;

                        XmlNode kNode = item.SelectSingleNode(this.configDataItemKeyNodeName);
                        if (kNode != null)
                        {
                            key = kNode.InnerText;
                            // A value holding elements is kept as inner XML so markup inside it survives
                            // a round trip; any other value is plain text. An item with a key but no
                            // value element throws here.
                            XmlNode vNode = item.SelectSingleNode(this.configDataItemValueNodeName);
                            value = vNode.SelectSingleNode("*") == null ? vNode.InnerText : vNode.InnerXml;
                            // A repeated key keeps the last value read.
                            _configData[key] = value;
                        }
                    }
                }
            }
            return fRet;
        }
        #endregion housekeeping methods

        #region Interface IConfigDataContainer

        /// <summary>
        /// Serialize the object.
        /// </summary>
        public string GetSerializedState()
        {
            XmlDocument xml = new XmlDocument();
            if (_configData != null)
            {
                XmlNode configDataNode = xml.CreateNode(XmlNodeType.Element, this.configDataNodeName, string.Empty);
                xml.AppendChild(configDataNode);

                foreach (string key in _configData.Keys)
                {
                    XmlNode itemNode = xml.CreateNode(XmlNodeType.Element, this.configDataItemNodeName, string.Empty);

                    configDataNode.AppendChild(itemNode);

                    XmlNode kNode = xml.CreateNode(XmlNodeType.Element, this.configDataItemKeyNodeName, string.Empty);
                    // The key is set as text, matching how Load reads it back.
                    kNode.InnerText = key;
                    itemNode.AppendChild(kNode);

                    XmlNode vNode = xml.CreateNode(XmlNodeType.Element, this.configDataItemValueNodeName, string.Empty);

                    try
                    {
                        // Markup holding elements is written as XML; any other value, including
                        // one that is not well-formed XML, is written as text, as Load reads it back.
                        vNode.InnerXml = _configData[key];
                        if (vNode.SelectSingleNode("*") == null)
                            vNode.InnerText = _configData[key];
                    }
                    catch
                    {
                        vNode.InnerText = _configData[key];
                    }
                    itemNode.AppendChild(vNode);
                }
            }
            return xml.InnerXml;
        }

        /// <summary>
        /// Clear any config information.
        /// </summary>
        public void ClearConfig()
        {
            _configData = new Dictionary<string, string>();
        }

        /// <summary>
        /// Retrieves the quantity of config item 'records' associated with the current image.
        /// </summary>
        public int GetConfigItemsCount()
        {
            int fRet = 0;
            if (_configData != null)
            {
                fRet = _configData.Keys.Count;
            }
            return fRet;
        }

        protected int FindKeyIndex(string key)
        {
            int fRet = -1;

            // Sorting uses the default comparer while the match below ignores case, so two keys
            // differing only in case both resolve to the first one found.
            string[] sortedKeys = _configData.Keys.OrderBy(s => s).ToArray();

            int keyCount = sortedKeys.Length;
            for (int i = 0; i < keyCount; i++)
            {
                if (String.Compare(key, sortedKeys[i], true) == 0)
                {
                    fRet = i;
                    break;
                }
            }

            return fRet;
        }

        protected string FindKeyForIndex(int index)
        {
            string fRet = string.Empty;

            // An index out of range yields an empty string rather than throwing.
            string[] sortedKeys = _configData.Keys.OrderBy(s => s).ToArray();
            int keyCount = sortedKeys.Length;
            if (index >= 0 && index < keyCount)
            {
                fRet = sortedKeys[index];
            }
            return fRet;
        }

        /// <summary>
        /// Adds or replaces a config item in the collection of config items.
        /// </summary>
        public int AddConfigItem(string configItemKey, string configItemData, ref int err)
        {
            if (_configData == null)
                _configData = new Dictionary<string, string>();
            _configData[configItemKey] = configItemData;

            return FindKeyIndex(configItemKey);
        }

        /// <summary>
        /// Deletes a config item from the list of config items.
        /// </summary>
        public int DeleteConfigItem(int configItemIndex)
        {
            string key = FindKeyForIndex(configItemIndex);
            // Returns 0 when nothing was removed and -1 on success.
            if (!_configData.Remove(key))
                return 0;
            return -1;
        }

        /// <summary>
        /// Retrieves the key for a particular config item.
        /// </summary>
        public string GetConfigItemKey(int configItemIndex, ref int err)
        {
            return FindKeyForIndex(configItemIndex);
        }

        /// <summary>
        /// Retrieves the data associated with a config item based off its index value.
        /// </summary>
        public string GetConfigItemData(int configItemIndex, ref int err)
        {
            string fRet = string.Empty;

            string key = FindKeyForIndex(configItemIndex);
            if (_configData != null &&
                !string.IsNullOrEmpty(key))
            {
                _configData.TryGetValue(key, out fRet);
            }
            return fRet;
        }

        /// <summary>
        /// Retrieves the data associated with a config item based off its key value.
        /// </summary>
        public string GetConfigItemData(string configItemKey, ref int err)
        {
            string fRet = "";
            int configItemIndex = FindKeyIndex(configItemKey);
            if (configItemIndex > -1)
            {
                fRet = GetConfigItemData(configItemIndex, ref err);
            }
            return fRet;
        }

        /// <summary>
        /// Sets the key for the config item.
        /// </summary>
        public int ChangeConfigItemKey(int configItemIndex, string configItemKey)
        {
            string key = FindKeyForIndex(configItemIndex);
            if (_configData != null && !string.IsNullOrEmpty(key))
            {
                string data = string.Empty;

                _configData.TryGetValue(key, out data);
                _configData.Remove(key);

                // A null new key keeps the old key, so the item survives unchanged in place.
                _configData[configItemKey ?? key] = data;

                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Sets the data for the config item without changing the key.
        /// </summary>
        public int ChangeConfigItemData(int configItemIndex, string configItemData)
        {
            // An invalid index writes the data under the empty-string key.
            string key = FindKeyForIndex(configItemIndex);
            _configData[key] = configItemData;
            return configItemIndex;
        }

        /// <summary>
        /// Sets the key and data associated with the indexed config item.
        /// </summary>
        public int ChangeConfigItem(int configItemIndex, string configItemKey, string configItemData)
        {
            int err = 0;
            string oldKey = GetConfigItemKey(configItemIndex, ref err);
            _configData.Remove(oldKey);
            _configData[configItemKey] = configItemData;
            return FindKeyIndex(configItemKey);
        }



        bool IsValidConfigItemIndex(int idx)
        {
            return ((idx >= 0) && (idx < GetConfigItemsCount()));
        }

        #endregion Interface IConfigDataContainer
    }
}
