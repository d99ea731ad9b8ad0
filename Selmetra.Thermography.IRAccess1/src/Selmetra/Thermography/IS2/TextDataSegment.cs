/*
 * Stores one key-and-value string pair as a text segment, parsing it from raw bytes and
 * serializing it back through StringPair. Both directions pick the serializer the same way:
 * big-endian for GLADIATOR_TI_FAMILY, the loader's serializer otherwise, so loading and saving
 * agree on byte order. GetDataInterface exposes the segment itself as IStringProperty, and each of
 * its name and value methods forwards to the pair.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IS2;

internal class TextDataSegment : DataSegment, IStringProperty
{
	public TextDataSegment(DemandLoad_Interface loader) : base(loader)
	{
	}

	protected StringPair m_keyAndData;

	/// <summary>
	/// GLADIATOR_TI_FAMILY always gets the big-endian serializer, whatever serializer the loader
	/// itself uses.
	/// </summary>
	protected override DataSerializer GetImageTypeSpecificSerializer()
	{
		if (m_loader.GetDetectedTIDeviceFamily() == TI_FAMILY.GLADIATOR_TI_FAMILY)
		{
			return DataSerializer.bigEndianDataSerializer;
		}
		return m_loader.GetDataSerializer();
	}

	/// <summary>
	/// The size comes from the pair itself rather than from a fixed constant.
	/// </summary>
	protected internal override int GetSegmentSize(int fileOffset)
	{
		return m_keyAndData.GetRequiredStorageSizeBytes();
	}

	private void ReleaseResources()
	{
	}

	public unsafe override int LoadFromTopLevelData(MemoryBlockHandle data, [MarshalAs(UnmanagedType.U1)] bool reload, ref int err)
	{
		void* pointer = data.op_MemberSelection().GetMemoryPtrDirect();
		int dataSize = (int)data.op_MemberSelection().GetNumAllocatedBytes();
		// Buffers below the pair's minimum storage size fail with err 13. Otherwise the pair's
		// parser decides, and on its failure err keeps whatever that parser set.
		if ((byte)(dataSize > 0 ? 1 : 0) != 0 && dataSize >= m_keyAndData.GetMinStorageSize())
		{
			// Parses into a local and writes it back into m_keyAndData only when bytesRead is
			// non-negative.
			StringPair keyAndData = m_keyAndData;
			int bytesRead = keyAndData.InitFromSerializedData(GetImageTypeSpecificSerializer(), pointer, dataSize, ref err);
			if (bytesRead < 0)
			{
				GC.KeepAlive(this);
				return -1;
			}
			m_keyAndData = keyAndData;
			GC.KeepAlive(this);
			// Returns the number of bytes the pair consumed, which can be less than dataSize.
			return bytesRead;
		}
		err = 13;
		GC.KeepAlive(this);
		return -1;
	}

	public unsafe override MemoryBlock? GetSerializedSegmentData(int fileOffset, ref int err)
	{
		MemoryBlockHandle allocatedMemory = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err));
		try
		{
			if (err == 0)
			{
				int numAllocatedBytes = (int)allocatedMemory.op_MemberSelection().GetNumAllocatedBytes();
				void* pointer = allocatedMemory.op_MemberSelection().GetMemoryPtrDirect();
				// Serializes into the whole allocated block with the same serializer used for
				// loading. A negative result returns null, with err as SerializeIntoBuffer left
				// it.
				if (m_keyAndData.SerializeIntoBuffer(GetImageTypeSpecificSerializer(), pointer, numAllocatedBytes, ref err) >= 0)
				{
					MemoryBlock result = allocatedMemory.release();
					return result;
				}
				return null;
			}
			return null;
		}
		finally
		{
			((IDisposable)allocatedMemory).Dispose();
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public override bool IsInitialized()
	{
		return true;
	}

	public override SegmentType GetSegmentType()
	{
		return SegmentType.ST_TEXT_BLOB;
	}

	/// <summary>
	/// Returns this, so callers can reach the IStringProperty methods below through the data
	/// interface.
	/// </summary>
	public override IIRRelatedData? GetDataInterface()
	{
		return this;
	}

	public virtual string? GetPropertyName()
	{
		return m_keyAndData.GetKey();
	}

	public virtual int SetPropertyName(string? propName)
	{
		return m_keyAndData.SetKey(propName);
	}

	public virtual string? GetPropertyValue()
	{
		return m_keyAndData.GetData();
	}

	public virtual int SetPropertyValue(string? propValue)
	{
		return m_keyAndData.SetData(propValue);
	}

	/// <summary>
	/// Lets a caller test a name against the pair's rules before calling SetPropertyName.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool CanSetPropertyName(string propName)
	{
		return m_keyAndData.CanAssignKey(propName);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool CanSetPropertyValue(string? propValue)
	{
		return m_keyAndData.CanAssignData(propValue);
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			base.Dispose(true);
		}
		else
		{
			base.Dispose(false);
		}
	}
}
