using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// Class provides interface to manage IR object data (IRLoadable interface)
	/// </summary>
	public class IRFileExObject : IRFileExObject_internal
	{
		/// <summary>
		/// Private constructor of the class
		/// </summary>
		private IRFileExObject():
			base()
		{

		}

		#region IDisposable (protected section. Public section is defined in a base class)

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The finalizer path goes straight to the base class without entering the guarded
			// block.
			if (!disposing) {
				base.Dispose(false);
				return;
			}
			
			try
			{
			}
			finally
			{
				base.Dispose(true);
			}
		}
		#endregion
	}
}
