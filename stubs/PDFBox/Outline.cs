// Stand-in for Apache PDFBox (IKVM build): the outline (bookmark) tree and its destinations,
// taken from the bookmarks that PdfPig reads.
using System.Collections.Generic;
using UglyToad.PdfPig.Outline;
using UglyToad.PdfPig.Outline.Destinations;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.pdmodel.interactive.documentnavigation.destination;

namespace org.apache.pdfbox.pdmodel.interactive.documentnavigation.outline
{
	public class PDOutlineNode
	{
		internal readonly PDDocument Document;
		private readonly IReadOnlyList<BookmarkNode> children;

		internal PDOutlineNode(PDDocument document, IReadOnlyList<BookmarkNode> children)
		{
			Document = document;
			this.children = children;
		}

		public PDOutlineItem getFirstChild()
		{
			return children.Count > 0 ? new PDOutlineItem(Document, children, 0) : null;
		}
	}

	public class PDDocumentOutline : PDOutlineNode
	{
		internal PDDocumentOutline(PDDocument document, IReadOnlyList<BookmarkNode> roots)
			: base(document, roots)
		{
		}
	}

	public class PDOutlineItem : PDOutlineNode
	{
		private readonly IReadOnlyList<BookmarkNode> siblings;
		private readonly int index;
		private readonly BookmarkNode node;

		internal PDOutlineItem(PDDocument document, IReadOnlyList<BookmarkNode> siblings, int index)
			: base(document, siblings[index].Children)
		{
			this.siblings = siblings;
			this.index = index;
			node = siblings[index];
		}

		public string getTitle()
		{
			return node.Title;
		}

		public PDOutlineItem getNextSibling()
		{
			return index + 1 < siblings.Count ? new PDOutlineItem(Document, siblings, index + 1) : null;
		}

		/// <summary>The destination in this document (named destinations are already resolved by PdfPig), or null.</summary>
		public PDDestination getDestination()
		{
			DocumentBookmarkNode inDocument = node as DocumentBookmarkNode;
			return inDocument != null ? new PDDestination(inDocument.Destination) : null;
		}

		/// <summary>The page that the destination of this item shows, or null when it points to no page of <paramref name="doc"/>.</summary>
		public PDPage findDestinationPage(PDDocument doc)
		{
			PDDestination destination = getDestination();
			return destination != null ? doc.Page(destination.Destination.PageNumber) : null;
		}
	}
}

namespace org.apache.pdfbox.pdmodel.interactive.documentnavigation.destination
{
	public class PDDestination
	{
		internal readonly ExplicitDestination Destination;

		internal PDDestination(ExplicitDestination destination)
		{
			Destination = destination;
		}
	}
}
