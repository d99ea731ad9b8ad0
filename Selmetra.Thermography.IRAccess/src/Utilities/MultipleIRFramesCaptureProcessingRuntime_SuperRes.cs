/*
 * Averages a burst of 16-bit IR frames into one image. Frames are cut from one byte buffer and
 * resampled, each is aligned to the first frame by a shift search, and the overlapping pixels,
 * gated per pixel by their difference from that frame, are accumulated and divided back into frame
 * 0. The expected call order is constructor, then Init, which loads the frames and sizes every
 * work buffer, then Run, which feeds frame 0 and then each later frame through
 * captureAndProcessNextFrame, then ComputedImage, which serialises frame 0. Frame 0 sets up the
 * shared state: per-pixel numerator and denominator sums and the reciprocals of its centred
 * kernel. For each later frame, computeMeritAtOffset scores every candidate shift and
 * correlateIRFrameWithReferenceFrame picks the lowest score, using thresholds from
 * GetCorrelationParameters that are keyed by calibration range and the resolution-mode flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.Utilities {
    /// <summary>
    /// Same field set as the private CORRELATED_IR_FRAME_AVERAGING_PARAMS that
    /// GetCorrelationParameters returns; see that method for the values each field takes per mode
    /// and range.
    /// </summary>
    public class CORRELATED_IR_FRAME_AVERAGING_PARAMS_MULTISHARP {
        public int framesCountSpan;
        public int kernelWidth;
        public int kernelHeight;
        public int kernelShift;
        public int kernelShiftStep;
        public float kernelShiftThreshold;
        public int kernelValuesSpanThreshold;
        public float merit1Threshold;
        public float merit2Threshold;
        public int sceneValuesSpanThreshold;
        public int pixelValueDeltaThreshold;

        public CORRELATED_IR_FRAME_AVERAGING_PARAMS_MULTISHARP() {
        } // CTOR
    }

    /// <summary>
    /// Input to the instance CanHandle overload, which checks these dimensions and may rewrite the
    /// VL fields and keepProcessedFramesConsecutive in place, so a caller's object can come back
    /// changed.
    /// </summary>
    public class MULTIPLE_FRAMES_PROCESSING_PARAMS_MULTISHARP {
        public int irFrameWidth;
        public int irFrameHeight;
        public int irFrameHeaderWidth;
        public int vlFrameWidth;
        public int vlFrameHeight;
        public int vlReferenceFrameVirtAddr;
        public int vlReferenceFramePhysAddr;
        public bool keepProcessedFramesConsecutive;

        public MULTIPLE_FRAMES_PROCESSING_PARAMS_MULTISHARP() {
        } // CTOR
    }

    /// <summary>
    /// Super Resolution implementation.
    /// </summary>
    public class MultipleIRFramesCaptureProcessingRuntime_SuperRes : MultipleIRFramesCaptureProcessingRuntime {
        /// <summary>
        /// Only stores the algorithm and the dictionary. No frames are read until Init calls
        /// LoadRawIRFrames, so Run and ComputedImage need Init to run first.
        /// </summary>
        public MultipleIRFramesCaptureProcessingRuntime_SuperRes(
            MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm selectedProcessingAlg,
            Dictionary<string, Object> sourceDictionary) {
            this._selectedProcessingAlg = selectedProcessingAlg;
            this._sourceDictionary = sourceDictionary;
        }

        ~MultipleIRFramesCaptureProcessingRuntime_SuperRes() {
        }

        /// <summary>
        /// Accepts a dictionary only when its IRFrames.data byte buffer holds more than one whole
        /// frame of width × height × 2 bytes. For a 320×241 image that is 154240 bytes per frame,
        /// so 308480 bytes gives frameCount 2 and true. Leftover bytes short of a full frame are
        /// dropped by the integer division.
        /// </summary>
        public static bool CanHandle(Dictionary<string, Object> sourceDictionary) {
            bool canHandle = false;
            Dictionary<string, Object> sourceDataDictionary = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceDictionary);
            if (sourceDataDictionary != null) {
                object irFramesObj = null;
                sourceDataDictionary.TryGetValue("IRFrames.data", out irFramesObj);
                byte[] irFramesData = null;
                if (irFramesObj != null) {
                    // A direct cast, so a non-null value of another type throws
                    // InvalidCastException instead of returning false.
                    irFramesData = (byte[])irFramesObj;
                    if (irFramesData != null) {
                        Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB sourceImageInfo = DictionaryBufferHelpers.GetImageInfo(-1, sourceDictionary);
                        int irFrameHeaderWidth = getNativeIRFrameHeaderWidth(sourceImageInfo);
                        int irFrameWidth = sourceImageInfo.irDataWidth;
                        int irFrameHeight = sourceImageInfo.irDataHeight;
                        int irFrameHeaderHeight = irFrameHeaderWidth / 2 / irFrameWidth;
                        int framePixelsCount = sourceImageInfo.irDataWidth * sourceImageInfo.irDataHeight;
                        int nativeIRFrameChunkSize = framePixelsCount * 2;
                        int frameCount = irFramesData.Length / nativeIRFrameChunkSize;
                        if (frameCount > 1) {
                            canHandle = true;
                        }
                    }
                }
            }
            return canHandle;
        }

        /// <summary>
        /// Both SuperRes variants count as the correlation path. For any other algorithm, Init
        /// neither loads frames nor allocates buffers, and captureAndProcessNextFrame returns 1
        /// without doing any work.
        /// </summary>
        private static bool IsCorrelationAlgorithmId(MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm id) {
            return (MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SameResolution == id || MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SuperResolution == id);
        }

        private bool isCorrelatedIRFrameAveragingAlg() {
            return IsCorrelationAlgorithmId(_selectedProcessingAlg);
        }

        /// <summary>
        /// True for every algorithm except SuperRes_SuperResolution. LoadRawIRFrames passes this to
        /// generateSuperIRFrame, so only that mode doubles the frame size.
        /// </summary>
        private bool isIRFrameDataProcessedAtNativeResolution() {
            return !(MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SuperResolution == _selectedProcessingAlg);
        }

        /// <summary>
        /// The header is one row of 16-bit pixels, so its byte width is twice the pixel width: 640
        /// bytes for a 320-pixel row.
        /// </summary>
        private static int getNativeIRFrameHeaderWidth(Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB imageInfo) {
            return imageInfo.irDataWidth * 2;
        }

        private int getNativeIRFrameHeaderWidth() {
            return getNativeIRFrameHeaderWidth(DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary));
        }

        private static int getNativeIRFrameWidth(Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB imageInfo) {
            return imageInfo.irDataWidth;
        }

        private int getNativeIRFrameWidth() {
            return getNativeIRFrameWidth(DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary));
        }

        /// <summary>
        /// The stored height counts the header row, so the pixel area is one row shorter; 241 gives
        /// 240.
        /// </summary>
        private static int getNativeIRFrameHeight(Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB imageInfo) {
            return (imageInfo.irDataHeight) - 1;
        }

        private int getNativeIRFrameHeight() {
            return getNativeIRFrameHeight(DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary));
        }

        /// <summary>
        /// Pixel count of one frame after its header row; LoadRawIRFrames reads this many UInt16
        /// values per frame.
        /// </summary>
        private int getNativeIRFrameDataArea() {
            return (this.getNativeIRFrameWidth() * this.getNativeIRFrameHeight());
        }

        private int getNativeIRFrameArea() {
            int nativeIRFrameHeaderWidth = this.getNativeIRFrameHeaderWidth();
            if (nativeIRFrameHeaderWidth > 0) {
                int nativeIRFrameWidth = this.getNativeIRFrameWidth();
                if (nativeIRFrameHeaderWidth > nativeIRFrameWidth) {
                    return (nativeIRFrameWidth * (this.getNativeIRFrameHeight() - (nativeIRFrameHeaderWidth / nativeIRFrameWidth)));
                } else {
                    return (nativeIRFrameWidth * (this.getNativeIRFrameHeight() + (nativeIRFrameWidth / nativeIRFrameHeaderWidth)));
                }
            } else {
                return getNativeIRFrameDataArea();
            }
        }

        /// <summary>
        /// Output width for the chosen algorithm: the native width, doubled for
        /// SuperRes_SuperResolution, and 0 for anything else. Init sizes every buffer and both
        /// region descriptions from this and getAlgIRFrameHeight, so they must match the size
        /// generateSuperIRFrame produces.
        /// </summary>
        private int getAlgIRFrameWidth() {
            int algIRFrameWidth = 0;
            switch (_selectedProcessingAlg) {
                case MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SameResolution:
                    algIRFrameWidth = this.getNativeIRFrameWidth();
                    break;
                case MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SuperResolution:
                    algIRFrameWidth = (this.getNativeIRFrameWidth() * 2);
                    break;
                default:
                    break;
            }
            return algIRFrameWidth;
        }

        /// <summary>
        /// Same rule for height, based on the native height without the header row; 240 becomes 480
        /// in SuperRes_SuperResolution.
        /// </summary>
        private int getAlgIRFrameHeight() {
            int algIRFrameHeight = 0;
            switch (_selectedProcessingAlg) {
                case MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SameResolution:
                    algIRFrameHeight = this.getNativeIRFrameHeight();
                    break;
                case MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SuperResolution:
                    algIRFrameHeight = (this.getNativeIRFrameHeight() * 2);
                    break;
                default:
                    break;
            }
            return algIRFrameHeight;
        }

        /// <summary>
        /// Generate a super resolution IR frame.
        /// </summary>
        /// <param name="from">Source frame to upscale.</param>
        /// <param name="pixelWidth">IR frame image width.</param>
        /// <param name="pixelHeight">IR frame image heigth.</param>
        /// <param name="toNativeResolutionFlag">If true then super resolution effect
        /// is achieved by assuming source frame image is upscaled to the desired resolution.
        /// Otherwise source frame image is upscaled with factor 2 in each dimension.
        /// </param>
        /// <returns>Upscaled image frame.</returns>
        private ushort[] generateSuperIRFrame(ushort[] from,
            int pixelWidth, int pixelHeight, bool toNativeResolutionFlag) {

            // Unless the native-resolution flag is set, the target is doubled in both axes, so
            // 320×240 becomes 640×480. With the flag set, the image still passes through the
            // bilinear rescale, at its own size.
            int superFramePixelWidth = pixelWidth;
            int superFramePixelHeight = pixelHeight;

            if (!toNativeResolutionFlag) {
                superFramePixelWidth *= 2;
                superFramePixelHeight *= 2;
            }

            // The flat array is reshaped to a pixelWidth × pixelHeight grid, rescaled, then
            // flattened back, giving the flat ushort[] that the region helpers in this class work
            // on.
            ushort[,] srcImageData = PixelUtilities.Unflatten(from, pixelWidth, pixelHeight);
            ushort[,] srcImageSuperImageData = PixelUtilities.RescaleUsingBilinearInterpolation_UInt16(
                srcImageData, superFramePixelWidth, superFramePixelHeight);
            ushort[] retVal = PixelUtilities.Flatten(srcImageSuperImageData);

            return retVal;
        }

        /// <summary>
        /// Serialises frame 0 through an EndianBinaryWriter set to little-endian. Once averaging
        /// has run, captureAndProcessNextFrame has overwritten frame 0 with the result. Any
        /// exception, including a null _sourceFrames before Init, is caught and yields null.
        /// </summary>
        public override byte[] ComputedImage {
            get {
                byte[] retVal = null;
                try {
                    MemoryStream mem = new MemoryStream();
                    EndianBinaryWriter bw = new EndianBinaryWriter(mem);
                    bw.LittleEndian = true;
                    bw.Write(this._sourceFrames[0]);
                    retVal = mem.ToArray();
                }
                catch {
                }
                return retVal;
            }
        }

        /// <summary>
        /// Compute correlation at the specified kernel AOI offset.
        /// </summary>
        /// <param name="irFrameData">Data slice from the original frame
        /// which is the domain frame to compute correlation for
        /// at the desired offset.</param>
        /// <param name="kernelXOffset">Kernel AOI X offset to compute merit for.</param>
        /// <param name="kernelYOffset">Kernel AOI Y offset to compute merit for.</param>
        private float computeMeritAtOffset(ushort[] irFrameData, int kernelXOffset, int kernelYOffset) {

            // Scores one candidate shift; a lower value means the shifted kernel of irFrameData is
            // closer to the reference kernel. The result is the sum over the kernel of the
            // difference times the reference reciprocals, divided by the kernel pixel count (27000
            // for 180×150). Any helper failure returns +Infinity, which makes
            // correlateIRFrameWithReferenceFrame reject the whole frame.
            RegionDescription scratchRegion = new RegionDescription();
            RegionDescription inRegion1Offset0 = new RegionDescription(this._kernelDesc);
            RegionDescription inRegion2Offset = new RegionDescription(this._kernelDesc);

            ushort[] referenceIRFrameData = this._sourceFrames[0];

            float computedValue = float.PositiveInfinity;

            // Reference kernel has zero offset
            // to be computed against all other possible kernel
            // AOI offsets.
            inRegion2Offset.regionX += kernelXOffset;
            inRegion2Offset.regionY += kernelYOffset;

            // The first region argument is the shifted kernel, and the next step reads
            // _diffRegionMem back through that same shifted region, so both calls must use the
            // same offset.
            if (RegionDescription.UShortRectDataAbsDiff(DO_NOT_VALIDATE_PARAMS, PROCESS_REGION, this._diffRegionMem, irFrameData,
                referenceIRFrameData, inRegion2Offset, inRegion2Offset, inRegion1Offset0) == null) {
                // Falure
                return computedValue;
            }
            // Copies the difference kernel into the compact float scratch buffer, with
            // scratchRegion receiving its layout, so the multiply and sum below work on
            // kernel-sized data laid out like _referenceKernelReciprocals.
            if (RegionDescription.UShortRectDataExtractFloatRectRegion(DO_NOT_VALIDATE_PARAMS, PROCESS_REGION,
                this._correlatorScratchMem, this._diffRegionMem, ref scratchRegion, inRegion2Offset) == null) {
                // Falure
                return computedValue;
            }

            // Compute product of computed difference kernel region multiplied by
            // reference kernel reciprocals.
            if (RegionDescription.FloatRectDataMul(DO_NOT_VALIDATE_PARAMS, false, this._correlatorScratchMem, this._correlatorScratchMem,
                this._referenceKernelReciprocals, scratchRegion, inRegion2Offset, inRegion2Offset) == null) {
                // Falure
                return computedValue;
            }

            // Dividing by _kernelArea.Length turns the sum into a mean per kernel pixel, so merits
            // from different offsets compare directly.
            return (float)(RegionDescription.FloatRectDataSum(DO_NOT_VALIDATE_PARAMS, false,
                this._correlatorScratchMem, inRegion2Offset) / this._kernelArea.Length);
        }

        /// <summary>
        /// Experimental.
        /// </summary>
        /// <param name="frameIndex">Frame index.</param>
        private int captureAndProcessNextFrame(int frameIndex) {

            // Frame 0 must be processed first, because it fills the numerator, denominator and
            // reference reciprocals that later frames add to and correlate against. The result is
            // 1 for frame 0 and for handled frames, 0 for an unused frame or a failed helper call,
            // and -1 when frame 0's kernel holds a zero.
            int errorReturnVal = -1; // Failure return value by default.
            int successReturnVal = 0;

            bool isReferenceFrame = (frameIndex == 0);

            // Built from the same two fields Init reads, so kernel size and shift here match the
            // buffers Init allocated.
            CORRELATED_IR_FRAME_AVERAGING_PARAMS correlationParams = this.GetCorrelationParameters(this._currentCalRange, this._superResProcessing);

            if (this.isCorrelatedIRFrameAveragingAlg()) {
                // Min and max start at the opposite extremes so the detection helpers can tighten
                // them.
                ushort frameAreaMax = (ushort)ushort.MinValue;
                ushort frameAreaMin = (ushort)ushort.MaxValue;
                ushort kernelAreaMax = (ushort)ushort.MinValue;
                ushort kernelAreaMin = (ushort)ushort.MaxValue;
                RegionDescription scratchRegion = new RegionDescription();
                RegionDescription frameRegion = new RegionDescription();
                RegionDescription kernelRegion = new RegionDescription();
                RegionDescription kernelRegionOffset0 = new RegionDescription();
                RegionDescription kernelRegionOffset0AtFrame = new RegionDescription();
                RegionDescription kernelRegionAtFrame = new RegionDescription();

                bool newFrameRequiresProcessing = false;

                ushort[] irSourceRawFrameData = this._sourceFrames[frameIndex];
                ushort[] refSourceRawFrameData = this._sourceFrames[0]; // Reference frame

                if (isReferenceFrame) {
                    kernelRegion = new RegionDescription(this._kernelDesc);

                    errorReturnVal = RegionDescription.UShortRectDataDetectMinMax(DO_NOT_VALIDATE_PARAMS, PROCESS_REGION,
                        irSourceRawFrameData, kernelRegion, ref frameAreaMin, ref frameAreaMax);
                    if (errorReturnVal < 0) {
                        return errorReturnVal;
                    }
                    // A zero anywhere in the reference kernel stops setup here with -1, before the
                    // reciprocals are built; this also keeps the reciprocal step below from
                    // dividing by zero.
                    if (frameAreaMin == 0) {
                        successReturnVal = (-1);
                        return (-1);
                    }

                    kernelRegion = new RegionDescription(this._kernelDesc);

                    // A second min/max pass over the same kernel, this time through the filtered
                    // helper with a 0.01 parameter.
                    errorReturnVal = RegionDescription.UShortRectDataDetectFilteredMinMax(DO_NOT_VALIDATE_PARAMS, PROCESS_REGION,
                        irSourceRawFrameData, kernelRegion, 0.01f, ref kernelAreaMin, ref kernelAreaMax);
                    if (errorReturnVal < 0) {
                        return errorReturnVal;
                    }

                    // Span of that filtered range: 1000..1045 gives 46. In super-resolution range
                    // 0 this is at least the threshold of 40, so
                    // correlateIRFrameWithReferenceFrame runs the full shift search rather than
                    // the one that skips zero shifts.
                    this._kernelValuesSpan = (int)((int)kernelAreaMax - (int)kernelAreaMin + 1);

                    frameRegion = new RegionDescription(this._irFrameDesc);

                    // Initialize final denumerator to equal 1 for all pixels.
                    errorReturnVal = RegionDescription.UIntRectDataInitWith(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME,
                        this._finalIRImageDenumerator, frameRegion, 1);
                    if (errorReturnVal < 0) {
                        return errorReturnVal;
                    }

                    // The numerator starts with the reference pixels and the denominator at 1, so
                    // frame 0 counts as one sample; a pixel matched by two later frames then
                    // averages three values.
                    frameRegion = new RegionDescription(this._irFrameDesc);

                    // Initialize final numerator with the reference frame data.
                    if (RegionDescription.UShortRectDataExtractUIntRectRegion(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME,
                        this._finalIRImageNumerator, irSourceRawFrameData, ref scratchRegion, frameRegion) == null) {
                        // successReturnVal is 0 here, so Math.Min(-0, 0) gives 0. A helper failure
                        // therefore reports 0 rather than a negative code, and Run carries on.
                        return (Math.Min(-successReturnVal, successReturnVal));
                    }

                    // Compute reference kernel reciprocals starting from 1.
                    kernelRegion = new RegionDescription(this._kernelDesc); kernelRegion.width = kernelRegion.regionWidth;
                    // The region is rebuilt to describe a compact buffer exactly the kernel size
                    // at origin 0,0. This is how _referenceKernelReciprocals and
                    // _correlatorScratchMem are laid out, with kernelArea elements each.
                    kernelRegion.height = kernelRegion.regionHeight; kernelRegion.stride = kernelRegion.regionWidth; kernelRegion.regionX = 0; kernelRegion.regionY = 0;
                    // The reciprocals start at 1.0, so dividing by the kernel pixels below leaves
                    // 1/value for each pixel; 1250 becomes 0.0008.
                    if (RegionDescription.FloatRectDataInitWith(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME,
                        ref this._referenceKernelReciprocals, kernelRegion, 1.0f) != 0) {
                        return (Math.Min(-successReturnVal, successReturnVal));
                    }

                    kernelRegion = new RegionDescription(this._kernelDesc);
                    // Copies the reference kernel pixels into the float scratch buffer, where they
                    // serve as the divisor for the next step.
                    if (RegionDescription.UShortRectDataExtractFloatRectRegion(DO_NOT_VALIDATE_PARAMS, PROCESS_REGION,
                        this._correlatorScratchMem, irSourceRawFrameData, ref scratchRegion, kernelRegion) == null) {
                        return (Math.Min(-successReturnVal, successReturnVal));
                    }

                    kernelRegion = new RegionDescription(this._kernelDesc); kernelRegion.width = kernelRegion.regionWidth;
                    kernelRegion.height = kernelRegion.regionHeight; kernelRegion.stride = kernelRegion.regionWidth; kernelRegion.regionX = 0; kernelRegion.regionY = 0;
                    // In-place divide that leaves 1.0 / pixel in _referenceKernelReciprocals.
                    // computeMeritAtOffset multiplies differences by these values, turning them
                    // into relative differences.
                    float[] result = RegionDescription.FloatRectDataDiv(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME,
                        ref this._referenceKernelReciprocals, this._referenceKernelReciprocals, this._correlatorScratchMem,
                        ref scratchRegion, kernelRegion, kernelRegion);
                    if (result == null) {
                        return (Math.Min(-successReturnVal, successReturnVal));
                    }
                } else {
                    // Check values span here and set processing flag
                    // accordingly
                    frameRegion = new RegionDescription(this._irFrameDesc);
                    // Non-reference frames are checked over the whole frame, not only over the
                    // kernel.
                    errorReturnVal = RegionDescription.UShortRectDataDetectMinMax(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME,
                        irSourceRawFrameData, frameRegion, ref frameAreaMin, ref frameAreaMax);
                    if (errorReturnVal < 0) {
                        return errorReturnVal;
                    }

                    // Span is max minus min plus 1; e.g. values 1000..1060 give 61. Frames whose
                    // scene is flatter than sceneValuesSpanThreshold are not correlated and end
                    // with a result of 0, so they are never added to the average.
                    int irSourceFrameValueSpan = (((int)frameAreaMax - (int)frameAreaMin) + 1);

                    if (irSourceFrameValueSpan > correlationParams.sceneValuesSpanThreshold) {
                        newFrameRequiresProcessing = true;
                    }
                }

                int correlatedXShift = 0;
                int correlatedYShift = 0;
                // Frame 0 starts at 1 so it passes the checks below; other frames stay at 0 unless
                // the shift search succeeds.
                int captureResultValue = isReferenceFrame ? 1 : 0;
                if (newFrameRequiresProcessing) {
                    captureResultValue = correlateIRFrameWithReferenceFrame(frameIndex, out correlatedXShift, out correlatedYShift);
                }

                // A 0 returns early only while frames remain and _framesCaptured is below
                // framesCountSpan. Run sets _framesCaptured to the frame count, so with 3 frames
                // in super-resolution mode (span 4) an uncorrelated frame 1 returns here, while
                // with 4 or more it falls through to the averaging check.
                if (captureResultValue <= 0) {
                    if (captureResultValue < 0) {
                        return captureResultValue;
                    }

                    if ((this._framesCaptured < correlationParams.framesCountSpan) && (frameIndex < (this._sourceFrames.Length - 1))) {
                        // Capture a new frame first
                        return captureResultValue; // Try to recapture
                    }
                }

                // Frame 0 only sets up state and never reaches the division.
                if (isReferenceFrame) {
                    return 1;
                }

                if (captureResultValue != 0) {
                    // Correlated

                    frameRegion = new RegionDescription(this._irFrameDesc);
                    RegionDescription irFrameDataRegionAtOffset_1 = new RegionDescription(this._irFrameDesc);
                    RegionDescription irFrameDataRegionAtOffset_2 = new RegionDescription(this._irFrameDesc);
                    bool processRegion = PROCESS_FRAME;

                    // A non-zero shift shrinks all three regions to the overlap. On 320×240 with
                    // shift (+3, −2), the overlap is 317×238; the reference side (_1) starts at
                    // (0, 2) and the source side (_2) at (3, 0). A shift of (0, 0) keeps the
                    // full-frame regions.
                    if ((correlatedXShift != 0) || (correlatedYShift != 0)) {
                        processRegion = PROCESS_REGION;
                        frameRegion.regionWidth = irFrameDataRegionAtOffset_1.regionWidth = irFrameDataRegionAtOffset_2.regionWidth = this._irFrameDesc.width - Math.Abs(correlatedXShift);
                        frameRegion.regionHeight = irFrameDataRegionAtOffset_1.regionHeight = irFrameDataRegionAtOffset_2.regionHeight = this._irFrameDesc.height - Math.Abs(correlatedYShift);
                        if (correlatedXShift < 0) {
                            irFrameDataRegionAtOffset_1.regionX = (-correlatedXShift);
                        } else if (correlatedXShift > 0) {
                            irFrameDataRegionAtOffset_2.regionX = correlatedXShift;
                        }
                        if (correlatedYShift < 0) {
                            irFrameDataRegionAtOffset_1.regionY = (-correlatedYShift);
                        } else if (correlatedYShift > 0) {
                            irFrameDataRegionAtOffset_2.regionY = correlatedYShift;
                        }
                    }

                    // Clamped into ushort range, so −5 becomes 0 and 70000 becomes 65535. A
                    // threshold of 0 skips accumulation entirely, yet the frame is still counted
                    // below as correlated.
                    ushort pixelDataDeltaThreshold = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, correlationParams.pixelValueDeltaThreshold));
                    if (pixelDataDeltaThreshold > 0) {
                        kernelRegionOffset0 = new RegionDescription(irFrameDataRegionAtOffset_1);
                        // The per-pixel difference between the reference overlap and the shifted
                        // source overlap goes to _diffRegionMem, read back through
                        // kernelRegionOffset0, a copy of the reference-side region.
                        if (RegionDescription.UShortRectDataAbsDiff(DO_NOT_VALIDATE_PARAMS, processRegion, this._diffRegionMem,
                            refSourceRawFrameData, irSourceRawFrameData, kernelRegionOffset0, irFrameDataRegionAtOffset_1, irFrameDataRegionAtOffset_2) == null) {
                            // Falure
                            return (Math.Min(-successReturnVal, successReturnVal));
                        }

                        frameRegion = irFrameDataRegionAtOffset_1;
                        // Source pixels from the shifted region are added to the numerator at the
                        // reference-side positions, gated by each pixel's difference compared
                        // against the threshold. A nonzero return takes the failure path.
                        if (RegionDescription.UIntRectDataAddUShortDataOnConditionLT(DO_NOT_VALIDATE_PARAMS, processRegion, this._finalIRImageNumerator, irSourceRawFrameData,
                            this._diffRegionMem, pixelDataDeltaThreshold, ref frameRegion, irFrameDataRegionAtOffset_2, kernelRegionOffset0) != 0) {
                            // Falure
                            return (Math.Min(-successReturnVal, successReturnVal));
                        }

                        frameRegion = irFrameDataRegionAtOffset_1;
                        // The denominator gets 1 at the same positions under the same condition,
                        // so each pixel's numerator/denominator stays an average of exactly the
                        // samples accepted there.
                        if (RegionDescription.UIntRectDataAddUShortConstantOnConditionLT(DO_NOT_VALIDATE_PARAMS, processRegion,
                            ref this._finalIRImageDenumerator, this._diffRegionMem, pixelDataDeltaThreshold, 1, frameRegion, kernelRegionOffset0) != 0) {
                            // Falure
                            return (Math.Min(-successReturnVal, successReturnVal));
                        }
                    }
                    // Counts frames that passed correlation; the final division happens only when
                    // this count is above zero.
                    this._correlatedIRFramesCount++;
                }

                // Final averaging is deferred until frameIndex reaches framesCountSpan or the last
                // frame. Later frames redo the division over the growing accumulators, so the
                // reference frame holds the latest average.
                if ((frameIndex < correlationParams.framesCountSpan) && (frameIndex < (this._sourceFrames.Length - 1))) {
                    return 1;
                }

                frameRegion = new RegionDescription(this._irFrameDesc);
                // The result is written back over frame 0's buffer, which ComputedImage
                // serialises. With no correlated frame, frame 0 stays as it was.
                if (this._correlatedIRFramesCount > 0) {
                    // Writes numerator / denominator per pixel, converted to ushort, into
                    // refSourceRawFrameData. Frame 0's setup left every denominator at 1 or more,
                    // so each pixel has a non-zero divisor.
                    if (RegionDescription.UIntRectDataDivConvertUShort(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME, refSourceRawFrameData,
                        this._finalIRImageNumerator, this._finalIRImageDenumerator, ref scratchRegion, frameRegion, frameRegion) == null) {
                        return (Math.Min(-successReturnVal, successReturnVal));
                    }

                    isIRFrameDataProcessedAtNativeResolution();
                }

                return 1;
            }

            // Algorithms outside the correlation path do no work and report 1.
            return 1;
        }

        /// <summary>
        /// Frames are processed strictly in order, frame 0 first, because later frames depend on
        /// the state it sets. Frame 0's return value is not checked, and a negative return from a
        /// later frame stops the loop. The result is the number of source frames, not the number
        /// correlated; _sourceFrames must already be loaded by Init.
        /// </summary>
        public override int Run() {
            if (this._sourceFrames.Length == 0) {
                return 0;
            }

            // Setting this to the full count before the loop makes the early-return test in
            // captureAndProcessNextFrame compare framesCountSpan against the total number of
            // frames.
            this._framesCaptured = this._sourceFrames.Length;

            this.captureAndProcessNextFrame(0);
            for (int i = 1; i < this._sourceFrames.Length; ++i) {
                int retVal = this.captureAndProcessNextFrame(i);
                if (retVal < 0) {
                    break;
                }
            }

            return this._framesCaptured;
        }

        /// <summary>
        /// Compute correlation between current frame and the reference frame.
        /// </summary>
        /// <param name="frameIndex">Zero based index of desired source frame
        /// to be correlated with a reference (first) frame.</param>
        /// <param name="computedBestXShift">If correlation is achieved and best matching
        /// correlation is found then app user is expected to
        /// use this value as a rectangle x-shift to align sources frame with
        /// reference frame.</param>
        /// <param name="computedBestYShift">Please see <paramref name="computedBestXShift"/>.</param>
        private int correlateIRFrameWithReferenceFrame(int frameIndex, out int computedBestXShift, out int computedBestYShift) {

            // Returns 1 with the best shift, or 0 with both shifts left at 0 when any check fails;
            // it never returns a negative value.
            computedBestXShift = computedBestYShift = 0;

            CORRELATED_IR_FRAME_AVERAGING_PARAMS correlationParams = this.GetCorrelationParameters(this._currentCalRange, this._superResProcessing);

            // Largest accepted shift, kernelShift × kernelShiftThreshold rounded: 20 × 0.93 = 18.6
            // gives 19 in super-resolution mode, and 15 × 0.90 = 13.5 gives 14 otherwise. A best
            // match at the search edge of ±20 or ±15 is therefore rejected.
            int offsetsLimit = (int)((correlationParams.kernelShift * correlationParams.kernelShiftThreshold) + 0.5f);
            if (offsetsLimit < 0) {
                return 0; // Failure
            }

            RegionDescription scratchRegion = new RegionDescription();
            ushort[] irSourceRawFrameData = this._sourceFrames[frameIndex];

            int optimumMeritXOffset = 0;
            int optimumMeritYOffset = 0;
            int optimumMeritOffset = 0;
            int meritIndex = 0;
            float leastMerit = 0f;
            float largestMerit = 0f;
            int kernelXMeritIterationsCount;
            int kernelYMeritIterationsCount;
            float meritsMediumValue;

            // A kernel with enough value span scans every shift in ±kernelShift, row by row with y
            // outer and x inner: (2·20+1)² = 1681 merits in super-resolution mode. A flatter
            // kernel skips any shift with a zero x or y, leaving 40 × 40 = 1600 merits.
            if (this._kernelValuesSpan >= correlationParams.kernelValuesSpanThreshold) {
                for (int yShift2 = -correlationParams.kernelShift; yShift2 <= correlationParams.kernelShift; ++yShift2) {
                    for (int xShift2 = -correlationParams.kernelShift; xShift2 <= correlationParams.kernelShift; ++xShift2) {
                        this._correlatorMerits[meritIndex] = this.computeMeritAtOffset(irSourceRawFrameData, xShift2, yShift2);
                        ++meritIndex;
                    }
                }
            } else {
                for (int yShift2 = -correlationParams.kernelShift; yShift2 <= correlationParams.kernelShift; ++yShift2) {
                    if (yShift2 == 0) {
                        continue;
                    }
                    for (int xShift2 = -correlationParams.kernelShift; xShift2 <= correlationParams.kernelShift; ++xShift2) {
                        if (xShift2 == 0) {
                            continue;
                        }
                        this._correlatorMerits[meritIndex] = this.computeMeritAtOffset(irSourceRawFrameData, xShift2, yShift2);
                        ++meritIndex;
                    }
                }
            }

            // Describes the filled merits as a single row of meritIndex floats, so the min/max and
            // count helpers read only the merits written by this call.
            scratchRegion.width = meritIndex; scratchRegion.height = 1; scratchRegion.stride = scratchRegion.width; scratchRegion.regionX = 0; scratchRegion.regionY = 0;
            scratchRegion.regionWidth = scratchRegion.width; scratchRegion.regionHeight = scratchRegion.height;

            if (RegionDescription.FloatRectDataDetectMinMax(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME, this._correlatorMerits, scratchRegion,
                ref leastMerit, ref largestMerit) != 0) {
                return 0; // Failure
            }

            // An infinite merit means computeMeritAtOffset hit a helper failure at some offset, so
            // the whole frame is rejected.
            if (float.IsInfinity(largestMerit) || float.IsInfinity(leastMerit)) {
                return 0; // Failure
            }

            // Relative spread of the merits in percent: least 0.5 and largest 1.0 give 50, which
            // passes the super-resolution threshold of 34.
            if ((((largestMerit - leastMerit) / largestMerit) * 100.0f) < correlationParams.merit1Threshold) {
                return 0; // Failure
            }

            // Row length of the merit grid used to decode the best index: 41 for a full search, 40
            // when zero shifts were skipped.
            kernelXMeritIterationsCount = ((correlationParams.kernelShift << 1) + 1);
            kernelYMeritIterationsCount = kernelXMeritIterationsCount;

            if (this._kernelValuesSpan < correlationParams.kernelValuesSpanThreshold) {
                kernelXMeritIterationsCount -= 1;
                kernelYMeritIterationsCount = kernelXMeritIterationsCount;
            }

            // A quarter of the way from the least to the largest merit: 0.5 + 0.25 × 0.5 = 0.625.
            meritsMediumValue = leastMerit + (0.25f * (largestMerit - leastMerit));

            int bestMeritSpan = (int)RegionDescription.FloatRectDataCountGT(DO_NOT_VALIDATE_PARAMS, PROCESS_FRAME, this._correlatorMerits, scratchRegion, meritsMediumValue);
            if (bestMeritSpan < 0) {
                return 0;
            }

            // The count is taken as a percentage of _meritsArea.Length, the full
            // (2·kernelShift+1)² size even after a reduced search. 1000 of 1681 is about 59.5%,
            // which passes the super-resolution threshold of 55.
            if ((((float)bestMeritSpan / this._meritsArea.Length) * 100.0f) < correlationParams.merit2Threshold) {
                return 0; // Failure
            }

            // The first merit equal to the minimum wins, so ties go to the lowest y shift, then
            // the lowest x shift.
            for (meritIndex = 0; meritIndex != scratchRegion.regionWidth; ++meritIndex) {
                if (this._correlatorMerits[meritIndex] == leastMerit) {
                    optimumMeritOffset = meritIndex;
                    break;
                }
            }

            // Converts the index to a shift for a full search with 41 columns: index 0 gives (−20,
            // −20), and index 1680 gives row 40, column 40, which minus 20 each is (20, 20).
            optimumMeritYOffset = (optimumMeritOffset / kernelXMeritIterationsCount);
            optimumMeritXOffset = optimumMeritOffset - (optimumMeritYOffset * kernelXMeritIterationsCount);
            optimumMeritXOffset -= ((int)(kernelXMeritIterationsCount / 2));
            optimumMeritYOffset -= ((int)(kernelYMeritIterationsCount / 2));

            // In the reduced 40-column search, a decoded value of 0 or more is moved up by one to
            // step over the skipped zero shift. Index 1599 decodes to (19, 19) and becomes (20,
            // 20), while index 0 stays (−20, −20).
            if (this._kernelValuesSpan < correlationParams.kernelValuesSpanThreshold) {
                if (optimumMeritXOffset >= 0) {
                    ++optimumMeritXOffset;
                }
                if (optimumMeritYOffset >= 0) {
                    ++optimumMeritYOffset;
                }
            }

            if (Math.Abs(optimumMeritXOffset) > offsetsLimit) {
                return 0; // Failure
            }
            if (Math.Abs(optimumMeritYOffset) > offsetsLimit) {
                return 0; // Failure
            }

            computedBestXShift = optimumMeritXOffset;
            computedBestYShift = optimumMeritYOffset;

            return 1; // Success
        }

        // --- Processing state related --- BEGIN
        private bool PROCESS_FRAME;
        // --- Processing state related --- END

        private bool _superResProcessing = true;

        private MULTIPLE_FRAMES_PROCESSING_PARAMS _processingParams;

        /// <summary>
        /// Checks a processing-parameters object against the selected correlation algorithm,
        /// returning 0 when it is accepted and Int32.MinValue otherwise. It does not look at any
        /// loaded frames.
        /// </summary>
        public int CanHandle(MULTIPLE_FRAMES_PROCESSING_PARAMS_MULTISHARP processingParams) {
            if (processingParams == null) {
                return Int32.MinValue;
            }

            bool canHandleAlgParams = IsCorrelationAlgorithmId(_selectedProcessingAlg);
            if (!canHandleAlgParams) {
                return Int32.MinValue;
            }

            // IR dimensions must be positive multiples of 4, tested with & 3: 320 passes, while
            // 322 leaves 2 and is rejected.
            if ((processingParams.irFrameWidth <= 0) || (processingParams.irFrameHeight <= 0) ||
                ((processingParams.irFrameWidth & 3) != 0) || ((processingParams.irFrameHeight & 3) != 0)) {
                return Int32.MinValue;
            }

            // A non-zero header width must divide, or be divisible by, the frame width. A header
            // of 640 with width 320 passes (640 % 320 = 0), 100 with 320 is rejected (320 % 100 =
            // 20), and equal widths pass.
            if (processingParams.irFrameHeaderWidth < 0) {
                return Int32.MinValue;
            }
            else if (processingParams.irFrameHeaderWidth > 0) {
                if (processingParams.irFrameHeaderWidth > processingParams.irFrameWidth) {
                    if ((processingParams.irFrameHeaderWidth % processingParams.irFrameWidth) != 0) {
                        return Int32.MinValue;
                    }
                } else if (processingParams.irFrameWidth > processingParams.irFrameHeaderWidth) {
                    if ((processingParams.irFrameWidth % processingParams.irFrameHeaderWidth) != 0) {
                        return Int32.MinValue;
                    }
                }
            }

            // VL dimensions count only when both are positive, and then they must also be
            // multiples of 4; otherwise all VL fields are zeroed on the caller's object.
            if ((processingParams.vlFrameWidth > 0) && (processingParams.vlFrameHeight > 0)) {
                if (((processingParams.vlFrameWidth & 3) != 0) || ((processingParams.vlFrameHeight & 3) != 0)) {
                    return Int32.MinValue;
                }
            } else {
                processingParams.vlFrameWidth = processingParams.vlFrameHeight = 0;
                processingParams.vlReferenceFrameVirtAddr = 0;
                processingParams.vlReferenceFramePhysAddr = 0;
            }

            if (canHandleAlgParams) {
                // SuperRes_SuperResolution always leaves keepProcessedFramesConsecutive set to
                // true on the caller's object.
                if (MultipleIRFramesCaptureProcessingRuntime.ProcessingAlgorithm.SuperRes_SuperResolution == this._selectedProcessingAlg) {
                    if (!processingParams.keepProcessedFramesConsecutive) {
                        processingParams.keepProcessedFramesConsecutive = true;
                    }
                }
            } else {
                return Int32.MinValue;
            }

            return 0; // Success
        }

        /// <summary>
        /// This class is used to describe data frame properties.
        /// </summary>
        private class MULTIPLE_FRAMES_PROCESSING_PARAMS {
            public MULTIPLE_FRAMES_PROCESSING_PARAMS() {
            }

            /// <summary>
            /// This field describes IR frame image width.
            /// </summary>
            public int irFrameWidth = 0;

            /// <summary>
            /// This field describes IR frame image height.
            /// </summary>
            public int irFrameHeight = 0;

            /// <summary>
            /// This field describes IR frame header region width if any.
            /// </summary>
            public int irFrameHeaderWidth = 0;

            /// <summary>
            /// This field describes VL frame image width if any.
            /// </summary>
            public int vlFrameWidth = 0;

            /// <summary>
            /// This field describes VL frame image height if any.
            /// </summary>
            public int vlFrameHeight = 0;

            /// <summary>
            /// This field describes VL reference frame address (virtual).
            /// </summary>
            public int vlReferenceFrameVirtAddr = 0;

            /// <summary>
            /// This field describes VL reference frame address (physical).
            /// </summary>
            public int vlReferenceFramePhysAddr = 0;

            /// <summary>
            /// This field describes whether each processed frames read/write
            /// region sequentially in memory.
            /// </summary>
            public bool keepProcessedFramesConsecutive = false;
        }
        /// <summary>
        /// DO_NOT_VALIDATE_PARAMS and PROCESS_REGION start true, while PROCESS_FRAME is never
        /// assigned in this class and so holds false. Every region helper call receives one of
        /// these as its mode flags.
        /// </summary>
        private bool DO_NOT_VALIDATE_PARAMS = true;
        private bool PROCESS_REGION = true;

        private class CORRELATED_IR_FRAME_AVERAGING_PARAMS {
            public int framesCountSpan;
            public int kernelWidth;
            public int kernelHeight;
            public int kernelShift;
            public int kernelShiftStep;
            public float kernelShiftThreshold;
            public int kernelValuesSpanThreshold;
            public float merit1Threshold;
            public float merit2Threshold;
            public int sceneValuesSpanThreshold;
            public int pixelValueDeltaThreshold;

            public CORRELATED_IR_FRAME_AVERAGING_PARAMS() {
            } // CTOR
        }

        /// <summary>
        /// Builds fresh parameters on each call. Geometry comes from the mode flag: in
        /// super-resolution mode 4 frames, a 180×150 kernel, ±20 shift and a 0.93 limit factor;
        /// otherwise 5 frames, 100×100, ±15 and 0.90. Thresholds come from calibration range 0, 1
        /// or 2. Any other range leaves the thresholds at 0: every scene and merit test then
        /// passes, and frames are counted but nothing is added to the sums.
        /// </summary>
        CORRELATED_IR_FRAME_AVERAGING_PARAMS GetCorrelationParameters(int calRange, bool superResMode) {
            CORRELATED_IR_FRAME_AVERAGING_PARAMS correlationParams = new CORRELATED_IR_FRAME_AVERAGING_PARAMS();

            if (superResMode) {
                correlationParams.framesCountSpan = 4;

                correlationParams.kernelWidth = 180;
                correlationParams.kernelHeight = 150;

                correlationParams.kernelShift = 20;
                correlationParams.kernelShiftStep = 1;
                
                correlationParams.kernelShiftThreshold = 0.93f;
            } else {
                correlationParams.framesCountSpan = 5;

                correlationParams.kernelWidth = 100;
                correlationParams.kernelHeight = 100;

                correlationParams.kernelShift = 15;
                correlationParams.kernelShiftStep = 1;

                correlationParams.kernelShiftThreshold = 0.90f;
            }
            // Higher ranges raise the span and delta thresholds. In super-resolution mode the two
            // merit thresholds are 34 and 55 for every range, otherwise 12 and 47.
            switch (calRange) {
                case 0: {
                        if (superResMode) {
                            correlationParams.kernelValuesSpanThreshold = 40;
                            correlationParams.sceneValuesSpanThreshold = 50;
                            correlationParams.pixelValueDeltaThreshold = 35;

                            correlationParams.merit1Threshold = 34.0f;
                            correlationParams.merit2Threshold = 55.0f;
                        } else {
                            correlationParams.kernelValuesSpanThreshold = 75;
                            correlationParams.sceneValuesSpanThreshold = 45;
                            correlationParams.pixelValueDeltaThreshold = 40;

                            correlationParams.merit1Threshold = 12.0f;
                            correlationParams.merit2Threshold = 47.0f;
                        }
                    }
                    break;
                case 1: {
                        if (superResMode) {
                            correlationParams.kernelValuesSpanThreshold = 75;
                            correlationParams.sceneValuesSpanThreshold = 80;
                            correlationParams.pixelValueDeltaThreshold = 60;

                            correlationParams.merit1Threshold = 34.0f;
                            correlationParams.merit2Threshold = 55.0f;
                        } else {
                            correlationParams.kernelValuesSpanThreshold = 150;
                            correlationParams.sceneValuesSpanThreshold = 75;
                            correlationParams.pixelValueDeltaThreshold = 60;

                            correlationParams.merit1Threshold = 12.0f;
                            correlationParams.merit2Threshold = 47.0f;
                        }
                    }
                    break;
                case 2: {
                        if (superResMode) {
                            correlationParams.kernelValuesSpanThreshold = 100;
                            correlationParams.sceneValuesSpanThreshold = 115;
                            correlationParams.pixelValueDeltaThreshold = 90;

                            correlationParams.merit1Threshold = 34.0f;
                            correlationParams.merit2Threshold = 55.0f;
                        } else {
                            correlationParams.kernelValuesSpanThreshold = 180;
                            correlationParams.sceneValuesSpanThreshold = 75;
                            correlationParams.pixelValueDeltaThreshold = 95;

                            correlationParams.merit1Threshold = 12.0f;
                            correlationParams.merit2Threshold = 47.0f;
                        }
                    }
                    break;
                default: {
                        break;
                    }
            }
            return correlationParams;
        }

        /// <summary>
        /// Nothing in this class changes this from 0, so the range 0 thresholds apply.
        /// </summary>
        private int _currentCalRange = 0;
        private byte[][] _originalFramesHeaders = null;
        private ushort[][] _originalFrames = null;
        /// <summary>
        /// _sourceFrames holds the resampled frames the algorithm works on, and frame 0 doubles as
        /// the output buffer. _originalFrames and _originalFramesHeaders keep the pixels and header
        /// bytes as read from the buffer.
        /// </summary>
        private ushort[][] _sourceFrames = null;

        private ushort[] _superIRFrameDataAddr = null;
        /// <summary>
        /// Per-pixel uint accumulators of ushort samples, sized to the algorithm frame area.
        /// </summary>
        private uint[] _finalIRImageNumerator = null;
        private uint[] _finalIRImageDenumerator = null;

        private int _correlatedIRFramesCount;
        private RegionDescription _irFrameDesc;
        private RegionDescription _kernelDesc;
        private ushort[] _diffRegionMem;
        /// <summary>
        /// _correlatorScratchMem and _referenceKernelReciprocals are kernel-sized (kernelArea
        /// elements) and laid out compactly, with stride equal to the kernel width.
        /// </summary>
        private float[] _correlatorScratchMem;
        private float[] _referenceKernelReciprocals;
        /// <summary>
        /// (2·kernelShift+1)² merit slots, one per candidate shift, refilled by each correlation.
        /// </summary>
        private float[] _correlatorMerits;
        private int _nativeIRFrameSpanSizeBytes;
        /// <summary>
        /// Value span of frame 0's kernel, set once during frame 0 setup and read for every later
        /// frame's choice of search.
        /// </summary>
        private int _kernelValuesSpan;

        private int _framesCaptured;

        /// <summary>
        /// Only their lengths are used: the kernel element count in computeMeritAtOffset and the
        /// merit-grid size in the merit2 test.
        /// </summary>
        private float[] _kernelArea;
        private float[] _meritsArea;

        /// <summary>
        /// Splits IRFrames.data into frames, each a header of width × 2 bytes followed by width ×
        /// (height − 1) UInt16 pixels, read in order through a little-endian reader. A 320×241
        /// image gives 640 header bytes plus 76800 pixels, 154240 bytes per frame. If the key is
        /// missing, nothing is assigned and _sourceFrames stays null.
        /// </summary>
        private void LoadRawIRFrames() {
            Dictionary<String, Object> sourceDataDictionary = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, _sourceDictionary);
            if (sourceDataDictionary != null) {
                object dataObject = null;
                if (sourceDataDictionary.TryGetValue("IRFrames.data", out dataObject)) {
                    byte[] dataObjectByteBuffer = dataObject as byte[];
                    Selmetra.Thermography.IRAccess.ProtocolBuffers.THERMAL_IMAGE_INFO_DATA_VGPB sourceImageInfo = DictionaryBufferHelpers.GetImageInfo(-1, _sourceDictionary);
                    int irFrameHeaderWidth = getNativeIRFrameHeaderWidth(sourceImageInfo);
                    int irFrameWidth = sourceImageInfo.irDataWidth;
                    // Header height is header bytes / 2 / width = 1 row, so this pixel height
                    // matches getNativeIRFrameHeight.
                    int irFrameHeaderHeight = irFrameHeaderWidth / 2 / irFrameWidth;
                    int irFrameHeight = sourceImageInfo.irDataHeight - irFrameHeaderHeight;
                    int framePixelsCount = sourceImageInfo.irDataWidth * sourceImageInfo.irDataHeight;
                    int nativeIRFrameChunkSize = framePixelsCount * 2;
                    // Trailing bytes short of a full frame are ignored.
                    int frameCount = dataObjectByteBuffer.Length / nativeIRFrameChunkSize;
                    _originalFramesHeaders = new byte[frameCount][];
                    _originalFrames = new ushort[frameCount][];
                    _sourceFrames = new ushort[frameCount][];
                    EndianBinaryReader reader = new EndianBinaryReader(dataObjectByteBuffer);
                    reader.LittleEndian = true;
                    int nativeIRFrameArea = this.getNativeIRFrameDataArea();
                    for (int i = 0; i < frameCount; ++i) {
                        _originalFramesHeaders[i] = reader.ReadBytes(irFrameHeaderWidth);
                        _originalFrames[i] = reader.ReadUInt16Array(nativeIRFrameArea);

                        // _sourceFrames is filled only when _superResProcessing is set; it starts
                        // true and nothing in this class clears it.
                        if (this._superResProcessing) {
                            ushort[] scaledFrame = this.generateSuperIRFrame(_originalFrames[i], irFrameWidth, irFrameHeight, this.isIRFrameDataProcessedAtNativeResolution());
                            _sourceFrames[i] = scaledFrame;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize capture processor.
        /// </summary>
        public override int Init() {
            // Loads and resamples the frames, checks the kernel geometry against the algorithm
            // frame size, and allocates every work buffer. Returns −1 when the kernel does not fit
            // with its shift margin, otherwise 0.
            int retVal = 0;

            MultipleIRFramesCaptureProcessingRuntime_SuperRes.CORRELATED_IR_FRAME_AVERAGING_PARAMS algParams = this.GetCorrelationParameters(this._currentCalRange, this._superResProcessing);

            // Set frame averaging parameters
            if (IsCorrelationAlgorithmId(this._selectedProcessingAlg)) {
                isIRFrameDataProcessedAtNativeResolution();

                this.LoadRawIRFrames();

                // Validate input parameters
                if ((algParams.kernelWidth >= this.getAlgIRFrameWidth())
                    || (algParams.kernelHeight >= this.getAlgIRFrameHeight())
                    || ((algParams.kernelWidth + (algParams.kernelShift << 1)) > this.getAlgIRFrameWidth())
                    || ((algParams.kernelHeight + (algParams.kernelShift << 1)) > this.getAlgIRFrameHeight())) {
                    return -1; // Failure
                }
            }

            // Zero for algorithms outside the correlation path, which then allocate nothing.
            int algIRFrameDataArea = (this.getAlgIRFrameWidth() * this.getAlgIRFrameHeight());

            if (this.isCorrelatedIRFrameAveragingAlg()) {
                int kernelArea = (int)(algParams.kernelWidth * algParams.kernelHeight);
                // (2·20+1)² = 1681 in super-resolution mode.
                int meritsArea = (int)(((algParams.kernelShift << 1) + 1) * ((algParams.kernelShift << 1) + 1));

                int _finalIRImageNumeratorLength = algIRFrameDataArea;
                int _finalIRImageDenumeratorLength = algIRFrameDataArea;
                int _diffRegionMemLength = algIRFrameDataArea;
                int _correlatorScratchMemLength = kernelArea;
                int _referenceKernelReciprocalsLength = kernelArea;
                int _correlatorMeritsLength = meritsArea;

                _kernelArea = new float[kernelArea]; // For merit calculation
                _meritsArea = new float[meritsArea];

                this._superIRFrameDataAddr = new ushort[algIRFrameDataArea];
                this._finalIRImageNumerator = new uint[_finalIRImageNumeratorLength];
                this._finalIRImageDenumerator = new uint[_finalIRImageDenumeratorLength];
                this._diffRegionMem = new ushort[_diffRegionMemLength];
                this._correlatorScratchMem = new float[_correlatorScratchMemLength];
                this._referenceKernelReciprocals = new float[_referenceKernelReciprocalsLength];
                this._correlatorMerits = new float[_correlatorMeritsLength];

                // Init common descriptions
                this._irFrameDesc = new RegionDescription();
                // Whole-frame description: the stride equals the width and the region covers the
                // entire frame.
                this._irFrameDesc.width = this.getAlgIRFrameWidth(); this._irFrameDesc.height = this.getAlgIRFrameHeight(); this._irFrameDesc.stride = this.getAlgIRFrameWidth(); this._irFrameDesc.regionX = 0; this._irFrameDesc.regionY = 0;
                this._irFrameDesc.regionWidth = this.getAlgIRFrameWidth(); this._irFrameDesc.regionHeight = this.getAlgIRFrameHeight();

                this._kernelDesc = new RegionDescription();
                // The kernel description uses the whole frame as its backing buffer, with the
                // region centred: on 640×480, x = (640 − 180) >> 1 = 230 and y = (480 − 150) >> 1
                // = 165. computeMeritAtOffset shifts this region by up to ±kernelShift, which the
                // check above keeps inside the frame.
                this._kernelDesc.width = this.getAlgIRFrameWidth(); this._kernelDesc.height = this.getAlgIRFrameHeight(); this._kernelDesc.stride = this.getAlgIRFrameWidth();
                this._kernelDesc.regionX = ((this.getAlgIRFrameWidth() - algParams.kernelWidth) >> 1); this._kernelDesc.regionY = ((this.getAlgIRFrameHeight() - algParams.kernelHeight) >> 1);
                this._kernelDesc.regionWidth = algParams.kernelWidth; this._kernelDesc.regionHeight = algParams.kernelHeight;
            }

            return retVal;
        }
    }

}
