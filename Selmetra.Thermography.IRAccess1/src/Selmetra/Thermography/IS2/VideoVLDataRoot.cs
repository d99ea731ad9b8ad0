/*
 * Reads the visible-light video header in an IS2 data block and picks its layout from the leading
 * uint: 1 selects VL_VIDEO_V1, and 2 or 3 select VL_VIDEO_V2. Each header getter reads from
 * m_vlDataHeader when that handle holds a block, and from the proxy's own IS2 data pointer
 * otherwise, so a separate header takes precedence. The Read...Field accessors read V2 fields and
 * fall back to 0 or fixed defaults when no V2 header is found. GetFOV, the PIP/FS mode checks and
 * GetMovieBlob build on those accessors. GetMovieBlob copies the payload that subclasses expose
 * through GetVLPayloadData into a managed array.
 */
namespace Selmetra.Thermography.IS2
{
    internal abstract partial class VideoVLDataRoot : IS2DataProxy,
        Selmetra.Thermography.IRData.IVideoData
    {
        /// <summary>
        /// The header handle starts empty, so until it holds a block every header lookup falls
        /// through to the IS2 data pointer.
        /// </summary>
        public VideoVLDataRoot(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
            m_vlDataHeader = new ClrMarshal.MemoryBlockHandle();
        }

        /// <summary>
        /// When this handle holds a block, its memory replaces the IS2 data for both the V1 and the
        /// V2 header lookups, but not for GetDataPayloadPtr.
        /// </summary>
        protected readonly ClrMarshal.MemoryBlockHandle m_vlDataHeader;
        protected bool m_vlPixelDataShouldBeSerializedInBigEndianFormat;

        /// <summary>
        /// GetMovieBlob copies exactly dataSizeBytes bytes from the block of the returned handle
        /// and then disposes that handle, so each call must hand over a handle the caller may
        /// release.
        /// </summary>
        public abstract void GetVLPayloadData(ref ClrMarshal.MemoryBlockHandle dataPtr, ref int dataSizeBytes);

        private void ReleaseHeader()
        {
            m_vlDataHeader.reset();
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool IsInitialized()
        {
            // Returns true when the leading uint of the selected header memory is 1, 2 or 3, that
            // is, when either a V1 or a V2 header is recognized.
            return ((void*)(GetVLVideoDataHeaderPtr()) != null);
        }

        public virtual unsafe uint ReadEncodedVideoFrameMapFlags()
        {
            // V1 headers and absent headers both yield 0, and the int field is reinterpreted as
            // uint, so a stored -1 comes back as 4294967295.
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->mapFlags;
            }
            return (uint)retVal;
        }

        public virtual unsafe int ReadPIPModeAreaWidthField()
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            // A zero field counts as unset and gets the same fixed default as a missing V2 header,
            // but a negative value passes through unchanged, which the PIP/FS mode checks depend
            // on.
            if ((null != V2VLVideo) && (0 != V2VLVideo->pipModeCalibAreaWidth))
            {
                return V2VLVideo->pipModeCalibAreaWidth;
            }
            return 172;
        }

        public virtual unsafe int ReadPIPModeAreaHeightField()
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if ((null != V2VLVideo) && (0 != V2VLVideo->pipModeCalibAreaHeight))
            {
                return V2VLVideo->pipModeCalibAreaHeight;
            }
            return 224;
        }

        public virtual unsafe int ReadPIPModeFOVWidthField()
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            // Same zero-means-default rule as the area readers, with the PIP FOV defaults being
            // 240 wide by 320 high.
            if ((null != V2VLVideo) && (0 != V2VLVideo->pipModeFOVWidth))
            {
                return V2VLVideo->pipModeFOVWidth;
            }
            return 240;
        }

        public virtual unsafe int ReadPIPModeFOVHeightField()
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if ((null != V2VLVideo) && (0 != V2VLVideo->pipModeFOVHeight))
            {
                return V2VLVideo->pipModeFOVHeight;
            }
            return 320;
        }

        public virtual unsafe int ReadFSModeFOVWidthField()
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            // Full-screen FOV uses the same defaults as the PIP FOV, so without a V2 header both
            // modes give 240 by 320.
            if ((null != V2VLVideo) && (0 != V2VLVideo->fsModeFOVWidth))
            {
                return V2VLVideo->fsModeFOVWidth;
            }
            return 240;
        }

        public virtual unsafe int ReadFSModeFOVHeightField()
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if ((null != V2VLVideo) && (0 != V2VLVideo->fsModeFOVHeight))
            {
                return V2VLVideo->fsModeFOVHeight;
            }
            return 320;
        }

        public virtual unsafe uint ReadVideoFormatField()
        {
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->videoFormat;
            }
            return (uint)retVal;
        }

        public virtual unsafe uint ReadNumFramesField()
        {
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->numFrames;
            }
            return (uint)retVal;
        }

        public virtual unsafe uint ReadHasAudioField()
        {
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->hasAudio;
            }
            return (uint)retVal;
        }

        public virtual unsafe uint ReadDataWidthField()
        {
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->dataWidth;
            }
            return (uint)retVal;
        }

        public virtual unsafe uint ReadDataHeightField()
        {
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->dataHeight;
            }
            return (uint)retVal;
        }

        public virtual unsafe uint ReadOrientationField()
        {
            int retVal = 0;
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                retVal = V2VLVideo->orientation;
            }
            return (uint)retVal;
        }

        public virtual unsafe System.Drawing.Size GetPIPAreaSize(System.Drawing.Size irSensorSize)
        {
            VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
            if (null != V2VLVideo)
            {
                // Both calibration fields are doubled by the left shift, so a width of 86 and a
                // height of 112 give 172 by 224. Unlike the Read...Field accessors, a zero field
                // is not replaced here and yields 0.
                return new System.Drawing.Size(V2VLVideo->pipModeCalibAreaWidth << 1, V2VLVideo->pipModeCalibAreaHeight << 1);
            }
            else
            {
                // This fixed fallback applies only when no V2 header is found, including when a V1
                // header is present.
                return new System.Drawing.Size(171, 224);
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsPIPModeSupported()
        {
            return true;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsPIPModeRequired()
        {
            // The result is true only when both area fields are negative, because the readers
            // replace zero with positive defaults and so a zero field can never trigger it.
            int pipAreaWidth, pipAreaHeight;
            pipAreaWidth = ReadPIPModeAreaWidthField();
            pipAreaHeight = ReadPIPModeAreaHeightField();
            if ((pipAreaWidth < 0) && (pipAreaHeight < 0))
                return true;

            return false;
        }

        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool IsFSModeRequired()
        {
            // This applies the same test to the same PIP area fields as IsPIPModeRequired, so both
            // methods always return the same value for a given header.
            int pipAreaWidth, pipAreaHeight;
            pipAreaWidth = ReadPIPModeAreaWidthField();
            pipAreaHeight = ReadPIPModeAreaHeightField();
            if ((pipAreaWidth < 0) && (pipAreaHeight < 0))
                return true;

            return false;
        }

        public virtual float GetVLAreaSizeToIRAreaSizeRatioInPIPMode()
        {
            // The ratio is a constant and does not depend on any header field.
            return 1.40350878f;
        }

        // Making the display VL segment of a movie frame needs the frame encoder of the native
        // half, which did not come with the port: not supported.
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool SetupFrame(RomulusVLDataSegment vlSeg, System.Drawing.Bitmap visibleFrame)
        {
            return false;
        }

        public virtual System.Drawing.Bitmap GetVLDataBitmap(
            int requiredWidth, int requiredHeight, ref int err)
        {
            // The error code 50 comes with a null bitmap on every call.
            err = 50;
            return null;
        }

        public virtual int GetFOV(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool pipMode,
            int fovOffsetX, int fovOffsetY, int maxFOVRectWidth, int maxFOVRectHeight,
            ref System.Drawing.Rectangle fovRect)
        {
            // The rectangle is cleared first so that each return path leaves it set.
            fovRect = System.Drawing.Rectangle.Empty;
            int fovWidth, fovHeight;
            if (pipMode)
            {
                fovWidth = ReadPIPModeFOVWidthField();
                fovHeight = ReadPIPModeFOVHeightField();
            }
            else
            {
                fovWidth = ReadFSModeFOVWidthField();
                fovHeight = ReadFSModeFOVHeightField();
            }
            int dataWidth, dataHeight;
            dataWidth = (int)ReadDataWidthField();
            dataHeight = (int)ReadDataHeightField();
            Selmetra.Thermography.LibSupport1.GeometryHelpers.InitRectFromLTRB(0, 0, dataWidth, dataHeight);

            // The rectangle sits at the origin and takes its size from the FOV fields of the
            // selected mode.
            System.Drawing.Rectangle irFovDims = new System.Drawing.Rectangle(0, 0, fovWidth, fovHeight);

            fovRect = irFovDims;

            // A positive area returns 0. Otherwise 5023 is returned and fovRect keeps its
            // zero-area size at the origin.
            if ((fovRect.Width * fovRect.Height > 0) && (fovRect.Width >= 0))
            {
                // When both offsets are zero, the rectangle stays at the origin.
                if ((0 == fovOffsetX) && (0 == fovOffsetY))
                {
                    return 0;
                }
                // X is offset directly, but Y is measured up from the bottom of the data height.
                // For example, dataHeight 480, fovHeight 320 and fovOffsetY 40 give a top of 120.
                // Without a V2 header dataHeight is 0, so the same inputs give -360.
                fovRect.Offset(fovOffsetX, dataHeight - fovHeight - fovOffsetY);
                return 0;
            }

            return 5023;
        }

        public virtual unsafe byte[] GetMovieBlob(ref System.Drawing.Size nativeMovieDimensions)
        {
            VL_VIDEO_V1* V1VLVideo = GetVLVideoHeaderPtr_V1();
            if (null != V1VLVideo)
            {
                // A V1 header gets fixed native dimensions, and none of its fields are read.
                nativeMovieDimensions = new System.Drawing.Size(480, 640);
            }
            else
            {
                VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
                if (null != V2VLVideo)
                {
                    // The V2 data dimensions are doubled, so a dataWidth of 320 gives a native
                    // width of 640.
                    nativeMovieDimensions = new System.Drawing.Size(V2VLVideo->dataWidth << 1, V2VLVideo->dataHeight << 1);
                }
                else
                {
                    // A size of -1 by -1 marks an unrecognized header, and the payload is still
                    // fetched afterwards.
                    nativeMovieDimensions = new System.Drawing.Size(-1, -1);
                }
            }
            byte[] blob = null;
            int blobDataSizeBytes = 0;
            ClrMarshal.MemoryBlockHandle payloadData = null;
            GetVLPayloadData(ref payloadData, ref blobDataSizeBytes);
            try
            {
                // If the handle has no block, the method returns null. Otherwise the copy runs
                // byte by byte from unmanaged memory for exactly the size reported by
                // GetVLPayloadData.
                if (payloadData.GetBlock() != null)
                {
                    blob = new byte[blobDataSizeBytes];
                    byte* payloadPtr = (byte*)payloadData.GetBlock().GetMemoryPtrDirect();
                    for (int pos = 0; pos < blobDataSizeBytes; pos++)
                    {
                        blob[pos] = payloadPtr[pos];
                    }
                }
            }
            finally
            {
                // The payload handle is disposed even when the copy throws.
                payloadData.Dispose();
            }
            return blob;
        }

        protected virtual unsafe void* GetVLVideoDataHeaderPtr()
        {
            // V1 is tested first. When no V1 header is found, the V2 pointer is returned, which is
            // null when neither layout matches.
            Selmetra.Thermography.IS2.VL_VIDEO_V1* V1VLVideo = GetVLVideoHeaderPtr_V1();
            if (null == V1VLVideo)
            {
                Selmetra.Thermography.IS2.VL_VIDEO_V2* V2VLVideo = GetVLVideoHeaderPtr_V2();
                return V2VLVideo;
            }
            return V1VLVideo;
        }

        /// <summary>
        /// This overload tests a caller-supplied pointer for the V2 magic values instead of
        /// choosing between the object's two header sources.
        /// </summary>
        protected unsafe Selmetra.Thermography.IS2.VL_VIDEO_V2* GetVLVideoHeaderPtr_V2(
            void* headerData)
        {
            if (null == headerData)
                return null;

            uint magicV2 = *(uint*)headerData;
            if ((2 == magicV2) || (3 == magicV2))
                return (Selmetra.Thermography.IS2.VL_VIDEO_V2*)(headerData);

            return null;
        }

        protected unsafe virtual Selmetra.Thermography.IS2.VL_VIDEO_V1* GetVLVideoHeaderPtr_V1()
        {
            // A block in m_vlDataHeader wins over the IS2 data pointer, and the V2 getter below
            // repeats the same choice.
            void* header = (null != m_vlDataHeader.GetBlock()) ? m_vlDataHeader.GetBlock().GetMemoryPtrDirect() : (void*)((IS2DataProxy)this).GetIS2DataPtr();
            if (null == header) return null;
            // Only a leading uint of 1 is accepted, so the V1 and V2 getters never both return
            // non-null for the same memory.
            return (1 == *(uint*)header) ? (Selmetra.Thermography.IS2.VL_VIDEO_V1*)header : null;
        }

        protected unsafe virtual Selmetra.Thermography.IS2.VL_VIDEO_V2* GetVLVideoHeaderPtr_V2()
        {
            void* header = (null != m_vlDataHeader.GetBlock()) ? m_vlDataHeader.GetBlock().GetMemoryPtrDirect() : (void*)((IS2DataProxy)this).GetIS2DataPtr();
            if (null == header) return null;
            uint magicV2 = *(uint*)header;
            if ((2 == magicV2) || (3 == magicV2))
                return (Selmetra.Thermography.IS2.VL_VIDEO_V2*)header;
            return null;
        }

        protected virtual unsafe byte* GetDataPayloadPtr()
        {
            void* IS2Data;
            byte* dataPayloadPtr = null;
            // The payload is always located from the IS2 data pointer, even when m_vlDataHeader
            // holds a block. It starts 36 bytes past a V1 header or 60 bytes past a V2 header, and
            // null is returned when the version is unrecognized.
            IS2Data = (void*)((IS2DataProxy)this).GetIS2DataPtr();
            if ((null != IS2Data) &&
                (1 == *(int*)IS2Data))
            {
                dataPayloadPtr = (byte*)IS2Data + 36;
            }
            else
            {
                void* IS2Data_v2 = (void*)((IS2DataProxy)this).GetIS2DataPtr();
                if (null != IS2Data_v2)
                {
                    uint version = *(uint*)IS2Data_v2;
                    if ((2 == version) || (3 == version))
                    {
                        dataPayloadPtr = 60 + (byte*)IS2Data_v2;
                    }
                }
            }
            return dataPayloadPtr;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(
            [System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // On an explicit dispose, the header is reset, then the base is disposed, then the
            // handle itself is disposed. The nested finally blocks make each step run even if an
            // earlier one throws.
            if (disposing)
            {
                try
                {
                    m_vlDataHeader.reset();
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        ((System.IDisposable)(m_vlDataHeader)).Dispose();
                    }
                }
            }
            else
            {
                // The finalizer path touches only the base class and leaves the managed header
                // handle alone.
                base.Dispose(false);
            }
        }
    }
}
