/*
 * A point annotation marker that adds one IR sensor coordinate, kept as two 16-bit signed values,
 * to the shared marker state. GetSerializedSegmentData writes one visibility byte, emissivity at
 * offset 1, background temperature at offset 5, a length-prefixed label from offset 9, X and Y,
 * two zero padding bytes, then any configuration data. All of it is written in the byte order
 * GetImageTypeSpecificSerializer picks. GetSegmentSize adds configuration bytes, label bytes and
 * 19 fixed bytes. The interface overrides read and write the same fields as the base.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
    partial class PointMarkerSegment : IRMarkerSegment, IIRPointMarkerSetup
    {
        protected Int16 m_IRSensorX;        // Represents an IR array coordinate. Full dynamic range of Int16.
        protected Int16 m_IRSensorY;        // Represents an IR array coordinate. Full dynamic range of Int16.

        public PointMarkerSegment(DemandLoad_Interface loader)
            : base(loader)
        {
            // A new marker sits at (0,0).
            m_IRSensorX = 0;
            m_IRSensorY = 0;
        }

        #region Implementation of GaladaDataSegment

        protected internal override Int32
        GetSegmentSize(Int32 fileOffset)
        {
            // Example: no label and no configuration data give 0 + 0 + 19 = 19 bytes, and a
            // 3-character label adds 6.
            Int32 markerMinSize = GetSizeBytesRequiredForLabel() + GetMinSegmentSize();
            return GetConfigDataSize() + markerMinSize;
        }

        #endregion

        #region Implementing IGladiatorData

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean
        IsInitialized()
        {
            return true;
        }

        public override SegmentType
        GetSegmentType()
        {
            return SegmentType.POINT_MARK_DATA;
        }

        /// <summary>
        ///     This function returns new MemoryBlock object containing serialized data of GladiatorRatiometricPointMarker
        ///     The user charges of the memory blocks freeing up the memory.
        /// </summary>
        /// <param name="fileOffset"> file offset where these data are going to be stored. </param>
        /// <param name="err"> error condition description will be written here </param>
        unsafe public override MemoryBlock
        GetSerializedSegmentData(Int32 fileOffset, ref Int32 err)
        {
            using (MemoryBlockHandle allocatedMemory = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
            {
                // On a nonzero err nothing is written and null is returned.
                if(err != 0)
                    return null;
                
                Int32 numBytesToCopy = (Int32)allocatedMemory.GetBlock().GetNumAllocatedBytes();
                void* ptrToData = allocatedMemory.GetBlock().GetMemoryPtrDirect();

                // Visibility is stored as a single byte, 1 or 0.
                sbyte b_visible = (sbyte)(m_Visible == false ? 0 : 1);
                (*((sbyte*)ptrToData)) = b_visible;

                // Each float takes 4 bytes in the chosen byte order, so the header ends at offset
                // 9.
                GetImageTypeSpecificSerializer().FloatToBuffer((byte*)ptrToData, 1, m_Emissivity);
                GetImageTypeSpecificSerializer().FloatToBuffer((byte*)ptrToData, 5, m_BgTempC);
                
                int pos = 9;
                // The label writer gets the room left after the header and the serializer's
                // endianness; a negative result means it failed and set err.
                Int32 numBytesWrittenToStream = Module1.WriteLengthPrefixedString((void*)((sbyte*)ptrToData + 9), numBytesToCopy - 9,
                                      m_MarkerLabel.get(), 2, GetImageTypeSpecificSerializer().IsLittleEndianSerializer(), true,
                                      ref err);
                
                if (numBytesWrittenToStream < 0)
                {
                    // Keeps this object reachable until after the raw pointer writes on this exit
                    // path.
                    GC.KeepAlive(this);
                    return null;
                }
                
                // X and then Y follow the label directly, 2 bytes each.
                pos += numBytesWrittenToStream;
                GetImageTypeSpecificSerializer().S16ToBuffer((byte*)ptrToData, pos, m_IRSensorX);
                pos += 2;
                GetImageTypeSpecificSerializer().S16ToBuffer((byte*)ptrToData, pos, m_IRSensorY);
                pos += 2;




                // Two empty bytes for structure allignment of parts following.
                {
                    // The padding is written as a zero 16-bit value, so both bytes are 0 whatever
                    // the byte order.
                    GetImageTypeSpecificSerializer().U16ToBuffer((byte*)ptrToData, pos, 0);
                    pos += 2;
                }

                // continue with marker's configuration data.
                if (GetConfigDataSize() > 0)
                {
                    // Configuration data starts after the padding, limited to the remaining room;
                    // a negative count aborts with null.
                    numBytesWrittenToStream = m_ConfigData.get().SerializeIntoBuffer(GetImageTypeSpecificSerializer(), 
                        (void*)((sbyte*)ptrToData + pos), numBytesToCopy - pos, ref err);
                    if (numBytesWrittenToStream < 0)
                    {
                        GC.KeepAlive(this);
                        return null;
                    }
                }


                // Success always ends with err 0.
                err = 0;
                GC.KeepAlive(this);
                // The block is taken out of the handle and returned; earlier exits leave it in the
                // handle.
                return allocatedMemory.release();
            }
        }

        public override IConfigDataContainerIRData
        GetConfigData()
        {
            return m_ConfigData.get();
        }

        #endregion

        #region Implementation of IRadiometricAnnotation

        public override float
        GetEmissivity()
        {
            float em = m_Emissivity;
            return em;
        }
        
        public override Int32
        SetEmissivity(float em)
        {
            // Any float is accepted, unlike the background temperature.
            m_Emissivity = em;
            return 0;
        }

        public override float
        GetBgTempC()
        {
            float backgrTempC = m_BgTempC;
            return backgrTempC;
        }

        public override Int32
        SetBgTempC(float bgTempC)
        {
            // An invalid temperature returns 13 and keeps the previous value.
            if (!IRImage.TempHelpers.IsValidTempC(bgTempC))
            {
                return 13;
            }

            m_BgTempC = bgTempC;
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean
        GetVisible()
        {
            return m_Visible;
        }

        public override void
        SetVisible([MarshalAs(UnmanagedType.U1)]Boolean visible)
        {
            m_Visible = visible;
        }

        public override Int32
        GetMarkerType()
        {
            return (Int32)GetRadiometricAnnotationType();
        }

        public override string
        GetLabel()
        {
            // Delegates to the base, so an unset label reads as an empty string.
            return base.GetLabel();
        }

        public override Int32
        SetLabel(String label)
        {
            return base.SetLabel(label);
        }

        #endregion

        #region Implementing IIRPointMarkerSetup

        public override SegmentType
        GetRadiometricAnnotationType()
        {
            return SegmentType.POINT_MARK_DATA;
        }

        public virtual Point
        GetPointLocation()
        {
            Point p = new Point(m_IRSensorX, m_IRSensorY);
            return p;
        }

        public virtual void
        SetPointLocation(Point pt)
        {
            // The cast keeps the low 16 bits, so Y = -40000 is stored as 25536.
            m_IRSensorX = (Int16)pt.X;
            m_IRSensorY = (Int16)pt.Y;
        }

        #endregion

        protected override Int32 GetMinSegmentSize()
        {
            // The fixed byte count that GetSegmentSize adds to the label and configuration sizes.
            return 19;
        }
        
        protected Int32 GetSegmentSizeBytes_v1()
        {
            // Like GetSegmentSize, but without the configuration data.
            return GetMinSegmentSize() + GetSizeBytesRequiredForLabel();
        }

        /// <summary>
        /// The finalizer path only runs base disposal. On the disposing path base disposal sits in
        /// finally, so it runs even if the try block throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]Boolean disposing)
        {
            if (disposing == false)
            {
                base.Dispose(false);
                return;
            }

            try
            {
                m_IRSensorX = 42;
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
