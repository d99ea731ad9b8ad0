using String = System.String;

namespace Selmetra.Thermography.Utils
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using System.Windows.Forms;

	using org.apache.pdfbox.pdfparser;
	using org.apache.pdfbox.pdmodel;
	using org.apache.pdfbox.pdmodel.interactive.documentnavigation.outline;
	using org.apache.pdfbox.pdmodel.interactive.documentnavigation.destination;

	using System.Collections.Generic;

	/// <summary>
	/// Class to allow pdf's to be opened to pages by using topic IDs
	/// </summary>
	public class PDFHelp
	{
		public static void ShowHelp(Control parent, string url)
		{
			// do the easy thing if it's help made with Help Workshop and compiled as .chm file
			if (url.ToLower().EndsWith(".chm"))	
			{
		        System.Windows.Forms.Help.ShowHelp(parent, url);
			}
		}

		public static void ShowHelp(Control parent, string url, int pageNumber)
		{
			ShowHelpPage(parent, url, pageNumber.ToString());
		}

		public static void ShowHelpIndex(Control parent, string url)
		{
			// do the easy thing if it's help made with Help Workshop and compiled as .chm file
			if (url.ToLower().EndsWith(".chm"))
			{
		        System.Windows.Forms.Help.ShowHelpIndex(parent, url);
			}
			else
			{
				// I don't think this will ever work.  If using it, we'll need to generate a map
				// file that can maps Winforms topic IDs to pdf file "names directory locations".
				// Then we'd need to pass the pdf in.
				ShowHelp(parent, url, HelpNavigator.Index, "10 ");	// HACK: just seems to be what Winforms help does
			}
		}

		public static void ShowHelp(Control parent, string url, HelpNavigator command, string topic)
		{
			// do the easy thing if it's help made with Help Workshop and compiled as .chm file
			if (url.ToLower().EndsWith(".chm"))	
			{
		        System.Windows.Forms.Help.ShowHelp(parent, url, command, topic);
				return;
			}

			// else, I'm not sure how we would handle other types of command (like keywords, etc.) or any other help formats like .hlp
			// for now, ignoring all but topic...
			// NOTE: the topic ID links must be "named directory" links.  I don't know how you would handle "simple dest" links

			// Find the topic text and map it to the page.
			// If came in though help searching (F1 is help search in Selmetra apps for example).  "IndexBrowse" and "search" don't seem to be used.
			string pageNum = GetPageNumberForTopic(url, topic);
			

			// open the pdf to the specified page path...
			ShowHelpPage(parent, url, pageNum);
		}

		public static void ShowHelpPage(Control parent, string url, string pageNum)
		{
			string urlForHelp = url;

			// make the string with "#page=" portion the instructs browser to show page number
			// see here for full discussion: http://blog.idrsolutions.com/2013/01/quick-tip-how-to-open-an-embedded-pdf-to-a-specific-page-and-zoom-level-using-the-url/
			if (!string.IsNullOrEmpty(pageNum))
			{
				urlForHelp += "#page=" + pageNum;
			}
		 
			// add "file://" to be sure FireFox uses a file protocol rather than http (it thinks drive:\path is protocol, so must use file to avoid)
			// replace Windows \ with / because HTML only resolves with forward slash
			string uriString = @"file://" + urlForHelp.Replace('\\', '/');
			// Passed by ref, but the method writes the static field directly, so each launch
			// replaces the stored process.
			LaunchURL(ref currentHelpProcess, uriString);
		}

		// Open the pdf on the specified page number
		private static void LaunchURL(ref Process existingProcess, string uri)
		{
			// removed "" from around uri, because it used to not work with IE.  Now IE works with "" too...
			currentHelpProcess = Process.Start(new ProcessStartInfo("IExplore.exe") { UseShellExecute = true, Arguments = "\"" + uri + "\"" });

			// from http://stackoverflow.com/questions/139010/in-c-sharp-how-to-programmatically-determine-if-a-window-is-not-responding
			currentHelpProcess.WaitForInputIdle(-1);
			// Blocks the calling thread until the browser process responds or exits, with no timeout.
			while (!currentHelpProcess.HasExited && !currentHelpProcess.Responding)			// hang waiting for launch to respond
				System.Threading.Thread.Sleep(100);

			// don't try to get Main window handle if it has exited already.  Will crash if try.
			if (!currentHelpProcess.HasExited)
			{
				// Reading MainWindowHandle can throw, so the exception is swallowed here.
				try
				{
					if (currentHelpProcess.MainWindowHandle != IntPtr.Zero)	
					{
						// do nothing for now.  In future, might want to bring it to the front.
					}
				}
				catch	// crash because IExplore was reused by another app...
				{
				}
			}
		}

		/// <summary>
		/// Look in the dictionary, which maps a .pdf URL to another dictionary, which maps topic strings to page number strings.
		/// If has already been parsed, then will find the topicPageDictionary already.  If parsing hasn't been tried yet, parse now.
		/// 
		/// Return the topic / page mapping.
		/// </summary>
		private static string GetPageNumberForTopic(string urlString, string topic)
		{
			// Stays empty when nothing matches, and the caller treats empty as "no page".
			string pageNumber = string.Empty;
			Dictionary<string, string> topicPageDictionary = null;

			// Get the topic dictionary
			topicDictionary.TryGetValue(urlString, out topicPageDictionary);

			// if the dictionary hasn't been parsed the help now, read it into a dictionary.  The dictionary is made of up string of both topic number and I assume searchable topic text...
			if (topicPageDictionary == null)
			{
				try
				{
					topicPageDictionary = new Dictionary<string, string>();	
					// The dictionary is cached before parsing. A file that fails to parse stays
					// cached with whatever entries were read, and it is not parsed again.
					topicDictionary[urlString] = topicPageDictionary;		// add the new topic dictionary to the "dictionary of dictionaries"

					PDFParser parser = new PDFParser(new java.io.FileInputStream(urlString));
					parser.parse();
					PDDocument doc = parser.getPDDocument();
					int numPages = doc.getNumberOfPages();
					PDDocumentCatalog cat = doc.getDocumentCatalog();
					java.util.List pageList = cat.getAllPages();
					Object firstPage = pageList.get(0);

					// Walks the top-level outline items. GetDestinations recurses into their
					// children, so every bookmark level is indexed.
					for (PDOutlineItem child = (PDOutlineItem)(cat.getDocumentOutline().getFirstChild()); child != null; child = (PDOutlineItem)child.getNextSibling())
					{
						GetDestinations(doc, pageList, ref topicPageDictionary, child);
					}

					// On an exception this close is skipped, and the catch below discards the
					// error.
					doc.close();
				}
				catch 
				{	
				}
			}

			// Now find the topic and return the page number
			if (topicPageDictionary != null)
			{
				// Dictionary key order is not defined, so if several titles start with the topic,
				// any one of them may be chosen.
				foreach (string key in topicPageDictionary.Keys)
				{
					// An empty topic matches the first key found.
					if (key.StartsWith(topic))
					{
						topicPageDictionary.TryGetValue(key, out pageNumber);
						break;		// found the page number
					}
				}
			}

			return pageNumber;
		}

		/// <param name="destToPageNumbers">Map Topic Text (string) to Page Number (string)</param>
		private static void GetDestinations(PDDocument doc, java.util.List pageList, ref Dictionary<string, string> destToPageNumbers, PDOutlineItem outlineItem)
		{
			if (outlineItem != null)
			{
				// get the topic title.  I think is is always searchable text.
				String title = outlineItem.getTitle();

				// get the destination page number now...
				PDDestination dest = outlineItem.getDestination();
				PDPage page = outlineItem.findDestinationPage(doc);
				int index = pageList.indexOf(page);

				if (page != null)
				{
					// iterate to get the page number (will be zero based, so need to increment)
					string realPageNumber = string.Empty;

					for (int i=0; i < pageList.size(); i++)
					{
						// Pages are matched by hashCode rather than by identity. The last matching
						// index wins, and it is made 1-based for the "#page=" fragment.
						if ((pageList.get(i) as PDPage).hashCode() == page.hashCode())
						{
							realPageNumber = (i+1).ToString();
						}
					}
						// the dictionary will now map from topic string to a page number string
						destToPageNumbers[title] = realPageNumber;
				}

				// follow children
				for (PDOutlineItem child = (PDOutlineItem)outlineItem.getFirstChild(); child != null; child = (PDOutlineItem)child.getNextSibling())
				{
					GetDestinations(doc, pageList, ref destToPageNumbers, child);
				}
			}
		}

		// Static members...
		private static Process currentHelpProcess = null;	// only one can be active at a time (before app restarted) right now

		// A dictionary that maps .pdf URL (strings) to a dictionary (that maps topic text strings to page number string)
		private static Dictionary<string, Dictionary<string, string>> topicDictionary = new Dictionary<string, Dictionary<string, string>>();
	}
}
