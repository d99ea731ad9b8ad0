// Stand-in for the Java class library parts of IKVM (java.io.InputStream, FileInputStream, java.util.List)
// that PDFBox hands to its callers; only the members the callers use.
using System.Collections;
using System.IO;

namespace java.io
{
	public class InputStream
	{
		internal readonly Stream Stream;

		internal InputStream(Stream stream)
		{
			Stream = stream;
		}
	}

	public class FileInputStream : InputStream
	{
		public FileInputStream(string name)
			: base(new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}
	}
}

namespace java.util
{
	public interface List
	{
		object get(int index);
		int size();
		int indexOf(object o);
	}

	internal sealed class ArrayList : List
	{
		private readonly IList items;

		internal ArrayList(IList items)
		{
			this.items = items;
		}

		public object get(int index)
		{
			return items[index];
		}

		public int size()
		{
			return items.Count;
		}

		public int indexOf(object o)
		{
			for (int i = 0; i < items.Count; i++)
				if (Equals(items[i], o))
					return i;
			return -1;
		}
	}
}
