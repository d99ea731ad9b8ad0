using System.Configuration;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugin.Properties
{
    /// <summary>
    /// The plug-in's user settings: where the Annotations File Editor opens its files.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The folder last used by the editor; empty until one is chosen.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AnnotationFilesFolder
        {
            get { return (string)this["AnnotationFilesFolder"]; }
            set { this["AnnotationFilesFolder"] = value; }
        }

        /// <summary>Whether the "Annotation Files" folder beside the program stands in for a missing one;
        /// turned off once a file has been saved through the editor.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UseDefaultAnnotationFilesFolder
        {
            get { return (bool)this["UseDefaultAnnotationFilesFolder"]; }
            set { this["UseDefaultAnnotationFilesFolder"] = value; }
        }
    }
}
