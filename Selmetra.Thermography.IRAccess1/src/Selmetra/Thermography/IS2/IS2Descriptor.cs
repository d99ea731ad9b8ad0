/*
 * Declares a contract for an image file: its size, times and location flags, its open state, the
 * raw handle and the BufferedIO wrapper on it. ReadFileAttributes returns all four attributes
 * through ref arguments in one call, and RefreshFileAttributes reloads them.
 */
namespace Selmetra.Thermography.IS2
{
	using System.Runtime.InteropServices;
	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.LibSupport1;

	internal interface IS2Descriptor
	{
		int GetFileSize();
		long GetFileModificationTime();
		long GetFileCreationTime();

		[return: MarshalAs (UnmanagedType.U1)]
		bool IsOnCDROM();

		[return: MarshalAs (UnmanagedType.U1)]
		bool IsOnNetwork();

		[return: MarshalAs (UnmanagedType.U1)]
		bool IsOnRemovableMedia();

		[return: MarshalAs (UnmanagedType.U1)]
		bool IsOpened();

		[return: MarshalAs (UnmanagedType.U1)]
		bool IsValid();

		[return: MarshalAs (UnmanagedType.U1)]
		bool IsPrivate();

		string GetFullFilePath();

		int ReadFileAttributes(
			ref int fileSize,
			ref long fileMTime,
			ref long fileCTime,
			ref uint fileAttribs);

		int RefreshFileAttributes();

		void CloseFileHandle();

		unsafe void* GetFileHandle();

		BufferedIO GetIO();

		/// <summary>
		/// Reports through the ref flag whether the file was changed externally, and the int result
		/// carries the status.
		/// </summary>
		int ReOpenIS2File ([MarshalAs (UnmanagedType.U1)] bool openIfExternallyModified,
			int ioBufferSize, ref bool externallyModified);

		int WriteContentsToFile (string newFilename,
			ref bool lossOfFile);
	}
}
