/*
 * Stores BufferInfo entries in a managed array of ListArrayNode structs that are chained by next
 * and previous indices. Counters track nodes and elements, and first/last indices track the free
 * and allocated chains. Elements are named by 64-bit cookies that pack two 32-bit values, which
 * FreeNode splits apart. Disposing the list disposes its NodeBufferHandle.
 */
using ClrMarshal;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
	internal partial class ListArray : IDisposable
	{
		private int m_growthConstant;

		private int m_allocationCookie;

		private int m_firstFreeIdx;

		private int m_lastFreeIdx;

		private int m_firstAllocatedIdx;

		private int m_lastAllocatedIdx;

		private int m_nodeCount;

		private int m_eltCount;

		private readonly NodeBufferHandle m_nodes;

		#region IDisposable Members

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
				}
				finally
				{
					((IDisposable)m_nodes).Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsInitialized()
		{
			bool result;
			if (m_nodes.GetHandle() == null)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public int GetElementCount()
		{
			return m_eltCount;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool FreeNode(long cookieIdx, ref BufferInfo element)
		{
			// The high 32 bits are passed first and the low 32 bits second. For example, cookie
			// 0x0000000500000007 becomes (5, 7).
			return FreeNodeByIndex((int)(cookieIdx >> 32), (int)cookieIdx, ref element);
		}

		internal struct ListArrayNode
		{
			public int nextIdx;

			public int prevIdx;

			public int cookie;

			public BufferInfo nodeData;
		}
	}
}
