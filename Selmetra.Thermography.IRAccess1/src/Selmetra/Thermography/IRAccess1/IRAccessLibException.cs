/*
 * Defines the library's base exception type and static helpers that build and throw exceptions
 * whose messages carry a quoted file name, so unexpected errors and Win32 I/O failures share one
 * format.
 */
using System;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class defines base exception object type for IR access library code.
	/// </summary>
	public class IRAccessLibException : ApplicationException
	{
		internal IRAccessLibException(String msg, Exception e)
			: base(msg, e)
		{
		}

		internal IRAccessLibException(String msg)
			: base(msg)
		{
		}

		internal IRAccessLibException()
		{
		}

		internal static void ThrowAppException(int err)
		{
			throw new ApplicationException();
		}

		internal static String DecorateFileName(String fileName)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				return String.Empty;
			}
			else
			{
				// Quotes the name and adds a trailing space so messages can put {0} straight
				// before the next word; null or empty gives no prefix at all.
				return String.Concat("'" + fileName, "' ");
			}
		}

		internal static void ThrowUnexpected(String fileName, int line)
		{
			int lineInt32 = line; // to avoid silly FxCop warning
			throw new IRAccessLibException(String.Concat(String.Concat(String.Concat("Unexpected error @["
				+ DecorateFileName(fileName), "("), lineInt32.ToString()), ")]"));
		}

		internal static void ThrowIOException(String fileName, int win32ErrCode)
		{
			throw new System.IO.IOException(String.Format(_win32IOError,
				DecorateFileName(fileName), win32ErrCode, win32ErrCode));
		}

		/// <summary>
		/// The error code fills both {1} and {2}, so 5 reads "(Error code: 5[0x00000005])".
		/// </summary>
		private const String _win32IOError = "I/O error while accessing IR image file {0}" +
		"(Error code: {1}[0x{2:X8}])";
	}
}
