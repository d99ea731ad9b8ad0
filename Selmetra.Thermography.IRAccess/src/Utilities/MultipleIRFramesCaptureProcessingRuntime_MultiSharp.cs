/*
 * Builds one IR frame from a burst of captured frames, mostly by taking each pixel from whichever
 * frame is locally sharpest. Init unpacks the raw burst from the source dictionary into per-frame
 * 2D arrays indexed [x, y] and picks the frame with the largest high-frequency sum as the
 * reference; Run must come after it, because both run paths read those arrays and the reference
 * frame. Run sends VLSTREAM cameras to Run_StreamedImageData and all other families to Run_Gemini.
 * Each path aligns frames to the reference by a shift search when the correlator flag is set,
 * builds half-size focus-merit maps and validity masks, and picks a source frame index per pixel.
 * It then fills and smooths that index map, scales it back to full size and copies pixels from the
 * aligned frames into _finalOutputFrame, which ComputedImage serialises. The tuning fields are
 * shared by both paths and are overwritten at the start of each run.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.OAImageImplementation;


/// <summary>
/// This performs the processing of captured frames to get a single frame composed of the sharpest regions
/// </summary>
namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Tuning values given initialisers below are defaults only; Run_Gemini and
    /// Run_StreamedImageData assign their own values before use, and those assignments stay on the
    /// instance between runs.
    /// </summary>
    public class MultipleIRFramesCaptureProcessingRuntime_MultiSharp : MultipleIRFramesCaptureProcessingRuntime
    {
        #region Multiframe6_noids member variables

        /// <summary>
        /// Offset into the sorted reference-kernel values at each end when kernspan is measured, so
        /// the few most extreme pixels do not set the contrast.
        /// </summary>
        int _numberAtEachEndToExclude = 5;
        /// <summary>
        /// Contrast limit compared with kernspan; in Run_Gemini the zero shift is accepted only
        /// when kernspan exceeds it.
        /// </summary>
        int kernspanthresh = 5;
        /// <summary>
        /// Half-width, in reduced-size pixels, of the neighbourhood searched for the strongest
        /// focus merit across all frames when building the validity masks; pixels closer than this
        /// to an edge are masked out.
        /// </summary>
        int ghostEliminationMaxReachPixels;
        /// <summary>
        /// Fraction of the sharpest frame's peak merit that a frame's own peak must reach; frames
        /// below it are masked out at every pixel.
        /// </summary>
        double ghostEliminationMaxSharpThreshold;
        /// <summary>
        /// Fraction of the regional maximum merit that a frame's merit at a pixel must reach for
        /// that frame to stay valid there.
        /// </summary>
        double ghostEliminationMaxRegionThreshold;
        /// <summary>
        /// Kernel origin; the run paths recompute the stop edges from the frame size, so the
        /// initial stop values are replaced before use.
        /// </summary>
        int Xstart_kern = 41;
        int Ystart_kern = 41;
        int Xstop_kern = 280;
        int Ystop_kern = 200;
        /// <summary>
        /// Focus merit a pixel must exceed before its frame can be chosen as that pixel's source.
        /// </summary>
        ushort MeritThresholdConstant = 50;
        /// <summary>
        /// Shift search radius. The search loops run from -shiftsz to shiftsz - 1 and then reject
        /// -shiftsz, so accepted shifts lie within ±(shiftsz - 1).
        /// </summary>
        int shiftsz;
        int kernelXsize;
        int kernelYsize;

        int _defaultFrame;
        /// <summary>
        /// -1 matches no frame index, so until Init picks a reference every frame goes through the
        /// shift search.
        /// </summary>
        int _referenceFrameIndex = -1;
        /// <summary>
        /// Each flag guards its stage in both run paths.
        /// </summary>
        bool _applyCorrelator = true;
        bool _applyGhostEliminationMask = true;
        /// <summary>
        /// Reference-frame region compared against each shifted window of the other frames; indexed
        /// [x, y] from the region's top-left corner.
        /// </summary>
        UInt16[,] kernel;
        UInt16[] kernel1D;
        /// <summary>
        /// Spread of the sorted kernel values with the extremes excluded; a low value means a flat,
        /// low-contrast reference region.
        /// </summary>
        int kernspan;
        /// <summary>
        /// Stride used when summing differences in the shift search; 3 samples one pixel in nine,
        /// cutting the cost of each of the (2 · shiftsz)² trials, e.g. 2500 trials for shiftsz 25.
        /// </summary>
        int _correlationKernelStep = 1;
        /// <summary>
        /// Shift chosen for the frame currently being aligned; reset to zero per frame, which is
        /// also the result when no trial is accepted.
        /// </summary>
        int bestxshift;
        int bestyshift;
        /// <summary>
        /// Sharpest frame chosen by Init; its kernel is the target every other frame is aligned to.
        /// </summary>
        UInt16[,] _referenceFrame;

        /// <summary>
        /// Per-frame header bytes, raw pixel arrays and their [x, y] views as loaded by
        /// LoadRawIRFrames; the shifted set holds the aligned copies that output pixels are taken
        /// from.
        /// </summary>
        byte[][] _originalFramesHeaders;
        UInt16[][] _originalFrames;
        UInt16[][,] _frames_FullSizeDataset;
        UInt16[][,] _frames_FullSizeDataset_Shifted;

        /// <summary>
        /// Half-size copies of the aligned frames, their focus-merit maps and each frame's peak
        /// merit; all three share the frame index.
        /// </summary>
        UInt16[][,] _frames_ReducedSizeDataset;
        UInt16[][,] _frames_ReducedSizeDataset_FocusMerit;
        UInt16[] _maxsharp;
        /// <summary>
        /// Half-width of the window used to smooth the per-pixel frame-index map; 0 skips
        /// smoothing. Only Run_StreamedImageData sets it (to 3), and the value remains for later
        /// runs on the same instance.
        /// </summary>
        Int32 _avgsz;
        bool _smoothHF = true;
        /// <summary>
        /// Passes that spread chosen frame indices into unassigned neighbours; each pass reads the
        /// previous pass's map, so a chosen index travels at most one pixel per pass.
        /// </summary>
        int _numFillLoops = 30;
        /// <summary>
        /// Full-size composite indexed [x, y]; null until a run path reaches its final copy, and
        /// early returns leave it unchanged.
        /// </summary>
        UInt16[,] _finalOutputFrame;
        /// <summary>
        /// Per-frame 0/1 masks over the reduced-size grid; 1 lets that frame compete for the pixel.
        /// </summary>
        UInt16[][,] _validmask;
        enum ProcessingSpeed
        {
            unspecified = 0, slow = 1, medium = 2, fast = 3
        }
        int _currentCalRange;
        bool _superResProcessing;
        /// <summary>
        /// Read only through KernelStep.
        /// </summary>
        ProcessingSpeed _processingSpeed = ProcessingSpeed.fast;
        /// <summary>
        /// Set by LoadRawIRFrames and -1 until then; Init and both run paths use them to place the
        /// kernel and analysis regions.
        /// </summary>
        int _frameIRDataWidth = -1;
        int _frameIRDataHeight = -1;
        /// <summary>
        /// True when the camera's engine serial starts with "C"; Run_Gemini then raises its span
        /// and merit thresholds.
        /// </summary>
        bool _isCinderEngine;

        #endregion

        #region Multiframe7_cinder member variables

        /// <summary>
        /// Current IR frame data format is little endian 16-bit pixels (e.g. two bytes per pixel).
        /// </summary>
        UInt16[] _superIRFrameDataAddr;

        /// <summary>
        /// Accumulated processed/corrected pixel sums.
        /// </summary>
        UInt32[] _finalIRImageNumerator;

        /// <summary>
        /// Processing/correction count for a given pixel.
        /// </summary>
        UInt32[] _finalIRImageDenumerator;

        UInt16[] _diffRegionMem;
        Single[] _correlatorScratchMem;
        Single[] _referenceKernelReciprocals;
        Single[] _correlatorMerits;

        //support
        bool PROCESS_FRAME;
        bool DO_NOT_VALIDATE_PARAMS = true;
        bool PROCESS_REGION = true;
        /// <summary>
        /// Serialises _finalOutputFrame with a little-endian writer into a new byte array on each
        /// read; any exception during the write is swallowed and the getter returns null.
        /// </summary>
        public override byte[] ComputedImage
        {
            get
            {
                byte[] bytes = null;
                try
                {
                    MemoryStream ms = new MemoryStream();
                    EndianBinaryWriter pw = new EndianBinaryWriter(ms) { LittleEndian = true };
                    pw.Write(_finalOutputFrame);
                    bytes = ms.ToArray();
                }
                catch
                {
                }

                return bytes;
            }
        }

        #endregion

        #region Multiframe6_noids public methods & accessors

        MULTIPLE_FRAMES_PROCESSING_PARAMS_MULTISHARP _processingParams;

        /// <summary>
        /// Only stores its inputs and reads the camera info; frames are not loaded until Init. If
        /// reading the serial fails, _isCinderEngine stays false.
        /// </summary>
        public MultipleIRFramesCaptureProcessingRuntime_MultiSharp(ProcessingAlgorithm selectedProcessingAlg, Dictionary<string, object> sourceDictionary)
        {
            _selectedProcessingAlg = selectedProcessingAlg;
            _sourceDictionary = sourceDictionary;
            try
            {
                _isCinderEngine = DictionaryBufferHelpers.GetCameraInfo(sourceDictionary).irEngineSerialNumber32Chars.StartsWith("C");
            }
            catch
            {
            }
        }

        ~MultipleIRFramesCaptureProcessingRuntime_MultiSharp()
        {
        }

        /// <summary>
        /// Returns the frame count on success, or 0 when a path returns early; Init must have run
        /// first so the frame arrays and reference are in place.
        /// </summary>
        public override int Run()
        {
            if (this.CameraFamily == IR_CAMERA_FAMILY.VLSTREAM)
            {
                return Run_StreamedImageData();
            }

            return Run_Gemini();
        }

        #region RUN Gemini

        int _correlatedIRFramesCount;
        RegionDescription _irFrameDesc;
        RegionDescription _kernelDesc;
        int _nativeIRFrameSpanSizeBytes;
        int _kernelValuesSpan;
        int _framesCaptured;
        float[] _kernelArea;
        float[] _meritsArea;

        /// <summary>
        /// Gemini variant of the composite: tunes the shared fields, aligns each frame to the
        /// reference, then chooses a source frame per reduced-size pixel, with frame index 0
        /// doubling as the unassigned marker. Returns the number of frames, or 0 for an empty
        /// burst.
        /// </summary>
        public int Run_Gemini()
        {
            #region initial setup
            // An empty burst yields no output and leaves _finalOutputFrame unchanged.
            if (_frames_FullSizeDataset.Length == 0)
                return 0;
            int maxhfindex = 0;
            double maxfocusmeritvalue = 0;
            double minmeritforartifacts;
            double ghostregionthreshold;
            int xsize, ysize;
            double[,] ghostregionhfmeasure_dbl;
            double[,] frames_ReducedSizeDataset_FocusMerit_dbl;
            int diffx;
            int diffy;
            double newValueY;
            int indexToUse;
            ushort[,] outframecand;

            // The kernel is the reference frame minus a 40 to 41 pixel margin. For 320×240: Xstop
            // 280, Ystop 200, kernel 240×160; shifted by up to 25 its window stays inside the
            // frame (41 - 25 = 16, 41 + 24 + 240 = 305 ≤ 320).
            if (_applyCorrelator)
            {
                shiftsz = 25;
                kernspanthresh = 100;
                Xstart_kern = 41;
                Ystart_kern = 41;
                Ystop_kern = this._frameIRDataHeight - 40;
                Xstop_kern = (this._frameIRDataWidth - 40);

                kernelXsize = Xstop_kern - Xstart_kern + 1;
                kernelYsize = Ystop_kern - Ystart_kern + 1;
                kernel = PixelUtilities.SelectRegion(_referenceFrame, new Rectangle(Xstart_kern, Ystart_kern, kernelXsize, kernelYsize));

                // A sorted copy lets kernspan be taken from near-extreme ranks rather than the
                // true minimum and maximum.
                UInt16[] kernel1D = PixelUtilities.Flatten(kernel);
                System.Array.Sort(kernel1D);
                // With the offset at 5, kernspan is the value at rank Length - 5 minus the value
                // at rank 5 of the sorted kernel.
                kernspan = kernel1D[(kernel1D.Length - _numberAtEachEndToExclude)] - kernel1D[_numberAtEachEndToExclude];
            }
            // Every value here overwrites the shared fields before the mask and selection steps
            // below read them.
            if (_applyGhostEliminationMask)
            {
                // Several fields are assigned twice in this branch and the later assignment wins,
                // leaving kernspanthresh 100, MeritThresholdConstant 3 and a reach of 6.
                if (this.CameraFamily == IR_CAMERA_FAMILY.VLSTREAM)
                {
                    _correlationKernelStep = 1;
                    kernspanthresh = 5;
                    MeritThresholdConstant = 50;
                    this.ghostEliminationMaxReachPixels = 5;
                    this.ghostEliminationMaxSharpThreshold = .1f;
                    this.ghostEliminationMaxRegionThreshold = .04f;
                    this.kernspanthresh = 100;
                    this.MeritThresholdConstant = 3;
                    this.ghostEliminationMaxReachPixels = 6;
                    _defaultFrame = _frames_FullSizeDataset.Length / 2;
                    _numFillLoops = 1;
                }
                else
                {
                    // Non-streamed cameras sample every third pixel in the shift search and
                    // require 90% of the regional peak merit; Cinder engines raise the span and
                    // merit thresholds.
                    _correlationKernelStep = 3;
                    kernspanthresh = 5;
                    MeritThresholdConstant = 50;
                    this.ghostEliminationMaxReachPixels = 5;
                    this.ghostEliminationMaxSharpThreshold = .2f;
                    this.ghostEliminationMaxRegionThreshold = .9f;
                    if (_isCinderEngine)
                    {
                        this.kernspanthresh = 1000;
                        this.MeritThresholdConstant = 240;
                        this.ghostEliminationMaxReachPixels = 6;
                    }
                    _numFillLoops = 30;
                }
            }
            #endregion
            _framesCaptured = _frames_FullSizeDataset.Length;
            // Overwrites the top row (y = 0) of every frame after frame 0 with its row y = 1; the
            // row width is taken from frame 1, so all frames are expected to share its size.
            for (int i = 1; i < _frames_FullSizeDataset.Length; i++)
            {
                for (int j = 0; j < _frames_FullSizeDataset[1].GetLength(0); j++)
                {
                    _frames_FullSizeDataset[i][j, 0] = _frames_FullSizeDataset[i][j, 1];
                }
            }

            _frames_FullSizeDataset_Shifted = new ushort[_frames_FullSizeDataset.Length][,];
            // Slot 0 is pre-filled with a copy of frame 0; the loop below reassigns it as well
            // when frame 0 is the reference or the correlator runs.
            _frames_FullSizeDataset_Shifted[0] = (ushort[,])_frames_FullSizeDataset[0].Clone();
            for (int nextframe = 0; nextframe < _frames_FullSizeDataset.Length; nextframe++)
            {
                PixelUtilities.CreateBitmap(_frames_FullSizeDataset[nextframe], IR_PALETTE.GRAYSCALE);
                #region selectbestshift
                bestxshift = 0;
                bestyshift = 0;
                ushort[,] tmpimage = _frames_FullSizeDataset[nextframe];
                // The reference frame is stored without copying or shifting.
                if (_referenceFrameIndex != nextframe)
                {
                    #region applycorrelator
                    if (_applyCorrelator)
                    {
                        //loop over each direction, measure correlation between next frame and reference
                        int mincv = 1000000000;
                        for (diffx = -shiftsz; diffx < shiftsz; diffx++)
                        {
                            for (diffy = -shiftsz; diffy < shiftsz; diffy++)
                            {
                                int sumdiff = 0;
                                Rectangle subRegion = new Rectangle((Xstart_kern + diffx), Ystart_kern + diffy, kernelXsize, kernelYsize);
                                int xdest;
                                int xsource;
                                int ydest;
                                int ysource;
                                for (xdest = subRegion.Left, xsource = 0; xdest < subRegion.Right; xdest += _correlationKernelStep, xsource += _correlationKernelStep)
                                {
                                    for (ydest = subRegion.Top, ysource = 0; ydest < subRegion.Bottom; ydest += _correlationKernelStep, ysource += _correlationKernelStep)
                                    {
                                        sumdiff += Math.Abs(tmpimage[xdest, ydest] - kernel[xsource, ysource]);
                                    }
                                }
                                // Strict < keeps the first of equal sums, so ties go to the most
                                // negative diffx, then diffy. Non-zero shifts are always eligible,
                                // but the zero shift only when kernspan > kernspanthresh; on a
                                // flat reference the best non-zero shift is taken even if zero
                                // would match better.
                                if (sumdiff < mincv)
                                {
                                    if (diffx != 0 || diffy != 0 || kernspan > kernspanthresh)
                                    {
                                        // Rejects trials at -shiftsz, the only edge value the
                                        // loops reach.
                                        if (Math.Abs(diffx) != shiftsz && Math.Abs(diffy) != shiftsz)
                                        {
                                            mincv = sumdiff;
                                            this.bestxshift = diffx;
                                            this.bestyshift = diffy;
                                        }
                                    }
                                }
                            }
                        }
                        // Copies source pixel (x + bestxshift, y + bestyshift) into (x, y) and
                        // smears the vacated border.
                        this._frames_FullSizeDataset_Shifted[nextframe] = ShiftFrame(_frames_FullSizeDataset[nextframe], bestxshift, bestyshift, true);
                    }
                    #endregion
                }
                else
                {
                    _frames_FullSizeDataset_Shifted[nextframe] = _frames_FullSizeDataset[nextframe];
                }
                #endregion
            }

            // Halves both dimensions, e.g. 320×240 frames become 160×120, which sets the grid for
            // merits, masks and the index map.
            _frames_ReducedSizeDataset = new ushort[_frames_FullSizeDataset_Shifted.Length][,];
            for (int i = 0; i < _frames_FullSizeDataset_Shifted.Length; i++)
            {
                ushort[,] current = _frames_FullSizeDataset_Shifted[i];
                ushort[,] frames_ReducedSizeDataset = PixelUtilities.RescaleUsingBilinearInterpolation_UInt16(current, current.GetLength(0) / 2, current.GetLength(1) / 2);
                _frames_ReducedSizeDataset[i] = frames_ReducedSizeDataset;
            }

            _frames_ReducedSizeDataset_FocusMerit = new ushort[_frames_ReducedSizeDataset.Length][,];
            _maxsharp = new ushort[_frames_ReducedSizeDataset.Length];
            ushort[,] framecand;
            ushort sign1;
            // Each frame gets a smoothed focus-merit map and its peak raw merit.
            for (int i = 0; i < _frames_FullSizeDataset_Shifted.Length; i++)
            {
                framecand = _frames_ReducedSizeDataset[i];
                _frames_ReducedSizeDataset_FocusMerit[i] = Calculate3DFocusMeritAndSmooth(framecand, 1, 1, out sign1, this._smoothHF);
                _maxsharp[i] = sign1;
            }
            // Index of the frame with the highest peak merit; strict > keeps the lowest index on
            // ties. It becomes the source for pixels no frame claims.
            maxhfindex = 0;
            maxfocusmeritvalue = _maxsharp[0];

            for (int i = 1; i < _maxsharp.Length; i++)
            {
                if (_maxsharp[i] > maxfocusmeritvalue)
                {
                    maxfocusmeritvalue = _maxsharp[i];
                    maxhfindex = i;
                }
            }

            // E.g. a best peak of 2000 with threshold 0.2 gives 400; any frame whose own peak is
            // below 400 is masked out at every pixel.
            minmeritforartifacts = maxfocusmeritvalue * this.ghostEliminationMaxSharpThreshold;

            if (maxfocusmeritvalue < _maxsharp[0])
                return 0;//return if no reference frame no artifact prevention 

            // Dimensions come from frame 1, so at least two frames are needed here.
            xsize = _frames_ReducedSizeDataset[1].GetLength(0);
            ysize = _frames_ReducedSizeDataset[1].GetLength(1);

            // Masks start at 1, so when ghost elimination is off every frame stays valid
            // everywhere.
            _validmask = PixelUtilities.InitializeArray(_frames_ReducedSizeDataset.Length, xsize, ysize, 1);

            //compute mask            
            // we will let focus merit measure show most intense ghost regions
            // and use maxhfindex image as reference.

            //compute max hf in region

            if (_applyGhostEliminationMask)
            {
                ghostregionhfmeasure_dbl = PixelUtilities.InitializeArray(xsize, ysize, 0.0);
                for (int y = 0; y < ysize; y++)
                {
                    for (int x = 0; x < xsize; x++)
                    {
                        // Interior pixels take the highest merit of any frame in a 2r × 2r window
                        // from (x - r, y - r), covering x - r to x + r - 1 for reach r. Pixels
                        // within r of an edge get 1e9, which makes the threshold unreachable and
                        // masks them out for frames 1 onwards.
                        if (y > ghostEliminationMaxReachPixels && x > ghostEliminationMaxReachPixels && y < ysize - ghostEliminationMaxReachPixels && x < xsize - ghostEliminationMaxReachPixels)
                        {
                            newValueY = (double)FindMax(_frames_ReducedSizeDataset_FocusMerit, new Rectangle(x - ghostEliminationMaxReachPixels, y - ghostEliminationMaxReachPixels, 2 * ghostEliminationMaxReachPixels, 2 * ghostEliminationMaxReachPixels));
                            ghostregionhfmeasure_dbl[x, y] = newValueY;
                        }
                        else
                        {
                            ghostregionhfmeasure_dbl[x, y] = 1000000000.0;
                        }
                        // With region threshold 0.9, a regional peak of 1000 requires a frame's
                        // merit of at least 900 here for it to stay valid.
                        ghostregionthreshold = ghostregionhfmeasure_dbl[x, y] * this.ghostEliminationMaxRegionThreshold;
                        // Starts at 1, so frame 0's mask is never changed; the selection loop also
                        // skips frame 0 because 0 means unassigned in outframecand.
                        for (int source = 1; source < _validmask.Length; source++)
                        {
                            UInt16 value = 1;
                            if (this._maxsharp[source] < minmeritforartifacts)
                                value = 0;
                            else if (_frames_ReducedSizeDataset_FocusMerit[source][x, y] < ghostregionthreshold)
                                value = 0;
                            _validmask[source][x, y] = (UInt16)value;
                        }
                    }
                }
            }
            //select output frame
            ushort[,] outframeprev = PixelUtilities.InitializeArray(xsize, ysize, (ushort)0);
            outframecand = PixelUtilities.InitializeArray(xsize, ysize, (ushort)0);
            // Per interior pixel, the valid frame with the highest merit above
            // MeritThresholdConstant wins; strict > keeps the lower index on ties. The outermost
            // rows and columns are left for the edge copy below.
            for (int source = 1; source < _validmask.Length; source++)
            {
                for (int y = 1; y < ysize - 1; y++)
                {
                    for (int x = 1; x < xsize - 1; x++)
                    {
                        if (1 == _validmask[source][x, y])
                        {
                            ushort hfvalue = (ushort)_frames_ReducedSizeDataset_FocusMerit[source][x, y];
                            if (hfvalue > MeritThresholdConstant && hfvalue > outframeprev[x, y])
                            {
                                outframeprev[x, y] = hfvalue;
                                outframecand[x, y] = (ushort)source;
                            }
                        }
                    }
                }
            }

            // Gap fill: each zero interior pixel takes the first non-zero neighbour in the order
            // left, up, down, right. Reads come from outframecand and writes go to
            // outframecand_prev, so a pass sees only the previous pass's choices; with 30 passes
            // an index can spread up to 30 pixels.
            ushort[,] outframecand_prev = (ushort[,])outframecand.Clone();
            int candcount2 = 0;
            for (int loop = 0; loop < _numFillLoops; loop++)
            {
                int candcount = 0;
                ushort tmpushort;
                for (int y = 1; y < ysize - 1; y++)
                {
                    for (int x = 1; x < xsize - 1; x++)
                    {
                        if (outframecand[x, y] == 0)
                        {
                            tmpushort = outframecand[x - 1, y];
                            if (tmpushort == 0)
                            {
                                tmpushort = outframecand[x, y - 1];
                                if (tmpushort == 0)
                                {
                                    tmpushort = outframecand[x, y + 1];
                                    if (tmpushort == 0)
                                    {
                                        tmpushort = outframecand[x + 1, y];
                                    }
                                }
                            }
                            if (tmpushort != 0)
                            {
                                outframecand_prev[x, y] = tmpushort;
                                candcount++;
                            }
                            else candcount2++;
                        }
                    }
                }
                // Publishes this pass's results as the input to the next pass.
                outframecand = (ushort[,])outframecand_prev.Clone();
                candcount2 = 0;
            }

            //fill fixed edge values
            for (int y = 1; y < ysize - 1; y++)
            {
                for (int x = 1; x < xsize - 1; x++)
                {
                    // Pixels still unassigned after filling take maxhfindex; when that is frame 0
                    // they keep 0, which then indexes frame 0.
                    if (outframecand[x, y] == 0)
                    {
                        outframecand[x, y] = (ushort)maxhfindex;
                    }
                }
            }

            // The outermost rows and columns were skipped above, so each copies its inner
            // neighbour: rows first, then columns, which makes each corner a copy of its diagonal
            // inner pixel, e.g. (0, 0) gets (1, 1).
            PixelUtilities.CopyRegion(outframecand, new Rectangle(0, 1, xsize, 1), ref outframecand, new Rectangle(0, 0, xsize, 1));
            PixelUtilities.CopyRegion(outframecand, new Rectangle(0, ysize - 2, xsize, 1), ref outframecand, new Rectangle(0, ysize - 1, xsize, 1));
            PixelUtilities.CopyRegion(outframecand, new Rectangle(1, 0, 1, ysize), ref outframecand, new Rectangle(0, 0, 1, ysize));
            PixelUtilities.CopyRegion(outframecand, new Rectangle(xsize - 2, 0, 1, ysize), ref outframecand, new Rectangle(xsize - 1, 0, 1, ysize));

            frames_ReducedSizeDataset_FocusMerit_dbl = null;
            // The index map becomes doubles so it can be averaged and interpolated.
            frames_ReducedSizeDataset_FocusMerit_dbl = PixelUtilities.ConvertToDouble(outframecand);

            // Optional smoothing replaces each index with the mean over a 2 · _avgsz square window
            // starting at (x - _avgsz, y - _avgsz); fractional results are rounded back to an
            // index after upscaling.
            if (_avgsz != 0)
            {
                for (int y = _avgsz + 1; y < ysize - _avgsz; y++)
                {
                    for (int x = _avgsz + 1; x < xsize - _avgsz; x++)
                    {
                        double newValue = PixelUtilities.Mean(outframecand, new Rectangle(x - _avgsz, y - _avgsz, 2 * _avgsz, 2 * _avgsz));
                        frames_ReducedSizeDataset_FocusMerit_dbl[x, y] = newValue;
                    }
                }
            }


            // Bilinear scaling of the index map to frame 0's full size; where regions of different
            // frames meet, the interpolated values fall between their indices.
            double[,] largeimg = PixelUtilities.RescaleUsingBilinearInterpolation_Double(
                frames_ReducedSizeDataset_FocusMerit_dbl,
                _frames_FullSizeDataset[0].GetLength(0),
                _frames_FullSizeDataset[0].GetLength(1));
            this._finalOutputFrame = new ushort[largeimg.GetLength(0), largeimg.GetLength(1)];
            for (int y = 0; y < largeimg.GetLength(1); y++)
            {
                for (int x = 0; x < largeimg.GetLength(0); x++)
                {
                    // Math.Round defaults to round-half-to-even, so 2.4 picks frame 2, 2.6 picks
                    // frame 3 and 2.5 picks frame 2.
                    indexToUse = (int)Math.Round((double)largeimg[x, y]);
                    _finalOutputFrame[x, y] = _frames_FullSizeDataset_Shifted[indexToUse][x, y];
                }
            }

            return _framesCaptured;
        }

        /// <summary>
        /// Highest value any non-null frame has in the rectangle; 0 when every frame is null or the
        /// rectangle is empty.
        /// </summary>
        private double FindMax(UInt16[][,] data, Rectangle subregion)
        {
            UInt16 maxval = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {
                if (data[i] != null)
                {
                    UInt16 newval = FindMax(data[i], subregion);
                    if (newval > maxval)
                        maxval = newval;
                }
            }
            return maxval;
        }

        /// <summary>
        /// Right and Bottom are exclusive, so a rectangle at (x - r, y - r) of size 2r covers x - r
        /// to x + r - 1.
        /// </summary>
        private UInt16 FindMax(UInt16[,] data, Rectangle subregion)
        {
            UInt16 maxval = (UInt16)0;
            for (int y = subregion.Top; y < subregion.Bottom; y++)
            {
                for (int x = subregion.Left; x < subregion.Right; x++)
                {
                    if (data[x, y] > maxval)
                        maxval = data[x, y];
                }
            }
            return maxval;
        }
        /// <summary>
        /// Builds a new array in which destination (x, y) takes source (x + xshift, y + yshift), so
        /// a positive xshift moves content left. Source positions outside the frame leave 0, which
        /// smearBorders then fills.
        /// </summary>
        UInt16[,] ShiftFrame(UInt16[,] original, int xshift, int yshift, bool smearBorders)
        {
            int xsize = original.GetLength(0);
            int ysize = original.GetLength(1);
            UInt16[,] shifted = new UInt16[xsize, ysize];

            // A shift on either axis moves the frame; a zero shift copies it unchanged.
            if (xshift != 0 || yshift != 0)
            {
                for (int yDest = 0; yDest < ysize; yDest++)
                {
                    for (int xDest = 0; xDest < xsize; xDest++)
                    {
                        int ySource = yDest + yshift;
                        int xSource = xDest + xshift;
                        if (ySource >= 0 && xSource >= 0 && ySource < ysize && xSource < xsize)
                            shifted[xDest, yDest] = original[xSource, ySource];
                    }
                }
            }
            else
            {
                for (int yDest = 0; yDest < ysize; yDest++)
                {
                    for (int xDest = 0; xDest < xsize; xDest++)
                    {
                        shifted[xDest, yDest] = original[xDest, yDest];
                    }
                }
            }
            // Smearing replaces only pixels still equal to 0; the vertical passes run first, so
            // the horizontal passes can copy already-filled values into the corners.
            if (smearBorders)
            {
                // For a negative yshift the vacated rows are 0 to |yshift| - 1. The loop walks
                // outward from row |yshift|, each zero pixel copying the row below, so the first
                // valid row repeats to the edge; e.g. for yshift -3, rows 2, 1 and 0 all end up
                // equal to row 3.
                if (yshift < 0)
                {
                    for (int y = Math.Abs(yshift); y >= 0; y--)
                    {
                        for (int x = 0; x < xsize; x++)
                            if (shifted[x, y] == 0)
                                shifted[x, y] = shifted[x, y + 1];
                    }
                }
                // For a positive yshift the last yshift rows are vacated; walking toward the
                // bottom, each zero pixel copies the row above.
                if (yshift > 0)
                {
                    for (int y = (ysize) - yshift; y < ysize; y++)
                    {
                        for (int x = 0; x < xsize; x++)
                            if (shifted[x, y] == 0)
                                shifted[x, y] = shifted[x, y - 1];
                    }
                }
                // Same outward repetition along x: columns |xshift| down to 0 copy from their
                // right-hand neighbour.
                if (xshift < 0)
                {
                    for (int x = Math.Abs(xshift); x >= 0; x--)
                    {
                        for (int y = 0; y < ysize; y++)
                            if (shifted[x, y] == 0)
                                shifted[x, y] = shifted[x + 1, y];
                    }
                }
                // For a positive xshift the last xshift columns copy from their left-hand
                // neighbour, walking outward.
                if (xshift > 0)
                {
                    for (int x = (xsize) - xshift; x < xsize; x++)
                    {
                        for (int y = 0; y < ysize; y++)
                            if (shifted[x, y] == 0)
                                shifted[x, y] = shifted[x - 1, y];
                    }
                }
            }
            return shifted;
        }
        #endregion
        #region  merit

        /// <summary>
        /// Peak, over pixels inside the border, of the squared difference between the mean of a
        /// pixel and its four direct neighbours and the pixel itself. E.g. centre 100 with
        /// neighbours 110: mean 108, difference 8, measure 64. A border of at least 1 keeps the
        /// neighbour reads inside the frame.
        /// </summary>
        UInt16 Calculate3DFocusMerit(ushort[,] frame, int borderWidth, int borderHeight)
        {
            UInt16 maxPixelValue = 0;
            int width = frame.GetLength(0);
            int height = frame.GetLength(1);
            for (int y = borderHeight; y < height - borderHeight; y++)
            {
                for (int x = borderWidth; x < width - borderWidth; x++)
                {
                    double pixelValue = (double)frame[x, y];
                    UInt16 focusMeasure = (UInt16)Math.Pow((double)((frame[x, y - 1] + frame[x - 1, y] + pixelValue + frame[x + 1, y] + frame[x, y + 1]) / 5.0 - pixelValue), 2);
                    if (focusMeasure > maxPixelValue)
                        maxPixelValue = focusMeasure;
                }
            }
            return maxPixelValue;
        }
        /// <summary>
        /// Same per-pixel measure as Calculate3DFocusMerit, but stored as a map; maxHFValue is the
        /// peak of the raw measures, taken before any smoothing. Border pixels stay 0.
        /// </summary>
        UInt16[,] Calculate3DFocusMeritAndSmooth(UInt16[,] frame, int borderWidth, int borderHeight, out ushort maxHFValue, bool smooth)
        {
            int width = frame.GetLength(0);
            int height = frame.GetLength(1);
            maxHFValue = 0;
            UInt16[,] resultframe = new UInt16[width, height];
            for (int y = borderHeight; y < height - borderHeight; y++)
            {
                for (int x = borderWidth; x < width - borderWidth; x++)
                {
                    //raw hf method
                    double pixelValue = (double)frame[x, y];
                    UInt16 focusMeasure = (UInt16)Math.Pow((double)((frame[x, y - 1] + frame[x - 1, y] + pixelValue + frame[x + 1, y] + frame[x, y + 1]) / 5.0 - pixelValue), 2);
                    resultframe[x, y] = focusMeasure;
                    if (focusMeasure > maxHFValue)
                        maxHFValue = focusMeasure;
                }
            }
            // Averages each interior pixel with its four neighbours, reading the unsmoothed map
            // and writing to a copy so results do not feed into later pixels; e.g. merits 50, 0,
            // 0, 0, 0 average to 10.
            if (smooth == true)
            {
                UInt16[,] tempResultFrame = (UInt16[,])resultframe.Clone();
                for (int y = 1; y < height - 1; y++)
                {
                    for (int x = 1; x < width - 1; x++)
                    {
                        tempResultFrame[x, y] = (UInt16)((double)(resultframe[x, y] + resultframe[x, y + 1] + resultframe[x + 1, y] +
                        resultframe[x, y - 1] + resultframe[x - 1, y]) * 1.0 / 5.0);
                    }
                }
                resultframe = tempResultFrame;
            }
            return resultframe;
        }

        #endregion


        #region  misc
        
        /// <summary>
        /// Kernel size, shift and threshold depend on superResMode; calibration ranges 0 to 2 add
        /// span, delta and merit thresholds, and any other range leaves those fields at their
        /// initial values.
        /// </summary>
        CORRELATED_IR_FRAME_AVERAGING_PARAMS_MULTISHARP GetCorrelationParameters(int calRange, bool superResMode)
        {
            CORRELATED_IR_FRAME_AVERAGING_PARAMS_MULTISHARP @params = new CORRELATED_IR_FRAME_AVERAGING_PARAMS_MULTISHARP();

            if (superResMode)
            {
                @params.framesCountSpan = 4;
                @params.kernelWidth = 180;
                @params.kernelHeight = 150;
                @params.kernelShift = 20;
                @params.kernelShiftStep = 1;
                @params.kernelShiftThreshold = 0.93F;
            }
            else
            {
                @params.framesCountSpan = 5;
                @params.kernelWidth = 100;
                @params.kernelHeight = 100;
                @params.kernelShift = 15;
                @params.kernelShiftStep = 1;
                @params.kernelShiftThreshold = 0.90F;
            }

            switch (calRange)
            {
                case 0:
                    if (superResMode)
                    {
                        @params.kernelValuesSpanThreshold = 40;
                        @params.sceneValuesSpanThreshold = 50;
                        @params.pixelValueDeltaThreshold = 35;
                        // default values
                        @params.merit1Threshold = 34;
                        @params.merit2Threshold = 55;
                    }
                    else
                    {
                        @params.kernelValuesSpanThreshold = 75;
                        @params.sceneValuesSpanThreshold = 45;
                        @params.pixelValueDeltaThreshold = 40;
                        // default values
                        @params.merit1Threshold = 12;
                        @params.merit2Threshold = 47;
                    }
                    break;
                case 1:
                    if (superResMode)
                    {
                        @params.kernelValuesSpanThreshold = 75;
                        @params.sceneValuesSpanThreshold = 80;
                        @params.pixelValueDeltaThreshold = 60;
                        // default values
                        @params.merit1Threshold = 34;
                        @params.merit2Threshold = 55;
                    }
                    else
                    {
                        @params.kernelValuesSpanThreshold = 150;
                        @params.sceneValuesSpanThreshold = 75;
                        @params.pixelValueDeltaThreshold = 60;
                        // default values
                        @params.merit1Threshold = 12;
                        @params.merit2Threshold = 47;
                    }
                    break;
                case 2:
                    if (superResMode)
                    {
                        @params.kernelValuesSpanThreshold = 100;
                        @params.sceneValuesSpanThreshold = 115;
                        @params.pixelValueDeltaThreshold = 90;
                        // default values
                        @params.merit1Threshold = 34;
                        @params.merit2Threshold = 55;
                    }
                    else
                    {
                        @params.kernelValuesSpanThreshold = 180;
                        @params.sceneValuesSpanThreshold = 75;
                        @params.pixelValueDeltaThreshold = 95;
                        // default values
                        @params.merit1Threshold = 12;
                        @params.merit2Threshold = 47;
                    }
                    break;
                default:
                    break;
            }

            return @params;
        }

        /// <summary>
        /// Maps processing speed to a sampling stride: slow 1, medium 2, fast 3; unspecified falls
        /// back to 1.
        /// </summary>
        int KernelStep
        {
            get
            {
                int kernelStep = 1;
                switch (this._processingSpeed)
                {
                    case ProcessingSpeed.slow:
                        kernelStep = 1;
                        break;
                    case ProcessingSpeed.medium:
                        kernelStep = 2;
                        break;
                    case ProcessingSpeed.fast:
                        kernelStep = 3;
                        break;
                }
                return kernelStep;
            }
        }

        #endregion
        #region common
        /// <summary>
        /// True only for MultiSharp_SameResolution; Init and CanHandle use it to gate processing.
        /// </summary>
        private static bool IsCorrelationAlgorithmId(ProcessingAlgorithm id)
        {
            return ProcessingAlgorithm.MultiSharp_SameResolution == id;
        }
        bool isCorrelatedIRFrameAveragingAlg()
        {
            return IsCorrelationAlgorithmId(this._selectedProcessingAlg);
        }
        /// <summary>
        /// False only for SuperRes_SuperResolution, the one algorithm whose output dimensions are
        /// doubled.
        /// </summary>
        bool isIRFrameDataProcessedAtNativeResolution()
        {
            return !(ProcessingAlgorithm.SuperRes_SuperResolution == this._selectedProcessingAlg);
        }

        /// <summary>
        /// Header size in bytes equals one row of 16-bit pixels, e.g. 640 bytes for a width of 320.
        /// </summary>
        private static int getNativeIRFrameHeaderWidth(THERMAL_IMAGE_INFO_DATA_VGPB imageInfo)
        {
            // Assume full 14-bit data with no scaling on the "primary" thermal image.

            return (int)imageInfo.irDataWidth * sizeof(UInt16); // Horizontal row of 16-bit primary thermal image pixels (no scaling)
        }

        private int getNativeIRFrameHeaderWidth()
        {
            return getNativeIRFrameHeaderWidth(DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary));
        }

        private static int getNativeIRFrameWidth(THERMAL_IMAGE_INFO_DATA_VGPB imageInfo)
        {
            // Assume full 14-bit data with no scaling on the "primary" thermal image.

            return (int)imageInfo.irDataWidth; // 16-bit primary thermal image pixel width (no scaling)
        }

        private int getNativeIRFrameWidth()
        {
            return getNativeIRFrameWidth(DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary));
        }

        private static int getNativeIRFrameHeight(bool frameDataIncludesHeader, THERMAL_IMAGE_INFO_DATA_VGPB imageInfo)
        {
            // Assume full 14-bit data with no scaling on the "primary" thermal image.

            if (frameDataIncludesHeader)
            {
                return (int)imageInfo.irDataHeight - 1; // Primary thermal image height excluding FPA1 header line (no scaling)
            }

            return (int)imageInfo.irDataHeight; // Primary thermal image height (no scaling)
        }

        private int getNativeIRFrameHeight(bool frameDataIncludesHeader)
        {
            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary);

            return getNativeIRFrameHeight(frameDataIncludesHeader, imageInfo);
        }

        private int getNativeIRFrameDataArea(bool frameDataIncludesHeader)
        {
            // Assume full 14-bit data with no scaling on the "primary" thermal image.

            return this.getNativeIRFrameWidth() * this.getNativeIRFrameHeight(frameDataIncludesHeader); // Primary thermal image area (no scaling)
        }

        /// <summary>
        /// Area in pixels. The header width in bytes is twice the pixel width, so the first branch
        /// applies whenever the width is positive: width 320 gives 640 / 320 = 2, and the result is
        /// 320 × (height - 2).
        /// </summary>
        private int getNativeIRFrameArea(bool frameDataIncludesHeader)
        {
            // Assume full 14-bit data with no scaling on the "primary" thermal image.

            int headerWidth = this.getNativeIRFrameHeaderWidth();

            if (headerWidth > 0)
            {
                // FPA1 lines are tagged on, hence full line width multiple number of tagged lines added

                int lineWidth = this.getNativeIRFrameWidth();

                if (headerWidth > lineWidth)
                {
                    return lineWidth * (this.getNativeIRFrameHeight(frameDataIncludesHeader) - headerWidth / lineWidth);
                }

                return lineWidth * (this.getNativeIRFrameHeight(frameDataIncludesHeader) + lineWidth / headerWidth);
            }

            return getNativeIRFrameDataArea(frameDataIncludesHeader); // Zero or negative value indicates no tagged lines (no scaling)
        }

        /// <summary>
        /// Output width for the two SuperRes algorithms; any other algorithm yields 0.
        /// </summary>
        private int getAlgIRFrameWidth()
        {
            int width = 0; // Alg.

            switch (this._selectedProcessingAlg)
            {
                case ProcessingAlgorithm.SuperRes_SameResolution:
                    // Assume full 14-bit data with no scaling on the "primary" thermal image.

                    width = this.getNativeIRFrameWidth(); // Primary thermal image pixel width (no scaling)
                    break;

                case ProcessingAlgorithm.SuperRes_SuperResolution:
                    // Assume full 14-bit data with no scaling on the "primary" thermal image.

                    width = this.getNativeIRFrameWidth() * 2; // Primary thermal image pixel width (x2 scaling)
                    break;
            }

            return width;
        }

        /// <summary>
        /// Output height for the two SuperRes algorithms; any other algorithm yields 0.
        /// </summary>
        private int getAlgIRFrameHeight(bool frameDataIncludesHeader)
        {
            int height = 0; // Alg.

            switch (this._selectedProcessingAlg)
            {
                case ProcessingAlgorithm.SuperRes_SameResolution:
                    // Assume full 14-bit data with no scaling on the "primary" thermal image.

                    height = this.getNativeIRFrameHeight(frameDataIncludesHeader); // Primary thermal image height (no scaling)
                    break;

                case ProcessingAlgorithm.SuperRes_SuperResolution:
                    // Assume full 14-bit data with no scaling on the "primary" thermal image.

                    height = this.getNativeIRFrameHeight(frameDataIncludesHeader) * 2; // Primary thermal image height (x2 scaling)
                    break;
            }

            return height;
        }
        #endregion
        #endregion

        #region Multiframe7_cinder public methods & accessors

        /// <summary>
        /// True only when the first dataset's IRFrames.data payload holds more than five whole
        /// frames of width × height 16-bit pixels. E.g. 320×240 frames take 153600 bytes each, so
        /// at least 921600 bytes are needed; integer division ignores leftover bytes.
        /// </summary>
        public static bool CanHandle(Dictionary<string, object> sourceDictionary)
        {
            bool canHandle = false;
            Dictionary<string, object> dataset = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, sourceDictionary);
            if (dataset != null)
            {
                object framesPayload = null;
                dataset.TryGetValue("IRFrames.data", out framesPayload);
                if (framesPayload != null)
                {
                    byte[] data = (byte[])framesPayload;
                    if (data != null)
                    {
                        THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(-1, sourceDictionary);
                        int irFrameDataSizeBytes = imageInfo.irDataWidth * imageInfo.irDataHeight * sizeof(UInt16);
                        if (data.Length / irFrameDataSizeBytes > 5)
                        {
                            canHandle = true;
                        }
                    }
                }
            }
            return canHandle;
        }

        /// <summary>
        /// Returns 0 when the parameters are usable, or Int32.MinValue on the first failed rule. It
        /// also edits the passed object, zeroing the visible-frame fields when visible frames are
        /// absent.
        /// </summary>
        public int CanHandle(MULTIPLE_FRAMES_PROCESSING_PARAMS_MULTISHARP processingParams)
        {
            int result;

            if (processingParams == null)
            {
                return Int32.MinValue;
            }

            // Only MultiSharp_SameResolution passes this gate, so the later branches run with it
            // set to true.
            bool isSuperResProcessingAlg = IsCorrelationAlgorithmId(this._selectedProcessingAlg);

            if (!isSuperResProcessingAlg)
            {
                return Int32.MinValue;
            }

            // & 0x03 keeps the low two bits, which are zero only for multiples of four; e.g. 322
            // gives 2 and is rejected.
            if (processingParams.irFrameWidth <= 0 || processingParams.irFrameHeight <= 0 || ((processingParams.irFrameWidth & 0x03) != 0) || ((processingParams.irFrameHeight & 0x03) != 0))
            {
                return Int32.MinValue; // dimension of frame must be a multiple of four
            }

            if (processingParams.irFrameHeaderWidth < 0)
            {
                return Int32.MinValue; // FPA1 header width (in bytes) must be non-negative
            }

            // A header wider than a row must be a whole number of rows (e.g. 640 for width 320); a
            // narrower one must divide the row width; an equal one passes.
            if (processingParams.irFrameHeaderWidth > 0)
            {
                if (processingParams.irFrameHeaderWidth > processingParams.irFrameWidth)
                {
                    if ((processingParams.irFrameHeaderWidth % processingParams.irFrameWidth) != 0)
                    {
                        return Int32.MinValue; // FPA1 header should comprise of one or more full lines of pixels
                    }
                }
                else if (processingParams.irFrameWidth > processingParams.irFrameHeaderWidth)
                {
                    if ((processingParams.irFrameWidth % processingParams.irFrameHeaderWidth) != 0)
                    {
                        return Int32.MinValue; // FPA1 header should comprise of one or more full lines of pixels
                    }
                }
            }

            // Both visible dimensions must be positive for visible frames to count; otherwise
            // every visible field is reset to 0.
            if ((processingParams.vlFrameWidth > 0) && (processingParams.vlFrameHeight > 0)) // visible
            {
                if (((processingParams.vlFrameWidth & 0x03) != 0) || ((processingParams.vlFrameHeight & 0x03) != 0))
                {
                    return Int32.MinValue; // dimension of frame must be a multiple of four
                }
            }
            else // 'sentinel' zero sizes indicate input visible frames are absent
            {
                // sanitize unused fields
                processingParams.vlFrameWidth = processingParams.vlFrameHeight = 0;
                processingParams.vlReferenceFrameVirtAddr = 0;
                processingParams.vlReferenceFramePhysAddr = 0;
            }

            if (isSuperResProcessingAlg)
            {
                // do correlated IR frame averaging algorithm

                if ((ProcessingAlgorithm.SuperRes_SuperResolution == this._selectedProcessingAlg)
                    && !processingParams.keepProcessedFramesConsecutive)
                {
                    processingParams.keepProcessedFramesConsecutive = true;
                }
            }
            else
            {
                return Int32.MinValue; // May be unreachable since handled as a default super resolution algorithm
            }

            result = 0;

            return result;
        }

        /// <summary>
        /// Loads the burst and picks the reference frame only for MultiSharp_SameResolution; for
        /// any other algorithm nothing is loaded and 0 is still returned.
        /// </summary>
        public override int Init()
        {
            if (IsCorrelationAlgorithmId(this._selectedProcessingAlg))
            {
                bool rawSourceProcessedAtNativeResolution = this.isIRFrameDataProcessedAtNativeResolution();

                LoadRawIRFrames();                
                
                #region manual centering of reference frame
                int maxHFIndex = 0;
                int maxHFValue = 0;
                int border = 40;
                // Analysis rectangle with a 40-pixel margin, e.g. (40, 40, 240, 160) for a 320×240
                // frame.
                Rectangle area = new Rectangle(border, border, _frameIRDataWidth - 2*border, _frameIRDataHeight - 2*border);
                // Strict > keeps the earliest frame on ties; if every measure is 0, frame 0 stays
                // the reference.
                for (int i = 0; i < _frames_FullSizeDataset.Length; i++)
                {
                    int hfValue = ComputeHighFrequencyMeasure(_frames_FullSizeDataset[i], area);
                    if (hfValue > maxHFValue)
                    {
                        maxHFIndex = i;
                        maxHFValue = hfValue;
                    }
                }
                _referenceFrameIndex = maxHFIndex;
                // The reference is the same array as its dataset entry, not a copy.
                _referenceFrame = _frames_FullSizeDataset[_referenceFrameIndex];
                #endregion
            }

            return 0;
        }

        /// <summary>
        /// Unpacks IRFrames.data into per-frame header bytes, raw pixel arrays and [x, y] views,
        /// and sets _frameIRDataWidth and _frameIRDataHeight.
        /// </summary>
        void LoadRawIRFrames()
        {
            Dictionary<string, object> dataset = DictionaryBufferHelpers.GetDatasetForSingleFrame(-1, _sourceDictionary);
            if (dataset != null)
            {
                object framesPayload = null;
                if (dataset.TryGetValue("IRFrames.data", out framesPayload))
                {
                    byte[] data = framesPayload as byte[];

                    THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(-1, this._sourceDictionary);

                    int irFrameDataSizeBytes = imageInfo.irDataWidth * imageInfo.irDataHeight * sizeof(UInt16); // Primary thermal image size in bytes (no scaling)
                    int irFrameCount = data.Length / irFrameDataSizeBytes;

                    // Bytes beyond whole frames mean each frame carries a header one row wide, and
                    // its pixels then take one row fewer. E.g. 320×240: a 640-byte header plus 320
                    // × 239 × 2 = 152960 pixel bytes, 153600 bytes per frame as before.
                    Boolean frameDataIncludesHeader = (data.Length - (irFrameCount * irFrameDataSizeBytes)) > 0;

                    _frameIRDataWidth = getNativeIRFrameWidth(imageInfo);
                    _frameIRDataHeight = getNativeIRFrameHeight(frameDataIncludesHeader, imageInfo);

                    int irFrameHeaderSizeBytes = getNativeIRFrameHeaderWidth(imageInfo);
                    int irFrameWidth = imageInfo.irDataWidth;
                    int irFrameHeight = imageInfo.irDataHeight;
                    if (!frameDataIncludesHeader)
                    {
                        irFrameHeaderSizeBytes = 0;
                    }
                    int irFrameHdrHeight = irFrameHeaderSizeBytes /(sizeof(UInt16)) /irFrameWidth;

                    _originalFramesHeaders = new byte[irFrameCount][];
                    _originalFrames = new UInt16[irFrameCount][];
                    _frames_FullSizeDataset = new UInt16[irFrameCount][,];

                    EndianBinaryReader reader = new EndianBinaryReader(data);

                    reader.LittleEndian = true;

                    // This is width × height in pixels, so dividing it by the width below gives
                    // the row count passed to Unflatten.
                    int irFrameDataAreaBytes = getNativeIRFrameDataArea(frameDataIncludesHeader);

                    StringBuilder sbFrames = new StringBuilder();
                    sbFrames.AppendLine("Frame,msFrameCounter");
                    // Frames are read in order as header then pixels; a header-less payload reads
                    // zero header bytes and logs NA for the counter.
                    for (int i = 0; i < irFrameCount; i++)
                    {
                        _originalFramesHeaders[i] = reader.ReadBytes(irFrameHeaderSizeBytes);
                        _originalFrames[i] = reader.ReadUInt16Array(irFrameDataAreaBytes);
                        _frames_FullSizeDataset[i] = PixelUtilities.Unflatten(_originalFrames[i], imageInfo.irDataWidth, irFrameDataAreaBytes/imageInfo.irDataWidth);
                        // 125 dword header followed by the frame counter dword
                        if (_originalFramesHeaders[i] == null || _originalFramesHeaders[i].Length == 0)
                        {
                            sbFrames.AppendLine(i.ToString() + ",NA");
                        }
                        else
                        {
                            EndianBinaryReader br = new EndianBinaryReader(_originalFramesHeaders[i]);
                            br.LittleEndian = true;
                            UInt32 frameCounter;
                            Int32[] hdr = br.ReadInt32Array(125);
                            frameCounter = br.ReadUInt32();
                            sbFrames.AppendLine(i.ToString() + "," + frameCounter.ToString());
                        }
                    }
                    try
                    {
                        // The frame list is written to a fixed path for diagnostics, and any
                        // failure is swallowed so capture still proceeds.
                        // Only where that folder exists (elsewhere the name would be a file in the
                        // working folder).
                        if (Directory.Exists(@"c:\temp"))
                        {
                            File.Delete(@"c:\temp\frameList.csv");
                            File.WriteAllText(@"c:\temp\frameList.csv", sbFrames.ToString());
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Sums, over the rectangle minus its last row and column, the squared gap between the
        /// integer mean of a pixel and its four neighbours and the pixel itself. Division
        /// truncates: centre 100 with neighbours 110, 110, 110, 111 gives 541 / 5 = 108, d = 8,
        /// adding 64. The rectangle must start at least one pixel from the left and top edges.
        /// </summary>
        int ComputeHighFrequencyMeasure(UInt16[,] frameData, Rectangle regionToAnalyze)
        {
            int sharpness = 0;
            int borderWidth = regionToAnalyze.Left;
            int borderHeight = regionToAnalyze.Top;
            int width = regionToAnalyze.Right;
            int height = regionToAnalyze.Bottom;
            for (int yDest = borderHeight; yDest < height - 1; yDest++)
            {
                for (int xDest = borderWidth; xDest < width - 1; xDest++)
                {
                    int average = ((frameData[xDest, yDest] + frameData[xDest - 1, yDest] + frameData[xDest, yDest - 1] + frameData[xDest + 1, yDest] + frameData[xDest, yDest + 1]) / 5);
                    int mporig = frameData[xDest, yDest];
                    int d = average - mporig;
                    sharpness += d * d;
                }
            }
            return sharpness;
        }

        #endregion
        #region Multiframe7_cinder RUN

        /// <summary>
        /// Streamed-camera variant of Run_Gemini. It skips the top-row overwrite, uses a smaller
        /// search radius, never takes the zero shift, uses a fixed 160×120 grid for 640-wide
        /// frames, marks unassigned pixels with UInt16.MaxValue so frame 0 can be chosen, and
        /// median-smooths the index map.
        /// </summary>
        public int Run_StreamedImageData()
        {
            if (_frames_FullSizeDataset.Length == 0)
                return 0;
            int maxhfindex = 0;
            double maxfocusmeritvalue = 0;
            double minmeritforartifacts;
            double ghostregionthreshold;
            int xsize, ysize;
            double[,] ghostregionhfmeasure_dbl;
            double[,] frames_ReducedSizeDataset_FocusMerit_dbl;
            int diffx;
            int diffy;
            double newValueY;
            int indexToUse;
            ushort[,] outframecand;


            if (_applyCorrelator)
            {
                // Radius 15 gives accepted shifts within ±14 and 30 × 30 = 900 trials per frame.
                shiftsz = 15;
                kernspanthresh = 100;
                Xstart_kern = 41;
                Ystart_kern = 41;
                Ystop_kern = this._frameIRDataHeight - 40;
                Xstop_kern = (this._frameIRDataWidth - 40);

                kernelXsize = Xstop_kern - Xstart_kern + 1;
                kernelYsize = Ystop_kern - Ystart_kern + 1;
                kernel = PixelUtilities.SelectRegion(_referenceFrame, new Rectangle(Xstart_kern, Ystart_kern, kernelXsize, kernelYsize));

                UInt16[] kernel1D = PixelUtilities.Flatten(kernel);
                System.Array.Sort(kernel1D);
                kernspan = kernel1D[(kernel1D.Length - _numberAtEachEndToExclude)] - kernel1D[_numberAtEachEndToExclude];


            }
            // Sets _avgsz to 3 on the shared field, where it stays for later runs on this
            // instance.
            if (_applyGhostEliminationMask)
            {
                _correlationKernelStep = 1;
                this.ghostEliminationMaxSharpThreshold = .1f;
                this.ghostEliminationMaxRegionThreshold = .20f;
                this.kernspanthresh = 100;
                this.MeritThresholdConstant = 3;
                this.ghostEliminationMaxReachPixels = 6;
                this._avgsz = 3;
                this._numFillLoops = 1;
            }
            _framesCaptured = _frames_FullSizeDataset.Length;

            _frames_FullSizeDataset_Shifted = new ushort[_frames_FullSizeDataset.Length][,];
            _frames_FullSizeDataset_Shifted[0] = (ushort[,])_frames_FullSizeDataset[0].Clone();
            for (int nextframe = 0; nextframe < _frames_FullSizeDataset.Length; nextframe++)
            {
                #region selectbestshift
                bestxshift = 0;
                bestyshift = 0;
                ushort[,] tmpimage = _frames_FullSizeDataset[nextframe];
                if (_referenceFrameIndex != nextframe)
                {
                    #region applycorrelator
                    if (_applyCorrelator)
                    {
                        //loop over each direction, measure correlation between next frame and reference
                        int mincv = Int32.MaxValue - 1;
                        for (diffx = -shiftsz; diffx < shiftsz; diffx++)
                        {
                            for (diffy = -shiftsz; diffy < shiftsz; diffy++)
                            {
                                int sumdiff = 0;
                                Rectangle subRegion = new Rectangle((Xstart_kern + diffx), Ystart_kern + diffy, kernelXsize, kernelYsize);
                                int xdest;
                                int xsource;
                                int ydest;
                                int ysource;
                                for (xdest = subRegion.Left, xsource = 0; xdest < subRegion.Right; xdest += _correlationKernelStep, xsource += _correlationKernelStep)
                                {
                                    for (ydest = subRegion.Top, ysource = 0; ydest < subRegion.Bottom; ydest += _correlationKernelStep, ysource += _correlationKernelStep)
                                    {
                                        sumdiff += Math.Abs(tmpimage[xdest, ydest] - kernel[xsource, ysource]);
                                    }
                                }
                                if (sumdiff < mincv)
                                {
                                    // Unlike the Gemini path, this test never accepts the zero
                                    // shift, and accepts no shift unless kernspan exceeds
                                    // kernspanthresh.
                                    if ((diffx != 0 || diffy != 0) && kernspan > kernspanthresh)
                                    {
                                        if (Math.Abs(diffx) != shiftsz && Math.Abs(diffy) != shiftsz)
                                        {
                                            mincv = sumdiff;
                                            this.bestxshift = diffx;
                                            this.bestyshift = diffy;
                                        }
                                    }
                                }
                            }
                        }
                        // As in Run_Gemini, a frame with no accepted trial still goes through
                        // ShiftFrame with a zero shift.
                        this._frames_FullSizeDataset_Shifted[nextframe] = ShiftFrame(_frames_FullSizeDataset[nextframe], bestxshift, bestyshift, true);

                    }
                    #endregion
                }
                else
                {
                    _frames_FullSizeDataset_Shifted[nextframe] = _frames_FullSizeDataset[nextframe];
                }
                #endregion
            }

            _frames_ReducedSizeDataset = new ushort[_frames_FullSizeDataset_Shifted.Length][,];
            int xfullsz = _frames_FullSizeDataset_Shifted[0].GetLength(0);
            int yfullsz = _frames_FullSizeDataset_Shifted[0].GetLength(1);
            // Other widths halve both axes, e.g. 320×240 becomes 160×120.
            int reducedxsz = xfullsz / 2;
            int reducedysz = yfullsz / 2;

            // Streamed IR data 640 pixels wide is reduced to 160 x 120.
            if (320 == reducedxsz)
            {
                reducedysz = 120;
                reducedxsz = 160;
            }

            for (int i = 0; i < _frames_FullSizeDataset_Shifted.Length; i++)
            {
                ushort[,] frames_ReducedSizeDataset = PixelUtilities.RescaleUsingBilinearInterpolation_UInt16(_frames_FullSizeDataset_Shifted[i], reducedxsz, reducedysz);
                _frames_ReducedSizeDataset[i] = frames_ReducedSizeDataset;
            }

            _frames_ReducedSizeDataset_FocusMerit = new ushort[_frames_ReducedSizeDataset.Length][,];
            _maxsharp = new ushort[_frames_ReducedSizeDataset.Length];
            ushort[,] framecand;
            ushort sign1;
            for (int i = 0; i < _frames_FullSizeDataset_Shifted.Length; i++)
            {
                framecand = _frames_ReducedSizeDataset[i];
                _frames_ReducedSizeDataset_FocusMerit[i] = Calculate3DFocusMeritAndSmooth(framecand, 1, 1, out sign1, this._smoothHF);
                _maxsharp[i] = sign1;
            }

            maxhfindex = 0;
            maxfocusmeritvalue = _maxsharp[0];

            for (int i = 1; i < _maxsharp.Length; i++)
            {
                if (_maxsharp[i] > maxfocusmeritvalue)
                {
                    maxfocusmeritvalue = _maxsharp[i];
                    maxhfindex = i;
                }
            }


            minmeritforartifacts = maxfocusmeritvalue * this.ghostEliminationMaxSharpThreshold;

            if (maxfocusmeritvalue < _maxsharp[0])
                return 0;//return if no reference frame no artifact prevention 

            xsize = _frames_ReducedSizeDataset[1].GetLength(0);
            ysize = _frames_ReducedSizeDataset[1].GetLength(1);

            // Masks start at 0 here, so with ghost elimination off no frame is valid, nothing is
            // selected, and every pixel falls back to maxhfindex.
            _validmask = PixelUtilities.InitializeArray(_frames_ReducedSizeDataset.Length, xsize, ysize, 0);

            //compute mask            
            // we will let focus merit measure show most intense ghost regions
            // and use maxhfindex image as reference.

            //compute max hf in region

            if (_applyGhostEliminationMask)
            {
                ghostregionhfmeasure_dbl = PixelUtilities.InitializeArray(xsize, ysize, 0.0);
                for (int y = 0; y < ysize; y++)
                {
                    for (int x = 0; x < xsize; x++)
                    {
                        if (y > ghostEliminationMaxReachPixels && x > ghostEliminationMaxReachPixels && y < ysize - ghostEliminationMaxReachPixels && x < xsize - ghostEliminationMaxReachPixels)
                        {
                            newValueY = (double)FindMax(_frames_ReducedSizeDataset_FocusMerit, new Rectangle(x - ghostEliminationMaxReachPixels, y - ghostEliminationMaxReachPixels, 2 * ghostEliminationMaxReachPixels, 2 * ghostEliminationMaxReachPixels));
                            ghostregionhfmeasure_dbl[x, y] = newValueY;
                        }
                        else
                        {
                            ghostregionhfmeasure_dbl[x, y] = 1000000000.0;
                        }
                        ghostregionthreshold = ghostregionhfmeasure_dbl[x, y] * this.ghostEliminationMaxRegionThreshold;

                        // Includes frame 0, since 0 is a real index in this path.
                        for (int source = 0; source < _validmask.Length; source++)
                        {
                            UInt16 value = 1;
                            if (this._maxsharp[source] < minmeritforartifacts)
                                value = 0;
                            else if (_frames_ReducedSizeDataset_FocusMerit[source][x, y] < ghostregionthreshold)
                                value = 0;
                            _validmask[source][x, y] = (UInt16)value;
                        }
                    }
                }
            }

            ushort[,] outframeprev = PixelUtilities.InitializeArray(xsize, ysize, (ushort)0);
            // UInt16.MaxValue marks unassigned pixels, so no real frame index collides with it.
            outframecand = PixelUtilities.InitializeArray(xsize, ysize, UInt16.MaxValue);
            for (int source = 0; source < _validmask.Length; source++)
            {
                for (int y = 1; y < ysize - 1; y++)
                {
                    for (int x = 1; x < xsize - 1; x++)
                    {
                        if (1 == _validmask[source][x, y])
                        {
                            ushort hfvalue = (ushort)_frames_ReducedSizeDataset_FocusMerit[source][x, y];
                            if (hfvalue > MeritThresholdConstant && hfvalue > outframeprev[x, y])
                            {
                                outframeprev[x, y] = hfvalue;
                                outframecand[x, y] = (ushort)source;
                            }
                        }
                    }
                }
            }

            ushort[,] outframecand_prev = (ushort[,])outframecand.Clone();

            // Each interior pixel keeps its own index if assigned, otherwise takes the first
            // assigned neighbour in the order left, up, down, right; indxcount never exceeds 1, so
            // the division returns that index unchanged. With a single pass, gaps close by one
            // pixel only.
            for (int loop = 0; loop < _numFillLoops; loop++)
            {
                int candcount = 0;
                ushort tmpushort;
                int candcount2=0;
                for (int y = 1; y < ysize - 1; y++)
                {
                    for (int x = 1; x < xsize - 1; x++)
                    {
                        int indxcount = 0;
                        tmpushort = 0;
                        ushort neighbour = outframecand[x, y];
                        if (UInt16.MaxValue != neighbour)
                        {
                            tmpushort = neighbour;
                            indxcount++;
                        }
                        else
                        {
                            neighbour = outframecand[x - 1, y];
                            if (UInt16.MaxValue != neighbour)
                            {
                                tmpushort += neighbour;
                                indxcount++;
                            }
                            else
                            {
                                neighbour = outframecand[x, y - 1];
                                if (UInt16.MaxValue != neighbour)
                                {
                                    tmpushort += neighbour;
                                    indxcount++;
                                }
                                else
                                {
                                    neighbour = outframecand[x, y + 1];
                                    if (UInt16.MaxValue != neighbour)
                                    {
                                        tmpushort += neighbour;
                                        indxcount++;
                                    }
                                    else
                                    {
                                        neighbour = outframecand[x + 1, y];
                                        if (UInt16.MaxValue != neighbour)
                                        {
                                            tmpushort += neighbour;
                                            indxcount++;
                                        }
                                    }
                                }
                            }
                        }
                        if (indxcount!=0)
                        {
                            outframecand_prev[x, y] =(ushort)(tmpushort/indxcount);
                            candcount++;
                        }
                        else
                            candcount2++;
                    }
                }
                outframecand = (ushort[,])outframecand_prev.Clone();
                candcount2 = 0;
            }

            //fill remaining values with reference value
            for (int y = 1; y < ysize - 1; y++)
            {
                for (int x = 1; x < xsize - 1; x++)
                {
                    // Pixels still marked after filling take maxhfindex.
                    if (UInt16.MaxValue == outframecand[x, y])
                    {
                        outframecand[x, y] = (ushort)maxhfindex;
                    }
                }
            }

            PixelUtilities.CopyRegion(outframecand, new Rectangle(0, 1, xsize, 1), ref outframecand, new Rectangle(0, 0, xsize, 1));
            PixelUtilities.CopyRegion(outframecand, new Rectangle(0, ysize - 2, xsize, 1), ref outframecand, new Rectangle(0, ysize - 1, xsize, 1));
            PixelUtilities.CopyRegion(outframecand, new Rectangle(1, 0, 1, ysize), ref outframecand, new Rectangle(0, 0, 1, ysize));
            PixelUtilities.CopyRegion(outframecand, new Rectangle(xsize - 2, 0, 1, ysize), ref outframecand, new Rectangle(xsize - 1, 0, 1, ysize));

            frames_ReducedSizeDataset_FocusMerit_dbl = null;
            frames_ReducedSizeDataset_FocusMerit_dbl = PixelUtilities.ConvertToDouble(outframecand);

            if (_avgsz != 0)
            {
                for (int y = _avgsz + 1; y < ysize - _avgsz; y++)
                {
                    for (int x = _avgsz + 1; x < xsize - _avgsz; x++)
                    {
                        // Median over a 2 · _avgsz square window, 6×6 from x - 3 to x + 2 with
                        // _avgsz 3.
                        double newValue = PixelUtilities.Median(outframecand, new Rectangle(x - _avgsz, y - _avgsz, 2 * _avgsz, 2 * _avgsz));
                        frames_ReducedSizeDataset_FocusMerit_dbl[x, y] = newValue;
                    }
                }
            }


            double[,] largeimg = PixelUtilities.RescaleUsingBilinearInterpolation_Double(
                frames_ReducedSizeDataset_FocusMerit_dbl,
                _frames_FullSizeDataset[0].GetLength(0),
                _frames_FullSizeDataset[0].GetLength(1));
            this._finalOutputFrame = new ushort[largeimg.GetLength(0), largeimg.GetLength(1)];
            for (int y = 0; y < largeimg.GetLength(1); y++)
            {
                for (int x = 0; x < largeimg.GetLength(0); x++)
                {
                    // Same round-half-to-even lookup as Run_Gemini, reading from the aligned
                    // full-size frames.
                    indexToUse = (int)Math.Round((double)largeimg[x, y]);
                    _finalOutputFrame[x, y] = _frames_FullSizeDataset_Shifted[indexToUse][x, y];
                }
            }

            return _framesCaptured;
        }

        #endregion

    }
}
