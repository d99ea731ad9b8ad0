// Part of the stand-ins for PDFConvertW.exe and the Altsoft Publisher engine: the DOCX-to-PDF
// conversion itself, done by LibreOffice (`libreoffice --headless --convert-to pdf`).
using System;
using System.Diagnostics;
using System.IO;

namespace PDFConvertW
{
    internal static class LibreOffice
    {
        /// <summary>
        /// Converts a word-processing document to PDF; false when LibreOffice is missing, fails or
        /// writes no file. A profile folder of its own keeps the run apart from an open LibreOffice.
        /// </summary>
        public static bool ConvertToPdf(string inputFile, string outputFile)
        {
            string work = Path.Combine(Path.GetTempPath(), "PDFConvertW-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            try
            {
                string profile = new Uri(Path.Combine(Path.GetTempPath(), "PDFConvertW-profile-" + Environment.UserName)).AbsoluteUri;
                ProcessStartInfo start = new ProcessStartInfo("libreoffice",
                    "-env:UserInstallation=" + profile + " --headless --norestore --convert-to pdf --outdir \"" + work + "\" \"" + Path.GetFullPath(inputFile) + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                using (Process process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
                string produced = Path.Combine(work, Path.GetFileNameWithoutExtension(inputFile) + ".pdf");
                if (!File.Exists(produced))
                {
                    return false;
                }
                File.Copy(produced, outputFile, true);
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }
    }
}
