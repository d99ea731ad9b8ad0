using System;


namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class defines .NET exception object type which signals that specified IR image file to open is read only.
	/// </summary>
	public sealed class ReadOnlyException : IRAccessLibException
	{
		internal ReadOnlyException(String msg)
			: base(msg)
		{
		}
		
		internal static void ThrowReadOnlyFile(String fileName)
		{
			throw new ReadOnlyException(String.Format(_errorReadOnlyFile, IRAccessLibException.DecorateFileName(fileName)));
		}

		internal static void ThrowReadOnlyMedia(String fileName)
		{
			throw new ReadOnlyException(String.Format(_errorReadOnlyMedia, IRAccessLibException.DecorateFileName(fileName)));
		}

		/// <summary>
		/// There is no space before "is", because DecorateFileName provides the trailing space.
		/// </summary>
		private const String _errorReadOnlyFile = "File {0}is read-only";
		private const String _errorReadOnlyMedia = "File {0}resides on a read-only media";
	}
}
