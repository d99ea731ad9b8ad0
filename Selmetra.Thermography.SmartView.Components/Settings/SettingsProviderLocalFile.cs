using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Selmetra.Thermography.SmartView.Base.Settings
{
    /// <summary>
    /// Keeps the user settings in a plain XML file of the user's choosing, by default
    /// DefaultUserSettings.xml in the user's application-data folder, so that a set of preferences can
    /// be saved, copied and loaded as one file. The chosen file's path is itself the setting
    /// "userSelectedConfigFilePath"; it is also recorded in the default file so that the next start
    /// finds the chosen file.
    /// </summary>
    public class SettingsProviderLocalFile : SettingsProvider
    {
        public const string DefaultFileName = "DefaultUserSettings.xml";
        private const string SelectedFileSetting = "userSelectedConfigFilePath";
        private const string RootElement = "settings";
        private const string SettingElement = "setting";

        private string applicationName;

        public override string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        /// <summary>The settings classes call this with no name and no configuration.</summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? "SettingsProviderLocalFile" : name, config);
            if (applicationName == null)
                applicationName = Application.ProductName;
        }

        /// <summary>The default settings file in the user's application-data folder.</summary>
        public static string DefaultFilePath
        {
            get { return Path.Combine(Application.UserAppDataPath, DefaultFileName); }
        }

        /// <summary>
        /// The name a setting is stored under: its own name, prefixed with the settings key when the
        /// settings object has one (several objects of one class, e.g. one per form).
        /// </summary>
        private static string EntryName(SettingsContext context, string name)
        {
            string key = context != null ? context["SettingsKey"] as string : null;
            return string.IsNullOrEmpty(key) ? name : key + "." + name;
        }

        /// <summary>Values from the default file; settings it does not hold keep their defaults.</summary>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XmlDocument doc = Load(DefaultFilePath);
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                XmlElement stored = Find(doc, EntryName(context, property.Name));
                if (stored != null)
                    SetSerializedValue(value, stored);
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        /// <summary>The values that the given settings file holds (only those).</summary>
        public SettingsPropertyValueCollection GetPropertyValues_Reload(string fileName, SettingsContext context, SettingsPropertyCollection collection)
        {
            XmlDocument doc = Load(fileName);
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                XmlElement stored = Find(doc, EntryName(context, property.Name));
                if (stored == null)
                    continue;
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                SetSerializedValue(value, stored);
                // an empty element that reads back as the default holds no value
                if (value.PropertyValue != null && value.UsingDefaultValue)
                    continue;
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Writes the user-scoped values to the chosen settings file (the default file when none is
        /// chosen) and records the chosen file in the default file.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            string target = null;
            SettingsPropertyValue selected = collection[SelectedFileSetting];
            if (selected != null)
                target = selected.PropertyValue as string;
            if (string.IsNullOrEmpty(target))
                target = DefaultFilePath;

            XmlDocument doc = Load(target);
            foreach (SettingsPropertyValue value in collection)
            {
                // Values still at their defaults are not written (reading them back gives the default); a
                // value never loaded nor set takes its default when read here (before its serialized form).
                if (!IsUserScoped(value.Property) || value.UsingDefaultValue || value.PropertyValue != null && value.UsingDefaultValue)
                    continue;
                Store(doc, EntryName(context, value.Name), value);
            }
            Save(doc, target);

            if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(DefaultFilePath), StringComparison.OrdinalIgnoreCase) && selected != null)
            {
                XmlDocument defaults = Load(DefaultFilePath);
                Store(defaults, EntryName(context, selected.Name), selected);
                Save(defaults, DefaultFilePath);
            }
        }

        private static bool IsUserScoped(SettingsProperty property)
        {
            return property.Attributes[typeof(UserScopedSettingAttribute)] != null;
        }

        private static XmlDocument Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    doc.Load(fileName);
            }
            catch (XmlException)
            {
                // not a settings file: start afresh
                doc = new XmlDocument();
            }
            if (doc.DocumentElement == null || doc.DocumentElement.Name != RootElement)
            {
                doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement(RootElement));
            }
            return doc;
        }

        private static void Save(XmlDocument doc, string fileName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            doc.Save(fileName);
        }

        private static XmlElement Find(XmlDocument doc, string name)
        {
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.Name == SettingElement && element.GetAttribute("name") == name)
                    return element;
            }
            return null;
        }

        private static void SetSerializedValue(SettingsPropertyValue value, XmlElement stored)
        {
            if (stored.GetAttribute("null") == "true")
            {
                value.SerializedValue = null;
                value.PropertyValue = null;
                value.Deserialized = true;
            }
            else if (value.Property.SerializeAs == SettingsSerializeAs.Binary)
                value.SerializedValue = Convert.FromBase64String(stored.InnerText);
            else
                value.SerializedValue = stored.InnerText;
        }

        private static void Store(XmlDocument doc, string name, SettingsPropertyValue value)
        {
            XmlElement element = Find(doc, name);
            if (element == null)
            {
                element = doc.CreateElement(SettingElement);
                element.SetAttribute("name", name);
                doc.DocumentElement.AppendChild(element);
            }
            element.RemoveAttribute("null");
            object serialized = value.SerializedValue;
            if (serialized == null)
            {
                element.InnerText = string.Empty;
                if (value.PropertyValue == null)
                    element.SetAttribute("null", "true");
            }
            else if (serialized is byte[])
                element.InnerText = Convert.ToBase64String((byte[])serialized);
            else
                element.InnerText = serialized.ToString();
        }
    }
}
