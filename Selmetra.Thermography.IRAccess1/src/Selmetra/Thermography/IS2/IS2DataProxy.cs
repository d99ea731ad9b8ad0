/*
 * Presents a host object's IS2 data as a proxy. The constructor links host and proxy and hands the
 * caller's data block to the host's cache, and every other member forwards to the host. After
 * construction OperatesAsDataProxy is true for the proxy, because m_dataHost points to the host
 * and m_dataProxy to itself.
 */
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	internal class IS2DataProxy : IS2DataRoot
	{
		protected IS2DataProxy(IS2DataHost host, TI_FAMILY tiDeviceFamily, MemoryBlockHandle data)
		{
			bool constructed = false;
			try
			{
				m_dataHost = host;
				host.m_dataProxy = this;
				m_dataProxy = this;
				host.m_tiDeviceFamily = tiDeviceFamily;
				host.m_segmentVersion = 0u;
				host.m_cachedDataOffset = 0;
				host.m_cachedDataCookie = 0L;
				// Ownership of the block moves out of the caller's handle and into the host's
				// cache through release.
				host.m_cachedData.reset(data.release());
				constructed = true;
			}
			finally
			{
				// If any assignment throws, the proxy's links are cleared before the exception
				// leaves.
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public override unsafe byte* GetIS2DataPtr()
		{
			return m_dataHost.GetIS2DataPtr();
		}

		public override uint GetIS2DataSizeBytes()
		{
			return m_dataHost.GetIS2DataSizeBytes();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool CreateIS2DataCopy()
		{
			return m_dataHost.CreateIS2DataCopy();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool RestoreIS2DataFromItsCopy([MarshalAs(UnmanagedType.U1)] bool freeDataCopy)
		{
			return m_dataHost.RestoreIS2DataFromItsCopy(freeDataCopy);
		}

		public override void ReleaseIS2Data()
		{
			m_dataHost.ReleaseIS2Data();
		}

		public unsafe override void* AllocateIS2DataBlock(uint blockSizeBytes)
		{
			return m_dataHost.AllocateIS2DataBlock(blockSizeBytes);
		}
	}
}
