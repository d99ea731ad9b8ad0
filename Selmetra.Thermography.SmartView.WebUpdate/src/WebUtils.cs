/*
 * Holds the web addresses used by the updater as static values, filled by ReadURLs from an INI
 * file beside the executable. Until ReadURLs runs, every address is empty except
 * ConnectionCheckURL, which keeps its built-in default.
 */
using System.IO;

using Raylib.IO;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.WebUpdate
{
    public class WebUtils
    {
        #region const strings

        /// <summary>
        /// Starts with a backslash because it is appended directly to Application.StartupPath.
        /// </summary>
        private static string NET_FILE = @"\SmartView.net";

        private const string URL_SECTION_STR = "Internet";
        private const string WEB_UPDATE_KEY = "URL_WebUpdate";
        private const string POST_ERROR_KEY = "URL_PostErrorReport";
        private const string FEED_BACK_KEY = "URL_Feedback";
        private const string EMAIL_ERROR = "URL_EmailError";
        private const string URL_RADIOENABLE_REQUEST = "URL_RadioEnable_Registration";
        private const string CONNECTION_CHECK_KEY = "URL_ConnectionCheck";
        #endregion

        #region Variables
        private static string _radioEnableRequestURL = string.Empty;
        #endregion

        #region Properties
        public static string RadioEnableRequestURL
        {
            get { return _radioEnableRequestURL; }
        }
        #endregion
        #region public Statics
        public static string WebUpdateURL = string.Empty;
        public static string FeedBackURL = string.Empty;
        public static string ErrorURL = string.Empty;
        public static string ErrorEmail = string.Empty;
        /// <summary>
        /// Replaced by the INI value whenever the file exists, whatever ReadString returns for the
        /// key.
        /// </summary>
        public static string ConnectionCheckURL = "http://www.google.com";
        #endregion

        /// <summary>
        /// Does nothing when the file is missing; otherwise every address is read from the
        /// "Internet" section.
        /// </summary>
        public static void ReadURLs()
        {
            if (File.Exists(Application.StartupPath + NET_FILE))
            {
                IniFile iniFile = new IniFile(Application.StartupPath + NET_FILE);
                WebUpdateURL = iniFile.ReadString(URL_SECTION_STR, WEB_UPDATE_KEY);
                ErrorURL = iniFile.ReadString(URL_SECTION_STR, POST_ERROR_KEY);
                FeedBackURL = iniFile.ReadString(URL_SECTION_STR, FEED_BACK_KEY);
                ErrorEmail = iniFile.ReadString(URL_SECTION_STR, EMAIL_ERROR);
                _radioEnableRequestURL = iniFile.ReadString(URL_SECTION_STR, URL_RADIOENABLE_REQUEST);
                ConnectionCheckURL = iniFile.ReadString(URL_SECTION_STR, CONNECTION_CHECK_KEY);

            }
        }

    }
}
