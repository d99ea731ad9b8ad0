// Stand-in for Apache PDFBox (IKVM build): the parser and document model types that PDFHelp (013) and Tools (003) use,
// reading the document, its pages and its outline with PdfPig.
using System;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Outline;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.pdmodel.interactive.documentnavigation.outline;

namespace org.apache.pdfbox.pdfparser
{
	public class PDFParser
	{
		private readonly java.io.InputStream input;
		private PDDocument document;

		public PDFParser(java.io.InputStream input)
		{
			this.input = input;
		}

		public void parse()
		{
			document = new PDDocument(PdfDocument.Open(input.Stream), input.Stream);
		}

		public PDDocument getPDDocument()
		{
			return document;
		}
	}
}

namespace org.apache.pdfbox.pdmodel
{
	public class PDDocument
	{
		internal readonly PdfDocument Pdf;
		private readonly IDisposable source;
		private readonly PDPage[] pages;

		internal PDDocument(PdfDocument pdf, IDisposable source)
		{
			Pdf = pdf;
			this.source = source;
			pages = new PDPage[pdf.NumberOfPages];
			for (int i = 0; i < pages.Length; i++)
				pages[i] = new PDPage();
		}

		/// <summary>The one page object of a page, by its 1-based number; null when the document has no such page.</summary>
		internal PDPage Page(int number)
		{
			return number >= 1 && number <= pages.Length ? pages[number - 1] : null;
		}

		internal PDPage[] Pages
		{
			get { return pages; }
		}

		public static PDDocument load(string fileName)
		{
			java.io.FileInputStream input = new java.io.FileInputStream(fileName);
			return new PDDocument(PdfDocument.Open(input.Stream), input.Stream);
		}

		public int getNumberOfPages()
		{
			return Pdf.NumberOfPages;
		}

		public PDDocumentCatalog getDocumentCatalog()
		{
			return new PDDocumentCatalog(this);
		}

		public void close()
		{
			Pdf.Dispose();
			source.Dispose();
		}
	}

	public class PDDocumentCatalog
	{
		private readonly PDDocument document;

		internal PDDocumentCatalog(PDDocument document)
		{
			this.document = document;
		}

		public java.util.List getAllPages()
		{
			return new java.util.ArrayList(document.Pages);
		}

		/// <summary>The outline (bookmarks) of the document, or null when it has none.</summary>
		public PDDocumentOutline getDocumentOutline()
		{
			Bookmarks bookmarks;
			if (!document.Pdf.TryGetBookmarks(out bookmarks))
				return null;
			return new PDDocumentOutline(document, bookmarks.Roots);
		}
	}

	/// <summary>A page of a document; one object per page, so the same page always has the same hash code.</summary>
	public class PDPage
	{
		internal PDPage()
		{
		}

		public int hashCode()
		{
			return GetHashCode();
		}
	}
}
