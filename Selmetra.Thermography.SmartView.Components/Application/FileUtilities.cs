using System;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>Why an image could not be saved.</summary>
    public enum ImageSaveIssues
    {
        OK = 0,
        FileIsReadOnly,
        DirectoryIsWriteProtected,
        OperationFailed
    }

    /// <summary>Checks made before saving an image file, and the message after a failed save.</summary>
    public static class FileUtilities
    {
        /// <summary>
        /// OK when the file can be written: its folder exists and is not read-only, and the file, if
        /// present, is not read-only.
        /// </summary>
        public static ImageSaveIssues CheckForSaveIssues(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return ImageSaveIssues.OperationFailed;
            try
            {
                FileInfo file = new FileInfo(fileName);
                DirectoryInfo folder = file.Directory;
                if (folder == null || !folder.Exists)
                    return ImageSaveIssues.OperationFailed;
                if ((folder.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    return ImageSaveIssues.DirectoryIsWriteProtected;
                if (file.Exists && file.IsReadOnly)
                    return ImageSaveIssues.FileIsReadOnly;
            }
            catch (Exception)
            {
                return ImageSaveIssues.OperationFailed;
            }
            return ImageSaveIssues.OK;
        }

        /// <summary>Tells the user why fileName was not saved; says nothing for OK.</summary>
        public static void ReportIfSaveError(ImageSaveIssues issues, string fileName)
        {
            string message;
            switch (issues)
            {
                case ImageSaveIssues.OK:
                    return;
                case ImageSaveIssues.FileIsReadOnly:
                    message = LanguageLookup.GetString(LanguageLookup.PERCENT_1_IS_READ_ONLY).Replace("%1", fileName);
                    break;
                case ImageSaveIssues.DirectoryIsWriteProtected:
                    message = LanguageLookup.GetString(LanguageLookup.MESSAGE_THE_DIRECTORY_SELECTED_IS_WRITE_PROTECTED);
                    break;
                default:
                    message = LanguageLookup.GetString(LanguageLookup.MESSAGE_COULD_NOT_SAVE_FILE_PERCENT_1).Replace("%1", fileName);
                    break;
            }
            MessageBox.Show(message, LanguageLookup.GetString(LanguageLookup.MESSAGE_COULD_NOT_SAVE_FILE), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
