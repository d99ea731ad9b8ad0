/*
 * Converts a Word document to PDF and reads page numbers back out of a PDF for table-of-contents
 * entries. If an external converter executable sits beside the application, GeneratePdf runs it as
 * a child process; otherwise it uses the Altsoft Publisher engine in-process. The page-number
 * methods take the text of each page, find markers of the form !~digits~!, and write the page
 * number into the TOC entry whose Id equals those digits. The only shared state is the tocEntries
 * list, which these methods change in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Selmetra.Thermography.SmartView.Reporting.Docx
{
    public static class Tools
    {
        private const string Licence = "LICENCE-KEY-PLACEHOLDER";

        /// <summary>
        /// Generate a PDF file from a Word file
        /// </summary>
        /// <remarks>
        /// When the PDFConvertW.exe converter is present next to the application, the Word document 
        /// is converted to a PDF by running it as an out-of-process application; otherwise the 
        /// conversion is done in-process. While waiting for the converter, the thread sleeps between 
        /// each poll of the process state.
        /// </remarks>
        public static bool GeneratePdf(string inputFile, string outputFile)
        {
            // The converter is looked up in the folder of the running executable, not the current
            // directory, and only its presence decides which conversion path is used.
            string converterExeFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "PDFConvertW.exe");
            if(System.IO.File.Exists(converterExeFilename))
            {
                return GeneratePdfOutOfProc(converterExeFilename, inputFile, outputFile);
            }
            else
            {
                return GeneratePdfInProc(inputFile, outputFile);
            }
        }

        public static bool GeneratePdfOutOfProc(string converterExeFilename, string inputFile, string outputFile)
        {
            var success = false;
            // 5 × 60 × 1000 = 300,000 ms, the total time allowed for the converter.
            int timeoutms = 5 * 60 * 1000;

            // Each path is wrapped in double quotes so that paths containing spaces reach the
            // converter as single arguments.
            var args = "\"" + inputFile + "\" \"" + outputFile + "\"";
            var startinfo = new ProcessStartInfo(converterExeFilename, args);
            startinfo.WindowStyle = ProcessWindowStyle.Maximized;
            startinfo.WorkingDirectory = System.IO.Path.GetDirectoryName(converterExeFilename);
            startinfo.WorkingDirectory = System.IO.Path.GetDirectoryName(inputFile);
            startinfo.UseShellExecute = false;
            try
            {
                var process = Process.Start(startinfo);
                var started = DateTime.Now;
                // The state is polled every 2 seconds and the timeout is checked before each
                // sleep, so the real wait can run up to about 2 seconds past five minutes.
                while (!process.HasExited)
                {
                    var length = (DateTime.Now - started).TotalMilliseconds;
                    if (length > timeoutms)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(2000);
                }
                // Success means the process exited with code zero and the output file exists.
                // On timeout the process is left running and false is returned.
                if (process.HasExited && process.ExitCode == 0 && File.Exists(outputFile))
                {
                    success = true;
                }
                // Close frees the Process object's resources without ending the child process.
                process.Close();
            }
            catch
            { }
            return success;
        }

        public static bool GeneratePdfInProc(string inputFile, string outputFile)
        {
            Altsoft.Publisher.APEngine.Init("ENGINE-LICENCE-KEY-PLACEHOLDER");
            var results = new Altsoft.Publisher.APLog();
            var success = false;
            // The using block disposes the PDF destination even if appending or saving fails.
            using (var destination = Altsoft.Publisher.APDestination.CreatePDF(outputFile))
            {
                GC.Collect(0);
                using (var source = Altsoft.Publisher.APSource.CreateDocX(inputFile))
                {
                    results.Add(Altsoft.Publisher.APEngine.Append(source, destination));
                }
                GC.Collect(0);
                // The destination is saved only if the engine log reports success; an exception
                // while saving is swallowed and the method returns false.
                if (results.Succeed)
                {
                    try
                    {
                        destination.Save();
                        success = true;
                    }
                    catch (Exception)
                    {
                    }

                }
            }
            return success;
        }

        public static void GetPageNumber_oldimplementation(string pdfFile, List<TOC> tocEntries)
        {
            // Group 1 holds the digits, compared as a string with toc.Id; for example, "!~12~!"
            // matches the entry whose Id is "12".
            var regex = new Regex(@"!~(\d+)~!");
            Console.WriteLine(pdfFile);
            // Import mode allows pages to be copied into the new single-page documents created
            // below.
            using (PdfDocument pdf = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import))
            {
                for (var i = 0; i < pdf.PageCount; i++)
                {
                    var document = new PdfSharp.Pdf.PdfDocument();
                    document.AddPage(pdf.Pages[i]);
                    // The temporary file name is appended to the PDF path, so page 3 of
                    // "report.pdf" becomes "report.pdfPage3.pdf".
                    var filename = string.Format("{0}Page{1}.pdf", pdfFile, i + 1);
                    document.Save(filename);

                    var doc = org.apache.pdfbox.pdmodel.PDDocument.load(filename);
                    var pdfStripper = new org.apache.pdfbox.util.PDFTextStripper();
                    var text = pdfStripper.getText(doc).ToString();
                    foreach (System.Text.RegularExpressions.Match matchResult in regex.Matches(text))
                    {
                        var id = matchResult.Groups[1].Captures[0].Value;
                        // For each match, only the first entry with that Id is updated, and a
                        // later page containing the same marker overwrites the earlier page
                        // number.
                        foreach (var toc in tocEntries)
                        { 
                            if (toc.Id == id) 
                            { 
                                toc.Page = Convert.ToString(i+1); 
                                break; 
                            } 
                        }
                    }
                    doc.close();
                    document.Close();
                    // The temporary file is deleted only after both documents that use it are
                    // closed.
                    File.Delete(filename);
                }
            }
        }

        public static void GetPageNumber(string pdfFile, List<TOC> tocEntries)
        {
            var regex = new Regex(@"!~(\d+)~!");
            Console.WriteLine(pdfFile);
            var parser = new org.apache.pdfbox.pdfparser.PDFParser((java.io.InputStream)new java.io.FileInputStream(pdfFile));
            parser.parse();
            var doc = parser.getPDDocument();
            var numberOfPages = doc.getNumberOfPages();
            var catalog = doc.getDocumentCatalog();
            for (var i = 0; i < numberOfPages; i++)
            {
                var pdfTextStripper = new org.apache.pdfbox.util.PDFTextStripper();
                // The page range is 1-based and inclusive and covers pages i+1 and i+2, so each
                // marker is seen twice. For a marker on page 3, iteration 1 first assigns "2",
                // then iteration 2 assigns "3". Because the later iteration overwrites the earlier
                // one, the final value is the correct page.
                pdfTextStripper.setEndPage(i + 2);
                pdfTextStripper.setStartPage(i + 1);
                var text = pdfTextStripper.getText(doc).ToString();
                foreach (System.Text.RegularExpressions.Match matchResult in regex.Matches(text))
                {
                    var id = matchResult.Groups[1].Captures[0].Value;
                    foreach (var toc in tocEntries)
                    {
                        if (toc.Id == id)
                        {
                            toc.Page = Convert.ToString(i + 1);
                            break;
                        }
                    }
                }
            }
            doc.close();
        }
    }
}
