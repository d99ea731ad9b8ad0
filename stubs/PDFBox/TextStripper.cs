// Stand-in for Apache PDFBox (IKVM build): org.apache.pdfbox.util.PDFTextStripper, the page-range
// text extraction that 003 Tools.GetPageNumber uses, reading the pages' text with PdfPig.
using System;
using System.Text;
using org.apache.pdfbox.pdmodel;

namespace org.apache.pdfbox.util
{
	public class PDFTextStripper
	{
		private int startPage = 1;
		private int endPage = int.MaxValue;

		public void setStartPage(int startPage)
		{
			this.startPage = startPage;
		}

		public void setEndPage(int endPage)
		{
			this.endPage = endPage;
		}

		/// <summary>The text of the pages from the start page to the end page (1-based, both included; an end past the last page stops at it), one line per page.</summary>
		public string getText(PDDocument doc)
		{
			StringBuilder text = new StringBuilder();
			int last = Math.Min(endPage, doc.getNumberOfPages());
			for (int number = Math.Max(startPage, 1); number <= last; number++)
			{
				text.Append(doc.Pdf.GetPage(number).Text).Append('\n');
			}
			return text.ToString();
		}
	}
}
