using System;


namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class defines .NET <i>Exception</i> object type which signals that the backend library detected loss of IR image file.
	/// </summary>
	public sealed class LossOfIRFileException : IRAccessLibException
	{
		internal LossOfIRFileException(String msg)
			: base(msg)
		{
		}
		
		internal static void Throw(String fileName, int err)
		{
			throw new LossOfIRFileException(String.Format(_errorText, IRAccessLibException.DecorateFileName(fileName), err, err));
		}

		/// <summary>
		/// Without a file name the message skips the quoted name entirely.
		/// </summary>
		internal static void Throw(int err)
		{
			Throw(null, err);
		}

		private const String _errorText = "Detected loss of IR image file {0}(Error code: {1}[0x{2:X8}])";
}
}
