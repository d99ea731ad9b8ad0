namespace Selmetra.Thermography.IS2
{
	using System;
	using System.Runtime.InteropServices;
	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.LibSupport1;

	/// <summary>
	/// Support for demand-loading pieces of IRData in/out of memory as
	/// required.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This was created to support camera3-style outdoor ruggedized cameras
	/// that actually have IR files on them (and probably only a very limited
	/// amount of IR files.
	/// </para>
	/// <para>
	/// In thinking about the way that the Quality users have to manage
	/// how many files they can have in memory and therefore how
	/// manipulations that they can make given the memory they have,
	/// that can be applied to this as well -- basically freeing one large
	/// buffer to allow loading of another might be one way to keep
	/// running with some files being maintained unloaded.  Another way
	/// would be to simply disallow the opening of an arbitrarily-large
	/// number of files at a time -- we don't have control over Quality
	/// so we couldn't force a limit on that end anyway.
	/// </para>
	/// </remarks>
	internal interface DemandLoad_Interface
	{
		/// <summary>
		/// Identifies which image's data a cached buffer belongs to.
		/// </summary>
		Guid GetImageDataGuid();

		/// <summary>
		/// When false, large buffers must be read from the file again each time instead of being
		/// kept in GetCache().
		/// </summary>
		[return: MarshalAs (UnmanagedType.U1)]
		bool IsCachingAllowed();

		LargeBuffersCache GetCache();

		/// <summary>
		/// Get our data serializer.
		/// </summary>
		/// <returns>The data serializer for our data container.</returns>
		DataSerializer GetDataSerializer();

		/// <summary>
		/// Get the TI device family that was detected by the file open),
		/// otherwise TI_FAMILY.TI_FAMILY_UNKNOWN.
		/// </summary>
		TI_FAMILY GetDetectedTIDeviceFamily();
	}
}
