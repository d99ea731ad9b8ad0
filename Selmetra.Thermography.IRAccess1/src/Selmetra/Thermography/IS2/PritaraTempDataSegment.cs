/*
 * Exposes one temperature-data segment of an IS2 container whose bytes are a header (60 bytes for
 * version 3, 64 for versions 4 and 5) followed by pixel data. Every header read or write casts the
 * host's data pointer to a header struct, and only header versions 3, 4 and 5 are accepted. Width,
 * height and format from the header drive the size calculations, which give each pixel 0, 2 or 4
 * bytes. Those sizes feed segment sizing, identity hashing and serialization. Loading hands a
 * memory block to the host's cache, and serializing writes that whole block unchanged.
 */
using System;
using System.Linq;

namespace Selmetra.Thermography.IS2
{
    /// <summary>
    /// PritaraTempData segment extends the behavior of the class DataSegment. Within this class, you will find
    /// additional overrides.
    /// 
    /// </summary>
    internal partial class PritaraTempDataSegment : DataSegment, IRAccess.CompassData, IRData.IIRSensorData2
    {
        /// <summary>
        /// The three owned buffers are created empty here and released in Dispose. Header data
        /// itself is not created here; it arrives later through LoadFromTopLevelData or
        /// InitHeaderDataPtr_V3.
        /// </summary>
        public PritaraTempDataSegment(DemandLoad_Interface loader) : base(loader)
        {
            // The buffer is allocated up front so that Dispose can dispose it without a null
            // check.
            m_unpackedData = new ClrMarshal.MemoryBlockHandle();
            m_TemperatureTable = new ClrMarshal.OwnedArray();
            m_EnergyTable = new ClrMarshal.OwnedArray();
        }

        protected float inMemory_capturedBackgroundTempC;

        /// <summary>
        /// Transmission capture parameter.
        /// </summary>
        protected float inMemory_capturedTransmissionFactor;

        /// <summary>
        /// Emissivity capture parameter.
        /// </summary>
        protected float inMemory_capturedEmissivity;

        /// <summary>
        /// These three handles are readonly and owned by this segment, and Dispose(true) disposes
        /// all of them.
        /// </summary>
        protected readonly ClrMarshal.MemoryBlockHandle m_unpackedData;
        /// <summary>
        /// Cache for the instance GetSizeOfTDataInMemory. Zero or a negative value means it has not
        /// been computed yet. Only a positive result is ever stored.
        /// </summary>
        protected int m_sizeOfTDataInMemory;
        protected readonly ClrMarshal.OwnedArray m_TemperatureTable;
        protected readonly ClrMarshal.OwnedArray m_EnergyTable;

        /// <summary>
        /// Returns 0 while width or height reads as zero. Otherwise it returns header size plus
        /// pixel bytes. An unusable version or dimension yields uint.MaxValue, which the unchecked
        /// cast turns into -1.
        /// </summary>
        protected internal override int GetSegmentSize(int fileOffset)
        {
            uint size;
            int returnValue;

            // IsInitialized depends on the width and height getters, so a missing or unversioned
            // header gives 0 here.
            if (false == IsInitialized())
            {
                returnValue = 0;
            }

            else
            {
                size = this.GetWholePritaraTempDataSegmentSerializationSize();
                returnValue = (int)size;
            }

            return returnValue;
        }

        /// <summary>
        /// Reports readiness purely from the header dimensions. A null data pointer or an
        /// unsupported version makes both getters return 0, so the result is false.
        /// </summary>
        public override bool IsInitialized()
        {
            bool returnValue;

            uint storedPixelDataHeight = GetIRDataHeight();
            uint storedPixelDataWidth = GetIRDataWidth();

            if ((0 != storedPixelDataWidth) && (0 != storedPixelDataHeight))
            {
                returnValue = true;
            }

            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Returning true lets the caller use SerializeToFile, which writes the raw block straight
        /// to the stream.
        /// </summary>
        public override bool SupportsDirectToFileSerialization()
        {
            return true;
        }

        public override SegmentType GetSegmentType()
        {
            return SegmentType.ST_T_DATA;
        }

        /// <summary>
        /// The as-cast yields null if this instance does not implement IIRRelatedData, and no
        /// exception is thrown.
        /// </summary>
        public override IRData.IIRRelatedData GetDataInterface()
        {
            return this as IRData.IIRRelatedData;
        }

        public override int GetIdentityPriority()
        {
            return 2;
        }

        /// <summary>
        /// Feeds the raw pixel bytes into the UUID generator. It returns 5023 when the segment is
        /// not initialized, 13 when the pixels cannot fit in the data after a 60-byte header, and
        /// otherwise the generator's result.
        /// </summary>
        public override unsafe int FeedIdentityData(LibSupport1.UUIDGenerator uuidGenerator)
        {
            int bytesPerPixel;
            uint width;
            uint height;
            int errorCode;

            if (false == IsInitialized())
            {
                errorCode = 5023;
            }

            else
            {
                // The pixel pointer always comes from the version 3 accessor, so hashing starts 60
                // bytes into the block whatever the header version.
                byte* pixelData = (byte*)GetStoredPixelDataPtr_V3();
                uint done;
                int generationResult;
                TI_FAMILY detectedFamily = m_loader.GetDetectedTIDeviceFamily();

                height = GetIRDataHeight();
                width = GetIRDataWidth();
                IRData.T_DATA_FORMAT format = GetIRDataFormat();
                uint dataVersion = GetSegmentVer32();

                // This byte-per-pixel table is repeated in every size helper in this class.
                // FMT_NONE gives 0 bytes, FMT_FLOAT_CELSIUS gives 4, and every other value,
                // including FMT_UINT8_T and unknown codes, gives 2.
                switch (format)
                {
                    case IRData.T_DATA_FORMAT.FMT_NONE:
                    {
                        bytesPerPixel = 0;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_UINT8_T:
                    {
                        bytesPerPixel = 2;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_SINT16_CELSIUS:
                    {
                        bytesPerPixel = 2;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_SINT16_Multispectral:
                    {
                        bytesPerPixel = 2;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_FLOAT_CELSIUS:
                    {
                        bytesPerPixel = 4;
                        break;
                    }
                    default:
                    {
                        bytesPerPixel = 2;
                        break;
                    }
                }

                // The product is done in ulong so it cannot wrap. Example: 320 x 240 at 2 bytes
                // gives 153600 bytes.
                ulong pixelBytes = (ulong)bytesPerPixel * width * height;
                // This is the full block size including the header, which is why 60 is subtracted
                // below.
                ulong availableBytes = (ulong)((IS2DataHost)this).GetIS2DataSizeBytes();

                // The first test guards the subtraction against unsigned underflow. Example:
                // 153600 pixel bytes need at least 153660 available bytes.
                if ((availableBytes < 60) || (pixelBytes > (availableBytes - 60)))
                {
                    errorCode = 13;
                }

                else
                {
                    done = (uint)pixelBytes;
                    // The checked ulong count is narrowed to uint for the generator. It fits
                    // because it is no larger than the available block size.
                    generationResult = uuidGenerator.StartContinueGeneration(pixelData, done);

                    errorCode = generationResult;
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Adopts the given block only when the host holds no data yet; otherwise the existing data
        /// is kept and the argument is left untouched. The reload flag is not consulted. It returns
        /// the block size when IsLoadedDataValid accepts it, else -1. err is written only on
        /// success.
        /// </summary>
        public override unsafe int LoadFromTopLevelData(ClrMarshal.MemoryBlockHandle data, Boolean reload, ref int err)
        {
            DataSegment underlyingSegment = (DataSegment)m_dataHost;
            int value;

            if (null == ((IS2DataHost)this).GetIS2DataPtr())
            {
                // release hands ownership of the block to the host's cache. Offset and cookie are
                // reset to zero so the cache describes the block from its start.
                underlyingSegment.m_cachedData.reset(data.release());
                underlyingSegment.m_cachedDataOffset = 0;
                underlyingSegment.m_cachedDataCookie = 0;
            }

            if (IsLoadedDataValid())
            {
                err = 0;
                value = (int)((IS2DataHost)this).GetIS2DataSizeBytes();
            }

            else
            {
                value = -1;
            }

            return value;
        }

        /// <summary>
        /// Writes the entire in-memory block, header and pixels together, at the given stream
        /// offset. It returns the byte count written, or -1 with err set to 87 for a null stream or
        /// negative offset, 5023 when not initialized, or the stream's error code.
        /// </summary>
        public override unsafe int SerializeToFile(LibSupport1.BufferedIO outStream, int outStreamOffset, ref int err)
        {
            int errorCode;
            int returnValue;
            int totalBytesToSerialize;

            if ((null == outStream) || (0 > outStreamOffset))
            {
                err = 87;
                returnValue = -1;
            }
            else
            {
                if (false == IsInitialized())
                {
                    err = 5023;
                    returnValue = -1;
                }
                else
                {
                    // The serializer is fetched only for its possible side effects and is then
                    // never used.
                    LibSupport1.DataSerializer dataSerializer = ((DataSegment)m_dataHost).m_loader.GetDataSerializer();
                    // We don't need the DataSerializer in this segment, but we get it for possible side-effects.

                    totalBytesToSerialize = ((int)((IS2DataHost)this).GetIS2DataSizeBytes());

                    // The write length comes from the host's size and not from the header, so
                    // trailing bytes beyond header plus pixels are written as well.
                    void* dataPtr = ((IS2DataHost)this).GetIS2DataPtr();

                    // Now we do the actual serialization.
                    errorCode = outStream.Write((byte*)dataPtr, totalBytesToSerialize, outStreamOffset, true);

                    // err receives the stream's code on both success and failure, so a zero here
                    // means success.
                    err = errorCode;

                    if (0 == errorCode)
                    {
                        returnValue = totalBytesToSerialize;
                    }

                    else
                    {
                        returnValue = -1;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the width in pixels of the associated raw data.
        /// </summary>
        public virtual unsafe ushort GetIRDataWidth()
        {
            // Reads the width field through the version 3 layout, which this code uses for
            // versions 4 and 5 too.
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.
            int value;
            uint version;

            // A null pointer is mapped to version 0, so a segment without data falls into the
            // zero-width branch below.
            version = (null == tDataPtr) ? 0 : (uint)tDataPtr->version;

            if ((3 != version) && (4 != version) && (5 != version))
            {
                value = 0;
            }

            else
            {
                // The stored value may be one less than the real width. The size check below
                // decides whether to add 1.
                value = tDataPtr->irDataWidth;

                TI_FAMILY deviceFamily = m_loader.GetDetectedTIDeviceFamily();
                int bytesPerPixelCount;
                uint calculatedSize;

                switch (tDataPtr->irDataFormat)
                {
                    case 0:
                    {
                        bytesPerPixelCount = 0;
                        break;
                    }
                    case 1:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case 2:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case 3:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case 4:
                    {
                        bytesPerPixelCount = 4;
                        break;
                    }
                    default:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                }

                // Size the block would have if width and height were each one larger. Example: a
                // stored 319 x 239 with format 2 gives 320*240*2 + 60 = 153660.
                calculatedSize = (uint)(((tDataPtr->irDataWidth + 1) * (tDataPtr->irDataHeight + 1) * bytesPerPixelCount) + 60);

                // If the block size equals that figure or that figure plus 4 (153660 or 153664 in
                // the example), the stored width is treated as one short and 320 is returned.
                // Otherwise the stored value is returned as is.
                if (((((IS2DataHost)this).GetIS2DataSizeBytes()) == calculatedSize) || ((((IS2DataHost)this).GetIS2DataSizeBytes()) == (calculatedSize + 4)))
                {
                    value = value + 1;
                }
            }

            // The arithmetic is done in int and truncated to ushort, so a stored width of 65535
            // that gets the +1 comes back as 0.
            return (ushort)value;
        }

        /// <summary>
        /// Returns the height in pixels of the associated raw data.
        /// </summary>
        public virtual unsafe ushort GetIRDataHeight()
        {
            // Mirrors GetIRDataWidth but adjusts the height field. Its two candidate sizes use 60
            // and 64 header bytes, which amounts to the same block-plus-4 test as the width
            // getter.
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.
            int value;
            uint version;

            version = (null == tDataPtr) ? 0 : (uint)tDataPtr->version;

            if ((3 != version) && (4 != version) && (5 != version))
            {
                value = 0;
            }

            else
            {
                // This is the stored height before the one-larger size test below.
                value = tDataPtr->irDataHeight;

                TI_FAMILY deviceFamily = m_loader.GetDetectedTIDeviceFamily();
                int bytesPerPixelCount;
                int bytesPerPixelCount2;
                uint calculatedSize;
                uint calculatedSize2;

                switch (tDataPtr->irDataFormat)
                {
                    case 0:
                    {
                        bytesPerPixelCount = 0;
                        break;
                    }
                    case 1:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case 2:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case 3:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case 4:
                    {
                        bytesPerPixelCount = 4;
                        break;
                    }
                    default:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                }

                // Candidate size with a 60-byte header. For a stored 319 x 239 at 2 bytes this is
                // 153660.
                calculatedSize = (uint)(((tDataPtr->irDataWidth + 1) * (tDataPtr->irDataHeight + 1) * bytesPerPixelCount) + 60);

                deviceFamily = m_loader.GetDetectedTIDeviceFamily();

                // This second table is identical to the first, so bytesPerPixelCount2 always
                // equals bytesPerPixelCount.
                switch (tDataPtr->irDataFormat)
                {
                    case 0:
                    {
                        bytesPerPixelCount2 = 0;
                        break;
                    }
                    case 1:
                    {
                        bytesPerPixelCount2 = 2;
                        break;
                    }
                    case 2:
                    {
                        bytesPerPixelCount2 = 2;
                        break;
                    }
                    case 3:
                    {
                        bytesPerPixelCount2 = 2;
                        break;
                    }
                    case 4:
                    {
                        bytesPerPixelCount2 = 4;
                        break;
                    }
                    default:
                    {
                        bytesPerPixelCount2 = 2;
                        break;
                    }
                }

                // Candidate size with a 64-byte header. In the same example this is 153664.
                calculatedSize2 = (uint)(((tDataPtr->irDataWidth + 1) * (tDataPtr->irDataHeight + 1) * bytesPerPixelCount2) + 64);

                // A match on either candidate returns the stored height plus one, for example 240
                // instead of 239.
                if (((((IS2DataHost)this).GetIS2DataSizeBytes()) == calculatedSize) || ((((IS2DataHost)this).GetIS2DataSizeBytes()) == calculatedSize2))
                {
                    value = value + 1;
                }

            }

            return (ushort)value;
        }

        /// <summary>
        /// Returns the raw format code from the header, cast to the enum without range checking, or
        /// FMT_NONE for an unsupported version. Unlike the width and height getters, it
        /// dereferences the header without a null test.
        /// </summary>
        public virtual unsafe IRData.T_DATA_FORMAT GetIRDataFormat()
        {
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.
            uint version;

            version = (uint)tDataPtr->version;

            if ((3 != version) && (4 != version) && (5 != version))
            {
                return IRData.T_DATA_FORMAT.FMT_NONE;
            }

            else
            {
                // Any stored integer is accepted, so unknown codes flow into the size tables,
                // which treat them as 2 bytes per pixel.
                int formatCode = tDataPtr->irDataFormat;

                return (IRData.T_DATA_FORMAT)formatCode;
            }
        }

        /// <summary>
        /// Multiplies the raw stored dimensions, without the +1 adjustment the width and height
        /// getters may apply. For a stored 319 x 239 this gives 76241 even when the getters report
        /// 320 x 240.
        /// </summary>
        public virtual unsafe UInt32 GetPixelCount()
        {
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.
            uint version;

            version = (uint)tDataPtr->version;

            if ((3 != version) && (4 != version) && (5 != version))
            {
                return 0;
            }

            else
            {
                int width = tDataPtr->irDataWidth;
                int height = tDataPtr->irDataHeight;

                return ((uint)(width * height));
            }
        }

        /// <summary>
        /// Returns a pointer to the first pixel, or null with err set to 13 when no version
        /// matches. The frame index is not used.
        /// </summary>
        public virtual unsafe Int16* GetIRSensorDataPtrDirect(int frameIndex, ref int err)
        {
            Int16* value = null;

            // GetHeaderDataPtr_V3 does not check the version, so this branch runs whenever data is
            // present and returns the pointer 60 bytes in.
            if (null != GetHeaderDataPtr_V3())
            {
                value = GetStoredPixelDataPtr_V3();
            }

            else
            {
                // This branch is reached only when the data pointer is null.
                IRData.T_DATA_HEADER_V4* tDataPtr4 = (IRData.T_DATA_HEADER_V4*)(((IS2DataHost)this).GetIS2DataPtr());

                if (4 == tDataPtr4->version)
                {
                    value = GetStoredPixelDataPtr_V4();
                }

                else
                {
                    // A version 5 block stores 32-bit pixels, and its pointer is reinterpreted as
                    // Int16* to fit this method's return type.
                    IRData.T_DATA_HEADER_V5* tDataPtr5 = (IRData.T_DATA_HEADER_V5*)(((IS2DataHost)this).GetIS2DataPtr());

                    if (5 == tDataPtr5->version)
                    {
                        value = (Int16*)GetStoredPixelDataPtr_V5();
                    }

                    else
                    {
                        // err is set only here. On the other paths it keeps whatever value the
                        // caller passed in.
                        err = 13;
                    }

                }
            }

            return (Int16*)value;
        }

        #region Internal Methods

        /// <summary>
        /// Forwards to the loader so derived code can ask for the detected family without reaching
        /// into m_loader.
        /// </summary>
        protected TI_FAMILY GetDetectedTIDeviceFamily()
        {
            return this.m_loader.GetDetectedTIDeviceFamily();
        }

        // Note: tiDeviceFamily is currently unused.
        protected static uint GetSizeOfTDataInMemory(TI_FAMILY tiDeviceFamily, uint version, IRData.T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
        {
            // Computes pixel bytes only, as bytesPerPixel * width * height, with no header added.
            // The version argument is ignored as well.
            int bytesPerPixelCount;
            uint calculatedSize;

            switch (irDataFormat)
            {
                case IRData.T_DATA_FORMAT.FMT_NONE:
                {
                    bytesPerPixelCount = 0;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_UINT8_T:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_SINT16_CELSIUS:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_SINT16_Multispectral:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_FLOAT_CELSIUS:
                {
                    bytesPerPixelCount = 4;
                    break;
                }
                default:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
            }

            // The product is formed in int, so very large dimensions can wrap before the cast to
            // uint. Example: 4 * 160 * 120 = 76800.
            calculatedSize = (uint)(bytesPerPixelCount * ((int)irDataWidth) * ((int)irDataHeight));

            return (calculatedSize);
        }

        /// <summary>
        /// Lazily computes pixel-byte size from the current header and caches it. A result that is
        /// zero or negative as int is not cached; uint.MaxValue is returned and the calculation is
        /// repeated on the next call.
        /// </summary>
        protected uint GetSizeOfTDataInMemory()
        {
            uint returnValue;
            int cachedValue;

            cachedValue = this.m_sizeOfTDataInMemory;

            // Any positive cached value is returned without rereading the header, so a later
            // header change is not reflected here.
            if (0 < cachedValue)
            {
                returnValue = (uint)cachedValue;
            }

            else
            {
                int bytesPerPixelCount;
                uint calculatedSize;

                TI_FAMILY deviceFamily = this.m_loader.GetDetectedTIDeviceFamily();

                // These are the adjusted dimensions, which may be one larger than the stored
                // fields.
                uint irDataHeight = ((uint)this.GetIRDataHeight());
                uint irDataWidth = ((uint)this.GetIRDataWidth());

                IRData.T_DATA_FORMAT irDataFormat = this.GetIRDataFormat();

                uint version = this.GetSegmentVer32();

                switch (irDataFormat)
                {
                    case IRData.T_DATA_FORMAT.FMT_NONE:
                    {
                        bytesPerPixelCount = 0;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_UINT8_T:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_SINT16_CELSIUS:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_SINT16_Multispectral:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                    case IRData.T_DATA_FORMAT.FMT_FLOAT_CELSIUS:
                    {
                        bytesPerPixelCount = 4;
                        break;
                    }
                    default:
                    {
                        bytesPerPixelCount = 2;
                        break;
                    }
                }

                // Example: SINT16 format at 640 x 480 gives 2 * 640 * 480 = 614400, which is then
                // cached.
                calculatedSize = (uint)(bytesPerPixelCount * ((int)irDataWidth) * ((int)irDataHeight));

                // The int cast catches both a zero size (FMT_NONE or zero dimensions) and a
                // product past int.MaxValue.
                if (0 < (int)calculatedSize)
                {
                    this.m_sizeOfTDataInMemory = (int)calculatedSize;

                    returnValue = calculatedSize;
                }

                else
                {
                    returnValue = uint.MaxValue;
                }

            }

            return returnValue;
        }

        /// <summary>
        /// Validates the header size against the version and returns header plus pixel bytes, or
        /// uint.MaxValue on any mismatch. headerSize must be 60 for version 3 and 64 for versions 4
        /// and 5. Any other version maps to 0, which never equals a positive headerSize, so it
        /// always fails.
        /// </summary>
        protected static uint GetWholePritaraTempDataSegmentSerializationSize(TI_FAMILY tiDeviceFamily, uint version, uint headerSize, IRData.T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
        {
            uint returnValue;

            // Zero or a value with the top bit set, which is negative as int, is rejected before
            // the version lookup.
            if (0 >= ((int)headerSize))
            {
                returnValue = uint.MaxValue;
            }

            else
            {
                int bytesPerPixelCount;
                uint tDataSize;
                uint tDataHeaderSize;

                switch (version)
                {
                    case 3:
                    {
                        tDataHeaderSize = 60;
                        break;
                    }
                    case 4:
                    {
                        tDataHeaderSize = 64;
                        break;
                    }
                    case 5:
                    {
                        tDataHeaderSize = 64;
                        break;
                    }
                    default:
                    {
                        tDataHeaderSize = 0;
                        break;
                    }
                }

                // Example: version 4 with headerSize 60 is rejected, but version 4 with 64 passes.
                if (headerSize != tDataHeaderSize)
                {
                    returnValue = uint.MaxValue;
                }

                else
                {
                    // Either dimension being zero makes the segment unusable and yields the
                    // sentinel rather than a header-only size.
                    if ((0 == irDataWidth) || (0 == irDataHeight))
                    {
                        returnValue = uint.MaxValue;
                    }
                    else
                    {
                        switch (irDataFormat)
                        {
                            case IRData.T_DATA_FORMAT.FMT_NONE:
                            {
                                bytesPerPixelCount = 0;
                                break;
                            }
                            case IRData.T_DATA_FORMAT.FMT_UINT8_T:
                            {
                                bytesPerPixelCount = 2;
                                break;
                            }
                            case IRData.T_DATA_FORMAT.FMT_SINT16_CELSIUS:
                            {
                                bytesPerPixelCount = 2;
                                break;
                            }
                            case IRData.T_DATA_FORMAT.FMT_SINT16_Multispectral:
                            {
                                bytesPerPixelCount = 2;
                                break;
                            }
                            case IRData.T_DATA_FORMAT.FMT_FLOAT_CELSIUS:
                            {
                                bytesPerPixelCount = 4;
                                break;
                            }
                            default:
                            {
                                bytesPerPixelCount = 2;
                                break;
                            }
                        }

                        // Pixel bytes are computed in int as in the other helpers. Example:
                        // version 4, SINT16, 640 x 480 gives 614400.
                        tDataSize = (uint)(bytesPerPixelCount * ((int)irDataWidth) * ((int)irDataHeight));

                        // This recomputes the same header size as the first switch and cannot
                        // change its value, since headerSize already matched it.
                        switch (version)
                        {
                            case 3:
                            {
                                tDataHeaderSize = 60;
                                break;
                            }
                            case 4:
                            {
                                tDataHeaderSize = 64;
                                break;
                            }
                            case 5:
                            {
                                tDataHeaderSize = 64;
                                break;
                            }
                            default:
                            {
                                tDataHeaderSize = 0;
                                break;
                            }
                        }

                        // Continuing the example: 614400 + 64 = 614464 bytes.
                        returnValue = (uint)(tDataSize + tDataHeaderSize);
                    }

                }
            }

            return returnValue;
        }

        /// <summary>
        /// Derives headerSize from the segment version itself, so the static helper's size check
        /// always passes for versions 3 to 5. The outcome then depends on the adjusted dimensions
        /// and the format.
        /// </summary>
        protected uint GetWholePritaraTempDataSegmentSerializationSize()
        {
            uint tDataHeaderSize;

            TI_FAMILY deviceFamily = this.m_loader.GetDetectedTIDeviceFamily();

            uint version = this.GetSegmentVer32();

            // A version outside 3 to 5 leaves a header size of 0, which the static helper turns
            // into uint.MaxValue.
            switch (version)
            {
                case 3:
                {
                    tDataHeaderSize = 60;
                    break;
                }
                case 4:
                {
                    tDataHeaderSize = 64;
                    break;
                }
                case 5:
                {
                    tDataHeaderSize = 64;
                    break;
                }
                default:
                {
                    tDataHeaderSize = 0;
                    break;
                }
            }

            // These are the adjusted dimensions, so a block whose size matches the one-larger
            // layout is sized with the larger dimensions.
            uint irDataWidth = ((uint)this.GetIRDataWidth());
            uint irDataHeight = ((uint)this.GetIRDataHeight());

            IRData.T_DATA_FORMAT format = this.GetIRDataFormat();

            // The segment version is read again here instead of reusing the local value. Both
            // reads come from the same call.
            return (GetWholePritaraTempDataSegmentSerializationSize(deviceFamily, this.GetSegmentVer32(), tDataHeaderSize, format, irDataWidth, irDataHeight));
        }

        /// <summary>
        /// Fixed header sizes per version: 60 bytes for version 3, 64 for versions 4 and 5. These
        /// match the offsets used by the pixel-pointer accessors.
        /// </summary>
        protected static uint GetTDataHeaderSize_V3()
        {
            return 60;
        }

        protected static uint GetTDataHeaderSize_V4()
        {
            return 64;
        }

        protected static uint GetTDataHeaderSize_V5()
        {
            return 64;
        }

        /// <summary>
        /// Maps a version to its header size. Any version other than 3, 4 or 5 yields 0, which
        /// callers can treat as unsupported.
        /// </summary>
        protected static uint GetTDataHeaderSize(uint version)
        {
            uint returnValue;

            switch (version)
            {
                case 3:
                {
                    returnValue = 60;
                    break;
                }
                case 4:
                {
                    returnValue = 64;
                    break;
                }
                case 5:
                {
                    returnValue = 64;
                    break;
                }
                default:
                {
                    returnValue = 0;
                    break;
                }
            }

            return returnValue;
        }


        // Returns a bool value.
        // true = This is a valid data dimensionality.
        // false = This is an invalid data dimensionality
        protected static Boolean IsValidIRDataDims(uint irDataWidth, uint irDataHeight)
        {
            Boolean returnValue;

            // Only zero is rejected; there is no upper bound, so sizes that overflow later are
            // still reported as valid.
            if ((0 == irDataWidth) || (0 == irDataHeight))
            {
                returnValue = false;
            }

            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Same calculation as the static GetSizeOfTDataInMemory: pixel bytes only, no header, with
        /// the family and version arguments ignored.
        /// </summary>
        protected static uint GetTDataOnlySerializationSize(TI_FAMILY tiDeviceFamily, uint version, IRData.T_DATA_FORMAT irDataFormat, uint irDataWidth, uint irDataHeight)
        {
            int bytesPerPixelCount;
            uint calculatedSize;

            switch (irDataFormat)
            {
                case IRData.T_DATA_FORMAT.FMT_NONE:
                {
                    bytesPerPixelCount = 0;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_UINT8_T:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_SINT16_CELSIUS:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_SINT16_Multispectral:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
                case IRData.T_DATA_FORMAT.FMT_FLOAT_CELSIUS:
                {
                    bytesPerPixelCount = 4;
                    break;
                }
                default:
                {
                    bytesPerPixelCount = 2;
                    break;
                }
            }

            // Example: FMT_FLOAT_CELSIUS at 160 x 120 gives 4 * 160 * 120 = 76800 bytes.
            calculatedSize = (uint)(bytesPerPixelCount * ((int)irDataWidth) * ((int)irDataHeight));

            return (calculatedSize);
        }

        #endregion Internal Methods

        #region IIRSensorData Interface Methods

        /// <summary>
        /// Conversion is not implemented in this class. It always returns 0 whatever the inputs, so
        /// any real conversion must come from a derived override.
        /// </summary>
        public virtual short EnergyFromTempC(int frameIndex, float tempC_Target, float em_Orig, float bgTempC_Orig, float transmissionCoeff_Orig)
        {
            short value = 0;

            return value;
        }

        /// <summary>
        /// Likewise returns 0.0 for every input. No lookup is made into the energy or temperature
        /// tables held by this class.
        /// </summary>
        public virtual float TempCFromEnergy(int frameIndex, short energy_Target, float em, float bgTempC, float transmissionCoeff)
        {
            float value = 0.0f;

            return value;
        }

        /// <summary>
        /// Reads emissivity from the header when the version is 3 to 5, otherwise returns 0.0. The
        /// header is dereferenced without a null test, so data must be present.
        /// </summary>
        public virtual unsafe float GetEmissivity()
        {
            float returnValue = 0.0f;

            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                returnValue = tDataPtr->irDataEmissivity;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the background temperature from the header for versions 3 to 5. Any other version
        /// returns the fixed default below.
        /// </summary>
        public virtual unsafe float GetBgTempC()
        {
            float returnValue = -274.15f;

            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                returnValue = tDataPtr->irDataBackgroundTemp;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns 1.0 unconditionally. It does not read irDataTransmission, even though the
        /// matching setter writes that field.
        /// </summary>
        public virtual float GetTransmissionCorrectionCoefficient()
        {
            float returnValue = 1.0f;

            return returnValue;
        }

        /// <summary>
        /// Writes emissivity into the in-memory header for versions 3 to 5 and otherwise does
        /// nothing. In both cases it echoes the argument back, so the return value does not show
        /// whether the write happened.
        /// </summary>
        public virtual unsafe float SetEmissivity(float value)
        {
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                tDataPtr->irDataEmissivity = value;
            }

            return value;
        }

        /// <summary>
        /// Writes the background temperature into the in-memory header only for versions 3 to 5 and
        /// echoes the argument back. The change reaches a file only through a later
        /// SerializeToFile.
        /// </summary>
        public virtual unsafe float SetBgTempC(float value)
        {
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                tDataPtr->irDataBackgroundTemp = value;
            }

            return value;
        }

        /// <summary>
        /// Writes irDataTransmission for versions 3 to 5. The getter above does not read this field
        /// back.
        /// </summary>
        public virtual unsafe float SetTransmissionCorrectionCoefficient(float value)
        {
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                tDataPtr->irDataTransmission = value;
            }

            return value;
        }

        /// <summary>
        /// A single-image segment has no time offset, so 0 is returned for any frame index.
        /// </summary>
        public virtual int GetMovieTimeOffsetInMilliseconds(int frameIndex)
        {
            return 0;
        }

        /// <summary>
        /// Intentionally accepts and ignores any subset definition.
        /// </summary>
        public virtual void SetAreaSubsetDefinition(IRData.ICameraAvailableIRData subsetSegment)
        {
        }

        #endregion IIRSensorData Interface Methods


        /// <summary>
        /// Reports the header's compass-valid flag, treating any nonzero byte as true. Unsupported
        /// versions report false. The frame index is ignored.
        /// </summary>
        public virtual unsafe Boolean GetCompassReadingValid_ImageTypeSpecific(int frameIndex)
        {
            Boolean value;

            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                Boolean compassValid;

                if (0 == tDataPtr->irDataCompassValid)
                {
                    compassValid = false;
                }

                else
                {
                    compassValid = true;
                }

                value = compassValid;
            }

            else
            {
                value = false;
            }

            return value;
        }

        /// <summary>
        /// Returns the header's compass heading for versions 3 to 5, else -1.0. The frame index is
        /// ignored.
        /// </summary>
        public virtual unsafe double GetCompassBearing_ImageTypeSpecific(int frameIndex)
        {
            double value = -1.0;

            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                value = tDataPtr->irDataCompassHeading;
            }

            return value;
        }

        /// <summary>
        /// Returns the header's compass pitch for versions 3 to 5, else -1.0.
        /// </summary>
        public virtual unsafe double GetCompassPitch_ImageTypeSpecific(int frameIndex)
        {
            double value = -1.0;

            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                value = tDataPtr->irDataCompassPitch;
            }

            return value;
        }

        #region IRAccess.CompassData Interface

        /// <summary>
        /// The CompassData interface members do not forward to the _ImageTypeSpecific readers
        /// above. They return fixed values: not valid, with a bearing and pitch of 0.
        /// </summary>
        public virtual Boolean GetCompassReadingValid(int frameIndex)
        {
            return false;
        }
        public virtual double GetCompassBearing(int frameIndex)
        {
            return 0.0;
        }
        public virtual double GetCompassPitch(int frameIndex)
        {
            return 0.0;
        }

        #endregion IRAccess.CompassData Interface

        /// <summary>
        /// Returns the data pointer as a version 3 header only when the version field is 3, 4 or 5,
        /// otherwise null. It dereferences before checking, so it needs data to be present.
        /// </summary>
        public unsafe IRData.T_DATA_HEADER_V3* GetHeaderDataPtr_V3Common()
        {
            IRData.T_DATA_HEADER_V3* returnValue;

            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            uint version;

            version = (uint)tDataPtr->version;

            if ((3 == version) || (4 == version) || (5 == version))
            {
                returnValue = tDataPtr;
            }

            else
            {
                returnValue = null;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the header version, or 0 if none matches. Because GetHeaderDataPtr_V3 performs
        /// no version check, the first branch runs whenever data exists and returns the stored
        /// version field as is.
        /// </summary>
        public unsafe int GetHeaderVersion()
        {
            int returnValue;

            uint version;

            IRData.T_DATA_HEADER_V3* tDataPtr = this.GetHeaderDataPtr_V3();

            if ((IntPtr)0 != (IntPtr)tDataPtr)
            {
                returnValue = (int)tDataPtr->version;
            }

            else
            {
                // This branch runs only when the data pointer is null.
                IRData.T_DATA_HEADER_V4* tHeaderV4DataPtr = (IRData.T_DATA_HEADER_V4*)(((IS2DataHost)this).GetIS2DataPtr());
                // Construct a header(v4) object, overlaying the data we're carrying.

                version = (uint)tHeaderV4DataPtr->version;

                if (4 == version)
                {
                    returnValue = ((int)version);
                }

                else
                {
                    IRData.T_DATA_HEADER_V5* tHeaderV5DataPtr = (IRData.T_DATA_HEADER_V5*)(((IS2DataHost)this).GetIS2DataPtr());
                    // Construct a header(v5) object, overlaying the data we're carrying.

                    uint versionV5 = (uint)tHeaderV5DataPtr->version;

                    if (5 == versionV5)
                    {
                        returnValue = (int)versionV5;
                    }

                    else
                    {
                        returnValue = 0;
                    }

                }
            }

            return returnValue;
        }

        /// <summary>
        /// Allocates a fresh block of payloadSize bytes and installs it as the host's cached data,
        /// replacing whatever was cached. It then stamps version 3 and the header size. All other
        /// header fields and the pixel area are left as allocated.
        /// </summary>
        public unsafe IRData.T_DATA_HEADER_V3* InitHeaderDataPtr_V3(uint payloadSize)
        {
            ClrMarshal.MemoryBlockHandle tempData = null;

            DataSegment underlyingSegment = (DataSegment)m_dataHost;

            // Local owner for the new block until it is handed to the host. The finally block
            // disposes it if the handoff did not complete.
            ClrMarshal.MemoryBlockHandle localData = new ClrMarshal.MemoryBlockHandle();

            bool releaseLocalData = false;

            try
            {
                tempData = localData;

                // If allocation or the handoff throws, the finally block disposes the local handle
                // and the host keeps its previous data.
                tempData.reset(LibSupport1.MemoryBlock.New(payloadSize));

                // release passes the block to the host's cache. The offset and cookie are reset so
                // the cache describes the new block from its start.
                underlyingSegment.m_cachedData.reset(tempData.release());
                underlyingSegment.m_cachedDataOffset = 0;
                underlyingSegment.m_cachedDataCookie = 0;

                releaseLocalData = true;
            }

            finally
            {
                // Runs only on the failure path. Afterwards the local handle is disposed again
                // unconditionally; on success it no longer holds the block, since the block was
                // handed over through release.
                if (false == releaseLocalData)
                {
                    ((IDisposable)localData).Dispose();
                }

            }

            ((IDisposable)localData).Dispose();

            // The pointer is read back through the host, so it refers to the newly installed
            // block.
            IRData.T_DATA_HEADER_V3* tDataPtr = (IRData.T_DATA_HEADER_V3*)(((IS2DataHost)this).GetIS2DataPtr());
            // Construct a header object, overlaying the data we're carrying.

            if ((IntPtr)0 != (IntPtr)tDataPtr)
            {
                // Initialize some default values.
                tDataPtr->version = 3;
                // headerSize is set to the whole payload size, not the fixed 60-byte header
                // length. GetWholePritaraTempDataSegmentSerializationSize does not read this
                // field.
                tDataPtr->headerSize = (int)payloadSize;

                // There is no initialization performed at this point, not of the remaining elements, including the pixel data, of the T_DATA.
            }

            return (tDataPtr);
        }

        // The version 3 header at the start of the data, or null without data.
        protected unsafe IRData.T_DATA_HEADER_V3* GetHeaderDataPtr_V3()
        {
            // Unlike GetHeaderDataPtr_V3Common, this does no version check. Callers receive the
            // raw pointer whenever data is present.
            return (IRData.T_DATA_HEADER_V3*)((IS2DataHost)this).GetIS2DataPtr();
        }

        /// <summary>
        /// Pixels for the version 3 layout start right after the 60-byte header. Asking for the
        /// data pointer may load the segment into memory first.
        /// </summary>
        protected unsafe Int16* GetStoredPixelDataPtr_V3()
        {
            byte* dataPtr = (byte*)((IS2DataHost)this).GetIS2DataPtr();
            // This may have the effect of streaming segment data into main memory, from disk.

            IRData.T_DATA_HEADER_V3* vT_DATA_HEADER_V3 = (IRData.T_DATA_HEADER_V3*)dataPtr;
            // The T_DATA is known to be starting at the beginning, at this version of the data.

            Int16* irDataPtr = (Int16*)(dataPtr + 60);

            // No version or size check is made here, so the caller must know the block holds at
            // least a version 3 header.
            return irDataPtr;
        }

        /// <summary>
        /// The version 4 layout uses a 64-byte header followed by 16-bit pixels.
        /// </summary>
        protected unsafe Int16* GetStoredPixelDataPtr_V4()
        {
            byte* dataPtr = (byte*)((IS2DataHost)this).GetIS2DataPtr();
            // This may have the effect of streaming segment data into main memory, from disk.

            IRData.T_DATA_HEADER_V4* vT_DATA_HEADER_V4 = (IRData.T_DATA_HEADER_V4*)dataPtr;
            // The T_DATA is known to be starting at the beginning, at this version of the data.

            Int16* irDataPtr = (Int16*)(dataPtr + 64);
            return irDataPtr;
        }

        /// <summary>
        /// The version 5 layout also uses a 64-byte header, but its pixels are read as 32-bit
        /// values.
        /// </summary>
        protected unsafe Int32* GetStoredPixelDataPtr_V5()
        {
            byte* dataPtr = (byte*)((IS2DataHost)this).GetIS2DataPtr();
            // This may have the effect of streaming segment data into main memory, from disk.

            IRData.T_DATA_HEADER_V5* vT_DATA_HEADER_V5 = (IRData.T_DATA_HEADER_V5*)dataPtr;
            // The T_DATA is known to be starting at the beginning, at this version of the data.

            Int32* irDataPtr = (Int32*)(dataPtr + 64);
            // Callers that need 16-bit access, such as GetIRSensorDataPtrDirect, cast this pointer
            // themselves.
            return irDataPtr;
        }

        #region Dispose handling

        /// <summary>
        /// On an explicit dispose, the base is disposed first, then the energy table, the
        /// temperature table and the unpacked buffer. The nested finally blocks make each later
        /// disposal run even if an earlier one throws.
        /// </summary>
        override protected void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    // Base disposal comes first, so base cleanup has already run before this
                    // class's buffers are released.
                    base.Dispose(true);
                }
                finally
                {
                    try
                    {
                        ((IDisposable)m_EnergyTable).Dispose();
                    }
                    finally
                    {
                        try
                        {
                            ((IDisposable)m_TemperatureTable).Dispose();
                        }
                        finally
                        {
                            ((IDisposable)m_unpackedData).Dispose();
                        }
                    }
                }
            }

            else
            {
                // On the finalizer path only the base is notified, and the owned handles are not
                // touched here.
                base.Dispose(false);
            }
        }

        #endregion Dispose handling



    } // class PritaraTempDataSegment
} // namespace Selmetra.Thermography.IS2
