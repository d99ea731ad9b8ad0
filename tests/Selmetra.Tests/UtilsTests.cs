using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Selmetra.Thermography.Utils;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Outline.Destinations;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Selmetra.Tests
{
	public class FirmwareRevTests
	{
		[Fact]
		public void ParsesPrintsAndComparesRevisions()
		{
			FirmwareRevUInt16 rev = FirmwareRevUInt16.Parse("2.3.17");
			Assert.Equal(0x2311, rev.Revision);
			Assert.Equal("2.3.17", rev.ToString());
			Assert.True(rev.CompareTo(new FirmwareRevUInt16(2, 4, 0)) < 0);
			Assert.True(rev.CompareTo(new FirmwareRevUInt16(1, 15, 255)) > 0);
			Assert.Equal(0, rev.CompareTo((FirmwareRevUInt16)(ushort)0x2311));
		}

		[Fact]
		public void RejectsBadRevisionText()
		{
			Assert.Throws<FormatException>(() => FirmwareRevUInt16.Parse("2.3"));
			Assert.Throws<FormatException>(() => FirmwareRevUInt16.Parse("2.x.1"));
			Assert.Throws<ArgumentOutOfRangeException>(() => FirmwareRevUInt16.Parse("16.0.0"));
		}
	}

	/// <summary>
	/// PDFHelp starts the browser stand-in (IExplore.exe, built beside the program), which Mono finds in the
	/// current folder; the stand-in appends the address to the file named by BROWSER_STANDIN_LOG.
	/// </summary>
	[Collection("Browser stand-in")]
	public class PDFHelpTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "PDFHelpTests-" + Guid.NewGuid().ToString("N"));
		private readonly string log;
		private readonly string oldDir = Environment.CurrentDirectory;

		public PDFHelpTests()
		{
			Directory.CreateDirectory(dir);
			log = Path.Combine(dir, "browser.log");
			Environment.SetEnvironmentVariable("BROWSER_STANDIN_LOG", log);
			Environment.CurrentDirectory = Path.GetDirectoryName(typeof(PDFHelp).Assembly.Location);
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = oldDir;
			Environment.SetEnvironmentVariable("BROWSER_STANDIN_LOG", null);
			Directory.Delete(dir, true);
		}

		/// <summary>A three-page help file whose outline is "1 Introduction" (page 1) and "4 Preferences" (page 2) with the child "4.13 Global editor" (page 3).</summary>
		private string MakeHelpPdf()
		{
			PdfDocumentBuilder builder = new PdfDocumentBuilder();
			for (int i = 0; i < 3; i++)
				builder.AddPage(PageSize.A4);
			builder.Bookmarks = new Bookmarks(new BookmarkNode[] {
				Bookmark("1 Introduction", 0, 1),
				Bookmark("4 Preferences", 0, 2, Bookmark("4.13 Global editor", 1, 3)) });
			string path = Path.Combine(dir, "Help.pdf");
			File.WriteAllBytes(path, builder.Build());
			return path;
		}

		private static BookmarkNode Bookmark(string title, int level, int page, params BookmarkNode[] children)
		{
			return new DocumentBookmarkNode(title, level, new ExplicitDestination(page, ExplicitDestinationType.FitPage, ExplicitDestinationCoordinates.Empty), children);
		}

		[Fact]
		public void OpensTheBrowserAtThePageOfATopic()
		{
			string pdf = MakeHelpPdf();
			PDFHelp.ShowHelp(null, pdf, HelpNavigator.Topic, "4.13 ");
			PDFHelp.ShowHelp(null, pdf, HelpNavigator.Topic, "4 ");
			string address = "file://" + pdf.Replace('\\', '/');
			Assert.Equal(new[] { address + "#page=3", address + "#page=2" }, File.ReadAllLines(log));
		}

		// The help file the build ships (Settings.HelpFileName) has a page, named in its outline, for each topic that the
		// forms' Help buttons and Help > Index ask for.
		[Fact]
		public void ShippedHelpFileGivesThePageOfEveryTopicAskedFor()
		{
			string pdf = Path.Combine(Environment.CurrentDirectory, "Help", "SmartView.en.pdf");
			string[] topics = { "2.7 ", "4 ", "4.5 ", "4.13 ", "6.2 ", "8 ", "10 " };
			foreach (string topic in topics)
				PDFHelp.ShowHelp(null, pdf, HelpNavigator.Topic, topic);
			Assert.Equal(topics.Select((topic, i) => "file://" + pdf + "#page=" + (i + 3)), File.ReadAllLines(log));
		}

		[Fact]
		public void OpensTheFileWithoutAPageWhenTheTopicIsNotFound()
		{
			string pdf = MakeHelpPdf();
			string unreadable = Path.Combine(dir, "Missing.pdf");
			PDFHelp.ShowHelp(null, pdf, HelpNavigator.Topic, "9 ");
			PDFHelp.ShowHelp(null, unreadable, HelpNavigator.Topic, "4 ");
			Assert.Equal(new[] { "file://" + pdf.Replace('\\', '/'), "file://" + unreadable.Replace('\\', '/') }, File.ReadAllLines(log));
		}
	}
}
