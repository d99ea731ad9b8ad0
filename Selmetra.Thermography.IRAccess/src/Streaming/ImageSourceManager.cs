/*
 * Wraps one camera engine in an image source chosen by the device type the engine reports, then
 * passes frame-callback registration, emissivity settings, subscriptions, recording and snapshot
 * saving through to that source. An optional static frame queue copies each rendered frame into a
 * cache that GetCurrentDataFrame drains, while a background thread keeps that cache and the
 * handed-out frames capped at a few entries and disposes the oldest. The queues, the started flag
 * and the cleaning thread are shared between the event thread, the caller and the cleaner, so
 * StartStaticFrameEventQueue must run before GetCurrentDataFrame returns anything. Dispose stops
 * any recording, drains both queues, then closes the image source, the camera connection and the
 * GigE keep-alive threads, in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Threading;
using Selmetra.Thermography.IRAccess.ImageProcessing;
using Selmetra.Thermography.IRAccess.Infrastructure.Logging;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.PhantomImaging;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.GigE;


namespace Selmetra.Thermography.IRAccess.Streaming
{
    /// <summary>
    /// Class that establsihes the layer of abstraction that thermography applications can interact with IR and VL data.
    /// </summary>
    public class ImageSourceManager : IDisposable
    {
        /// <summary>
        /// Stays null when the engine is null or when its reported type and its interface do not
        /// match, and most members below use it without a null check.
        /// </summary>
        private IrImageSource _imageSource;
        private StreamingDevice _streamingDeviceType;

        //fields added for static frame capture
        private Thread _queueCleaningThread;
        /// <summary>
        /// Frames copied by UpdateCurrentFrame and not yet taken by GetCurrentDataFrame, oldest
        /// first.
        /// </summary>
        private ConcurrentQueue<Flat_FrameEventArgs> _frameQueue;
        /// <summary>
        /// Frames already returned to callers, kept so they can be disposed later by the cleaning
        /// thread, StopStaticFrameEventQueue or Dispose.
        /// </summary>
        private ConcurrentQueue<Flat_FrameEventArgs> _handleQueue;
        /// <summary>
        /// Also serves as the loop condition of the cleaning thread, so clearing it ends that
        /// thread.
        /// </summary>
        private bool staticQueueStarted = false;
        private bool _isRecording = false;

        private RecordingSettings _movieRecordingSettings;

        /// <summary>
        /// With 3, the pending queue keeps at most 3 frames and the handed-out queue at most 4.
        /// </summary>
        int maxAllowedFrameLag = 3;
        //recording configuration
        private moviePlayState _currentPlayState;

        public ImageSourceManager(Camera_Interface engine)
        {
            // A null engine leaves the manager with no image source, so calls that use
            // _imageSource directly will throw.
            if (engine == null) return;
            _streamingDeviceType = engine.SelfIdentify();

            // The device type picks the image source, and the cast must also succeed or no source
            // is created.
            if (_streamingDeviceType == StreamingDevice.Phantom)
            {
                var pce = engine as PhantomCamera_Interface;
                if (pce != null)
                {
                    _imageSource = new PhantomImageSource(pce);
				}
            }


            if (_streamingDeviceType == StreamingDevice.GigE)
            {
                var sce = engine as StreamingCamera_Interface;
                if (sce != null)
                {
                    _imageSource = new StreamingImageSource(sce);
				}
            }

        }

        /// <summary>
        /// Event for thermography applications to start receiving data
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool RegisterFrameCallback(IrImageSource.RenderFrameReceivedHandler callback)
        {
            // Returns true even when there is no image source, in which case nothing is attached.
            try
            {
                if (_imageSource != null)
                {
                    _imageSource.RenderFrameReceived += callback;
                }

                return true;
            }
            catch { }

            //failure
            return false;
        }

        /// <summary>
        /// unsubscribe from the IR/VL data event
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool UnregisterFrameCallback(IrImageSource.RenderFrameReceivedHandler callback)
        {
            // Returns true even when there is no image source, in which case nothing is detached.
            try
            {
                if(_imageSource != null)
                {
                    _imageSource.RenderFrameReceived -= callback;
                }

                return true;
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Set environmental conditions to adjust the thermography application's output temperature
        /// </summary>
        /// <param name="emissivity"></param>
        /// <param name="bgTemp"></param>
        /// <param name="tempUnit"></param>
        /// <param name="transmission"></param>
        public void SetEBT(double emissivity, double bgTemp, TemperatureUnit tempUnit, double transmission)
        {
            // Assumes the constructor created an image source.
            _imageSource.TempUnit = tempUnit;
            _imageSource.BackgroundTemp = bgTemp;
            _imageSource.Emissivity = emissivity;
            _imageSource.Transmission = transmission;
        }

        /// <summary>
        /// start receiving IR and/or VL data from this application's event
        /// </summary>
        /// <param name="e"></param>
        public void Subscribe(EventElements e)
        {
            _imageSource.FrameEventController.Subscribe(e);
        }


        /// <summary>
        /// stop receiving IR and/or VL data from this application
        /// </summary>
        /// <param name="e"></param>
        public void Unsubscribe(EventElements e)
        {
            _imageSource.FrameEventController.Unsubscribe(e);
        }


        /// <summary>
        /// Starts caching incoming frames in a queue and the thread that trims it
        /// </summary>
        /// <returns></returns>
        public void StartStaticFrameEventQueue()
        {
            // A second start while running does nothing, so the queues and thread are created only
            // once per start/stop cycle.
            if (!staticQueueStarted)
            {
                // Set before the thread starts, because CleanFrameEventQueue loops only while this
                // flag is true and would exit at once otherwise.
                staticQueueStarted = true;
                _frameQueue = new ConcurrentQueue<Flat_FrameEventArgs>();
                _handleQueue = new ConcurrentQueue<Flat_FrameEventArgs>();

                _queueCleaningThread = new Thread(() => this.CleanFrameEventQueue());
                _queueCleaningThread.Name = "Queue Cleaning Thread";
                _queueCleaningThread.Start();

                // Blocks in 50 ms steps until the cleaning thread is running, so trimming is
                // active before the first frame arrives.
                while (!_queueCleaningThread.IsAlive)
                {
                    Thread.Sleep(50);
                }

                // Attached last, after both queues exist, so UpdateCurrentFrame never sees them
                // missing during startup.
                RegisterFrameCallback(this.UpdateCurrentFrame);
            }

        }

        /// <summary>
        /// Stop caching incoming frames and release the queued frames
        /// </summary>
        public void StopStaticFrameEventQueue()
        {
            Thread.Sleep(10);//allow other threads to finish
            if (staticQueueStarted)
            {
                // Detached first so no new frames are enqueued while the queues are being drained.
                UnregisterFrameCallback(this.UpdateCurrentFrame);

                // Clearing the flag lets the cleaning thread leave its loop.
                staticQueueStarted = false;

                // Every pending frame is disposed, and setting the field to null makes later
                // GetCurrentDataFrame calls return null at once.
                if (_frameQueue != null)
                {
                    while (_frameQueue.Count > 0)
                    {
                        Flat_FrameEventArgs removed;
                        _frameQueue.TryDequeue(out removed);
                        removed.Dispose();
                    }
                    _frameQueue = null;
                }

                // Frames already returned to callers are disposed here too, so callers must not
                // use them after stopping.
                if (_handleQueue != null)
                {
                    while (_handleQueue.Count > 0)
                    {
                        Flat_FrameEventArgs removed;
                        _handleQueue.TryDequeue(out removed);
                        removed.Dispose();
                    }
                    _handleQueue = null;
                }
            }
        }


        /// <summary>
        /// get current frame
        /// </summary>
        /// <returns></returns>
        public Flat_FrameEventArgs GetCurrentDataFrame()
        {
            try
            {
                // Returns null immediately when the static queue was never started or has been
                // stopped.
                if (_frameQueue != null)
                {
                    Flat_FrameEventArgs returnObj;

                    // Tries up to 50 times with a 10 ms sleep after each empty attempt, so a
                    // caller waits about half a second of sleep time before getting null.
                    int wait = 50;
                    while (wait > 0)
                    {
                        _frameQueue.TryDequeue(out returnObj);
                        // The returned frame is also placed in the handed-out queue, where the
                        // cleaning thread disposes it once more than maxAllowedFrameLag + 1 frames
                        // are there; with a lag of 3, a caller's frame stays valid only until
                        // about four newer frames have been taken.
                        if (returnObj != null)
                        {
                            //transfer to handling queue
                            _handleQueue.Enqueue(returnObj);

                            //return this object
                            return returnObj;
                        }
                        else
                        {
                            //wait for an image to be added to the queue
                            Thread.Sleep(10);
                        }
                        
                        wait--;
                    }
                }
                // Also reached when no frame arrived within the wait budget.
                return null;
            }
            catch { }

            return null;
        }


        /// <summary>
        /// Keeps the frame queues trimmed to the allowed frame lag
        /// </summary>
        private void CleanFrameEventQueue()
        {
            // Any exception ends the thread silently, after which the queues are no longer
            // trimmed.
            try
            {
                while (staticQueueStarted)
                {
                    // Waits while the queues are not yet assigned or have just been released.
                    if(_frameQueue == null)
                    {
                        Thread.Sleep(1);
                    }
                    else
                    {
                        // Drops the oldest pending frames so a slow caller gets recent data; with
                        // 5 frames queued and a lag of 3, the two oldest are disposed.
                        while (_frameQueue.Count > maxAllowedFrameLag)
                        {
                            Flat_FrameEventArgs remove;
                            _frameQueue.TryDequeue(out remove);//remove an object that is currently in queue
                            if (remove != null)
                            {
                                remove.Dispose();
                                remove = null;
                            }
                        }

                        // Trims the handed-out queue to one more than the frame lag, disposing the
                        // oldest frames first.
                        while (_handleQueue.Count > maxAllowedFrameLag + 1)
                        {
                            Flat_FrameEventArgs remove;
                            _handleQueue.TryDequeue(out remove);//remove an object that is currently in queue
                            if (remove != null)
                            {
                                remove.Dispose();
                                remove = null;
                            }
                        }
                        // The 1 ms pause keeps the loop from spinning the processor at full load.
                        Thread.Sleep(1);
                    }
                }                
            }
            catch { }
        }

        /// <summary>
        /// updates and caches the frame event with the most recent frame
        /// </summary>
        /// <param name="frameEventArgs"></param>
        private void UpdateCurrentFrame(object s, FrameEventArgs frameEventArgs)
        {
            try
            {
                // Frames arriving before the queue exists or after it is released are ignored.
                if (_frameQueue != null && frameEventArgs != null)
                {
                    // A new flat frame is built on every event, copying the frame index and only
                    // the fields marked as set; unset fields keep their defaults.
                    Flat_FrameEventArgs currentFrame = new Flat_FrameEventArgs();
                    currentFrame.FrameIndex = frameEventArgs.FrameIndex;
                    {
                        if (frameEventArgs.TemperatureData_Celcius.WasSet)
                        {
                            currentFrame.TemperatureData_Celcius = frameEventArgs.TemperatureData_Celcius.Value;
                        }

                        if (frameEventArgs.IR_PixelData_Energy.WasSet)
                        {
                            currentFrame.IR_PixelData_Energy = frameEventArgs.IR_PixelData_Energy.Value;
                        }


                        if (frameEventArgs.IR_Bitmap.WasSet)
                        {
                            // The bitmaps are copied so the cached frame owns its own images.
                            // frameEventArgs is shared with the application's own callbacks, so
                            // it is not disposed here.
                            currentFrame.IR_Bitmap = new Bitmap(frameEventArgs.IR_Bitmap.Value);
                        }

                        if (frameEventArgs.VL_Bitmap.WasSet)
                        {
                            currentFrame.VL_Bitmap = new Bitmap(frameEventArgs.VL_Bitmap.Value);
                        }

                        // The null-conditional guards against StopStaticFrameEventQueue or Dispose
                        // nulling the queue after the earlier check.
                        _frameQueue?.Enqueue(currentFrame); //drop off the most recent frame in a queue
                    }

                }

            }
            catch { }
        }



        public int GetFrameCount()
        {
            // Forwards to the image source and assumes one was created.
            return _imageSource.GetFrameCount();
        }

        public void Dispose()
        {
            // The pauses in this method give other threads time to finish in-flight calls before
            // resources are released.
            Thread.Sleep(50);

            //make sure to kill recording thread before closing streaming
            if (this.IsRecording)
            {
                // ExecuteVideoRecording toggles, so when recording is active this call stops it.
                ExecuteVideoRecording();
            }

            //clear static queues
            staticQueueStarted = false;
            // Same draining as StopStaticFrameEventQueue, but skips nulls and does not detach the
            // frame callback.
            if (_frameQueue != null)
            {
                while (_frameQueue.Count > 0)
                {
                    Flat_FrameEventArgs removed;
                    _frameQueue.TryDequeue(out removed);
                    if (removed != null)
                    {
                        removed.Dispose();
                    }
                }
                _frameQueue = null;
            }
            

            if (_handleQueue != null)
            {
                while (_handleQueue.Count > 0)
                {
                    Flat_FrameEventArgs removed;
                    _handleQueue.TryDequeue(out removed);
                    if(removed != null)
                    {
                        removed.Dispose();
                    }
                }
                _handleQueue = null;
            }


            //good to finish other calls before closing out
            Thread.Sleep(200);

            //dispose image source
            _imageSource.Dispose(); 
            
            //stops the thread that listens for allowing commands to be sent to the device
            if (StreamingCameraEngine.Instance != null)
            {
                // Closes the shared engine's camera connection when that engine instance exists.
                StreamingCameraEngine.Instance.CloseCameraConnection();
            }

            //stops the KEEP_ALIVE threading for the GigE Engine
            GigEVision_ControlChannelAgent.StopThreads();
        }

        public void Close()
        {
            this.Dispose();
        }

        #region Video/Photo Acquisition
        /// <summary>
        /// Set by ExecuteVideoRecording and cleared by ImageSource_StopRecordingEvent when the
        /// source ends a timed recording.
        /// </summary>
        public bool IsRecording
        {
            get { return _isRecording; }
            set
            {
                if (_isRecording != value)
                {
                    _isRecording = value;
                }
            }
        }

        public RecordingSettings MovieRecordingSettings
        {
            get { return _movieRecordingSettings; }
            set
            {
                if (value != _movieRecordingSettings)
                {
                    _movieRecordingSettings = value;
                }
            }
        }

        //Used by image source class to break out of AREC streaming loop if recording has finished (at set time instance)
        void ImageSource_StopRecordingEvent(object sender, EventArgs e)
        {
            // Only clears the flag; the subscription to the source's event stays until
            // ExecuteVideoRecording is called again.
            IsRecording = false;
        }

        public moviePlayState CurrentPlayState
        {
            get { return _currentPlayState; }
            set
            {
                if (_currentPlayState != value)
                {
                    _currentPlayState = value;
                }
            }
        }

        /// <summary>
        /// invoke video recording operation from image source.
        /// </summary>
        public void ExecuteVideoRecording()
        {
            // Nothing happens until recording settings have been assigned.
            if (this.MovieRecordingSettings != null)
            {
                // The source's own IsRecording, not this manager's flag, decides whether this call
                // starts or stops.
                if (this._imageSource is PhantomImageSource)
                {
                    var ims = this._imageSource as PhantomImageSource;
                    if (!ims.IsRecording)
                    {
                        //start recording
                        ims.StartRecording(this.MovieRecordingSettings);
                        // Starting also subscribes to the stop event so a recording that ends on
                        // its own clears IsRecording.
                        this.IsRecording = true;
                        ims.StopRecordingEvent += ImageSource_StopRecordingEvent;
                        this.CurrentPlayState = moviePlayState.recording;
                    }
                    else
                    {
                        //stop recording
                        ims.StopRecording();
                        // Stopping unsubscribes again and returns the play state to streaming.
                        IsRecording = false;
                        ims.StopRecordingEvent -= ImageSource_StopRecordingEvent;
                        this.CurrentPlayState = moviePlayState.streaming;
                    }
                }

                // Same toggle for the streaming source.
                if (this._imageSource is StreamingImageSource)
                {
                    var ims = this._imageSource as StreamingImageSource;
                    if (!ims.IsRecording)
                    {
                        //start recording
                        ims.StartRecording(this.MovieRecordingSettings);
                        this.IsRecording = true; //set global parameter
                        ims.StopRecordingEvent += ImageSource_StopRecordingEvent;
                        this.CurrentPlayState = moviePlayState.recording;
                    }
                    else
                    {
                        //stop recording
                        ims.StopRecording();
                        this.IsRecording = false; //set global parameter
                        ims.StopRecordingEvent -= ImageSource_StopRecordingEvent;
                        this.CurrentPlayState = moviePlayState.streaming;
                    }
                }
            }
        }
        #endregion

        #region Capture Photo

        public void ExecuteCaptureImage(string path, bool showProgressBar)
        {
            IRDataFrame df = null;
            VisibleDataFrame vl = null;

            //get Image source's data frame
            if (_imageSource != null)
            {
                // Takes the frames the image source has kept, so the saved image is whatever that
                // source last stored.
                df = _imageSource.SavedIRDataFrame;
                vl = _imageSource.SavedVisibleDataFrame;
            }

            //set filename
            int tempFileCounter = 0;
            string filename = String.Empty;
            do
            {
                // Picks the first unused counter; for path "scan", it tries "scan_0000.IS2", then
                // "scan_0001.IS2" if that exists, and so on.
                filename = path + "_" + tempFileCounter.ToString("0000") + ".IS2";
                tempFileCounter++;

            } while (File.Exists(filename));

            //go through the process of saving the file
            if (df != null)
            {
                // Without a stored IR frame nothing is saved, though a file name was still chosen.
                if (_imageSource is StreamingImageSource)
                {
                    SaveStreamingIs2((_imageSource as StreamingImageSource), (df as IRDataFrame_Streaming), (vl as VisibleDataFrame_Streaming), filename, showProgressBar);
                }
                else if (_imageSource is PhantomImageSource)
                {
                    // The visible frame is not passed on for Phantom sources.
                    SavePhantomIs2((df as IRDataFrame_Phantom), null, filename, showProgressBar);
                }
            }
        }

       private void SaveStreamingIs2(
            StreamingImageSource sis,
            IRDataFrame_Streaming df,
            VisibleDataFrame_Streaming vl,
            string filename,
            bool showProgressBar
            )
        {
            // Returns without writing a file when the source or the IR frame is missing.
            if (sis == null || df == null) return;
            Bitmap visibleBmp = null;

            if (vl?.GetBitmap() != null)
            {
                visibleBmp = vl.GetBitmap(); 
            }

            // The source builds a nested dictionary; IR data is added under "Images" then "Main",
            // and the whole map is written as the IS2 archive.
            Dictionary<string, object> dataMap = sis.CreateOnlineSourceData(df);
            if (dataMap.ContainsKey("Images"))
            {
                Dictionary<string, object> images = dataMap["Images"] as Dictionary<string, object>;
                if (images.ContainsKey("Main"))
                {
                    Dictionary<string, object> irChannel = images["Main"] as Dictionary<string, object>;

                    // The metadata entry gets the current palette scheme and a timestamp from the
                    // local clock at save time.
                    if (irChannel.ContainsKey("IRImageInfo.gpbenc"))
                    {
                        //IR Metadata from Streaming frame
                        var irMetaData = irChannel["IRImageInfo.gpbenc"] as THERMAL_IMAGE_INFO_DATA_VGPB;
                        // A date-time block is created when missing so the fields below can be
                        // written.
                        if (irMetaData.imageDateTime == null)
                            irMetaData.imageDateTime = new THERMAL_IMAGE_DATE_TIME();

                        //save paletteScheme stamp to irMetadata in IS2
                        irMetaData.irPaletteSetup.paletteScheme = _imageSource.Palette.PaletteScheme;
                        
                        //add timestamp
                        DateTime now = DateTime.Now;
                        irMetaData.imageDateTime.year4Digits = now.Year;
                        irMetaData.imageDateTime.month = now.Month;
                        irMetaData.imageDateTime.day = now.Day;
                        // Stores the time of day in milliseconds; 13:30:00 gives 48,600,000.
                        irMetaData.imageDateTime.millisecondsSinceStartOfTheDay = (int)now.TimeOfDay.TotalMilliseconds;
                    }

                    // A visible image is added only when a bitmap exists and the stream mode is
                    // not IR-only.
                    if (vl?.GetBitmap() != null && visibleBmp != null && sis.CurrentStreamingMode.Mode != StreamMode.IrOnly)
                    {
                        //get IR Metadata for VL Metadata
                        Size irSize = new Size(visibleBmp.Width, visibleBmp.Height);

                        //modify VL Metadata if it exists
                        var vlMetaData = irChannel.ContainsKey("VLImageInfo.gpbenc") ? irChannel["VLImageInfo.gpbenc"] as VL_IMAGE_METADATA_VGPB : null;
                        if (vlMetaData != null)
                        {
                            // When visible metadata exists, its data width and height are used for
                            // the file-name key instead of the bitmap size.
                            irSize = new Size(vlMetaData.vlDataWidth, vlMetaData.vlDataHeight);

                            //Upscale to full VL size
                            Rectangle irCrop = new Rectangle(new Point((visibleBmp.Width - df.IrHeader.IrWidth) / 2,
                                                                        (visibleBmp.Height - df.IrHeader.IrHeight) / 2),
                                                             new Size((int)df.IrHeader.IrWidth, (int)df.IrHeader.IrHeight));
                            // Cuts out the centred region the size of the IR frame; for a 640x480
                            // visible bitmap and a 320x240 IR frame, the rectangle starts at
                            // (160,120) and is 320x240.
                            visibleBmp = visibleBmp.Clone(irCrop, visibleBmp.PixelFormat); //crop returns actual IR video at Size (vlMetaData.fsModeFOVWindowWidth, vlMetaData.fsModeFOVWindowHeight)

                            //account FOV mode in VL metadata
                            vlMetaData.pipModeAreaHeight = vlMetaData.pipModeAreaWidth = -1;
                            // Setting the picture-in-picture fields to -1 and the full-screen
                            // window to the IR size at origin makes the metadata describe the
                            // cropped image.
                            vlMetaData.pipModeFOVWindowHeight = vlMetaData.pipModeFOVWindowWidth = -1;
                            vlMetaData.fsModeFOVWindowWidth = df.IrHeader.IrWidth;
                            vlMetaData.fsModeFOVWindowHeight = df.IrHeader.IrHeight;
                            vlMetaData.fsModeFOVWindowX = vlMetaData.fsModeFOVWindowY = 0;
                        }

                        // The key is built from the chosen size by StringUtilities, and
                        // Dictionary.Add throws if the map already has that key.
                        string encodedName = StringUtilities.EncodingSizeIntoFilename(irSize, ".jpg");
                        irChannel.Add(encodedName, visibleBmp);
                    }
                    else
                    {
                        //release the VL metadata reference if bitmap is null
                        if (irChannel.ContainsKey("VLImageInfo.gpbenc"))
                        {
                            var vlMetaData = irChannel["VLImageInfo.gpbenc"] as VL_IMAGE_METADATA_VGPB;
                            vlMetaData = null;
                        }
                    }

                    //raw byte stream - Required
                    if (df.PixelDataInBytes != null)
                    {
                        // The raw IR bytes are added only when the frame has them.
                        irChannel.Add("IR.data", df.PixelDataInBytes);
                    }

                    //used to load streaming geometry if it exists
                    irChannel.Add("Streaming.Header", df.IrHeader);
                }
            }

            // Writes the assembled map to the chosen file name.
            ZipFileLoader.SaveToZip(filename, dataMap, showProgressBar: showProgressBar);
        }

        private void SavePhantomIs2(
            IRDataFrame_Phantom df,
            VisibleDataFrame_Phantom vl,
            string filename,
            bool showProgressBar
            )
        {
            if (df == null)
                return;

            // The current palette is written into the IRB header so the saved file keeps the
            // on-screen palette.
            PaletteSchemes paletteSchem = _imageSource.Palette.PaletteScheme;

            PhantomWrapper.VC_IRB_IRDATA_HEADER irbHeader = df.IrbIRHeader;
            irbHeader.Palette = PhantomWrapper.OpenAccessPaletteToPhantomPalette(paletteSchem);
            // The changed header is assigned back to the frame before it is written to file.
            df.IrbIRHeader = irbHeader;

            //create irb file
            string tempPath = Path.GetTempFileName();
            // GetTempFileName creates an empty file; a second name with ".IRB" appended is used
            // for the real temporary file, and the empty one is deleted next.
            TemporaryFileProxy tfp = TemporaryFileProxy.New(tempPath + ".IRB");

            try
            {
                File.Delete(tempPath);
            }
            catch { }

            df.WriteToFile(tfp.Filename, null);

            //import irb file
            string tfpName = filename;
            // The import may change the file name through the ref argument, and that returned name
            // is used for the save.
            Dictionary<string, object> iM = ZipFileLoader.ImportIRBFile_static(tfp.Filename, ref tfpName, null, showProgressBar);

            //save irb file to is2
            ZipFileLoader.SaveToZip(tfpName, iM, showProgressBar: showProgressBar);

            //clean up
            tfp.ReleaseReference();
            // The temporary IRB file proxy is released after the IS2 archive is written.
            tfp.Dispose();
            tfp = null;
        }
        #endregion
    }
}
