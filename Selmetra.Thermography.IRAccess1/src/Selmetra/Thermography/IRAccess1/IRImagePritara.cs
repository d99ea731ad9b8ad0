/*
 * Two sealed adapters over IS2 data reached through _loader. IRImagePritara reads calibrated
 * marker data when it is built. If the persisted set is absent, it creates a new data segment,
 * re-reads the set and seeds it with the sensor's emissivity and background temperature. It then
 * builds center, hottest and coldest markers. IRMovieObjectRomulus builds FlexCam markers, and
 * CleanupIS2 rewrites the still-image visible and temperature segments from one movie frame while
 * flagging the movie segments as memory-only. Both classes write thumbnails only when persisting
 * to disk, by rendering a fused bitmap, fitting it to the thumbnail size and passing the locked
 * pixel buffer to the thumbnail data.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess1
{
    /// <summary>
    /// Describes the behavior of an IS2 image created by Pritara.
    /// </summary>
    internal sealed class IRImagePritara : IRImgISI
    {
        internal IRImagePritara(IRAccess.IRFile_Base irFile, IRImage.IRImageBase imageObj, IRBitmapGenerationSettings bmpGenerationSettings, bool irCameraBehaviorMode)
            : base(irFile, imageObj, bmpGenerationSettings, irCameraBehaviorMode)
        {
            // A throwing constructor returns no object for the caller to dispose, so the catch
            // below disposes the partly built image itself.
            try
            {
                // The false and true calls are kept apart: the false result feeds only the center
                // marker, while the true result is the one checked for null and regenerated.
                IRData.IIRMarkerSetup ir0maker = IRData.IIRDataServices.GetTIDeviceSideCalibratedMarkerData(this._loader, false);
                IRData.IIRMarkerSetup irmarker = IRData.IIRDataServices.GetTIDeviceSideCalibratedMarkerData(this._loader, true);

                // old images may not have any marker defaults
                // those we want to calculate and store marker defaults
                // newer images are included in this new condition block
                if (null == irmarker)
                {
                    // A direct cast, so sensor data of another type throws InvalidCastException,
                    // which the outer catch turns into Dispose plus rethrow.
                    IRData.IIRSensorData2 sdata2 = (IRData.IIRSensorData2)(IRData.IIRDataServices.GetIRSensorData(this._loader));
                    int hint_size = 0;
                    // hint_size is passed by reference and starts at 0; creating the segment is
                    // what makes the following re-read return a marker set.
                    this._loader.CreateDataSegment(IS2.SegmentType.ST_THERMA_DATA_2, ref hint_size);

                    // Re-read so we get the new settings
                    irmarker = IRData.IIRDataServices.GetTIDeviceSideCalibratedMarkerData(this._loader, true);

                    // Set emissivity and reflected temp for calibrated marker set
                    IRData.ICalibratedMeasurementPointBackup cmarker = irmarker as IRData.ICalibratedMeasurementPointBackup;
                    if (null != cmarker)
                    {
                        cmarker.InitializeNew(this._loader, sdata2.GetEmissivity(), sdata2.GetBgTempC());
                    }
                }
                // The center point uses ir0maker, which is not re-read after a segment is created
                // above.
                this._centerPoint = new IRMarkerImpl(this, IRAccess.IR_MARKER_TYPE.STD_CENTER_POINT, ir0maker);
                // The image info read here later decides whether the hottest and coldest markers
                // are shown.
                IRData.IIRImageInfoV1 imageInfo = (IRData.IIRImageInfoV1)IRData.IIRDataServices.GetThermalImageInfo(IS2.TI_FAMILY.GLADIATOR_TI_FAMILY, this._loader);

                {
                    IRData.IIRPointMarkerSetup hotMarkerData, coldMarkerData;
                    using (ClrMarshal.MarkerSegmentHandle
                        hotMarkerDataT = new ClrMarshal.MarkerSegmentHandle(),
                        coldMarkerDataT = new ClrMarshal.MarkerSegmentHandle())
                    {
                        try
                        {
                            // Hot and cold markers each get their own PointMarkerSegment read from
                            // the same loader.
                            hotMarkerDataT.reset(new IS2.PointMarkerSegment(this._loader));
                        }
                        catch (OutOfMemoryException)
                        {
                            hotMarkerDataT.reset(null);
                        }
                        try
                        {
                            coldMarkerDataT.reset(new IS2.PointMarkerSegment(this._loader));
                        }
                        catch (OutOfMemoryException)
                        {
                            coldMarkerDataT.reset(null);
                        }

                        // Casting a null result gives null, so a marker may be built without
                        // segment data.
                        hotMarkerData = (IS2.PointMarkerSegment)hotMarkerDataT.@get();
                        coldMarkerData = (IS2.PointMarkerSegment)coldMarkerDataT.@get();

                        this._hotPoint = new IRMarkerImpl(this, IRAccess.IR_MARKER_TYPE.STD_HOTTEST_POINT, hotMarkerData);
                        this._coldPoint = new IRMarkerImpl(this, IRAccess.IR_MARKER_TYPE.STD_COLDEST_POINT, coldMarkerData);

                        this._hotPoint.Visible = imageInfo.GetShowHotpoint();
                        this._coldPoint.Visible = imageInfo.GetShowColdpoint();
                    }
                }
            }
            catch
            {
                // 'throw;' rethrows the original exception with its stack trace after the partial
                // object is disposed.
                this.Dispose(true);

                // rethrow the exception...
                throw;
            }
        }

        /// <summary>
        /// Per-sensor temperatures are not available here; every frame and sensor position yields
        /// NaN.
        /// </summary>
        public sealed override double GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, IRAccess.TemperatureUnit desiredTempUnits)
        {
            return Double.NaN;
        }

        /// <summary>
        /// Audio annotations are not supported: the getter returns null and the setter discards the
        /// value.
        /// </summary>
        public override Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotation
        {
            get { return null; }
            set { }
        }

        protected sealed override void RemoveThumbnails()
        {}

        /// <summary>
        /// Nothing happens unless the image is being written to disk.
        /// </summary>
        protected sealed override void UpdateThumbnails(bool persistingToDisk)
        {
            if (persistingToDisk)
            {
                using (ClrMarshal.BitmapHandle bmp = new ClrMarshal.BitmapHandle())
                {
                    int h;
                    int w;

                    // With no thumbnail data, the method returns before rendering anything.
                    IRData.IThumbnailImageData thumbData = IRData.IIRDataServices.GetTIDeviceSideThumbnailData(this._loader, true);
                    if (thumbData == null)
                        return;

                    h = thumbData.GetThumbnailImageHeight();
                    w = thumbData.GetThumbnailImageWidth();

                    // The fused bitmap is requested at the thumbnail size, but the size that comes
                    // back is checked below.
                    bmp.reset(this.GetFusedBitmap(w, h,
                        this.BlendingLevel, this.PIPMode, 0, "",
                        IRData.ThumbnailImageDataHelpers.GetPixelFormat(thumbData),
                        System.Drawing.Drawing2D.InterpolationMode.Default, System.Drawing.Drawing2D.InterpolationMode.Default, 0f));

                    // handle resizing of the image...
                    if (w != bmp.op_MemberSelection().Width || h != bmp.op_MemberSelection().Height)
                    {
                        using (ClrMarshal.BitmapHandle tmpBmp = new ClrMarshal.BitmapHandle())
                        using (ClrMarshal.GraphicsHandle gfx = new ClrMarshal.GraphicsHandle())
                        {
                            try
                            {
                                tmpBmp.reset(new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format16bppRgb565));
                            }
                            catch (OutOfMemoryException)
                            {
                                tmpBmp.reset(null);
                            }
                            gfx.reset(Graphics.FromImage(tmpBmp.PeekBitmap()));
                            if (null != gfx.GetHandle())
                            {
                                // Example with a 160x120 thumbnail and a 100x80 fused bitmap:
                                // newWidth is 100, which is not 160, so the else branch keeps
                                // newHeight at 80 and sets newY to (120-80)/2 = 20. When the
                                // bitmap is at least w wide, newHeight is recomputed as newWidth /
                                // aspect, which comes back to about h.
                                double thumbAspect = (double)w / (double)h;

                                int newWidth = (int)Math.Min(w, bmp.op_MemberSelection().Width);
                                int newHeight = (int)Math.Min(h, bmp.op_MemberSelection().Height);
                                int newY;

                                if (newWidth == w)
                                {
                                    newHeight = (int)(newWidth / thumbAspect);
                                    newY = (int)((h - newHeight) / 2);
                                }
                                else
                                {
                                    newY = (int)((h - newHeight) / 2);
                                }

                                Rectangle thumbArea = new Rectangle(0, 0, w, h);
                                Rectangle sourceArea = new Rectangle(0, 0, bmp.op_MemberSelection().Width, bmp.op_MemberSelection().Height);
                                // The destination always starts at x = 0: the image is centered
                                // vertically but left-aligned.
                                Rectangle destinationArea = new Rectangle(0, newY, newWidth, newHeight);

                                // The white fill covers whatever part of the thumbnail the drawn
                                // image leaves empty.
                                var background = new SolidBrush(Color.White);
                                gfx.op_MemberSelection().FillRectangle(background, thumbArea);
                                background.Dispose();

                                gfx.op_MemberSelection().DrawImage(bmp.PeekBitmap(),
                                    destinationArea,
                                    sourceArea,
                                    GraphicsUnit.Pixel);
                            }
                            // The Graphics is released before the temporary bitmap's ownership
                            // moves into bmp. After release, tmpBmp's using block no longer owns
                            // it.
                            gfx.reset(null);

                            bmp.reset(tmpBmp.release());
                        }
                    }

                    // Width and height are re-read because bmp is either the original fused bitmap
                    // or the fitted replacement.
                    w = bmp.op_MemberSelection().Width;
                    h = bmp.op_MemberSelection().Height;

                    {
                        System.Drawing.Imaging.BitmapData bitmapScanDescriptor;
                        Rectangle fullImageRect = new Rectangle(0, 0, w, h);
                        // The lock exposes the pixel buffer whose pointer is handed to the
                        // thumbnail data below.
                        bitmapScanDescriptor = bmp.op_MemberSelection().LockBits(
                            fullImageRect,
                            System.Drawing.Imaging.ImageLockMode.ReadOnly,
                            bmp.op_MemberSelection().PixelFormat);
                        unsafe
                        {
                            // Only a positive (top-down) stride is passed on. The buffer length is
                            // stride times rows: for example, a 160x120 RGB565 bitmap has a
                            // 320-byte stride and 38400 bytes.
                            if (0 < bitmapScanDescriptor.Stride)
                            {
                                thumbData.SetThumbnailImageBlobPtr(
                                    bitmapScanDescriptor.Scan0.ToPointer(),
                                    (uint)System.Math.Abs(bitmapScanDescriptor.Stride),
                                    (uint)(System.Math.Abs(bitmapScanDescriptor.Stride) * h));
                            }
                        }
                        bmp.op_MemberSelection().UnlockBits(bitmapScanDescriptor);
                        // The stride check comes after UnlockBits so the bits are unlocked on the
                        // throwing path too.
                        if (0 >= bitmapScanDescriptor.Stride)
                            throw new NotSupportedException("");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Describes the behavior of an infrared movie image created by a Romulus-based  IR camera.
    /// </summary>
    internal sealed class IRMovieObjectRomulus : IRMovieObjectISI
    {
        /// <summary>
        /// Markers are set up through InitMarkers_FlexCam; on failure the object disposes itself
        /// and rethrows, as in the still-image constructor.
        /// </summary>
        internal IRMovieObjectRomulus(IRFileExObject_internal irFile, IRImage.IRMovieObjectBase imageObj, IRBitmapGenerationSettings bmpGenerationSettings, bool irCameraBehaviorMode)
            : base(irFile, imageObj, bmpGenerationSettings, irCameraBehaviorMode)
        {
            try
            {
                this.InitMarkers_FlexCam();
            }
            catch
            {
                this.Dispose(true);

                // rethrow the exception...
                throw;
            }
        }

        public override Selmetra.Thermography.AudioLib.AudioDataStream AudioAnnotation
        {
            // Unlike the still image, audio is read and written through the movie's audio stream.
            get { return this.GetAudioDataStream(); }
            set { this.SetAudioDataStream(value); }
        }

        /// <summary>
        /// The movie object is this instance itself.
        /// </summary>
        public override object MovieObject { get { return this; } }

        /// <summary>
        /// Rewrites the still-image segments from the movie frame at frameIndex. An existing
        /// segment is deleted before its replacement is created, and the value DeleteSegment
        /// returns is passed as hint_size to the create call. The result is true only if hint_size
        /// ends at 0.
        /// </summary>
        public sealed override bool CleanupIS2(int frameIndex, Bitmap visibleFrame)
        {
            IS2.IS2Loader loader = this._imageObj.GetLoader();
            int hint_size = 0;

            // set up the atual frames
            if (null != visibleFrame)
            {
                int vlIdx = loader.FindFirstSegmentOfType(IS2.SegmentType.ST_VL_DATA_VIDEO);

                // A missing video VL segment throws before any segment has been changed.
                if (vlIdx < 0)
                    throw new IRAccessLibException();
                IS2.VideoVLDataSegment vl = loader.GetVideoVLDataSegmentAt(vlIdx);

                int prevDspDataSegmentIdx = loader.FindFirstSegmentOfType(IS2.SegmentType.ST_VL_DATA);
                if (prevDspDataSegmentIdx >= 0)
                {
                    IS2.RomulusVLDataSegment prevDisplayData = loader.GetRomulusVLDataSegmentAt(prevDspDataSegmentIdx);
                    // The old visible-light segment is deleted even if vl turns out to be null, in
                    // which case no replacement is created.
                    hint_size = loader.DeleteSegment(prevDisplayData);
                }

                if (null != vl)
                {
                    IS2.RomulusVLDataSegment dstDSP = loader.CreateRomulusVLDataSegment(IS2.SegmentType.ST_VL_DATA, ref hint_size);

                    // The frame is written into the new ST_VL_DATA segment, and the video segment
                    // is flagged memory-only.
                    vl.SetupFrame(dstDSP, visibleFrame);
                    // Not writing it back
                    loader.MarkInMemoryOnly(vlIdx, true);
                }
            }

            int romTImgDataIdx = loader.FindFirstSegmentOfType(IS2.SegmentType.ST_MOVIE);
            // The movie segment is required even without a visible frame. If it is missing after
            // the VL segments were replaced, the exception leaves those changes in place.
            if (romTImgDataIdx < 0)
                throw new IRAccessLibException();
            IS2.TDataSegment_Movie movieObject = loader.GetTDataSegmentMovieAt(romTImgDataIdx);

            if (null != movieObject)
            {
                int prevTempDataSegmentIdx = loader.FindFirstSegmentOfType(IS2.SegmentType.ST_T_DATA);
                if (prevTempDataSegmentIdx >= 0)
                {
                    IS2.TDataSegment prevTempData = loader.GetTDataSegmentAt(prevTempDataSegmentIdx);
                    hint_size = loader.DeleteSegment(prevTempData);
                }

                {
                    IS2.TDataSegment tempDataSegment = loader.CreateTDataSegment(IS2.SegmentType.ST_T_DATA, ref hint_size);
                    // The new ST_T_DATA segment receives the temperatures of frameIndex, and the
                    // movie segment is then flagged memory-only.
                    movieObject.UpdateTemperatureDataSegment(tempDataSegment, frameIndex);
                    // Not writing it back
                    loader.MarkInMemoryOnly(romTImgDataIdx, true);
                }
            }

            {
                int flxMgrIdx = loader.FindFirstSegmentOfType(IS2.SegmentType.ST_VIDEO_INDEXES_V3);
                // The video index segment, when present, is only flagged memory-only and not
                // changed.
                if (flxMgrIdx >= 0)
                    loader.MarkInMemoryOnly(flxMgrIdx, true);
            }

            {
                int selDataSegmentIdx = loader.FindFirstSegmentOfType(IS2.SegmentType.ST_FWCS);
                if (selDataSegmentIdx >= 0)
                {
                    // The readings for frameIndex are selected in the FWCS segment before it is
                    // flagged memory-only.
                    loader.GetRomulusFWCSAt(selDataSegmentIdx).SelectReadings(frameIndex, false);
                    loader.MarkInMemoryOnly(selDataSegmentIdx, true);
                }
            }
            // if we didn't get any errors...
            return (0 == hint_size);
        }

        protected sealed override void RemoveThumbnails()
        {}

        /// <summary>
        /// Same flow as the still-image thumbnail, with three differences. The fused bitmap comes
        /// from a different GetFusedBitmap overload with nearest-neighbor interpolation. A pixel
        /// format mismatch also forces fitting. The fitted copy uses the thumbnail's own format.
        /// </summary>
        protected sealed override void UpdateThumbnails(bool persistingToDisk)
        {
            if (persistingToDisk)
            {
                using (ClrMarshal.BitmapHandle bmp = new ClrMarshal.BitmapHandle())
                {
                    int h;
                    int w;

                    IRData.IThumbnailImageData thumbData = IRData.IIRDataServices.GetTIDeviceSideThumbnailData(this._loader, true);
                    if (thumbData == null)
                        return;

                    w = thumbData.GetThumbnailImageWidth();
                    h = thumbData.GetThumbnailImageHeight();
                    bmp.reset(this.GetFusedBitmap(
                            0,
                            -1,
                            -1,
                            this.BlendingLevel,
                            this.PIPMode,
                            IRData.ThumbnailImageDataHelpers.GetPixelFormat(thumbData),
                            System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor,
                            0f));

                    if (w != bmp.op_MemberSelection().Width || h != bmp.op_MemberSelection().Height || bmp.op_MemberSelection().PixelFormat != IRData.ThumbnailImageDataHelpers.GetPixelFormat(thumbData))
                    {
                        using (ClrMarshal.BitmapHandle tmpBmp = new ClrMarshal.BitmapHandle())
                        using (ClrMarshal.GraphicsHandle gfx = new ClrMarshal.GraphicsHandle())
                        {
                            try
                            {
                                tmpBmp.reset(new Bitmap(w, h, IRData.ThumbnailImageDataHelpers.GetPixelFormat(thumbData)));
                            }
                            catch (OutOfMemoryException)
                            {
                                tmpBmp.reset(null);
                            }
                            gfx.reset(Graphics.FromImage(tmpBmp.PeekBitmap()));
                            if (null != gfx.GetHandle())
                            {
                                // The image is drawn at the top-left with no centering. A 320x240
                                // source in a 160x120 thumbnail is scaled to 160x120, while a
                                // 100x80 source stays 100x80 with the rest white.
                                int newWidth = (int)Math.Min(w, bmp.op_MemberSelection().Width);
                                int newHeight = (int)Math.Min(h, bmp.op_MemberSelection().Height);

                                Rectangle thumbArea = new Rectangle(0, 0, w, h);
                                Rectangle sourceArea = new Rectangle(0, 0, bmp.op_MemberSelection().Width, bmp.op_MemberSelection().Height);
                                Rectangle destinationArea = new Rectangle(0, 0, newWidth, newHeight);

                                var background = new SolidBrush(Color.White);
                                gfx.op_MemberSelection().FillRectangle(background, thumbArea);
                                background.Dispose();

                                gfx.op_MemberSelection().DrawImage(bmp.PeekBitmap(),
                                    destinationArea,
                                    sourceArea,
                                    GraphicsUnit.Pixel);

                            }
                            gfx.reset(null);

                            bmp.reset(tmpBmp.release());
                        }
                    }

                    w = bmp.op_MemberSelection().Width;
                    h = bmp.op_MemberSelection().Height;

                    {
                        System.Drawing.Imaging.BitmapData bitmapScanDescriptor;

                        Rectangle fullImageRect = new Rectangle(0, 0, w, h);
                        bitmapScanDescriptor = bmp.op_MemberSelection().LockBits(
                            fullImageRect,
                            System.Drawing.Imaging.ImageLockMode.ReadOnly,
                            bmp.op_MemberSelection().PixelFormat);
                        unsafe
                        {
                            // replace pure black pixels with a non-zero value
                            for (int j = 0; j < bitmapScanDescriptor.Height; j++)
                            {
                                ushort* scanCursor = (ushort*)((byte*)bitmapScanDescriptor.Scan0.ToPointer() + (bitmapScanDescriptor.Stride * j));
                                for (int i = 0; i < bitmapScanDescriptor.Width; i++)
                                {
                                    if (0 == *scanCursor)
                                        *scanCursor = 0x0080;
                                    scanCursor++;
                                }
                            }

                            if (0 < bitmapScanDescriptor.Stride)
                            {
                                thumbData.SetThumbnailImageBlobPtr(
                                    bitmapScanDescriptor.Scan0.ToPointer(),
                                    (uint)System.Math.Abs(bitmapScanDescriptor.Stride),
                                    (uint)(System.Math.Abs(bitmapScanDescriptor.Stride) * h));
                            }
                        }
                        bmp.op_MemberSelection().UnlockBits(bitmapScanDescriptor);
                        // As above, a non-positive stride is rejected only after the bits are
                        // unlocked.
                        if (0 >= bitmapScanDescriptor.Stride)
                            throw new NotSupportedException("");
                    }
                }
            }
        }
    }

}
