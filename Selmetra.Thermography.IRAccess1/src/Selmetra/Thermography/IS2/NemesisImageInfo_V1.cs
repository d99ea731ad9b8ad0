/*
 * Handles version 1 of the image-info block, sized 356 or 376 bytes, on top of
 * NemesisImageInfoRoot, which supplies the data pointer, sizes and field accessors.
 * ChangeEndianess swaps the block's multi-byte fields in place when the loader's little-endian
 * serializer differs from the platform. IsLoadedDataValid accepts the block only for one fixed IR
 * and visible image size and lens type, together with a valid emissivity, transmission
 * coefficient, background temperature, add-on lens and time stamp. Once a block is accepted, it
 * repairs a few fields in place. The data host must be a DataSegment, because ChangeEndianess
 * casts it to reach the loader's serializer.
 */
using System;

namespace Selmetra.Thermography.IS2
{
    internal class NemesisImageInfo_V1 : Selmetra.Thermography.IS2.NemesisImageInfoRoot
    {
        /// <summary>
        /// Passes the host, family and whole memory block to the base and keeps no state of its
        /// own.
        /// </summary>
        public NemesisImageInfo_V1(Selmetra.Thermography.IS2.IS2DataHost dataHost, TI_FAMILY tiDeviceFamily, ClrMarshal.MemoryBlockHandle data) : base(dataHost, tiDeviceFamily, data)
        {
        }

        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        protected override unsafe bool ChangeEndianess(IO_STAGE ioStage)
        {
            byte* dataPtr;
            int dataSize;
            // The host is cast to DataSegment to reach the loader; a host of any other type makes
            // this cast throw.
            Selmetra.Thermography.LibSupport1.DataSerializer dataSerializer = ((Selmetra.Thermography.IS2.DataSegment)m_dataHost).GetLoader().GetDataSerializer();
            // A serializer that is not little-endian makes the call fail at once, before the size
            // is checked.
            if (!dataSerializer.IsLittleEndianSerializer())
            {
                return false;
            }
            dataSize = (int)GetIS2DataSizeBytes();
            // Only the two accepted block sizes are swapped; any other size returns false and
            // leaves the data untouched.
            switch (dataSize)
            {
                case 356:
                case 376:
                    // Swapping happens only when the file order differs from the platform's;
                    // otherwise the block is left as it is and true is still returned.
                    if (dataSerializer.IsLittleEndianSerializer() != global::Selmetra.Thermography.LibSupport1.DataSerializer.IsLittleEndianPlatform())
                    {
                        dataPtr = GetIS2DataPtr();
                        // Four 4-byte values, covering bytes 0 to 15.
                        global::Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess((void*)dataPtr, 4U, 4U);
                        // One 8-byte value at byte 16, the same slot IsLoadedDataValid reads as
                        // the time stamp.
                        global::Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess((void*)(dataPtr + 16), 1U, 8U);
                        // Nineteen 4-byte values cover bytes 24 to 99, which include the words at
                        // 64 and 68 that IsLoadedDataValid reads and rewrites.
                        global::Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess((void*)(dataPtr + 24), 19U, 4U);
                        // 128 two-byte values cover bytes 100 to 355, ending exactly at 356; the
                        // further 20 bytes of a 376-byte block are not touched here.
                        global::Selmetra.Thermography.LibSupport1.DataSerializer.ChangeEndianess((void*)(dataPtr + 100), 128U, 2U);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The checks form one nested chain, so result becomes true only when every one passes; the
        /// in-place repairs run only in that case, so a rejected block is never modified.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        protected override unsafe bool IsLoadedDataValid()
        {
            Selmetra.Thermography.IRAccess.TemperatureUnit displayTemperatureUnits;
            Selmetra.Thermography.IRData.ADDON_IRLENS_TYPE addOnIRLensType;
            uint firstCenterPixelIndex;
            float emissivity;
            float transmissionCorrectionCoefficient;
            ushort irdataWidth;
            ushort irdataHeight;
            float bgTempC;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtr_V;
            THERMAL_IMAGE_INFO_DATA_V1_0* dataPtr_V2;
            int centerPixelIndex;
            bool result = false;
            // Checks the data size the base reports; the embedded header size is checked
            // separately below.
            if (GetIS2DataSizeBytes() != 356U && GetIS2DataSizeBytes() != 376U)
            {
                return false;
            }
            irdataWidth = GetIRDataWidth();
            irdataHeight = GetIRDataHeight();
            bgTempC = GetBgTempC();
            emissivity = GetEmissivity();
            transmissionCorrectionCoefficient = GetTransmissionCorrectionCoefficient();
            // The center pixel index is read before any check; with no V1_0 pointer it counts as 0
            // and then goes through the same validity check further down.
            dataPtr_V2 = GetDataPtr_V1_0();
            if (dataPtr_V2 == null)
            {
                centerPixelIndex = 0;
            }
            else
            {
                centerPixelIndex = *(int*)((byte*)dataPtr_V2 + 64);
            }
            if (GetIS2DataEmbeddedVersion() == 1U)
            {
                if (GetIS2DataEmbeddedSize() == 356U || GetIS2DataEmbeddedSize() == 376U)
                {
                    // The IR size must match exactly, 320 by 240, here, and the visible-light
                    // size below must match exactly, 640 by 480.
                    if (irdataWidth == 320 && irdataHeight == 240)
                    {
                        if (GetVLDataWidth() == 640 && GetVLDataHeight() == 480 && GetIRLensType() == Selmetra.Thermography.IRData.IRLENS_TYPE.IRLENS_TYPE_SOFD)
                        {
                            // The Normalize helpers must return 0 and may adjust the value through
                            // ref; the adjusted values are what get written back below.
                            if (Selmetra.Thermography.IRImage.TempHelpers.NormalizeEmissivity(ref emissivity) == 0 && Selmetra.Thermography.IRImage.TempHelpers.NormalizeTransmissionCorrectionCoefficient(ref transmissionCorrectionCoefficient) == 0 && Selmetra.Thermography.IRImage.TempHelpers.IsValidTempC(bgTempC))
                            {
                                addOnIRLensType = GetAddOnIRLensType();
                                // Only no add-on lens or one of the two listed add-on lenses
                                // passes.
                                if (addOnIRLensType == Selmetra.Thermography.IRData.ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_NONE || addOnIRLensType == Selmetra.Thermography.IRData.ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_SOFD_1_7 || addOnIRLensType == Selmetra.Thermography.IRData.ADDON_IRLENS_TYPE.ADDON_IRLENS_TYPE_SOFD_4_4)
                                {
                                    long timeStamp;
                                    // The 8-byte time stamp at byte 16 is read only if offset 24
                                    // lies inside the data; otherwise -1 goes to the time stamp
                                    // check.
                                    if (!IsValidIS2DataOffset(24))
                                    {
                                        timeStamp = -1L;
                                    }
                                    else
                                    {
                                        timeStamp = *(long*)(GetIS2DataPtr() + 16);
                                    }
                                    if (Module1.IsValidTimeStamp(timeStamp))
                                    {
                                        displayTemperatureUnits = GetDisplayTemperatureUnits();
                                        // Unknown display units do not cause a rejection; they are
                                        // replaced by Celsius.
                                        if (displayTemperatureUnits != Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius && displayTemperatureUnits != Selmetra.Thermography.IRAccess.TemperatureUnit.Fahrenheit && displayTemperatureUnits != Selmetra.Thermography.IRAccess.TemperatureUnit.Kelvin)
                                        {
                                            SetDisplayTemperatureUnits(Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius);
                                        }
                                        SetEmissivity(emissivity);
                                        SetTransmissionCorrectionCoefficient(transmissionCorrectionCoefficient);
                                        dataPtr_V = GetDataPtr_V1_0();
                                        // The 4-byte word at byte 68 is forced to 1, guarded by a
                                        // check that its end offset, 72, lies inside the data.
                                        if (dataPtr_V == null || *(int*)((byte*)dataPtr_V + 68) != 1)
                                        {
                                            if (IsValidIS2DataOffset(72))
                                            {
                                                *(int*)(GetIS2DataPtr() + 68) = 1;
                                            }
                                        }
                                        // An invalid center index, judged for this width and
                                        // height with the argument 4, is replaced by the first
                                        // possible one; the write at byte 64 is guarded by its end
                                        // offset 68.
                                        if (Selmetra.Thermography.IRData.ImageInfoBaseHelpers.IsValidCenterPointPixelIndex((uint)centerPixelIndex, irdataWidth, irdataHeight, 4) == 0)
                                        {
                                            firstCenterPixelIndex = (uint)Selmetra.Thermography.IRData.ImageInfoBaseHelpers.GetFirstPossibleCenterPointPixelIndex(irdataWidth, irdataHeight, 4);
                                            if (IsValidIS2DataOffset(68))
                                            {
                                                *(int*)(GetIS2DataPtr() + 64) = (int)firstCenterPixelIndex;
                                            }
                                        }
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Keeps this object reachable until the pointer reads and writes above are done.
            GC.KeepAlive(this);
            return result;
        }

        [global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // The empty try with return still runs the finally, so disposing calls
            // base.Dispose(true) and then returns, while the finalizer path calls
            // base.Dispose(false).
            if (disposing)
            {
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);
        }
    }
}
