// Stand-in for the Altsoft Publisher engine (Altsoft.Publisher): the source, destination, engine and
// log members that Tools.GeneratePdfInProc calls. The conversion is handed to LibreOffice; the
// stand-in has no licensing of its own and does not look at the key Init is given.
using System;
using System.Collections.Generic;
using System.IO;

namespace Altsoft.Publisher
{
    public static class APEngine
    {
        public static void Init(string licenceKey)
        {
        }

        /// <summary>Renders the source into the destination; true when it was rendered.</summary>
        public static bool Append(APSource source, APDestination destination)
        {
            string pdf = Path.GetTempFileName();
            try
            {
                if (!PDFConvertW.LibreOffice.ConvertToPdf(source.FileName, pdf))
                {
                    return false;
                }
                destination.Rendered.Add(File.ReadAllBytes(pdf));
                return true;
            }
            finally
            {
                File.Delete(pdf);
            }
        }
    }

    public class APLog
    {
        private readonly List<bool> entries = new List<bool>();

        public void Add(bool appended)
        {
            entries.Add(appended);
        }

        public bool Succeed
        {
            get { return entries.Count > 0 && !entries.Contains(false); }
        }
    }

    public sealed class APSource : IDisposable
    {
        internal readonly string FileName;

        private APSource(string fileName)
        {
            FileName = fileName;
        }

        public static APSource CreateDocX(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }
            return new APSource(fileName);
        }

        public void Dispose()
        {
        }
    }

    public sealed class APDestination : IDisposable
    {
        private readonly string fileName;
        internal readonly List<byte[]> Rendered = new List<byte[]>();

        private APDestination(string fileName)
        {
            this.fileName = fileName;
        }

        public static APDestination CreatePDF(string fileName)
        {
            return new APDestination(fileName);
        }

        /// <summary>Writes the rendered document; one source is all the callers append.</summary>
        public void Save()
        {
            if (Rendered.Count != 1)
            {
                throw new InvalidOperationException("one rendered source expected, got " + Rendered.Count);
            }
            File.WriteAllBytes(fileName, Rendered[0]);
        }

        public void Dispose()
        {
        }
    }
}
