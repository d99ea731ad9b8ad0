/*
 * Exports a range of movie frames, or a chosen list of frame numbers, as a video, as image files,
 * as temperature data tables, or as per-frame IS2 files. PromptAndExport shows the export dialog
 * on the shared helper, then picks one DoWork handler from the range option and the format, and
 * runs it on a BackgroundWorker while a modal progress form is open. The image-based handlers
 * build each frame the same way: an IR or VL base, an optional VL underlay, then marker, timestamp
 * and palette layers drawn by Overlay and AddDateTimeStamp, which change the bitmaps they are
 * given. The handlers and OnComplete share the _success flag, which decides the final message box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.LibSupport;
using Selmetra.Thermography.SmartView.Properties;
using Selmetra.Thermography.SmartView.MovieControlLibrary;
using System.IO;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Selmetra.Thermography.SmartView
{
    /// <summary>
    /// VideoExportManager class, handles video exporting
    /// </summary>
    public class VideoExportManager : IDisposable
    {
        /// <summary>
        /// Holds the movie and every export setting; the dialog and all handlers read this one
        /// object, and it is disposed by Dispose or by the error path in PromptAndExport.
        /// </summary>
        private readonly VideoExportHelper _vidHelper;
        /// <summary>
        /// Created only after the worker has started, so OnComplete has to allow for it still being
        /// null.
        /// </summary>
        private PopUpFormProgressBar _pBar;
        /// <summary>
        /// Starts true and is never set back to true except by ExportAsAvi's file check, so a
        /// failure stays recorded for any later export run on the same instance.
        /// </summary>
        private bool _success = true;

        // Mono host: a helper made without the WPF movie control. (Declared before the constructor that names the
        // control, so that Mono finds it without loading the WPF types.)
        public VideoExportManager(VideoExportHelper vidHelper)
        {
            _vidHelper = vidHelper;
            // No progress form exists until an export is started.
            _pBar = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="originalFilename"></param>
        /// <param name="movie"></param>
        /// <param name="movieControl"></param>
        public VideoExportManager(string originalFilename, IRMovieObject movie, MovieControl movieControl)
            : this(new VideoExportHelper(movie, movieControl, originalFilename))
        {
        }

        /// <summary>
        /// Prompt and export
        /// </summary>
        public void PromptAndExport()
        {
            // The dialog gets the same helper object whose settings the handlers below read after
            // it closes.
            var form = new VideoExportForm(_vidHelper);

            // Any result other than OK exports nothing and leaves the helper undisposed.
            if (form.ShowDialog() == DialogResult.OK)
            {
                // The worker is local; only its event subscriptions tie it to this instance. The
                // handlers cast the sender back to BackgroundWorker to report progress.
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.RunWorkerCompleted += OnComplete;
                // Must be set before any handler calls ReportProgress, which throws
                // InvalidOperationException when progress reporting is off.
                backgroundWorker.WorkerReportsProgress = true;

                try
                {
                    // The range option supports all four formats. For individual frames only
                    // Image, Data and Is2 get a handler; with Video no DoWork handler is attached,
                    // so the worker finishes at once and OnComplete shows the completed message.
                    if (_vidHelper.IsRangeOfFramesOption)
                    {
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Video)
                            backgroundWorker.DoWork += ExportAsAvi;
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Image)
                            backgroundWorker.DoWork += ExportAsImage;
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Data)
                            backgroundWorker.DoWork += ExportAsData;
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Is2)
                            backgroundWorker.DoWork += ExportAsIs2;
                    }
                    else
                    {
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Image)
                            backgroundWorker.DoWork += ExportFramesAsImage;
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Data)
                            backgroundWorker.DoWork += ExportFramesAsData;
                        if (_vidHelper.ExportFormat == VideoExportHelper.VidExFormat.Is2)
                            backgroundWorker.DoWork += ExportFramesAsIs2;
                    }

                    // Started before the progress form is shown. ShowDialog then blocks here until
                    // OnComplete closes the form.
                    backgroundWorker.RunWorkerAsync();

                    _pBar = new PopUpFormProgressBar(backgroundWorker) { StartPosition = FormStartPosition.CenterParent };
                    _pBar.ShowDialog();
                }
                catch
                {
                    // Only exceptions thrown on this thread while wiring, starting or showing land
                    // here; an exception inside a DoWork handler is caught by the BackgroundWorker
                    // and arrives in OnComplete as e.Error.
                    _vidHelper.Dispose();
                    MessageBox.Show("Error Exporting, Aborted!");
                }
            }
        }

        /// <summary>
        /// Runs when the DoWork handler returns or throws. The success text needs both _success and
        /// no captured error, so a handler exception shows the error text even when _success is
        /// still true.
        /// </summary>
        private void OnComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // The progress dialog is closed first, so the message box appears after it and
            // ShowDialog in PromptAndExport can return.
            if (_pBar != null) _pBar.Close();
            if (_success && e.Error == null)
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("EXPORT_COMPLETED"));
            else
                System.Windows.Forms.MessageBox.Show(LanguageLookup.GetString("STR_ERROR"));
        }

        /// <summary>
        /// Composes each frame from StartFrame to EndFrame inclusive, passes it to WriteFrame, and
        /// then builds the file with MakeAvi. The first frame's overlays are read only to take the
        /// palette width as the video width before the loop.
        /// </summary>
        private void ExportAsAvi(object sender, DoWorkEventArgs e)
        {
            // get overlays of first frame
            IImageFrame[] overlays = _vidHelper.GetOverlays(0);

            // set video width if input palette frame is Bitmap object.
            if (_vidHelper.VideoPalette && overlays[(int)ExportFrameIndex.Palette] != null)
            {
                // The palette overlay produces the widest output frame, because the frame is drawn
                // over it later, so its width becomes the video width. A non-Image overlay gives
                // null here, and the width stays as it was.
                Image palette = overlays[(int)ExportFrameIndex.Palette].OverlayImage as Image;
                if (palette != null) _vidHelper.VideoWidth = palette.Width;
            }

            // get temp video files
            if (_vidHelper.VideoFusionType != FusionImageType.BLEND)
                _vidHelper.CreateVLTempFiles();

            // A 1-based running number passed to WriteFrame instead of frameIndex. It is raised
            // before the skip for a missing IR frame, so a skipped frame leaves a gap in the
            // numbers.
            var counter = 0;
            // get current frame
            for (int frameIndex = _vidHelper.StartFrame; frameIndex <= _vidHelper.EndFrame; frameIndex++)
            {
                counter++;
                // report progress
                if (frameIndex % 5 == 0)
                {
                    // The 1.0 forces floating-point division. Example: StartFrame 10 and EndFrame
                    // 29 give 20 frames; at frameIndex 20 this is 10 / 20 * 100 = 50. Progress is
                    // reported only when the absolute frame index is a multiple of 5.
                    var progressPercentage = (int)((frameIndex - _vidHelper.StartFrame) / (1.0 + _vidHelper.EndFrame - _vidHelper.StartFrame) * 100);
                    ((BackgroundWorker)sender).ReportProgress(progressPercentage);
                }

                // get overlays of current frame
                overlays = _vidHelper.GetOverlays(frameIndex);
                // A null overlay set ends the whole export at once, not just this frame, and is
                // reported as a failure.
                if (overlays == null) { _success = false; return; }

                // get final frame by overlaying all overlay frames.
                Image currentFrame;
                // VisibleLightOnly uses just the synced VL frame. BLEND renders the IR bitmap from
                // the movie. Every other fusion type takes the overlay image, and Multi also puts
                // a VL frame under it.
                if (_vidHelper.VideoFusionType == FusionImageType.VisibleLightOnly)
                {
                    currentFrame = _vidHelper.GetSyncVLFrame(frameIndex);
                }
                else
                {
                    Image irFrame;
                    if (_vidHelper.VideoFusionType == FusionImageType.BLEND)
                    {
                        // In PIP mode the overlay image is the base. The IR bitmap, fetched at the
                        // PIP area size, is scaled into a PipWidth by PipHeight rectangle centred
                        // on it. Example: Width 640 and PipWidth 320 put its left edge at x = 160.
                        if (((IRImageRenderingInfo)_vidHelper.MovieObject).PIPMode)
                        {
                            var size = ((IRImageRenderingInfo)_vidHelper.MovieObject).GetPIPAreaSize();
                            irFrame = overlays[(int)ExportFrameIndex.Image].OverlayImage as Bitmap;
                            var pipBitmap = _vidHelper.MovieObject.GetIRBitmap(frameIndex, size.Width, size.Height, PixelFormat.Format32bppRgb, InterpolationMode.High);
                            if (pipBitmap != null)
                            {
                                using (Graphics g = Graphics.FromImage(irFrame))
                                    g.DrawImage(pipBitmap, new Rectangle(new Point((_vidHelper.Width - _vidHelper.PipWidth) / 2, (_vidHelper.Height - _vidHelper.PipHeight) / 2), new Size(_vidHelper.PipWidth, _vidHelper.PipHeight)));
                            }
                        }
                        else
                        {
                            // Without PIP the full frame is a fresh 32bpp RGB IR render at the
                            // helper's Width and Height.
                            irFrame = _vidHelper.MovieObject.GetIRBitmap(frameIndex, _vidHelper.Width, _vidHelper.Height, PixelFormat.Format32bppRgb, InterpolationMode.High);
                        }
                    }
                    else
                    {
                        irFrame = overlays[(int)ExportFrameIndex.Image].OverlayImage as Image;
                    }

                    // A frame with no IR image is skipped entirely: nothing is written for it, but
                    // the counter has already advanced.
                    if (irFrame == null)
                        continue;
                    currentFrame = irFrame;
                    // The VL frame is the bottom layer. Overlay draws the IR frame onto the VL
                    // bitmap and returns that VL bitmap.
                    if (_vidHelper.VideoFusionType == FusionImageType.Multi)
                        currentFrame = Overlay(_vidHelper.GetSyncVLFrame(frameIndex), currentFrame);
                }

                // put marker
                if (overlays[(int)ExportFrameIndex.Marker] != null && _vidHelper.VideoIncludeMarkers)
                {
                    // The marker layer is drawn over the composed frame at its top-left corner.
                    var marker = overlays[(int)ExportFrameIndex.Marker].OverlayImage as Image;
                    if (marker != null)
                        currentFrame = Overlay(currentFrame, marker);
                }

                // put time stamp
                if (_vidHelper.VideoTimeStamp)
                    currentFrame = AddDateTimeStamp(currentFrame, GetTimeStamp(frameIndex));

                // put palette
                if (_vidHelper.VideoPalette && overlays[(int)ExportFrameIndex.Palette] != null)
                {
                    // Here the palette image is the bottom layer and the frame is drawn over it at
                    // the origin. The result has the palette image's size, which matches the
                    // VideoWidth taken from it before the loop.
                    var palette = overlays[(int)ExportFrameIndex.Palette].OverlayImage as Image;
                    if (palette != null)
                        currentFrame = Overlay(palette, currentFrame);
                }

                // write buffer
                _vidHelper.WriteFrame((Bitmap)currentFrame, counter);
            }

            // write end
            _vidHelper.MakeAvi();
            Thread.Sleep(500);
            _vidHelper.DeleteTempFiles();

            // Once every frame is written, success for the video export is judged by whether the
            // output file exists. A frame whose overlays cannot be obtained fails this and the image
            // exports earlier; the other exports never change _success.
            _success = File.Exists(_vidHelper.ExportFullPath);
            ((BackgroundWorker)sender).ReportProgress(100);
        }

        /// <summary>
        /// Uses the same composition as ExportAsAvi, driven by the Image* settings, and saves each
        /// frame as its own file. Example: folder out, file name scan.png and frame index 0 give
        /// out/scan_1 plus the helper's Extension.
        /// </summary>
        private void ExportAsImage(object sender, DoWorkEventArgs e)
        {
            // The extension is dropped here because the helper's Extension property, not the
            // chosen file name, supplies it.
            var exportFileNoExt = _vidHelper.ExportFolder + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(_vidHelper.ExportFileName);

            // The BLEND path never calls GetSyncVLFrame, so VL temp files are only prepared for
            // the other fusion types.
            if (_vidHelper.ImageFusionType != FusionImageType.BLEND)
                _vidHelper.CreateVLTempFiles();

            for (int i = _vidHelper.StartFrame; i <= _vidHelper.EndFrame; i++)
            {
                if (i % 5 == 0)
                {
                    var progressPercentage = (int)((i - _vidHelper.StartFrame) / (1.0 + _vidHelper.EndFrame - _vidHelper.StartFrame) * 100);
                    ((BackgroundWorker)sender).ReportProgress(progressPercentage);
                }

                // get overlays of current frame
                var overlays = _vidHelper.GetOverlays(i);
                if (overlays == null) { _success = false; return; }

                // get final frame by overlaying all overlay frames.
                Image currentFrame;
                if (_vidHelper.ImageFusionType == FusionImageType.VisibleLightOnly)
                {
                    currentFrame = _vidHelper.GetSyncVLFrame(i);
                }
                else
                {
                    Image irFrame;
                    if (_vidHelper.ImageFusionType == FusionImageType.BLEND)
                    {
                        if (((IRImageRenderingInfo)_vidHelper.MovieObject).PIPMode)
                        {
                            var size = ((IRImageRenderingInfo)_vidHelper.MovieObject).GetPIPAreaSize();
                            irFrame = overlays[(int)ExportFrameIndex.Image].OverlayImage as Bitmap;
                            var pipBitmap = _vidHelper.MovieObject.GetIRBitmap(i, size.Width, size.Height, PixelFormat.Format32bppRgb, InterpolationMode.High);
                            if (pipBitmap != null)
                            {
                                using (Graphics g = Graphics.FromImage(irFrame))
                                    g.DrawImage(pipBitmap,new Rectangle(new Point((_vidHelper.Width - _vidHelper.PipWidth) / 2, (_vidHelper.Height - _vidHelper.PipHeight) / 2), new Size(_vidHelper.PipWidth, _vidHelper.PipHeight)));
                            }
                        }
                        else
                        {
                            irFrame = _vidHelper.MovieObject.GetIRBitmap(i, _vidHelper.Width, _vidHelper.Height, PixelFormat.Format32bppRgb, InterpolationMode.High);
                        }
                    }
                    else
                    {
                        irFrame = overlays[(int)ExportFrameIndex.Image].OverlayImage as Image;
                    }

                    if (irFrame == null)
                        continue;
                    currentFrame = irFrame;

                    if (_vidHelper.ImageFusionType == FusionImageType.Multi)
                        currentFrame = Overlay(_vidHelper.GetSyncVLFrame(i), currentFrame);
                }

                // put marker
                if (overlays[(int)ExportFrameIndex.Marker] != null && _vidHelper.ImageIncludeMarkers)
                {
                    var marker = overlays[(int)ExportFrameIndex.Marker].OverlayImage as Image;
                    if (marker != null)
                        currentFrame = Overlay(currentFrame, marker);
                }

                // put time stamp
                if (_vidHelper.ImageTimeStamp)
                    currentFrame = AddDateTimeStamp(currentFrame, GetTimeStamp(i));

                // put palette
                if (_vidHelper.ImagePalette && overlays[(int)ExportFrameIndex.Palette] != null)
                {
                    var palette = overlays[(int)ExportFrameIndex.Palette].OverlayImage as Image;
                    if (palette != null)
                        currentFrame = Overlay(palette, currentFrame);
                }

                // File numbers are i + 1, so names are 1-based while frame indices are 0-based.
                // The result of SaveBitmap is not checked here.
                SaveBitmap(currentFrame, _vidHelper.ImageType, exportFileNoExt + "_" + (i + 1) + _vidHelper.Extension);
            }

            _vidHelper.DeleteTempFiles();
            ((BackgroundWorker)sender).ReportProgress(100);
        }

        /// <summary>
        /// Writes one text table per frame in the range: a unit line, a blank line, then either the
        /// full temperature grid, or nothing when only markers are wanted, followed by the optional
        /// marker section.
        /// </summary>
        private void ExportAsData(object sender, DoWorkEventArgs e)
        {
            // The separator follows the helper's extension: a tab for .txt and a comma otherwise.
            string sep = GetSeparator(_vidHelper.Extension);

            // Can only be used if Temperature measurement available
            var expFile = _vidHelper.ExportFolder + "\\" + Path.GetFileNameWithoutExtension(_vidHelper.ExportFileName);
            // These are only out targets for the temperature call. The table is built from the
            // returned map alone.
            double average = 0, stdDev = 0;
            int minTempArrayIndex = 0, maxTempArrayIndex = 0;
            for (int frame = _vidHelper.StartFrame; frame <= _vidHelper.EndFrame; frame++)
            {
                if (frame % 5 == 0)
                {
                    var progressPercentage = (int)((frame - _vidHelper.StartFrame) / (1.0 + _vidHelper.EndFrame - _vidHelper.StartFrame) * 100);
                    ((BackgroundWorker)sender).ReportProgress(progressPercentage);
                }

                //get the data from the exported frame

                var outFile = File.Create(expFile + "_" + (frame + 1) + _vidHelper.Extension);
                var stream = new StreamWriter(outFile);

                // The unit named in the heading comes from the application settings, while the
                // values are computed in _vidHelper.TempUnit.
                string temp_unit = Temperature.GetUnitName(Settings.Default.TemperatureUnit);
                string msg = LanguageLookup.GetString("ALL_TEMPERATURES_IN_PERCENT_1").Replace("%1", temp_unit);
                stream.WriteLine(msg);

                stream.WriteLine();

                // The movie-wide emissivity and background temperature are applied to the whole
                // map. The background is requested in Celsius.
                EmissivityBGTempTransmission actEBG = ((IRImageRenderingInfo)_vidHelper.MovieObject).EBT;

                // The rectangle spans the full sensor, from (0,0) to MaxCol by MaxRow.
                var tempData = ((SensorTemperatureAccess)_vidHelper.MovieObject).GetTempMapOfIRSensor3Ex(
                    frame,
                    true,
                    false,
                    new Rectangle(0, 0, _vidHelper.MaxCol, _vidHelper.MaxRow),
                    actEBG.GetEmissivity(),
                    actEBG.GetBackgroundTemp(TemperatureUnit.Celsius),
                    _vidHelper.TempUnit,
                    out average,
                    out stdDev,
                    out minTempArrayIndex,
                    out maxTempArrayIndex
                );

                // The array is indexed [column, row]. For a 3-column map with a comma separator,
                // the header line reads " ,1 ,2 ,3 ," and each row starts with its 1-based number
                // and a separator, followed by values rounded to 2 places, each followed by " ,".
                double[,] result2D = MatrixUtilities.ConvertTo2DArray_double(tempData);

                // Only result2D is read after this point, so the map object is disposed straight
                // away.
                tempData.Dispose();

                if (!_vidHelper.DataMarkersOnly)
                {
                    // Header line
                    stream.Write(" " + sep);
                    for (int col = 0; col < result2D.GetLength(0); col++)
                    {
                        stream.Write((col + 1) + " " + sep);
                    }
                    stream.WriteLine();

                    for (int row = 0; row < result2D.GetLength(1); row++)
                    {
                        // Row head index
                        stream.Write((row + 1) + sep);

                        for (int col = 0; col < result2D.GetLength(0); col++)
                        {
                            stream.Write(System.Math.Round(result2D[col, row], 2) + " " + sep);
                        }
                        stream.WriteLine();
                    }
                }

                // The marker section follows the grid, or stands alone when DataMarkersOnly is
                // set. It is evaluated at the 0-based frame of the range.
                if (_vidHelper.DataIncludeMarkers)
                {
                    IncludeMarkers(stream, frame, sep, result2D);
                }

                // Closing flushes the writer and releases the file before the next frame's file is
                // created.
                stream.Close();
            }
        }

        /// <summary>
        /// Writes one IS2 file per frame in the range, named base_N.is2 with N = frame + 1. Each
        /// file is given the synced VL frame, so VL temp files are prepared for every fusion type.
        /// Progress is reported on even frame indices.
        /// </summary>
        private void ExportAsIs2(object sender, DoWorkEventArgs e)
        {
            // Can only be used if Temperature measurement available

            var expFile = _vidHelper.ExportFolder + "\\" + Path.GetFileNameWithoutExtension(_vidHelper.ExportFileName);

            _vidHelper.CreateVLTempFiles();

            for (int frame = _vidHelper.StartFrame; frame <= _vidHelper.EndFrame; frame++)
            {
                if (frame % 2 == 0)
                {
                    var progressPercentage = (int)((frame - _vidHelper.StartFrame) / (1.0 + _vidHelper.EndFrame - _vidHelper.StartFrame) * 100);
                    ((BackgroundWorker)sender).ReportProgress(progressPercentage);
                }

                // A VL frame that is not a Bitmap becomes null here and is passed to ExportIS2 as
                // it is.
                var is2Bmp = _vidHelper.GetSyncVLFrame(frame) as Bitmap;
                _vidHelper.MovieObject.ExportIS2(frame, is2Bmp, expFile + "_" + (frame + 1) + ".is2", true);
            }

            _vidHelper.DeleteTempFiles();
            ((BackgroundWorker)sender).ReportProgress(100);
        }

        /// <summary>
        /// Composes the listed frames like ExportAsImage. The list holds 1-based frame numbers and
        /// is sorted first, so files are written in ascending order. File names use the number
        /// itself, so frame number 5 gives base_5, the same name a range export gives to index 4.
        /// </summary>
        private void ExportFramesAsImage(object sender, DoWorkEventArgs e)
        {
            _vidHelper.SortIndividualFrameNumbers();
            var counter = 0;

            var exportFileNoExt = _vidHelper.ExportFolder + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(_vidHelper.ExportFileName);

            foreach (var frame in _vidHelper.IndividualFrameNumbers)
            {
                counter++;

                var frameIndex = frame - 1;

                // report progress
                int progressPercentage = (counter * 100 / (_vidHelper.IndividualFrameNumbers.Count));
                ((BackgroundWorker)sender).ReportProgress(progressPercentage);

                // get overlays of current frame
                var overlays = _vidHelper.GetOverlays(frameIndex);
                if (overlays == null) { _success = false; return; }

                // get final frame by overlaying all overlay frames.
                Image currentFrame;
                if (_vidHelper.ImageFusionType == FusionImageType.VisibleLightOnly)
                {
                    // VL frames are made one at a time, with no CreateVLTempFiles call first. The
                    // argument is frameIndex - StartFrame + 1. Example: StartFrame 0 and frame
                    // number 5 give 5.
                    currentFrame = _vidHelper.CreateSingleFrameVLTempFiles(frameIndex - _vidHelper.StartFrame + 1);
                }
                else
                {
                    Image irFrame;
                    if (_vidHelper.ImageFusionType == FusionImageType.BLEND)
                    {
                        if (((IRImageRenderingInfo)_vidHelper.MovieObject).PIPMode)
                        {
                            var size = ((IRImageRenderingInfo)_vidHelper.MovieObject).GetPIPAreaSize();
                            irFrame = overlays[(int)ExportFrameIndex.Image].OverlayImage as Bitmap;
                            var pipBitmap = _vidHelper.MovieObject.GetIRBitmap(frameIndex, size.Width, size.Height, PixelFormat.Format32bppRgb, InterpolationMode.High);
                            if (pipBitmap != null)
                            {
                                using (Graphics g = Graphics.FromImage(irFrame))
                                    g.DrawImage(pipBitmap, new Rectangle(new Point((_vidHelper.Width - _vidHelper.PipWidth) / 2, (_vidHelper.Height - _vidHelper.PipHeight) / 2), new Size(_vidHelper.PipWidth, _vidHelper.PipHeight)));
                            }
                        }
                        else
                        {
                            irFrame = _vidHelper.MovieObject.GetIRBitmap(frameIndex, _vidHelper.Width, _vidHelper.Height, PixelFormat.Format32bppRgb, InterpolationMode.High);
                        }
                    }
                    else
                    {
                        irFrame = overlays[(int)ExportFrameIndex.Image].OverlayImage as Image;
                    }

                    if (irFrame == null)
                        continue;
                    currentFrame = irFrame;

                    if (_vidHelper.ImageFusionType == FusionImageType.Multi)
                        currentFrame = Overlay(_vidHelper.CreateSingleFrameVLTempFiles(frameIndex - _vidHelper.StartFrame + 1), currentFrame);
                }

                // put marker
                if (overlays[(int)ExportFrameIndex.Marker] != null && _vidHelper.ImageIncludeMarkers)
                {
                    var marker = overlays[(int)ExportFrameIndex.Marker].OverlayImage as Image;
                    if (marker != null)
                        currentFrame = Overlay(currentFrame, marker);
                }

                // put time stamp
                if (_vidHelper.ImageTimeStamp)
                    currentFrame = AddDateTimeStamp(currentFrame, GetTimeStamp(frameIndex));

                // put palette
                if (_vidHelper.ImagePalette && overlays[(int)ExportFrameIndex.Palette] != null)
                {
                    var palette = overlays[(int)ExportFrameIndex.Palette].OverlayImage as Image;
                    if (palette != null)
                        currentFrame = Overlay(palette, currentFrame);
                }

                SaveBitmap(currentFrame, _vidHelper.ImageType, exportFileNoExt + "_" + frame + _vidHelper.Extension);
            }

            _vidHelper.DeleteTempFiles();
            ((BackgroundWorker)sender).ReportProgress(100);
        }

        /// <summary>
        /// Writes the same table layout as ExportAsData for each listed 1-based frame number. The
        /// map is read at number - 1, and the file is named with the number itself. The list is
        /// used in its current order, because this method does not call SortIndividualFrameNumbers.
        /// </summary>
        private void ExportFramesAsData(object sender, DoWorkEventArgs e)
        {
            string sep = GetSeparator(_vidHelper.Extension);

            var counter = 0;

            // Can only be used if Temperature measurement available
            var expFile = _vidHelper.ExportFolder + "\\" + Path.GetFileNameWithoutExtension(_vidHelper.ExportFileName);
            double average = 0, stdDev = 0;
            int minTempArrayIndex = 0, maxTempArrayIndex = 0;
            foreach (var frame in _vidHelper.IndividualFrameNumbers)
            {
                counter++;
                var frameIndex = frame - 1;

                var progressPercentage = (counter * 100 / (_vidHelper.IndividualFrameNumbers.Count));
                ((BackgroundWorker)sender).ReportProgress(progressPercentage);

                //get the data from the exported frame                

                var outFile = File.Create(expFile + "_" + frame + _vidHelper.Extension);
                var stream = new StreamWriter(outFile);

                string temp_unit = Temperature.GetUnitName(Settings.Default.TemperatureUnit);
                string msg = LanguageLookup.GetString("ALL_TEMPERATURES_IN_PERCENT_1").Replace("%1", temp_unit);
                stream.WriteLine(msg);

                stream.WriteLine();

                EmissivityBGTempTransmission actEBG = ((IRImageRenderingInfo)_vidHelper.MovieObject).EBT;

                var tempData = ((SensorTemperatureAccess)_vidHelper.MovieObject).GetTempMapOfIRSensor3Ex(
                    frameIndex,
                    true,
                    false,
                    new Rectangle(0, 0, _vidHelper.MaxCol, _vidHelper.MaxRow),
                    actEBG.GetEmissivity(),
                    actEBG.GetBackgroundTemp(TemperatureUnit.Celsius),
                    _vidHelper.TempUnit,
                    out average,
                    out stdDev,
                    out minTempArrayIndex,
                    out maxTempArrayIndex
                );

                double[,] result2D = MatrixUtilities.ConvertTo2DArray_double(tempData);

                tempData.Dispose();

                if (!_vidHelper.DataMarkersOnly)
                {
                    // Header line
                    stream.Write(" " + sep);
                    for (int col = 0; col < result2D.GetLength(0); col++)
                    {
                        stream.Write((col + 1) + " " + sep);
                    }
                    stream.WriteLine();

                    for (int row = 0; row < result2D.GetLength(1); row++)
                    {
                        // Row head index
                        stream.Write((row + 1) + sep);

                        for (int col = 0; col < result2D.GetLength(0); col++)
                        {
                            double d = result2D[col, row];
                            stream.Write(Math.Round(d, 2) + " " + sep);
                        }
                        stream.WriteLine();
                    }
                }

                if (_vidHelper.DataIncludeMarkers)
                {
                    // Marker values are read at the 0-based index, the same index used for the
                    // map.
                    IncludeMarkers(stream, frameIndex, sep, result2D);
                }

                stream.Close();
            }
        }

        /// <summary>
        /// Writes base_N.is2 for each listed frame number N after sorting the list. The VL image
        /// for each file comes from CreateSingleFrameVLTempFiles, using the same offset as
        /// ExportFramesAsImage.
        /// </summary>
        private void ExportFramesAsIs2(object sender, DoWorkEventArgs e)
        {
            _vidHelper.SortIndividualFrameNumbers();

            // Can only be used if Temperature measurement available
            var counter = 0;

            var expFile = _vidHelper.ExportFolder + "\\" + Path.GetFileNameWithoutExtension(_vidHelper.ExportFileName);
            foreach (var frame in _vidHelper.IndividualFrameNumbers)
            {
                counter++;
                var frameIndex = frame - 1;
                var progressPercentage = (counter * 100 / (_vidHelper.IndividualFrameNumbers.Count));
                ((BackgroundWorker)sender).ReportProgress(progressPercentage);

                // This is a direct cast, so a non-Bitmap result throws InvalidCastException. The
                // worker then ends and OnComplete shows the error message.
                var is2Bmp = (Bitmap)_vidHelper.CreateSingleFrameVLTempFiles(frameIndex - _vidHelper.StartFrame + 1);
                _vidHelper.MovieObject.ExportIS2(frameIndex, is2Bmp, expFile + "_" + frame + ".is2", true);
            }

            _vidHelper.DeleteTempFiles();
            ((BackgroundWorker)sender).ReportProgress(100);
        }

        /// <summary>
        /// Adds GetMS(index) milliseconds to the movie's start timestamp and formats the result
        /// with the worker thread's culture. The default general format shows whole seconds, so
        /// frames less than a second apart can carry the same text.
        /// </summary>
        private string GetTimeStamp(int index)
        {
            var time = ((IRImageRenderingInfo) _vidHelper.MovieObject).Timestamp;
            var delta = TimeSpan.FromMilliseconds(_vidHelper.GetMS(index));
            return time.Add(delta).ToString(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Collects the visible standard markers in a fixed order (centre point, centre box,
        /// coldest, hottest), then the visible user-defined markers by index. For each marker it
        /// writes a header row and a value row: name, emissivity, background, average, minimum,
        /// maximum, then a points column. Any exception returns false and leaves the lines already
        /// written in the stream. The callers ignore the result.
        /// </summary>
        private bool IncludeMarkers(StreamWriter stream, int index, string sep, double[,] result2D)
        {
            try
            {
                MarkersCollection marksC = ((IRImageRenderingInfo)_vidHelper.MovieObject).Markers;
                List<IRMarker> marksList = new List<IRMarker>(); 

                // Standard Markers
                IRMarker centerPoint = marksC.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT);
                IRMarker centerBox = marksC.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);
                IRMarker coldestPoint = marksC.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
                IRMarker hottestPoint = marksC.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
                // Only add them to the list if any are visible
                if (centerPoint.Visible) marksList.Add(centerPoint);
                if (centerBox.Visible) marksList.Add(centerBox);
                if (coldestPoint.Visible) marksList.Add(coldestPoint);
                if (hottestPoint.Visible) marksList.Add(hottestPoint);

                // User defined markers
                int cnt = marksC.GetUserDefinedMarkerCount();
                for (int i = 0; i < cnt; i++)
                {
                    if(marksC.GetUserDefinedMarkerByIndex(i).Visible)
                        marksList.Add(marksC.GetUserDefinedMarkerByIndex(i));
                }
                string unitLabel;
                // The label follows the settings unit, while the values use _vidHelper.TempUnit.
                // Any unit other than Celsius or Fahrenheit gets the K label.
                switch (Settings.Default.TemperatureUnit)
                {
                    case TemperatureUnit.Celsius:
                        unitLabel = " (°" + "C)";
                        break;
                    case TemperatureUnit.Fahrenheit:
                        unitLabel = " (°" + "F)";
                        break;
                    default:
                        unitLabel = " (°" + "K)";
                        break;
                }

                stream.WriteLine();
                foreach (IRMarker rm in marksList)
                {
                    // The header row is repeated in front of every marker's block.
                    stream.WriteLine(LanguageLookup.GetString("LABEL") + sep + LanguageLookup.GetString("EMISSIVITY") + sep + LanguageLookup.GetString("BACKGROUND") + unitLabel + sep + LanguageLookup.GetString("AVERAGE") + unitLabel + sep + LanguageLookup.GetString("MINIMUM") + unitLabel + sep + LanguageLookup.GetString("MAXIMUM") + unitLabel + sep + LanguageLookup.GetString("POINTS") + unitLabel);
                    stream.Write(rm.Name + sep + Math.Round(rm.GetEmissivity(), 2) + sep + Math.Round(rm.GetBackgroundTemp(_vidHelper.TempUnit), 2) + sep + Math.Round(rm.GetAvgTemp(index, _vidHelper.TempUnit), 2) + sep + Math.Round(rm.GetMinTemp(index, _vidHelper.TempUnit), 2) + sep + Math.Round(rm.GetMaxTemp(index, _vidHelper.TempUnit), 2) + sep);

                    // For the point markers and rectangles, the points column repeats the rounded
                    // average. Example: an average of 23.456 appears as 23.46 in both columns.
                    if (rm.Type == IR_MARKER_TYPE.RECTANGLE || rm.Type == IR_MARKER_TYPE.STD_CENTER_POINT || rm.Type == IR_MARKER_TYPE.STD_COLDEST_POINT || rm.Type == IR_MARKER_TYPE.STD_HOTTEST_POINT)
                    {
                        stream.Write(Math.Round(rm.GetAvgTemp(index, _vidHelper.TempUnit), 2));
                    }
                    // The first point value ends the value row in the points column. Each later
                    // value follows six separators on a new line, one for each of the six fields
                    // before it, so it lines up under the same column. The trailing separators are
                    // ended by the blank lines after the block.
                    if (rm.Type == IR_MARKER_TYPE.LINE)
                    {
                        // for waveforms we list all points on the line
                        var gpArray = GetAllSensorPoints(rm) as List<System.Drawing.Point>;
                        if (gpArray == null) return false;
                        foreach (var p in gpArray)
                        {
                            // Points are (x, y) sensor positions, so they index result2D as
                            // [column, row], the same layout as the grid.
                            stream.WriteLine(Math.Round(result2D[p.X, p.Y], 2));
                            stream.Write(sep + sep + sep + sep + sep + sep);
                        }
                    }

                    if (rm.Type == IR_MARKER_TYPE.POLYGON)
                    {
                        var gpArray = GetAllSensorPoints(rm) as List<System.Drawing.Point>;
                        if (gpArray == null) return false;
                        // Polygon points are printed one sensor row per line, and a new line
                        // starts whenever Y changes. Example: (3,5), (4,5), (3,6) give "t,t," and
                        // then "t," on the next line. An empty point list makes First throw, and
                        // the method returns false.
                        int lastrow = gpArray.First().Y;
                        stream.WriteLine();
                        stream.WriteLine(",,,,");
                        foreach (System.Drawing.Point p in gpArray)
                        {
                            if (p.Y == lastrow)
                            {
                                stream.Write(Math.Round(result2D[p.X, p.Y], 2) + sep);
                            }
                            else
                            {
                                lastrow = p.Y;
                                stream.WriteLine();
                                stream.Write(Math.Round(result2D[p.X, p.Y], 2) + sep);
                            }
                        }
                    }
                    stream.WriteLine();
                    stream.WriteLine();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks marker raster 0 line by line and adds one point for each x value at that line's Y,
        /// in the iterator's order. A null iterator yields an empty list, never null.
        /// </summary>
        private IEnumerable<System.Drawing.Point> GetAllSensorPoints(IRMarker marker)
        {
            List<System.Drawing.Point> ptlist = new List<System.Drawing.Point>();

            // prepare for line iteration
            IRasterizedIRMarkerIterator rmIterator = marker.GetMarkerRaster(0);
            bool bStop;
            int Y;
            if (rmIterator != null)
            {
                int[] gpList = rmIterator.GetFirstRasterLine(out Y);

                do
                {
                    for (int i = 0; i < gpList.Length; i++)
                    {
                        ptlist.Add(new System.Drawing.Point(gpList[i], Y));
                    }
                    // MoveNext is called before GetNextRasterLine. The loop ends when either
                    // MoveNext reports no more lines or the next line comes back null.
                    bStop = !rmIterator.MoveNext();
                    gpList = rmIterator.GetNextRasterLine(out Y);
                    if (gpList == null) bStop = true;
                } while (!bStop);
            }
            return ptlist;
        }


        /// <summary>
        /// Centres the text horizontally and places its top 1.5 text-heights above the bottom edge.
        /// Example: a 480-pixel-high image and a 20-pixel text height give y = 450. The bitmap is
        /// changed in place and returned.
        /// </summary>
        private static Image AddDateTimeStamp(Image bmap, string timeStamp)
        {
            try
            {
                using (Graphics gp = Graphics.FromImage(bmap))
                {
                    using (Font fnt = GetFont(bmap.Size))
                    {
                        SolidBrush white = new SolidBrush(System.Drawing.Color.White);
                        SolidBrush black = new SolidBrush(System.Drawing.Color.Black);

                        var sizeString = gp.MeasureString(timeStamp, fnt);
                        int x = (int)((bmap.Width - sizeString.Width) / 2);
                        int y = (int)(bmap.Height - (sizeString.Height * 1.5));

                        // Draw a silhouette around the black by drawing with black at slightly different positions
                        gp.DrawString(timeStamp, fnt, black, x - 1, y);
                        gp.DrawString(timeStamp, fnt, black, x, y - 1);
                        gp.DrawString(timeStamp, fnt, black, x + 1, y);
                        gp.DrawString(timeStamp, fnt, black, x, y + 1);

                        // Draw the white text for real in the right position
                        gp.DrawString(timeStamp, fnt, white, x, y);
                    }
                }
            }
            catch (Exception)
            {
                // ignore exception: when the format is not supported in my system
            }
            return bmap;
        }

        /// <summary>
        /// Picks the point size from the image width: up to 640 gives 8, up to 1000 gives 16, up to
        /// 1500 gives 24, up to 2000 gives 36, and above that 48. Example: a 1280-pixel frame gets
        /// 24.
        /// </summary>
        private static Font GetFont(Size drawingAreaSize)
        {
            float size = 8;
            if (drawingAreaSize.Width > 2000)
            {
                size = 48;
            }
            else if (drawingAreaSize.Width > 1500)
            {
                size = 36;
            }
            else if (drawingAreaSize.Width > 1000)
            {
                size = 24;
            }
            else if (drawingAreaSize.Width > 640)
            {
                size = 16;
            }
            return new Font(System.Drawing.FontFamily.GenericSansSerif, size, FontStyle.Regular);
        }


        private static Image Overlay(Image bottom, Image top)
        {
            // Both casts throw InvalidCastException for an image that is not a Bitmap. Inside a
            // worker handler this becomes the error shown by OnComplete.
            var m_firstFrame = (Bitmap)bottom;  //It will be overlaid at the bottom.
            var m_secondFrame = (Bitmap)top;    //It will be overlaid on top.

            using (Graphics g = Graphics.FromImage(m_firstFrame))
            {
                // Drawing modifies the bottom bitmap and returns that same object. Callers rely on
                // this, and the original bottom image is changed. The top image is drawn at its
                // size in pixels, whatever either image's DPI (bitmaps made from raw pixels have
                // none under libgdiplus, where setting the bottom's on the top fails).
                g.DrawImage(m_secondFrame, new Rectangle(0, 0, m_secondFrame.Width, m_secondFrame.Height));
            }

            return m_firstFrame;
        }


        /// <summary>
        /// Save bitmap image according to specified image type
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="filename"></param>
        /// <param name="exportFormat"></param>
        /// <returns></returns>
        private static bool SaveBitmap(Image bmp, ImageFormat exportFormat, string filename)
        {
            // Returns true only if the save, the replacement and the creation-time update all
            // succeed. A file left in place after SetCreationTime fails still returns false.
            bool success = false;
            // The image is written under a side name first. Example: scan_1.png is saved as
            // scan_1.png-tmp and then renamed, so an existing scan_1.png is only replaced once a
            // new file exists.
            var tmpFilename = filename + "-tmp";

            if (bmp.PixelFormat != PixelFormat.Format32bppArgb && bmp.PixelFormat != PixelFormat.Format32bppRgb)
            {
                // Images in any format other than 32bpp RGB or ARGB are redrawn into a new 32bpp
                // ARGB bitmap. That copy is saved, and the caller's image is left as it was.
                Bitmap bitmap = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(bitmap))
                {
                    gr.DrawImage(bmp, 0, 0);
                }
                bmp = bitmap;
            }

            try
            {
                bmp.Save(tmpFilename, exportFormat);
                if (File.Exists(tmpFilename))
                {
                    // File.Move throws when the target exists, so the old file is deleted first.
                    if (File.Exists(filename))
                        File.Delete(filename);
                    File.Move(tmpFilename, filename);
                    // if we can write into its directory, set the creation date
                    try
                    {
                        File.SetCreationTime(filename, DateTime.Now);
                        success = true;
                    }
                    catch { }
                }

            }
            catch (Exception)
            {
                // Not all image formats are supported, some unsupported ones need to be ignored
            }
            return success;
        }

        private static string GetSeparator(string format)
        {
            string sep;
            // The match is exact and case-sensitive: ".TXT" falls to the default and gets a comma,
            // not a tab.
            switch (format)
            {
                case ".csv":
                    sep = ","; break;
                case ".txt":
                    sep = "\t"; break;
                default:
                    sep = ","; break;
            }
            return sep;
        }

        public void Dispose()
        {
            // Disposes the helper this manager was built with, including one passed in by a
            // caller.
            _vidHelper.Dispose();
        }
    }
}
