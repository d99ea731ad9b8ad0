/*
 * Visible-light video data laid out with either a 36-byte V1 header or a 60-byte V2 header in
 * front of the payload, as reported by GetVLVideoHeaderPtr_V1 and _V2. It converts those headers'
 * byte order, validates them after loading and copies the payload out into a new memory block. It
 * also owns a bitmap cache, which Dispose releases.
 */
namespace Selmetra.Thermography.IS2
{
    internal partial class VideoVLData_V1 : Selmetra.Thermography.IS2.VideoVLDataRoot
    {
        public VideoVLData_V1(IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
            m_vlDataBitmapCache = new ClrMarshal.BitmapHandle();
        }

        protected readonly ClrMarshal.BitmapHandle m_vlDataBitmapCache;

        private void ReleaseBitmapCache()
        {
            m_vlDataBitmapCache.reset();
        }

        /// <summary>
        /// Takes the payload start and size from whichever header is present, checking V1 first.
        /// The payload begins right after that header, and its size is headerSize minus the
        /// header's length. dataSizeBytes is written only when a header is found.
        /// </summary>
        public override unsafe void GetVLPayloadData(ref ClrMarshal.MemoryBlockHandle dataPtr, ref int dataSizeBytes)
        {
            byte* VLPayload = null;
            VL_VIDEO_V1* V1VLVideo = GetVLVideoHeaderPtr_V1();
            if (null != V1VLVideo)
            {
                VLPayload = ((byte*)((IS2DataProxy)this).GetIS2DataPtr() + 36);
                dataSizeBytes = V1VLVideo->headerSize - 36;
            }
            else
            {
                VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
                if (null != V2VLVideo)
                {
                    VLPayload = ((byte*)((IS2DataProxy)this).GetIS2DataPtr() + 60);
                    dataSizeBytes = V2VLVideo->headerSize - 60;
                }
            }
            // The payload is copied into a new block. The temporary handle is disposed in finally
            // whether or not wrapping it into dataPtr succeeds.
            ClrMarshal.MemoryBlockHandle payload_data_v1_copy
                = new ClrMarshal.MemoryBlockHandle((Selmetra.Thermography.LibSupport1.MemoryBlock.NewCopyOfMemory(
                VLPayload, (uint)dataSizeBytes)));
            try
            {
                dataPtr = new ClrMarshal.MemoryBlockHandle(payload_data_v1_copy);
            }
            finally
            {
                ((System.IDisposable)payload_data_v1_copy).Dispose();
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        {
            Selmetra.Thermography.LibSupport1.DataSerializer serializer
                = ((DataSegment)m_dataHost).GetLoader().GetDataSerializer();
            // Runs only for a little-endian serializer and data longer than the 36-byte V1 header,
            // and then returns true even when no swap is needed; otherwise it returns false.
            // Headers are swapped only when the serializer's byte order differs from the
            // platform's: 9 four-byte fields for V1 (36 bytes) and 15 for V2 (60 bytes).
            if (serializer.IsLittleEndianSerializer() && (((IS2DataProxy)this).GetIS2DataSizeBytes() > 36))
            {
                if (serializer.IsLittleEndianSerializer() != Selmetra.Thermography.LibSupport1.DataSerializer.IsLittleEndianPlatform())
                {
                    if (null != GetVLVideoHeaderPtr_V1())
                    {
                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(
                            GetVLVideoHeaderPtr_V1(), 9u, 4u);
                    }
                    if (null != GetVLVideoHeaderPtr_V2())
                    {
                        Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess(
                            GetVLVideoHeaderPtr_V2(), 15u, 4u);
                    }
                }
                return true;
            }
            return false;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            // At least one header must be present. A V1 header must report a nonzero frame count,
            // and a V2 header a videoFormat of 0.
            Selmetra.Thermography.IS2.VL_VIDEO_V1* V1VLVideo = GetVLVideoHeaderPtr_V1();
            Selmetra.Thermography.IS2.VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if ((null == V1VLVideo) && (null == V2VLVideo))
                return false;
            if ((null != V1VLVideo) && (V1VLVideo->numFrames == 0))
                return false;
            if ((null != V2VLVideo) && (V2VLVideo->videoFormat != 0))
                return false;
            return true;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Same order as in the segment: clear the cached bitmap, dispose the base, then
            // dispose the holder itself, with each step guarded by finally.
            if (disposing)
            {
                try
                {
                    m_vlDataBitmapCache.reset();
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        ((System.IDisposable)(m_vlDataBitmapCache)).Dispose();
                    }
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
