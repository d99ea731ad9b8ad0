/*
 * A line annotation marker that adds a start and an end point in IR sensor coordinates, each kept
 * as two 16-bit signed values, to the shared marker state. GetSerializedSegmentData writes one
 * visibility byte, emissivity at offset 1, background temperature at offset 5, a length-prefixed
 * label from offset 9, the four coordinates, then any configuration data. All of it is written in
 * the byte order GetImageTypeSpecificSerializer picks. GetSegmentSize adds configuration bytes,
 * label bytes and 21 fixed bytes. The interface overrides read and write the same fields as the
 * base.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
    partial class LineMarkerSegment : IRMarkerSegment, IIRLineMarkerSetup
    {
        protected Int16 m_IRSensorX1;       // Represents the beginning of the LINE X coordinate. Full dynamic range of Int16
        protected Int16 m_IRSensorY1;       // Represents the beginning of the LINE Y coordinate. Full dynamic range of Int16
        protected Int16 m_IRSensorX2;       // Represents the end of the LINE X coordinate. Full dynamic range of Int16
        protected Int16 m_IRSensorY2;       // Represents the end of the LINE Y coordinate. Full dynamic range of Int16

        public LineMarkerSegment(DemandLoad_Interface loader)
            : base(loader)
        {
            // A new line runs from (0,0) to (0,0).
            m_IRSensorX1 = m_IRSensorY1 = m_IRSensorX2 = m_IRSensorY2 = 0; 
        }

        #region Implementation of GaladaDataSegment
        
        protected internal override Int32
        GetSegmentSize(Int32 fileOffset)
        {
            // Example: a 2-character label and no configuration data give 0 + 4 + 21 = 25 bytes.
            return GetConfigDataSize() + GetSizeBytesRequiredForLabel() + GetMinSegmentSize();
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
            return SegmentType.LINE_MARK_DATA;
        }

        /// <summary>
        ///     This function returns new MemoryBlock object containing serialized data of GladiatorRatiometricLineMarker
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

                // Each float takes 4 bytes, so the header ends at offset 9.
                GetImageTypeSpecificSerializer().FloatToBuffer((byte*)ptrToData, 1, m_Emissivity);
                GetImageTypeSpecificSerializer().FloatToBuffer((byte*)ptrToData, 5, m_BgTempC);

                int pos = 9; 
                // The label writer gets the room left after the 9-byte header and the serializer's
                // endianness; a negative result means it failed and set err.
                Int32 numBytesWrittenToStream = Module1.WriteLengthPrefixedString((void*)((sbyte*)ptrToData + 9), numBytesToCopy - 9,
                                      m_MarkerLabel.get(), 2, GetImageTypeSpecificSerializer().IsLittleEndianSerializer(), true, ref err);
                if (numBytesWrittenToStream < 0)
                {
                    // Keeps this object reachable until after the raw pointer writes on this exit
                    // path.
                    GC.KeepAlive(this);
                    return null;
                }
                
                // The coordinates follow the label directly, 2 bytes each, written as X1, Y1, X2,
                // Y2.
                pos += numBytesWrittenToStream;
                GetImageTypeSpecificSerializer().S16ToBuffer((byte*)ptrToData, pos, m_IRSensorX1);
                pos += 2;
                GetImageTypeSpecificSerializer().S16ToBuffer((byte*)ptrToData, pos, m_IRSensorY1);
                pos += 2;
                GetImageTypeSpecificSerializer().S16ToBuffer((byte*)ptrToData, pos, m_IRSensorX2);
                pos += 2;
                GetImageTypeSpecificSerializer().S16ToBuffer((byte*)ptrToData, pos, m_IRSensorY2);
                pos += 2;

                // continue with marker's configuration data.
                if (GetConfigDataSize() > 0)
                {
                    // Configuration data goes at the current position, limited only by the
                    // remaining room; a negative count aborts with null.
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
            // Delegates to the base, which checks the length.
            return base.SetLabel(label);
        }

        #endregion

        #region Implementing IIRLineMarkerSetup

        public override SegmentType
        GetRadiometricAnnotationType()
        {
            return SegmentType.LINE_MARK_DATA;
        }


        public virtual Point
        GetStartLocation()
        {
            Point point = new Point(m_IRSensorX1, m_IRSensorY1);
            return point;
        }

        public virtual void 
        SetStartLocation(Point start)
        {
            // The cast keeps the low 16 bits, so X = 40000 is stored as -25536.
            m_IRSensorX1 = (Int16)start.X;
            m_IRSensorY1 = (Int16)start.Y;
        }

        public virtual Point
        GetEndLocation()
        {
            Point point = new Point(m_IRSensorX2, m_IRSensorY2);
            return point;
        }

        public virtual void 
        SetEndLocation(Point end)
        {
            // Uses the same truncation as the start point.
            m_IRSensorX2 = (Int16)end.X;
            m_IRSensorY2 = (Int16)end.Y;
        }

        #endregion

        protected override Int32 GetMinSegmentSize()
        {
            // The fixed byte count that GetSegmentSize adds to the label and configuration sizes.
            return 21;
        }

        protected Int32 GetSegmentSizeBytes_v1()
        {
            // Like GetSegmentSize, but without the configuration data.
            return GetMinSegmentSize() + GetSizeBytesRequiredForLabel();
        }

        /// <summary>
        /// There is no state of its own to release; both paths end in base disposal.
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
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
