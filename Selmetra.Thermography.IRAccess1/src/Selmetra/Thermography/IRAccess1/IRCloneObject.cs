using System;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class is accessible via COM to achieve the following objective:
	/// Be able to clone an IRLoadable. 
	/// </summary>
	/// <remarks>
	/// This class must not be accessible from the objects/components in the 
	/// Thermography .NET wrapper as it is accessible only from the environments
	/// not possessing a managed memory available for the application's use.
	/// </remarks>
	[Guid("58F7FE4C-CC52-4a7f-8CAB-783F20412BDB")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public sealed class IRCloneObject : IImageCloning
	{
		public IRCloneObject()
		{
		}

		/// <summary>
		/// Clones <paramref name="src"/> by:
		/// 1- Saving it in a buffer in memory. 
		/// 2- Loading a <see cref="IRLoadable"/> from the memory buffer. 
		/// </summary>
		/// <param name="src">Source IR image</param>
		/// <param name="log">Used if there is an interest in creating log messages</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the cloning takes place.
		/// false will not display a progress bar while the cloning takes place.
		/// </param>
		/// <returns>A cloned image of <paramref name="src"/></returns>
		[return: MarshalAs(UnmanagedType.Interface)]
		public IRLoadable Clone([In, MarshalAs(UnmanagedType.Interface)] IRLoadable src,
			[In, MarshalAs(UnmanagedType.Interface)] IDebuggingLogger log,
			[In, MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			return ClonePrivate(src, log, showProgressBar);
		}

		/// <summary>
		/// Clones <paramref name="src"/> by:
		/// 1- Saving it in a buffer in memory. 
		/// 2- Loading a <see cref="IRLoadable"/> from the memory buffer. 
		/// </summary>
		/// <param name="src">Source IR image</param>
		/// <param name="log">Used if there is an interest in creating log messages</param>
		/// <param name="showProgressBar">
		/// true will display a progress bar while the cloning takes place.
		/// false will not display a progress bar while the cloning takes place.
		/// </param>
		/// <returns>A cloned image of the image obtained by loading <paramref name="src"/>'s file pointer</returns>
		[return: MarshalAs(UnmanagedType.Interface)]
		public IRLoadable LoadFromClone([In, MarshalAs(UnmanagedType.Interface)] IRLoadable src,
			[In, MarshalAs(UnmanagedType.Interface)] IDebuggingLogger log,
			[In, MarshalAs(UnmanagedType.U1)] bool showProgressBar)
		{
			return LoadFromClonePrivate(src, log, showProgressBar);
		}

		/// <summary>
		/// Returns null, not an exception, when src is null or its file is not an
		/// IRFileExObject_internal.
		/// </summary>
		internal IRLoadable ClonePrivate(IRLoadable src,
			IDebuggingLogger log,
			bool showProgressBar)
		{
			IRFileExObject_internal srcIRFileExObj;
			IRLoadable clonedImage = null;
			
			if (null != src)
			{
				srcIRFileExObj = src.File as IRFileExObject_internal;
				if (null != srcIRFileExObj)
				{
					clonedImage = srcIRFileExObj.SaveAsRAMFile(log, showProgressBar);
				}
			}
			return clonedImage;
		}

		/// <summary>
		/// Unlike ClonePrivate, a file of another type makes the cast yield null, and the following
		/// call then throws instead of returning null.
		/// </summary>
		internal IRLoadable LoadFromClonePrivate(IRLoadable src,
			IDebuggingLogger log, 
			bool showProgressBar)
		{
			IRLoadable clonedImage = null;
			
			if (null != src)
			{
				IRFileExObject_internal srcIRFileExObj = src.File as IRFileExObject_internal;
				clonedImage = srcIRFileExObj.SaveAsRAMFile(log, showProgressBar);
			}
			return clonedImage;
		}
	}
}
