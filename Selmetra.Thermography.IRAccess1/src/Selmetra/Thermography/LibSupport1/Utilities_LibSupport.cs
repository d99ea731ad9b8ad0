namespace Selmetra.Thermography.LibSupport1
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// Used by some library functions to pass around buffer data
	/// without losing track of the buffer size (also uses the
	/// result to pass back a buffer, when used as that).
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	internal struct BufferInfo
	{
		/// <summary>
		/// Address of buffer.
		/// </summary>
		public unsafe void* pBuffer;

		/// <summary>
		/// Size of buffer behind pBuffer.
		/// </summary>
		public int bufferSize;
	}

	/// <summary>
	/// Provide info for buffered I/O operations to the underlying storage.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This may need to be changed a little bit for use to feed large buffers
	/// into the some of the drivers, such as the TI1 C6X interface driver.
	/// The problem with that driver is that is usually needs to feed something
	/// like the 7k+ pixels from one line of the MIX108 sensor (or something
	/// of comparable size) simultaneously with a send or receive to another
	/// buffer (The 7k item isn't actually passed through though -- a secondary
	/// buffer is allocated internally that is shuttled into one of the larger
	/// buffers and then passed through).  That is one reason why I collect
	/// the implementation of large buffer caching into different directories
	/// for different processor types for the TI1 IS2 Interface,
	/// so they can be optimized separately.
	/// </para>
	/// </remarks>
	internal interface BufferedIO
	{
		/// <summary>
		/// Get the underlying handle.
		/// </summary>
		/// <returns>The value of the underlying handle.</returns>
		unsafe void* GetHandle();

		/// <summary>
		/// Gets the buffer size if one is being used (0 if otherwise).
		/// </summary>
		/// <returns>The buffer size, or 0 if there is no buffer being used.</returns>
		int GetBufferSizeBytes();

		/// <summary>
		/// Amount of valid data, as distinct from the buffer's capacity in GetBufferSizeBytes().
		/// </summary>
		int GetDataSizeBytes();

		/// <summary>
		/// Return whether or not the underlying buffer is ready for I/O,
		/// which is the same as checking whether or not we can use memory-mapped
		/// I/O.
		/// </summary>
		/// <returns>(as advertized) true if the buffer is ready for I/O operations</returns>
		[return: MarshalAs (UnmanagedType.U1)]
		bool IsBufferReady();

		/// <summary>
		/// Return whether or not we are ready for an I/O operation
		/// (either buffered, or if not buffered, we would return whether
		/// or not we could initiate an I/O operation.
		/// </summary>
		[return: MarshalAs (UnmanagedType.U1)]
		bool IsReadyForIO();

		/// <summary>
		/// Get whether or not the underlying medium can be used for
		/// any sort of I/O.
		/// </summary>
		/// <returns>(as advertized) true if any I/O operation could succeed</returns>
		[return: MarshalAs (UnmanagedType.U1)]
		bool IsValid();

		/// <summary>
		/// Write a chunk of data to the underlying file handle.
		/// </summary>
		/// <param name="buffer">The source buffer containing data to be written.</param>
		/// <param name="bufferSize">The size of the buffer in bytes.</param>
		/// <param name="filePos">The seek position in the file to begin writing at.</param>
		/// <param name="allowCaching">Whether or not to allow caching of this buffer.</param>
		/// <returns>0 on success, otherwise the error code.</returns>
		unsafe int Write (byte* buffer, int bufferSize, int filePos,
			[MarshalAs (UnmanagedType.U1)] bool allowCaching);

		/// <summary>
		/// Read a chunk of data from the underlying file handle.
		/// </summary>
		/// <param name="buffer">The target buffer to receive data.</param>
		/// <param name="bufferSize">The size of the buffer in bytes.</param>
		/// <param name="filePos">The seek position in the file to being reading from.</param>
		/// <param name="err">The error return buffer.</param>
		/// <returns>The number of bytes successfully read from the file.</returns>
		unsafe int Read (byte* buffer, int bufferSize, int filePos, ref int err);
	}
}
