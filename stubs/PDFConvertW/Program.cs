// Stand-in for PDFConvertW.exe, the external converter Tools.GeneratePdf runs as
// `PDFConvertW.exe "in.docx" "out.pdf"` when it lies beside the program.
namespace PDFConvertW
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                System.Console.Error.WriteLine("usage: PDFConvertW.exe input.docx output.pdf");
                return 2;
            }
            return LibreOffice.ConvertToPdf(args[0], args[1]) ? 0 : 1;
        }
    }
}
