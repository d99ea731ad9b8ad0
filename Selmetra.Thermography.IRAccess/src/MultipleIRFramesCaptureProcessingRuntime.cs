/*
 * Builds a processor that combines several captured IR frames, and gives it the frame geometry and
 * resampling helpers it needs. The static factory New turns a requested algorithm into a concrete
 * subclass. For ChooseBest, it first asks the MultiSharp variant and then the SuperRes variant
 * whether it can handle the source dictionary. The factory also stamps the camera family on the
 * new instance. The private helpers read frame dimensions out of the protected source dictionary
 * and size the output according to the selected algorithm. The virtual Init, Run and ComputedImage
 * are defaults that return 0, -1 and null unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess
{
    public class MultipleIRFramesCaptureProcessingRuntime
    {
        public enum ProcessingAlgorithm
        {
            None,
            SuperRes_SameResolution,
            SuperRes_SuperResolution,
            MultiSharp_SameResolution,
            ChooseBest = 999
        }

        public static MultipleIRFramesCaptureProcessingRuntime New(
           IR_CAMERA_FAMILY cameraFamily,
           ProcessingAlgorithm proposedProcessingAlg, Dictionary<string, object> sourceDictionary)
        {
            MultipleIRFramesCaptureProcessingRuntime rt = null;

            ProcessingAlgorithm algId = proposedProcessingAlg;

            // ChooseBest is resolved before the switch, so the switch below only ever sees a
            // concrete algorithm id. If neither subclass accepts the dictionary, the id becomes
            // None.
            if (ProcessingAlgorithm.ChooseBest == proposedProcessingAlg)
            {
                algId = MultipleIRFramesCaptureProcessingRuntime_MultiSharp.CanHandle(sourceDictionary) ?
                    ProcessingAlgorithm.MultiSharp_SameResolution :
                    (MultipleIRFramesCaptureProcessingRuntime_SuperRes.CanHandle(sourceDictionary) ?
                    ProcessingAlgorithm.SuperRes_SuperResolution :
                    ProcessingAlgorithm.None);
            }

            switch (algId)
            {
                case ProcessingAlgorithm.SuperRes_SameResolution:
                case ProcessingAlgorithm.SuperRes_SuperResolution:
                    rt = new MultipleIRFramesCaptureProcessingRuntime_SuperRes(
                        algId, sourceDictionary);
                    rt.CameraFamily = cameraFamily;
                    break;
                case ProcessingAlgorithm.MultiSharp_SameResolution:
                    rt = new MultipleIRFramesCaptureProcessingRuntime_MultiSharp(
                        algId, sourceDictionary);
                    rt.CameraFamily = cameraFamily;
                    break;
                // None, or any value not listed above, leaves rt null, so callers must check for
                // null before calling Init or Run.
                default:
                    break;
            }

            return rt;
        }

        ~MultipleIRFramesCaptureProcessingRuntime() { }

        #region some constants (and similar methods)
        /// <summary>
        /// True only for the two SuperRes variants, which average correlated frames. MultiSharp and
        /// None give false.
        /// </summary>
        private static bool IsCorrelationAlgorithmId(ProcessingAlgorithm id)
        {
            return ProcessingAlgorithm.SuperRes_SameResolution == id ||
                ProcessingAlgorithm.SuperRes_SuperResolution == id;
        }
        #endregion

        #region DictionaryEntryFetchMethodsAndSimilar

        private bool isCorrelatedIRFrameAveragingAlg()
        {
            return MultipleIRFramesCaptureProcessingRuntime.IsCorrelationAlgorithmId(_selectedProcessingAlg);
        }
        private bool isIRFrameDataProcessedAtNativeResolution()
        {
            // only exception is SuperRes_SuperResolution which means resolution factor 2 output
            return !(ProcessingAlgorithm.SuperRes_SuperResolution == _selectedProcessingAlg);
        }

        /// <summary>
        /// Reported as twice the data width, from the same image info that getNativeIRFrameWidth
        /// reads.
        /// </summary>
        private int getNativeIRFrameHeaderWidth()
        {
            return DictionaryBufferHelpers.GetImageInfo(
              -1,
              _sourceDictionary).irDataWidth * 2;
        }
        private int getNativeIRFrameWidth()
        {
            return DictionaryBufferHelpers.GetImageInfo(
                       -1,
                       _sourceDictionary).irDataWidth;
        }
        /// <summary>
        /// The one-row subtraction means a reported data height of 241 gives 240 usable rows.
        /// </summary>
        private int getNativeIRFrameHeight()
        {
            return DictionaryBufferHelpers.GetImageInfo(
                       -1,
                       _sourceDictionary).irDataHeight - 1;
        }
        private int getNativeIRFrameDataArea()
        {
            return getNativeIRFrameWidth() * getNativeIRFrameHeight();
        }
        /// <summary>
        /// For any positive width the header width (2w) is larger than w, so the first branch runs
        /// and drops headerwidth / w = 2 rows. For example, width 320 and reported height 241 give
        /// native height 240, header 640, and area 320 * (240 - 2) = 76,160.
        /// </summary>
        private int getNativeIRFrameArea()
        {
            int headerwidth = getNativeIRFrameHeaderWidth();

            // A header width of zero or less means there are no header rows to discount, so the
            // plain data area is used.
            if (headerwidth > 0)
            {
                int w = getNativeIRFrameWidth();
                if (headerwidth > w)
                {
                    return w * (getNativeIRFrameHeight() - headerwidth / w);
                }
                else
                {
                    return w * (getNativeIRFrameHeight() + w / headerwidth);
                }
            }
            else
                return getNativeIRFrameDataArea();
        }
        /// <summary>
        /// Only the SuperRes variants have a defined output size here. MultiSharp and None fall
        /// through and get 0.
        /// </summary>
        private int getAlgIRFrameWidth()
        {
            int rt = 0;

            switch (_selectedProcessingAlg)
            {
                case ProcessingAlgorithm.SuperRes_SameResolution:
                    rt = getNativeIRFrameWidth();
                    break;

                case ProcessingAlgorithm.SuperRes_SuperResolution:
                    rt = getNativeIRFrameWidth() * 2;
                    break;
            }
            return rt;
        }
        private int getAlgIRFrameHeight()
        {
            int rt = 0;

            switch (_selectedProcessingAlg)
            {
                case ProcessingAlgorithm.SuperRes_SameResolution:
                    rt = getNativeIRFrameHeight();
                    break;

                // Doubling matches the factor-2 output of SuperRes_SuperResolution, so 240 native
                // rows become 480.
                case ProcessingAlgorithm.SuperRes_SuperResolution:
                    rt = getNativeIRFrameHeight() * 2;
                    break;
            }

            return rt;
        }

        /// <summary>
        /// Unflattens the flat buffer into a pixelWidth by pixelHeight grid and bilinearly rescales
        /// it to the target size. It then flattens the result back into one array.
        /// </summary>
        private UInt16[] generateSuperIRFrame(UInt16[] from, int pixelWidth, int pixelHeight, bool toNativeResolutionFlag)
        {
            int algFrameHeight = pixelHeight;
            int algFrameWidth = pixelWidth;

            // Without the native-resolution flag, both dimensions are doubled by a left shift, so
            // 160x120 input becomes a 320x240 output.
            if (!toNativeResolutionFlag)
            {
                algFrameWidth <<= 1;
                algFrameHeight <<= 1;
            }

            return PixelUtilities.Flatten(
                PixelUtilities.RescaleUsingBilinearInterpolation_UInt16(
                 PixelUtilities.Unflatten(
                   from,
                   pixelWidth,
                   pixelHeight),
                 algFrameWidth,
                 algFrameHeight));
        }

        public virtual byte[] ComputedImage
        {
            get { return null; }
        }
        #endregion

        #region newer OA 32/64 bit AdjustableBilinear and MultiSharp approach
        public virtual int Init()
        {
            return 0;
        }

        public virtual int Run()
        {
            return -1;
        }

        #endregion

        /// <summary>
        /// Set by the subclass constructors from the dictionary given to New. Every geometry helper
        /// above reads the image info from this dictionary.
        /// </summary>
        protected Dictionary<string, object> _sourceDictionary;
        protected ProcessingAlgorithm _selectedProcessingAlg;

        public IR_CAMERA_FAMILY CameraFamily
        {
            get { return _cameraFamily; }
            set { _cameraFamily = value; }
        }


        /// <summary>
        /// Holds TI_UNRECOGNIZED until New assigns the family passed in by the caller.
        /// </summary>
        private IR_CAMERA_FAMILY _cameraFamily = IR_CAMERA_FAMILY.TI_UNRECOGNIZED;
    }
}
