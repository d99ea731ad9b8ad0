using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using ClrMarshal;
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRAccess1
{
    /// <summary>
    /// ISI(InstantSenseImage) on-the-fly image file
    /// </summary>
    [DefaultProperty("IRBitmap")]
    internal abstract partial class IRMovieObjectISI : PrivatePropertiesContainer, IRMovieObject, IRMovie, INotifyPropertyChanged, IPropertyChangeWatcher,
                                                       EmissivityBGTempTransmission, MarkersCollection, CalibrationInfo, IRImageInfo
    {
        #region Class (static) members
        /// <summary>
        /// 'managed' superset constants for IRMovieObjectISI._imageObj.GetInterpolationMode(bool)
        /// </summary>
        internal static readonly InterpolationMode[] SupportedIRPortionInterpolationModes = new InterpolationMode[]
			{
				InterpolationMode.Bicubic, InterpolationMode.Bilinear, InterpolationMode.Default, InterpolationMode.High,
				InterpolationMode.HighQualityBicubic, InterpolationMode.HighQualityBilinear,
				InterpolationMode.Low, InterpolationMode.NearestNeighbor
			};

        /// <summary>
        /// 'managed' superset constants for IRMovieObjectISI._imageObj.GetVLInterpolationMode(bool)
        /// </summary>
        internal static readonly InterpolationMode[] SupportedVLPortionInterpolationModes = SupportedIRPortionInterpolationModes;

        /// <summary>
        /// 'managed' superset constants for System.Drawing.Imaging.PixelFormat
        /// </summary>
        internal static readonly PixelFormat[] SupportedBitmapFormats = new PixelFormat[]
			{
				PixelFormat.Format32bppRgb, PixelFormat.Format32bppArgb,
				PixelFormat.Format24bppRgb, PixelFormat.Format16bppRgb565
			};

        /// <param name="pixelFormat">pixelFormat</param>
        /// <returns>true iff the pixel format is supported</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsSupportedPixelFormat(PixelFormat pixelFormat)
        {
            // Delegates to the movie base class, so the answer follows IRMovieObjectBase's own
            // rule rather than the SupportedBitmapFormats array declared above; changing that
            // array alone does not change what this method accepts.
            return IRMovieObjectBase.IsSupportedPixelFormat(pixelFormat);
        } // IsSupportedPixelFormat(PixelFormat)(static)

        /// <summary>
        /// 'managed' superset constants for IRMovieObjectISI._imageObj.GetInterpolationMode(bool)
        /// </summary>
        /// <param name="mode">mode</param>
        /// <returns>true iff the interpolation mode is supported</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsSupportedIRInterpolationMode(InterpolationMode mode)
        {
            // Same delegation as for pixel formats: the IR interpolation check is decided by
            // IRMovieObjectBase, not by SupportedIRPortionInterpolationModes in this class.
            return IRMovieObjectBase.IsSupportedIRInterpolationMode(mode);
        } // IsSupportedIRInterpolationMode(InterpolationMode)(static)

        /// <summary>
        /// 'managed' superset constants for IRMovieObjectISI._imageObj.GetVLInterpolationMode(bool)
        /// </summary>
        /// <param name="mode">mode</param>
        /// <returns>true iff the interpolation mode is supported</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsSupportedVLInterpolationMode(InterpolationMode mode)
        {
            // The VL check is also delegated; SupportedVLPortionInterpolationModes above is the
            // same array instance as the IR one, but this method does not read either array.
            return IRMovieObjectBase.IsSupportedVLInterpolationMode(mode);
        } // IsSupportedVLInterpolationMode(InterpolationMode)(static)

        #endregion // Class (static) members

        #region Instance (non-static) members

        /// <summary>
        /// Releases what this object owns in a set order: the movie object, the control image,
        /// camera info, image info, both field-of-view proxies, the palette, the five standard
        /// markers, the five marker lists, annotations and comments, and the file last. Members
        /// reached only through an interface are disposed only when they implement IDisposable, and
        /// most fields are set to null afterwards so the lazy getters would build new objects if
        /// read again. Dispose(bool) calls this inside a try block, and its finally still disposes
        /// the two handle fields even if a step here throws.
        /// </summary>
        private void _Dispose()
        {
            // The movie object is disposed through a direct cast rather than an "as" test, so its
            // type must implement IDisposable; after this line every forwarding member of the
            // class would fail with a null reference.
            if (null != _imageObj)
            {
                ((IDisposable)(_imageObj)).Dispose();
            }
            _imageObj = null;

            // Only empties the handle; the handle object itself is disposed later, in the finally
            // block of Dispose(bool).
            _controlImage.reset(null); // it will Dispose itself...

            if (null != _cameraInfo)
            {
                // Camera info is created lazily by the CameraInfo getter, so it is usually still
                // null here when nobody read that property.
                IDisposable IDisposable_instance = _cameraInfo as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
            }

            // Empties the image info handle in the same way as the control image handle; the
            // handle itself is disposed in Dispose(bool).
            _iiFlexCam.reset(null);

            if (null != _irSensorFOV)
            {
                // The field-of-view proxies are created on first read of IRSensorFOV or
                // VLSensorFOV; nulling them lets those getters build a new proxy if they are
                // reached again.
                IDisposable IDisposable_instance = _irSensorFOV as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _irSensorFOV = null;
            }


            if (null != _vlSensorFOV)
            {
                IDisposable IDisposable_instance = _vlSensorFOV as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _vlSensorFOV = null;
            }

            // The palette field is typed as IRPaletteObject, so the cast to IDisposable is direct;
            // it was created lazily by the Palette getter.
            if (null != _palette)
            {
                ((IDisposable)(_palette)).Dispose();
                _palette = null;
            }

            if (_centerPoint != null)
            {
                // The five standard markers were built by the marker initializer; each wrapper is
                // disposed if it implements IDisposable and then dropped, so GetStdMarker returns
                // null from here on.
                IDisposable IDisposable_instance = _centerPoint as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _centerPoint = null;
            }

            if (_centerBox != null)
            {
                IDisposable IDisposable_instance = _centerBox as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _centerBox = null;
            }

            if (_hotPoint != null)
            {
                IDisposable IDisposable_instance = _hotPoint as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _hotPoint = null;
            }

            if (_coldPoint != null)
            {
                IDisposable IDisposable_instance = _coldPoint as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _coldPoint = null;
            }

            if (_fullIRSensorBox != null)
            {
                IDisposable IDisposable_instance = _fullIRSensorBox as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _fullIRSensorBox = null;
            }

            // The user-defined marker lists are dropped here; after this point GetMarkerCount,
            // GetUserDefinedMarkerCount and the marker lookups would dereference null lists.
            if (_pointMarkers != null)
            {
                IDisposable IDisposable_instance = _pointMarkers as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _pointMarkers = null;
            }

            if (_rectMarkers != null)
            {
                IDisposable IDisposable_instance = _rectMarkers as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _rectMarkers = null;
            }

            if (_ellipseMarkers != null)
            {
                IDisposable IDisposable_instance = _ellipseMarkers as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _ellipseMarkers = null;
            }

            if (_lineMarkers != null)
            {
                IDisposable IDisposable_instance = _lineMarkers as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _lineMarkers = null;
            }

            if (_polygonMarkers != null)
            {
                IDisposable IDisposable_instance = _polygonMarkers as IDisposable;
                if (null != IDisposable_instance)
                {
                    IDisposable_instance.Dispose();
                }
                _polygonMarkers = null;
            }

            // The annotations block and the comments string are dropped without disposal; the
            // Annotations getter would rebuild the block from the stored private property if read
            // again.
            _annotationsBlock = null;
            _comments = null;

            // The file is released last, after the movie object and the markers that were built
            // from it.
            if (null != _irFile)
            {
                ((IDisposable)(_irFile)).Dispose();
                _irFile = null;
            }
        } // _Dispose()

        /// <summary>
        /// Get the current rendition of the fused image as expressed in the fusion parameters.
        /// </summary>
        public virtual object IRBitmap
        {
            get
            {
                // Renders frame 0 through the object-typed GetFusedBitmap overload, using the
                // settings' bitmap object type, -1 for both requested sizes and the current
                // BlendingLevel; the PIP flag, pixel format and interpolation modes are then taken
                // from PIPMode and the bitmap settings inside that overload.
                return GetFusedBitmap(0, _bmpGenerationSettings.BitmapObjectType, -1, -1, BlendingLevel);
            } // IRBitmap/get
        } // IRBitmap property
        /// <summary>
        /// Used when the visible and IR are combined into a still image file type like a .jpg
        /// Will just get the visible image if available.  This method is expected to get the visible image.
        /// </summary>
        public virtual object StillImage
        {
            get
            {
                // This type holds no separate still image, so the getter always returns null.
                return null;
            } // StillImage/get
        } // StillImage property
        /// <summary>
        /// Some images might be stored in an AVI type movie container (MemoryStream...)
        /// In all cases except the AVI multiframe type holds the only single frame IR bitmap and the single visible bitmap
        /// Multiframe images are not currently defined out side of the AVI container, we will return null in all other cases.
        /// </summary>
        public virtual object MultiframeImage
        {
            get
            {
                // Always null for this type; no multiframe container is built here.
                return null;
            } // MultiframeImage/get
        } // MultiframeImage property
        /// <summary>
        /// Always returns null; the movie content is reached through the interfaces and
        /// GetMovieBlob instead.
        /// </summary>
        public virtual object MovieObject
        {
            get
            {
                return null;
            } // MovieObject/get
        } // MovieObject property
        /// <summary>
        /// Wraps a loaded movie of the file; the family classes then build the markers. Without
        /// bitmap settings the medium quality defaults apply.
        /// </summary>
        protected IRMovieObjectISI(IRFileExObject_internal irFile, IRMovieObjectBase imageObj, IRBitmapGenerationSettings bmpGenerationSettings, [MarshalAs(UnmanagedType.U1)] bool irCameraBehaviorMode)
            : base(imageObj.GetLoader())
        {
            // Keeps the file and movie object references; the base class was already constructed
            // from the movie object's loader, so the loader must exist before this body runs.
            _irFile = irFile;
            _imageObj = imageObj;
            // After this line _bmpGenerationSettings is never null: the BitmapGenerationSettings
            // setter rejects null as well, and the bitmap getters, GetEffectivePIPMode and
            // InitBlendingLevelSetting read it without checks.
            _bmpGenerationSettings = bmpGenerationSettings ?? IRBitmapGenerationSettings.DefaultMediumQualityMediumSpeedSettings;
            // The control image handle starts empty; while it stays empty GetEffectivePIPMode
            // returns false and InitBlendingLevelSetting records no override.
            _controlImage = new ControlImageHandle(null);
            // The image info handle starts empty too; CheckImageLevelRadiometryData_FlexCam throws
            // while it holds nothing, so a derived class must fill it before that check runs.
            _iiFlexCam = new ImageInfoHandle2();
            // The five user-defined lists start empty and are filled by the marker initializer
            // from the movie object's existing setups; their order here matches the flat index
            // order used elsewhere only by coincidence of naming, the flat order itself is fixed
            // in GetUserDefinedMarkerCount.
            _pointMarkers = new ArrayList();
            _rectMarkers = new ArrayList();
            _ellipseMarkers = new ArrayList();
            _lineMarkers = new ArrayList();
            _polygonMarkers = new ArrayList();
            // Runs last so it sees the settings chosen above; because the control image handle was
            // just created empty, this call leaves _blendingLevelSetting null for now.
            InitBlendingLevelSetting();
        }

        /// <summary>
        /// Each facet property returns this same object typed as one of its interfaces, so every
        /// facet shares one state and one set of markers; no wrapper object is created.
        /// </summary>
        public virtual EmissivityBGTempTransmission EBT
        {
            get
            {
                return this;
            } // EBT/get
        } // EBT property
        public virtual MarkersCollection Markers
        {
            get
            {
                return this;
            } // Markers/get
        } // Markers property
        public virtual CalibrationInfo CalInfo
        {
            get
            {
                return this;
            } // CalInfo/get
        } // CalInfo property
        public virtual IRImageInfo ImageInfo
        {
            get
            {
                return this;
            } // ImageInfo/get
        } // ImageInfo property
        public virtual IRMovie Movie
        {
            get
            {
                return this;
            } // Movie/get
        } // Movie property
        public virtual IRFile_Base File
        {
            get
            {
                // Returns the file passed to the constructor; it is null after disposal.
                return _irFile;
            } // File/get
        } // File property
        public virtual IRCameraInfo CameraInfo
        {
            get
            {
                // Camera info is created on first read and cached; it receives this object, so it
                // reads its data back through this instance.
                if (null == _cameraInfo)
                {
                    _cameraInfo = new IRCameraInfoImpl(this);
                }

                return _cameraInfo;
            } // CameraInfo/get
        } // CameraInfo property
        public virtual IRPalette Palette
        {
            get
            {
                IRPalette ret = _palette;
                // The palette is created once on first read; a read after disposal would create a
                // new one because _Dispose set the field to null.
                if (null != ret) return ret;

                _palette = new IRPaletteObject(this);

                return _palette;
            } // Palette/get
        } // Palette property
        public virtual DateTime Timestamp
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The movie object's capture time is taken as a 64-bit value and handed to
                // DateTime as ticks; a value outside the DateTime tick range would make the
                // constructor below throw ArgumentOutOfRangeException.
                Int64 iw32FCreationTime = irImageObj.GetCaptureDateTimeInWindowsFormat();

                // The capture time comes as DateTime ticks (the image info converts its stored
                // Windows file time) and is taken as UTC. No local-time conversion happens here.
                DateTime ret = new DateTime(iw32FCreationTime, DateTimeKind.Utc);
                return ret;
            } // Timestamp/get
        } // Timestamp property
        public virtual ImageTypes ImageType
        {
            get
            {
                // This class always reports itself as an IR movie, whatever the loaded file type
                // returned by GetFileType.
                return ImageTypes.IRMovie;
            } // ImageType/get
        } // ImageType property

        public virtual bool IRCameraBehaviorMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Camera behavior mode is never active for this type, matching
                // IsSupportedIRCameraBehaviorMode, which also returns false.
                return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Any attempt to set the mode throws NotSupportedException, even when setting it
                // to false.
                throw new NotSupportedException();
            }
        } // IRCameraBehaviorMode property

        public virtual double GetDisplayRangeMinTemp(TemperatureUnit desiredTempUnits)
        {
            // The display minimum is read in Celsius from the IR sensor with -1 as its argument,
            // then converted in place into the requested unit by TempHelpers.ConvertTemp.
            double ret = _imageObj.GetIRSensor().GetMinDisplayTempC(-1);
            TempHelpers.ConvertTemp(ref ret, TemperatureUnit.Celsius, desiredTempUnits);

            return ret;
        } // GetDisplayRangeMinTemp(TemperatureUnit)

        public virtual double GetDisplayRangeMaxTemp(TemperatureUnit desiredTempUnits)
        {
            // Same as the minimum: Celsius from the sensor, then converted in place to the
            // requested unit.
            double ret = _imageObj.GetIRSensor().GetMaxDisplayTempC(-1);
            TempHelpers.ConvertTemp(ref ret, TemperatureUnit.Celsius, desiredTempUnits);

            return ret;
        } // GetDisplayRangeMaxTemp(TemperatureUnit)

        public virtual double GetBackgroundTemp_Min(TemperatureUnit desiredTempUnits)
        {
            // Background temperature bounds come from the movie object in Celsius and are
            // converted like the display range.
            double ret = _imageObj.GetBackgroundTemp_MinTempC(-1);
            TempHelpers.ConvertTemp(ref ret, TemperatureUnit.Celsius, desiredTempUnits);

            return ret;
        } // GetBackgroundTemp_Min(TemperatureUnit)

        public virtual double GetBackgroundTemp_Max(TemperatureUnit desiredTempUnits)
        {
            double ret = _imageObj.GetBackgroundTemp_MaxTempC(-1);
            TempHelpers.ConvertTemp(ref ret, TemperatureUnit.Celsius, desiredTempUnits);

            return ret;
        } // GetBackgroundTemp_Max(TemperatureUnit)

        public virtual double GetCalibrationRangeMinTemp(TemperatureUnit desiredTempUnits)
        {
            // Unlike the display and background ranges, the calibration range is requested from
            // the movie object directly in the desired unit, so no conversion happens in this
            // class.
            return _imageObj.GetMinCalibratedTemp(-1, desiredTempUnits);
        } // GetCalibrationRangeMinTemp(TemperatureUnit)

        public virtual double GetCalibrationRangeMaxTemp(TemperatureUnit desiredTempUnits)
        {
            return _imageObj.GetMaxCalibratedTemp(-1, desiredTempUnits);
        } // GetCalibrationRangeMaxTemp(TemperatureUnit)

        public virtual TemperatureUnit TempUnits
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The default unit returned here is also the fallback in
                // GetAutoscaleTemperatureRange for unknown units and in GetMarkerOverlay when -1
                // is passed as the unit.
                return irImageObj.GetDefaultTempUnits();
            }
            set
            {
                IRMovieObjectBase irImageObj = _imageObj;

                irImageObj.SetDefaultTempUnits(value);
            }
        } // TempUnits property

        public virtual int MinSupportedZoomFactor
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The minimum and maximum integral zoom factors can change when the IR bitmap size
                // changes; ChangeIRBitmapSize then queues MinSupportedZoomFactor and
                // MaxSupportedZoomFactor notifications.
                return irImageObj.GetMinSupportedIntegralZoomFactor();
            } // MinSupportedZoomFactor/get
        }
        public virtual int MaxSupportedZoomFactor
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                return irImageObj.GetMaxSupportedIntegralZoomFactor();
            } // MaxSupportedZoomFactor/get
        }
        public virtual int Zoom
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                int currentZoomFactor = 0;

                // Returns 0 whenever the movie object reports that it could not give a current
                // integral zoom factor; otherwise the value it wrote into currentZoomFactor.
                return (irImageObj.GetCurrentIntegralZoomFactor(true, ref currentZoomFactor)) ? currentZoomFactor : 0;
            } // Zoom/get
            set
            {
                // Setters follow one pattern: start collecting change names, apply the change, and
                // on any exception stop without firing and rethrow, so listeners never hear about
                // a half-applied change; on success every collected name fires once.
                StartAccumulatingChanges();
                try
                {
                    // ChangeIntegralZoomFactor returns false when the movie object rejects the
                    // factor; that result is not checked here, so a rejected value simply fires
                    // nothing because nothing was collected.
                    ChangeIntegralZoomFactor(value);
                }
                catch (Exception)
                {
                    StopAccumulatingChanges(false/*=don't fire changes*/);
                    throw;
                }
                StopAccumulatingChanges(true/*=fire changes*/);
            } // Zoom/set
        }
        public virtual float RotationAngle
        {
            get
            {
                // A failed read of the movie object's angle gives 0.0, because
                // GetCurrentRotationAngle starts from 0.0 and ignores the call's result.
                return GetCurrentRotationAngle();
            } // RotationAngle/get
            set
            {
                StartAccumulatingChanges();
                try
                {
                    // On success ChangeRotationAngle queues IRBitmapSize, IRAreaLocationOnIRBitmap
                    // and IRBitmap, which fire together when collection stops below.
                    ChangeRotationAngle(value);
                }
                catch (Exception)
                {
                    StopAccumulatingChanges(false/*=don't fire changes*/);
                    throw;
                }
                StopAccumulatingChanges(true/*=fire changes*/);
            } // RotationAngle/set
        }
        public virtual bool HasEmbeddedControlImage
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // No embedded control image exists for this type; an embedded control movie can
                // still be present and is reported by HasEmbeddedControlMovie.
                return false;
            } // HasEmbeddedControlImage/get
        }
        public virtual bool HasEmbeddedControlMovie
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // This flag decides whether both GetControlImageBitmap overloads try to render
                // anything; when it is false they return null instead of throwing.
                return irImageObj.ContainsEmbeddedControlMovie();
            } // HasEmbeddedControlMovie/get
        }
        public virtual Bitmap ThumbnailSourceControlImage
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The thumbnail source control image is stored on the movie object, not in this
                // class.
                return irImageObj.GetThumbnailSourceControlImage();
            } // ThumbnailSourceControlImage/get
            set
            {
                IRMovieObjectBase irImageObj = _imageObj;

                irImageObj.SetThumbnailSourceControlImage(value);
            } // ThumbnailSourceControlImage/set
        }
        public virtual bool PIPMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;
                // When PIP is unsupported the getter always answers false, even if an override was
                // recorded earlier.
                if (!irImageObj.IsPIPModeSupported())
                {
                    return false;
                }

                // A local override in _pipModeSetting wins over the mode stored in the movie
                // object; ChangePIPMode and GetEffectivePIPMode are the places that set or clear
                // that override.
                return (_pipModeSetting.HasValue) ? ((bool)(_pipModeSetting)) : irImageObj.GetPIPMode();
            } // PIPMode/get
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                StartAccumulatingChanges();
                try
                {
                    // Passes throwOnInvalidPIP true, so a client that asks for PIP on an image
                    // without PIP support gets NotSupportedException, and clientCall true, so the
                    // new mode is also written to the file through SetPIPMode_ImageTypeSpecific.
                    ChangePIPMode(true, value, true);
                }
                catch (Exception)
                {
                    StopAccumulatingChanges(false/*=don't fire changes*/);
                    throw;
                }
                StopAccumulatingChanges(true/*=fire changes*/);
            } // PIPMode/set
        }
        public virtual int DeltaTRefPoint
        {
            get
            {
                // No delta-T reference point exists for this type; the getter returns -1 and the
                // setter ignores its value.
                return -1;
            }
            set
            {
            }
        } // DeltaTRefPoint
        public virtual int BlendingLevel
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;
                // On images without blending adjustment the getter always reports 255, the top of
                // the 0 to 255 range ChangeBlendingLevel clamps to.
                if (!irImageObj.IsBlendingLevelAdjustmentSupported())
                {
                    return 255; // Max level
                }

                // A local override recorded in _blendingLevelSetting wins over the level stored in
                // the movie object.
                return ((_blendingLevelSetting.HasValue) ? ((int)(_blendingLevelSetting)) : irImageObj.GetBlendingLevel());
            } // BlendingLevel/get
            set
            {
                StartAccumulatingChanges();
                try
                {
                    // Client calls throw on invalid blending and set clientCall, so the clamped
                    // level is also written to the movie object.
                    ChangeBlendingLevel(true, value, true);
                }
                catch (Exception)
                {
                    StopAccumulatingChanges(false/*=don't fire changes*/);
                    throw;
                }
                StopAccumulatingChanges(true/*=fire changes*/);
            } // BlendingLevel/set
        }
        public virtual System.Drawing.Size IRBitmapSize
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // IRBitmapSize and FSModeFOVWindowSize return the same movie object value.
                return _imageObj.GetIRBitmapSize();
            } // IRBitmapSize/get
        }
        public virtual System.Drawing.Size FSModeFOVWindowSize
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                return _imageObj.GetIRBitmapSize();
            } // FSModeFOVWindowSize/get
        }
        public virtual System.Drawing.Rectangle IRAreaLocationOnIRBitmap
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The IR area rectangle is also the containment limit for markers placed in bitmap
                // coordinates while open flag bit 1 is clear.
                return irImageObj.GetIRAreaRect();
            } // IRAreaLocationOnIRBitmap/get
        }
        public virtual double GetEmissivity()
        {
            // Emissivity is read straight from the movie object; the temperature getters below
            // read it again on every call.
            return _imageObj.GetEmissivity();
        } // GetEmissivity()
        public virtual double SetEmissivity(double newEmissivity)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Reads the value before and after setting so marker statistics are invalidated only
            // when the stored emissivity really changed; setting the same value again keeps cached
            // statistics. The returned value is what the movie object reports after the call, not
            // the argument.
            double previousEm = irImageObj.GetEmissivity();
            double retEm = irImageObj.SetEmissivity((float)newEmissivity);
            if (retEm != previousEm)
            {
                InvalidateTempMarkersStatistics();
            }

            return retEm;
        } // SetEmissivity()
        public virtual double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
        {
            return _imageObj.GetBackgroundTemp(desiredTempUnits);
        } // GetBackgroundTemp(TemperatureUnit)
        public virtual double SetBackgroundTemp(double newBg, TemperatureUnit newBgTempUnits)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // The previous background is read in the same unit as the new value, so the before and
            // after comparison below is made in one unit.
            double previousBG = irImageObj.GetBackgroundTemp(newBgTempUnits);
            double retBG = irImageObj.SetBackgroundTemp((float)newBg, newBgTempUnits);

            if (retBG != previousBG)
            {
                InvalidateTempMarkersStatistics();
            }

            return retBG;
        } // SetBackgroundTemp(double, TemperatureUnit)
        public virtual System.Drawing.Bitmap GetIRBitmap(int frameIndex, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
        {
            // The second argument is false here, while the fused path passes true; a null result
            // becomes an ApplicationException with an empty message, so this overload never
            // returns null.
            Bitmap ret = _imageObj.GetIRBitmap(frameIndex, false, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation);
            if (null == ret)
            {
                throw new ApplicationException("");
            }

            return ret;
        } // GetIRBitmap(int, int, int, PixelFormat, InterpolationMode)
        public virtual object GetIRBitmap(int frameIndex, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
        {
            Bitmap retBmp = null;
            retBmp = GetIRBitmap(frameIndex, requiredWidth, requiredHeight, _bmpGenerationSettings.BitmapFormat,
                                 _bmpGenerationSettings.IRPortionInterpolationMode);

            // Uses the settings' pixel format and IR interpolation mode, then hands the bitmap by
            // reference to the converter with both the requested and the configured object types.
            return BmpConverter.ConvertBitmap2SpecifiedType(ref retBmp, bmpType, _bmpGenerationSettings.BitmapObjectType);
        } // GetIRBitmap(int, BITMAP_OBJECT_TYPE, int, int)
        public virtual Bitmap GetControlImageBitmap(int frameIndex, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Returns null when there is no embedded control movie, but throws when the movie
            // exists and rendering still returns null, so callers can tell absence from failure.
            if (!irImageObj.ContainsEmbeddedControlMovie())
            {
                return null;
            }

            Bitmap ret = irImageObj.GetControlImageBitmap(frameIndex, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation);

            if (null == ret)
            {
                throw new ApplicationException("");
            }

            return ret;
        } // GetControlImageBitmap(int, int, int, PixelFormat, InterpolationMode)
        public virtual object
            GetControlImageBitmap(int frameIndex, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
        {
            Bitmap retBmp = null;

            // Tests the same movie object flag as the typed overload before it, so the null check
            // after the call only matters if that overload changes its rule.
            if (!HasEmbeddedControlMovie)
            {
                return null;
            }

            // The control image uses the VL interpolation mode from the settings, whereas the IR
            // bitmap uses the IR mode.
            retBmp = GetControlImageBitmap(frameIndex, requiredWidth, requiredHeight, _bmpGenerationSettings.BitmapFormat,
                                           _bmpGenerationSettings.VLPortionInterpolationMode);
            if (null == retBmp)
            {
                return null;
            }

            return BmpConverter.ConvertBitmap2SpecifiedType(ref retBmp, bmpType,
                                                            _bmpGenerationSettings.BitmapObjectType);
        } // GetControlImageBitmap(int, BITMAP_OBJECT_TYPE, int, int)

        public virtual Bitmap GetFusedBitmap(int frameIndex, int requiredWidth, int requiredHeight, int requiredBlendingLevel,
                                             [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixelFormat,
                                             InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation,
                                             float rotationAngle)
        {
            // All fusion parameters, including blending level, PIP flag and rotation angle, pass
            // unchanged to the movie object; a null result becomes an ApplicationException.
            Bitmap ret = _imageObj.GetIRBitmapForFusion(frameIndex, true, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP,
                                                        requiredPixelFormat, requiredIRInterpolation, requiredVLInterpolation, rotationAngle);
            if (null == ret)
            {
                throw new ApplicationException("");
            }

            return ret;
        } // GetFusedBitmap(int, int, int, int, bool, PixelFormat, InterpolationMode, InterpolationMode, float)

        public virtual Bitmap GetFusedBitmap(int frameIndex, int requiredWidth, int requiredHeight, int requiredBlendingLevel,
                                             [MarshalAs(UnmanagedType.U1)] bool requiredPIP, PixelFormat requiredPixelFormat,
                                             InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation)
        {
            // Passes float.NaN as the rotation angle; what NaN means is left to the movie object,
            // while GetThumbnail in this class replaces NaN with the current angle itself.
            return GetFusedBitmap(frameIndex, requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, requiredPixelFormat,
                                  requiredIRInterpolation, requiredVLInterpolation, float.NaN);
        } // GetFusedBitmap(int, int, int, int, bool, PixelFormat, InterpolationMode, InterpolationMode)
        public virtual object GetFusedBitmap(int frameIndex, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight, int requiredBlendingLevel)
        {
            Bitmap retBmp = null;
            // Reads the PIPMode property here, so the effective mode is used: the override if one
            // is set, the movie object's mode otherwise, and false on images without PIP support.
            retBmp = GetFusedBitmap(frameIndex, requiredWidth, requiredHeight, requiredBlendingLevel, PIPMode, _bmpGenerationSettings.BitmapFormat,
                                    _bmpGenerationSettings.IRPortionInterpolationMode, _bmpGenerationSettings.VLPortionInterpolationMode);

            return BmpConverter.ConvertBitmap2SpecifiedType(ref retBmp, bmpType, _bmpGenerationSettings.BitmapObjectType);
        } // GetFusedBitmap(int, BITMAP_OBJECT_TYPE, int, int, int)
        public virtual double GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Applies the object's current emissivity, the background temperature in Celsius and
            // the sensor's transmission coefficient; GetIRSensorTempEx takes these three values
            // from the caller instead.
            float transmissionCorrectionCoeff = irImageObj.GetIRSensor().GetTransmissionCorrectionCoeff();

            return _imageObj.GetIRSensorTemp(frameIndex, sensorCol, sensorRow, irImageObj.GetEmissivity(), irImageObj.GetBackgroundTempC(),
                                             transmissionCorrectionCoeff, desiredTempUnits);
        } // GetIRSensorTemp(int, int, int, TemperatureUnit)
        // The sensor temperature with one decimal, as the marker labels show it.
        public virtual string GetIRSensorTempString(int frameIndex, int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
        {
            // Formats with one decimal in the current culture, so 23.46 becomes "23.5" or "23,5"
            // depending on the thread's culture.
            return GetIRSensorTemp(frameIndex, sensorCol, sensorRow, desiredTempUnits).ToString("F1");
        }
        public virtual double GetIRSensorTempEx(int frameIndex, int sensorCol, int sensorRow, double emissivity, double bgTempC, double transmissionCorrection, TemperatureUnit desiredTempUnits)
        {
            // The caller's doubles are narrowed to float before reaching the movie object, so
            // precision beyond float is lost.
            return _imageObj.GetIRSensorTemp(frameIndex, sensorCol, sensorRow, (float)emissivity, (float)bgTempC, (float)transmissionCorrection, desiredTempUnits);
        }
        public virtual double GetIRImageBitmapTemp(int frameIndex, int bitmapCol, int bitmapRow, TemperatureUnit desiredTempUnits)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Same correction inputs as GetIRSensorTemp, but the coordinates are bitmap pixels
            // rather than sensor pixels.
            float transmissionCorrectionCoeff = irImageObj.GetIRSensor().GetTransmissionCorrectionCoeff();

            return _imageObj.GetIRImageBitmapTemp(frameIndex, bitmapCol, bitmapRow, irImageObj.GetEmissivity(),
                                                  irImageObj.GetBackgroundTempC(), transmissionCorrectionCoeff, desiredTempUnits);
        } // GetIRImageBitmapTemp(int, int, int, TemperatureUnit)
        public virtual double GetIRImageBitmapTempEx(int frameIndex, int bitmapCol, int bitmapRow, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // The Ex variant lets the caller choose emissivity and background, but the
            // transmission coefficient still comes from the sensor.
            float transmissionCorrectionCoeff = irImageObj.GetIRSensor().GetTransmissionCorrectionCoeff();

            return _imageObj.GetIRImageBitmapTemp(frameIndex, bitmapCol, bitmapRow, (float)emissivity, (float)bgTempC, transmissionCorrectionCoeff, desiredTempUnits);
        }
        public virtual IRMarker GetStdMarker(IR_MARKER_TYPE stdMarkerType)
        {
            // Returns the standard marker fields, which stay null until the marker initializer has
            // run; user-defined types fall through to ArgumentException.
            switch (stdMarkerType)
            {
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                    return _centerPoint;
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                    return _centerBox;
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                    return _hotPoint;
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                    return _coldPoint;
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    return _fullIRSensorBox;
            } // switch

            throw new ArgumentException("stdMarkerType");
        } // GetStdMarker(IR_MARKER_TYPE)
        public virtual int GetMarkerCount(IR_MARKER_TYPE userDefinedMarkerType)
        {
            // Only the five user-defined types are counted; standard types reach the
            // ArgumentException below.
            switch (userDefinedMarkerType)
            {
                case IR_MARKER_TYPE.POINT:
                    return _pointMarkers.Count;
                case IR_MARKER_TYPE.RECTANGLE:
                    return _rectMarkers.Count;
                case IR_MARKER_TYPE.LINE:
                    return _lineMarkers.Count;
                case IR_MARKER_TYPE.ELLIPSE:
                    return _ellipseMarkers.Count;
                case IR_MARKER_TYPE.POLYGON:
                    return _polygonMarkers.Count;
            } // switch

            throw new ArgumentException("userDefinedMarkerType");
        } // GetMarkerCount(IR_MARKER_TYPE)
        public virtual IRMarker GetPointMarkerByIndex(int pointMarkerIndex)
        {
            return GetMarkerByIndex(IR_MARKER_TYPE.POINT, pointMarkerIndex);
        } // GetPointMarkerByIndex(int)
        public virtual IRMarker GetRectangleMarkerByIndex(int rectMarkerIndex)
        {
            return GetMarkerByIndex(IR_MARKER_TYPE.RECTANGLE, rectMarkerIndex);
        } // GetRectangleMarkerByIndex(int)
        public virtual IRMarker GetEllipseMarkerByIndex(int markerIndex)
        {
            return GetMarkerByIndex(IR_MARKER_TYPE.ELLIPSE, markerIndex);
        } // GetEllipseMarkerByIndex(int)
        public virtual IRMarker GetPolygonMarkerByIndex(int markerIndex)
        {
            return GetMarkerByIndex(IR_MARKER_TYPE.POLYGON, markerIndex);
        } // GetPolygonMarkerByIndex(int)
        public virtual IRMarker GetLineMarkerByIndex(int markerIndex)
        {
            return GetMarkerByIndex(IR_MARKER_TYPE.LINE, markerIndex);
        } // GetLineMarkerByIndex(int)
        public virtual unsafe void GetHotAndColdTempsForFrame(IDisposableDataBlock tempData, float* hot, float* cold)
        {
            // Reads the data block as 32-bit floats whatever it was built from, so it expects a
            // map made with tempsInDoubles false; a double map would be misread. It scans every
            // element once and writes the smallest and largest through the two pointers.
            IntPtr dataPtrTempMap = tempData.GetDataPtrDirectCLI();

            float* fp_dataPtrTempMap = (float*)(dataPtrTempMap.ToPointer());
            float fMaxTemperature, fMinTemperature;

            // Start values for the scan: any reading below 100000 replaces the minimum and any
            // above -273 replaces the maximum. For readings 21.5, 30.0 and 18.2 the results are
            // cold 18.2 and hot 30.0; an empty block leaves cold at 100000 and hot at -273.
            fMinTemperature = 100000.0f;
            fMaxTemperature = -273.0f;
            uint numPixels;
            // The element count comes from the block itself, so the loop never reads past what the
            // block reports.
            numPixels = (uint)tempData.GetNumElements();

            for (uint i = 0; i < numPixels; i++)
            {
                float fTemperature = fp_dataPtrTempMap[i];

                if (fTemperature < fMinTemperature)
                    fMinTemperature = fTemperature;

                if (fTemperature > fMaxTemperature)
                    fMaxTemperature = fTemperature;
            }

            *cold = fMinTemperature;
            *hot = fMaxTemperature;
        }

        public virtual int GetUserDefinedMarkerCount()
        {
            // The sum order, point, rectangle, ellipse, line, polygon, is the flat index order
            // that GetUserDefinedMarkerByIndex walks and DrawUserDefinedMarkers draws in.
            int ret = _pointMarkers.Count;
            ret += _rectMarkers.Count;
            ret += _ellipseMarkers.Count;
            ret += _lineMarkers.Count;
            ret += _polygonMarkers.Count;

            return ret;
        } // GetUserDefinedMarkerCount()
        /// <summary>
        /// Maps one flat index onto the five lists in the order point, rectangle, ellipse, line,
        /// polygon. With 2 points and 3 rectangles, index 3 fails the point test (0 + 2 - 1 = 1
        /// &lt; 3), capacity becomes 2, then passes the rectangle test (2 + 3 - 1 = 4 &gt;= 3) and
        /// returns _rectMarkers[3 - 2], the second rectangle.
        /// </summary>
        public virtual IRMarker GetUserDefinedMarkerByIndex(int pointMarkerIndex)
        {
            int markerCount = GetUserDefinedMarkerCount();
            // The range check comes first because the polygon case does not advance the type;
            // without it an index beyond every list would keep the loop running without end.
            if (!(0 <= pointMarkerIndex && pointMarkerIndex < (int)markerCount))
            {
                throw new IndexOutOfRangeException("markerIndex");
            }

            int capacity = 0;
            IR_MARKER_TYPE iterativeType = IR_MARKER_TYPE.POINT;
            while (capacity <= pointMarkerIndex)
            {
                switch (iterativeType)
                {
                    case IR_MARKER_TYPE.POINT:
                        if (capacity + (_pointMarkers.Count) - 1 >= pointMarkerIndex)
                        {
                            {
                                int index = pointMarkerIndex - capacity;
                                // GC.KeepAlive keeps this instance reachable until the list
                                // element has been read.
                                GC.KeepAlive(this);

                                // The lists hold IRMarkerImpl objects, so this cast requires
                                // IRMarkerImpl to implement IRMarker2.
                                return (IRMarker2)(_pointMarkers[index]);
                            }
                        }
                        capacity += _pointMarkers.Count;
                        iterativeType = IR_MARKER_TYPE.RECTANGLE;
                        break;
                    case IR_MARKER_TYPE.RECTANGLE:
                        if (capacity + (_rectMarkers.Count) - 1 >= pointMarkerIndex)
                        {
                            {
                                int index = pointMarkerIndex - capacity;
                                GC.KeepAlive(this);
                                return (IRMarker2)(_rectMarkers[index]);
                            }
                        }
                        capacity += _rectMarkers.Count;
                        iterativeType = IR_MARKER_TYPE.ELLIPSE;
                        break;
                    case IR_MARKER_TYPE.ELLIPSE:
                        if (capacity + (_ellipseMarkers.Count) - 1 >= pointMarkerIndex)
                        {
                            {
                                int index = pointMarkerIndex - capacity;
                                GC.KeepAlive(this);
                                return (IRMarker2)(_ellipseMarkers[index]);
                            }
                        }
                        capacity += _ellipseMarkers.Count;
                        iterativeType = IR_MARKER_TYPE.LINE;
                        break;
                    case IR_MARKER_TYPE.LINE:
                        if (capacity + (_lineMarkers.Count) - 1 >= pointMarkerIndex)
                        {
                            {
                                int index = pointMarkerIndex - capacity;
                                GC.KeepAlive(this);

                                return (IRMarker2)(_lineMarkers[index]);
                            }
                        }
                        capacity += _lineMarkers.Count;
                        iterativeType = IR_MARKER_TYPE.POLYGON;
                        break;
                    case IR_MARKER_TYPE.POLYGON:
                        if (capacity + (_polygonMarkers.Count) - 1 >= pointMarkerIndex)
                        {
                            {
                                int index = pointMarkerIndex - capacity;
                                GC.KeepAlive(this);

                                return (IRMarker2)(_polygonMarkers[index]);
                            }
                        }
                        capacity += _polygonMarkers.Count;
                        break;
                }
            }

            GC.KeepAlive(this);
            return null;
        } // GetUserDefinedMarkerByIndex(int)
        public virtual IRMarker CreateMarker(IR_MARKER_TYPE userDefinedMarkerType, ref Rectangle markerLocation, string markerName,
                                             [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
        {
            // The rectangle is passed on by value, so the ref argument is not updated with the
            // sanitized or sensor-mapped location; only point, rectangle and ellipse types are
            // accepted, others throw ArgumentException.
            IRMarker ret = CreatePointRectEllipseMarker(userDefinedMarkerType, markerLocation, markerName, visible, sensorLocation);

            return ret;
        } // CreateMarker(IR_MARKER_TYPE, Rectangle, string, bool, bool)
        public virtual void DeleteMarker(IRMarker marker)
        {
            // Rejects null, markers already deleted and standard markers before any lookup, each
            // with its own exception.
            if (null == marker)
            {
                throw new ArgumentNullException("marker");
            }

            if (marker.IsOrphan)
            {
                throw new ArgumentException("Marker has already been deleted");
            }

            if (marker.IsStandard)
            {
                throw new ArgumentException("Standard marker can't be deleted");
            }

            // Only IRMarkerImpl is handled; another IRMarker implementation would raise
            // InvalidCastException here.
            IRMarkerImpl irMarker = (IRMarkerImpl)marker;
            ArrayList each = null;
            switch (irMarker.Type)
            {
                case IR_MARKER_TYPE.POINT:
                    each = _pointMarkers;
                    break;
                case IR_MARKER_TYPE.RECTANGLE:
                    each = _rectMarkers;
                    break;
                case IR_MARKER_TYPE.LINE:
                    each = _lineMarkers;
                    break;
                case IR_MARKER_TYPE.ELLIPSE:
                    each = _ellipseMarkers;
                    break;
                case IR_MARKER_TYPE.POLYGON:
                    each = _polygonMarkers;
                    break;
            } // switch

            int index;
            // A type without a list, or a marker that is not in its list, ends in
            // IRAccessLibException; the assignment to index happens inside the condition, only
            // after the list is known to be non-null.
            if (null == each || -1 == (index = each.IndexOf(irMarker)))
            {
                throw new IRAccessLibException("Unable to find marker");
            }

            // The movie object's setup is deleted before the wrapper leaves the list; if that
            // delete throws, the wrapper stays tracked and not orphaned.
            _imageObj.DeleteMarker(irMarker.GetMarkerSetup());
            each.RemoveAt(index);
            // Marking the wrapper as orphan makes a second DeleteMarker on it fail with "Marker
            // has already been deleted".
            irMarker.MakeOrphan();
        } // DeleteMarker(IRMarker)
        public virtual int DeleteSpecifiedMarkers(IR_MARKER_TYPE typeOfMarkersToDelete)
        {
            ArrayList markers;
            int ret;
            SegmentType segmentType;
            // Each user-defined type is paired with the segment type the movie object uses to
            // store it; any other type throws before anything is changed.
            switch (typeOfMarkersToDelete)
            {
                case IR_MARKER_TYPE.POINT:
                    markers = _pointMarkers;
                    segmentType = SegmentType.POINT_MARK_DATA;
                    break;
                case IR_MARKER_TYPE.RECTANGLE:
                    markers = _rectMarkers;
                    segmentType = SegmentType.RECT_MARK_DATA;
                    break;
                case IR_MARKER_TYPE.LINE:
                    markers = _lineMarkers;
                    segmentType = SegmentType.LINE_MARK_DATA;
                    break;
                case IR_MARKER_TYPE.ELLIPSE:
                    markers = _ellipseMarkers;
                    segmentType = SegmentType.ELLIPSE_MARK_DATA;
                    break;
                case IR_MARKER_TYPE.POLYGON:
                    markers = _polygonMarkers;
                    segmentType = SegmentType.POLYGON_MARK_DATA;
                    break;
                default:
                    throw new ArgumentException("typeOfMarkersToDelete");
            } // switch

            // The return value is the number of wrappers removed, for example 3 for three
            // rectangles; all of them are orphaned before the list is cleared.
            ret = markers.Count;

            for (int i = 0; i < ret; i++)
            {
                IRMarkerImpl irMarker = (IRMarkerImpl)(markers[i]);
                irMarker.MakeOrphan();
            } // for

            // RemoveRange is skipped for an empty list, but the movie object is still asked to
            // delete that segment type.
            if (ret > 0)
            {
                markers.RemoveRange(0, ret);
            }

            // The segment type is passed as an int, so the movie object deletes every marker of
            // that kind, including any it holds without a wrapper here.
            _imageObj.DeleteAllMarkers((int)segmentType);

            return ret;
        } // DeleteSpecifiedMarkers(IR_MARKER_TYPE)

        public virtual bool IsPIPModeSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;
                // PIP support gates the PIPMode getter, ChangePIPMode and
                // SetPIPMode_ImageTypeSpecific.
                return irImageObj.IsPIPModeSupported();
            } // IsPIPModeSupported/get
        } // IsPIPModeSupported property
        public virtual bool IsPIPModeRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;
                // When PIP mode is required, ChangePIPMode does not record a request to turn PIP
                // off as an override.
                return irImageObj.IsPIPModeRequired();
            } // IsPIPModeRequired/get
        } // IsPIPModeRequired property
        public virtual bool IsFSModeRequired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;
                // When full-screen mode is required, ChangePIPMode does not record a request to
                // turn PIP on as an override.
                return irImageObj.IsFSModeRequired();
            } // IsFSModeRequired/get
        } // IsFSModeRequired property
        public virtual bool IsAnnotated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Reading this builds the annotations block through the Annotations getter on
                // first use; the image counts as annotated only when at least one annotation is
                // selected.
                return (null != Annotations.GetFirstSelectedAnnotation()) ? true : false;
            } // IsAnnotated/get
        } // IsAnnotated property
        public virtual IRAnnotationsBlock Annotations
        {
            get
            {
                // The block is built once and cached; PrepareForSave writes it back as XML only if
                // it was ever built.
                IRAnnotationsBlockObject ret = _annotationsBlock;
                if (null != ret) return ret;

                // The stored XML is read through the private property store; a null or empty value
                // falls back to the library's empty annotations document, so the constructor below
                // always gets XML.
                string annotationsBlockXml = GetPrivatePropertyInternal(_aGuid, true);
                if (string.IsNullOrEmpty(annotationsBlockXml))
                {
                    annotationsBlockXml = IRAnnotationsBlockObject.EMPTY_ANNOTATIONS_BLOCK_XML;
                }

                ret = new IRAnnotationsBlockObject(this, Selmetra.Thermography.IRAccess.IR_OBJECT_TYPE.IR_IMAGE, annotationsBlockXml);
                _annotationsBlock = ret;

                return ret;
            } // Annotations/get
        } // Annotations property
        public virtual string Comments
        {
            set
            {
                IRMovieObjectBase irImageObj = _imageObj;
                irImageObj.SetComments(value);
            } // Comments/set
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                return irImageObj.GetComments();
            } // Comments/get
        } // Comments property
        public virtual ISensorFOV IRSensorFOV
        {
            get
            {
                // The proxy wrapping the movie object's IR field-of-view control is made once and
                // cached.
                SensorFOVProxy ret = (SensorFOVProxy)_irSensorFOV;
                if (null != ret) return ret;

                ret = new SensorFOVProxy(_imageObj.GetIRSensorFOVControl());
                _irSensorFOV = ret;

                return ret;
            } // IRSensorFOV/get
        } // IRSensorFOV property
        public virtual ISensorFOV VLSensorFOV
        {
            get
            {
                SensorFOVProxy ret = (SensorFOVProxy)_vlSensorFOV;
                if (null != ret) return ret;

                SensorFOV sensorFOVControl = _imageObj.GetVLSensorFOVControl();
                // When the movie object has no VL field-of-view control the getter returns the
                // still-null field, and the next read asks the movie object again.
                if (null == sensorFOVControl) return _vlSensorFOV;

                ret = new SensorFOVProxy(sensorFOVControl);
                _vlSensorFOV = ret;

                return ret;
            } // VLSensorFOV/get
        } // VLSensorFOV property
        public virtual IR_CAMERA_FAMILY IRCameraFamily
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The camera family also decides, in the marker initializer, where the standard
                // center box is placed.
                return irImageObj.GetIRCameraFamily();
            } // IRCameraFamily/get
        } // IRCameraFamily property
        public virtual bool IsSupportedIRCameraBehaviorMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Camera behavior mode is not supported, consistent with the IRCameraBehaviorMode
                // property.
                return false;
            } // IsSupportedIRCameraBehaviorMode/get
        } // IsSupportedIRCameraBehaviorMode property
        public virtual float FractionalZoom
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                return irImageObj.GetCurrentFractionalZoom();
            } // FractionalZoom/get
            set
            {
                StartAccumulatingChanges();
                try
                {
                    // Client calls pass true so an unsupported zoom throws, while settings-driven
                    // changes pass false; on success the fractional zoom, possibly the integral
                    // zoom and the bitmap-size group of names are queued.
                    ChangeFractionalZoom(true, value);
                }
                catch (Exception)
                {
                    StopAccumulatingChanges(false/*=don't fire changes*/);
                    throw;
                }
                StopAccumulatingChanges(true/*=fire changes*/);
            } // FractionalZoom/set
        } // FractionalZoom property

        public virtual System.Drawing.Size GetPIPAreaSize()
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Takes the sensor pixel rectangle with PIP-scaled data requested and keeps only its
            // width and height; GetOverlays uses this size for the marker overlay in PIP mode.
            Rectangle pipRect = irImageObj.GetSensorPixelsRect(true);

            Size ret = new Size(pipRect.Width, pipRect.Height);

            return ret;
        } // GetPIPAreaSize()
        public virtual ulong
            MapIRBitmapPoints2IRSensorPoints(ref Point[] pointsOnIRBitmap, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            // The same array instance is handed to the movie object with its length, so any
            // conversion appears in the caller's array; the ref parameter itself is never
            // reassigned, and a null array throws before the movie object is reached.
            Point[] localPoints = pointsOnIRBitmap;
            if (null == localPoints)
            {
                throw new ArgumentNullException("pointsOnIRBitmap");
            }

            IRMovieObjectBase irImageObj = _imageObj;
            ulong ret = irImageObj.MapIRImageBitmapPointsIntoIRSensorPoints(localPoints, localPoints.Length, floatZoom, pipMode);
            return ret;
        } // MapIRBitmapPoints2IRSensorPoints(ref Point[], float, bool)
        public virtual ulong
            MapIRSensorPoints2IRBitmapPoints(ref Point[] pointsOnIRSensor, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            // Inverse of the bitmap-to-sensor mapping above, with the same null check and the same
            // array handed through.
            Point[] localPoints = pointsOnIRSensor;
            if (null == localPoints)
            {
                throw new ArgumentNullException("pointsOnIRSensor");
            }

            IRMovieObjectBase irImageObj = _imageObj;
            ulong ret = irImageObj.MapIRSensorPointsIntoIRImageBitmapPoints(localPoints, localPoints.Length, floatZoom, pipMode);
            return ret;
        } // MapIRSensorPoints2IRBitmapPoints(ref Point[], float, bool)
        public virtual ulong
            MapIRBitmapRects2IRSensorRects(ref Rectangle[] rectsOnIRBitmap, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            // Rectangles are handled like points: the caller's array goes to the movie object
            // together with the zoom and PIP arguments.
            Rectangle[] localRects = rectsOnIRBitmap;
            if (null == localRects)
            {
                throw new ArgumentNullException("rectsOnIRBitmap");
            }

            IRMovieObjectBase irImageObj = _imageObj;
            ulong ret = irImageObj.MapIRImageBitmapRectsIntoIRSensorRects(localRects, localRects.Length, floatZoom, pipMode);
            return ret;
        } // MapIRBitmapRects2IRSensorRects(ref Rectangle[], float, bool)
        public virtual ulong
            MapIRSensorRects2IRBitmapRects(ref Rectangle[] rectsOnIRSensor, float floatZoom, [MarshalAs(UnmanagedType.U1)] bool pipMode)
        {
            Rectangle[] localRects = rectsOnIRSensor;
            if (null == localRects)
            {
                throw new ArgumentNullException("rectsOnIRSensor");
            }

            IRMovieObjectBase irImageObj = _imageObj;
            ulong ret = irImageObj.MapIRSensorRectsIntoIRImageBitmapRects(localRects, localRects.Length, floatZoom, pipMode);
            return ret;
        } // MapIRSensorRects2IRBitmapRects(ref Rectangle[], float, bool)
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool
            MapIRBitmapPoint2IRSensorPoint(ref Point ptOnIRBitmap, out Point ptOnIRSensor)
        {
            // The out point is set to (0,0) first so it is assigned even when the mapping reports
            // failure.
            ptOnIRSensor = new Point();

            IRMovieObjectBase irImageObj = _imageObj;
            return irImageObj.MapIRImageBitmapPointIntoIRSensorPoint(ref ptOnIRBitmap, ref ptOnIRSensor);
        } // MapIRBitmapPoint2IRSensorPoint(ref Point, out Point)
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool
            MapIRSensorPoint2IRBitmapPoint(ref Point ptOnIRSensor, out Point ptOnIRBitmap)
        {
            ptOnIRBitmap = new Point();

            IRMovieObjectBase irImageObj = _imageObj;
            return irImageObj.MapIRSensorPointIntoIRImageBitmapPoint(ref ptOnIRSensor, ref ptOnIRBitmap);
        } // MapIRSensorPoint2IRBitmapPoint(ref Point, out Point)
        public virtual string GetPrivatePropertyValue(Guid propertySetGuid, string keyName)
        {
            string retval = String.Empty;

            // The property set is parsed as flat JSON-like text. For {"a":"1","b":"2"} the first
            // character is dropped, the rest split at commas into "a":"1" and "b":"2"}, each item
            // split at colons, and for key b the value "2"} is trimmed of quotes, then the brace,
            // then quotes, giving 2. Keys and values cannot contain commas or colons, because the
            // split is purely textual; an unknown key or no data gives String.Empty.
            string propertySetData = GetPrivatePropertyInternal(propertySetGuid, true);
            if (null != propertySetData)
            {
                string[] str1 = propertySetData.Substring(1, propertySetData.Length - 1).Split(',');

                int i = 0;
                string[] str2 = null;
                for (; i < (int)(str1.Length); i++)
                {
                    str2 = str1[i].Split(':');
                    if (null != str2 && str2.Length > 0 && 0 == keyName.CompareTo(str2[0].Trim('\"')))
                        break;
                } // for

                // The index only stays below the item count when the loop broke on a match, so
                // str2 then holds that item's parts.
                if (i < (int)(str1.Length))
                    retval = (str2[1].Trim('\"')).Trim('}').Trim('\"');
            }

            return retval;
        } // GetPrivatePropertyValue(Guid, string) 
        public virtual Bitmap GetThumbnail(float rotationAngle)
        {
            // NaN means the current rotation angle here, so callers can request a thumbnail as
            // currently shown without reading the angle first.
            if (float.IsNaN(rotationAngle))
            {
                rotationAngle = GetCurrentRotationAngle();
            }

            IRMovieObjectBase irImageObj = _imageObj;
            return irImageObj.GetThumbnail(rotationAngle);
        } // GetThumbnail(float)
        public virtual byte[] GetMovieBlob(ref System.Drawing.Size nativeMovieDimensions)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // The native movie size is written back through the ref argument by the movie object
            // along with the blob bytes.
            return irImageObj.GetMovieBlob(ref nativeMovieDimensions);
        } // GetMovieBlob(ref System.Drawing.Size)
        public virtual string
            GetMovieFileName()
        {
            // This type has no separate movie file name.
            return null;
        } // GetMovieFileName()
        public virtual FILE_TYPE
            GetFileType()
        {
            IRMovieObjectBase irImageObj = _imageObj;
            if (null != irImageObj)
            {
                return irImageObj.GetFileType();
            }

            // No file loaded.
            return FILE_TYPE.NONE;
        } // GetFileType()

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, ref IImageFrame[] frameArray, TemperatureUnit units)
        {
            // A negative frame index clears both slots and returns false, so the array must have
            // at least two elements.
            if (frameIndex < 0)
            {
                frameArray[0] = null;
                frameArray[1] = null;
                return false;
            }

            IRMovieObjectBase irMovieObjBase = _imageObj;
            if (null != irMovieObjBase)
            {
                // Both overlay frames are placed at the origin of the display surface.
                Point Origin = new Point(0, 0);

                // Let's fix the size to the most common, for the time being
                // Until this code gets some cleaning
                // But is hopefully no longer required after our (somewhat unfinished at the time of this writing)
                // internal refactoring
                // 
                Size ourBmpSize = new Size(480, 640);

                // The 480 by 640 size is width 480 and height 640, the same surface
                // GetMarkerOverlay draws on and GetLocationOfTextBox clamps labels to.
                Size bmpSize = ourBmpSize;
                Bitmap ovlyFrame0, ovlyFrame1;

                ovlyFrame0 = null; // background IR bitmap
                // Bit 0 of the choice selects the IR bitmap and bit 1 the marker overlay; a value
                // of 3 builds both, 2 only the overlay, and slots not selected keep whatever the
                // caller left in them.
                uint tempel = ((uint)frameChoice) & 1; // bit 0
                if (0 != tempel)
                {
                    // The IR background is rendered at 480 by 640 in 32-bit ARGB with default
                    // interpolation and rotation 0.0, using the current blending level and
                    // effective PIP mode; null becomes an ApplicationException.
                    ovlyFrame0 = irMovieObjBase.GetIRBitmapForFusion(frameIndex, false,
                                                                     bmpSize.Width, bmpSize.Height, this.BlendingLevel,
                                                                     PIPMode, PixelFormat.Format32bppArgb, InterpolationMode.Default,
                                                                     InterpolationMode.Default, 0.0f);
                    if (null == ovlyFrame0)
                    {
                        throw new ApplicationException("");
                    }
                }

                ovlyFrame1 = null; // background markers overlay bitmap
                tempel = ((uint)frameChoice) & 2; // bit 1
                if (0 != tempel)
                {
                    // The overlay label is the frame index, a colon and the frame's time offset in
                    // milliseconds, so frame 12 at 400 ms is labelled "12:400".
                    string overlayFrameLabel = frameIndex.ToString();

                    int frameTimeOffset = 0;
                    if (null != irMovieObjBase)
                    {
                        frameTimeOffset = irMovieObjBase.GetMovieTimeOffsetInMilliseconds(frameIndex);
                    }
                    overlayFrameLabel += ":";
                    overlayFrameLabel += frameTimeOffset.ToString();

                    if (PIPMode)
                    {
                        // In PIP mode the markers are drawn over an area the size of the PIP
                        // region, which GetMarkerOverlay centers in the 480 by 640 bitmap;
                        // otherwise the whole 480 by 640 area is used.
                        Size pipSize = GetPIPAreaSize();
                        ovlyFrame1 = GetMarkerOverlay(overlayFrameLabel, frameIndex, pipSize, displayRect, units);
                    }
                    else
                    {
                        ovlyFrame1 = GetMarkerOverlay(overlayFrameLabel, frameIndex, bmpSize, displayRect, units);
                    }
                }

                if (0 != (((uint)frameChoice) & 1)) // bit 0
                {
                    // Each frame wrapper gets the same origin and 480 by 640 size, whatever area
                    // the markers were drawn in.
                    ImageFrame myFrame0 = new ImageFrame(ovlyFrame0, Origin, bmpSize);
                    frameArray[0] = myFrame0;
                }

                if (0 != ((int)frameChoice & 2)) // bit 1
                {
                    ImageFrame myFrame1 = new ImageFrame(ovlyFrame1, Origin, bmpSize);
                    frameArray[1] = myFrame1;
                }
            } // if null != irMovieObjBase

            GC.KeepAlive(this);

            // Returns true even when there is no movie object, in which case the slots are left
            // unchanged.
            return true;
        } // GetOverlays(int, OverlayFrameChoice, Rectangle, ref IImageFrame[], TemperatureUnit)
        public virtual IImageFrame[]
            GetOverlays(int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, TemperatureUnit units)
        {
            if (frameIndex < 0)
            {
                // A negative frame index gives null here instead of an array, unlike the other
                // overload, which fills the slots with null.
                return null;
            }

            // Two slots are allocated so the filling overload can write both indexes; unselected
            // slots stay null.
            IImageFrame[] ret = new IImageFrame[2];

            GetOverlays(frameIndex, frameChoice, displayRect, ref ret, units);

            return ret;
        }
        public virtual FrameMapEntry[]
            GetFrameMap()
        {
            IRMovieObjectBase irImageObj = _imageObj;
            if (null != irImageObj)
            {
                // The frame map comes from the movie object; with no movie object loaded the
                // result is null.
                return irImageObj.GetFrameMap();
            }
            return null;
        } // GetFrameMap()
        public virtual int
            GetFramesPerSecond()
        {
            // This type reports 0 frames per second; frame timing is reached through the frame map
            // and time offsets instead.
            return 0;
        } // GetFramesPerSecond()
        public virtual ISelmetraWirelessMeterData MeterData
        {
            get
            {
                // The meter reading helper is built once from the movie object's meter data; when
                // there is none, null is returned and the next read tries again.
                if (null == _meterData)
                {
                    IRMovieObjectBase irImageObj = _imageObj;
                    if
                        (
                            null != irImageObj
                        )
                    {
                        IFWCSData i_FWCSData = irImageObj.MeterData;
                        if (null != i_FWCSData)
                        {
                            _meterData = new MeterReadingHelper(i_FWCSData);
                        }
                    }
                }

                return _meterData;
            } // MeterData/get
        } // MeterData property
        public virtual IMAGE_SHARPENING_MODE
            ImageSharpeningMode
        {
            // Image sharpening is not supported: the setter ignores its value and the getter
            // always reports no sharpening.
            set
            {
            }
            get
            {
                return IMAGE_SHARPENING_MODE.ES_NONE;
            }
        } // ImageSharpeningMode property
        public virtual bool
            IsImageSharpeningModeSupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        } // IsImageSharpeningModeSupported property
        public virtual string
            ImageSharpeningModeSettings
        {
            // Sharpening settings are neither stored nor reported.
            set
            {
            }
            get
            {
                return null;
            }
        } // ImageSharpeningModeSettings property
        public virtual IDisposableDataBlock
            GetTempMapOfIRSensor2(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, TemperatureUnit desiredTempUnits,
                                  out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
        {
            IRMovieObjectBase irImageObj = _imageObj;
            // Uses the object's current emissivity and background temperature in Celsius, then
            // continues through the Ex overload, which passes PIP scaling as false.
            var corrEm = irImageObj.GetEmissivity();
            var corrBg = irImageObj.GetBackgroundTempC();

            return GetTempMapOfIRSensor2Ex(frameIndex, tempsInDoubles, rectOnSensor, corrEm, corrBg, desiredTempUnits,
                                           out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
        }
        public virtual IDisposableDataBlock
            GetTempMapOfIRSensor2([MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
        {
            // Frame 0 is the default frame for the overloads without a frame index.
            return GetTempMapOfIRSensor2(0, tempsInDoubles, rectOnSensor, desiredTempUnits,
                                         out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
        }
        public virtual IDisposableDataBlock
            GetTempMapOfIRSensor2Ex(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits,
                                    out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
        {
            // The 2Ex family always requests non-PIP-scaled data; the 3Ex family lets the caller
            // choose.
            return GetTempMapOfIRSensor3Ex(frameIndex, tempsInDoubles, false/*Do not get data for PIP scaled image*/, rectOnSensor, emissivity, bgTempC, desiredTempUnits,
                                           out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
        }
        public virtual IDisposableDataBlock
            GetTempMapOfIRSensor2Ex([MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
        {
            return GetTempMapOfIRSensor2Ex(0, tempsInDoubles, rectOnSensor, emissivity, bgTempC, desiredTempUnits,
                                           out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
        }
        public virtual IDisposableDataBlock
            GetTempMapOfIRSensor3Ex(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits,
                                    out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // The four statistics outputs are zeroed before the call because they are passed by
            // ref into the movie object, which fills them.
            average = 0;
            stdDev = 0;
            minTempArrayIndex = 0;
            maxTempArrayIndex = 0;

            // The region is the sensor pixel rectangle for the chosen scaling; it is passed by
            // ref, so the rectangle the movie object leaves in roi is the one that describes the
            // returned data block.
            Rectangle roi = irImageObj.GetSensorPixelsRect(getPIPScaledData);
            float transmissionCorrectionCoeff = irImageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
            // The transmission coefficient always comes from the sensor, even in this Ex variant
            // where emissivity and background come from the caller.
            MemoryBlockHandle ptrTempMap =
                new MemoryBlockHandle(
                    irImageObj.GetTemperatureMapOfIRSensor(frameIndex, tempsInDoubles, getPIPScaledData,
                                                           ref roi, (float)emissivity, (float)bgTempC, transmissionCorrectionCoeff, desiredTempUnits,
                                                           ref average, ref stdDev, ref minTempArrayIndex, ref maxTempArrayIndex));

            using (ptrTempMap)
            {
                // A second handle built from the first is what the returned data block keeps; the
                // first handle is disposed when the using block ends.
                MemoryBlockHandle ptrTempMapClone = new MemoryBlockHandle(ptrTempMap);

                // The element size stored with the block is 8 bytes for doubles and 4 for floats;
                // GetHotAndColdTempsForFrame reads elements as 4-byte floats.
                ushort bpp = (ushort)(tempsInDoubles ? (sizeof(double)) : (sizeof(float)));

                int i = 0;
                return DisposableDataBlockImpl.New(ptrTempMapClone, bpp, roi, ref i/*=discarded*/);
            }
        }
        public virtual IDisposableDataBlock
            GetTempMapOfIRSensor3Ex([MarshalAs(UnmanagedType.U1)] bool tempsInDoubles, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC, TemperatureUnit desiredTempUnits,
                                    out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
        {
            return GetTempMapOfIRSensor3Ex(0, tempsInDoubles, getPIPScaledData, rectOnSensor, emissivity, bgTempC, desiredTempUnits,
                                           out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
        }
        public virtual IDisposableDataBlock
            GetColorMapOfIRSensor3Ex(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double bgTempC)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            Rectangle roi = irImageObj.GetSensorPixelsRect(getPIPScaledData);
            float transmissionCorrectionCoeff = irImageObj.GetIRSensor().GetTransmissionCorrectionCoeff();
            MemoryBlockHandle ptrColorMap =
                new MemoryBlockHandle(
                    _imageObj.GetColorMapOfIRSensor(frameIndex, getPIPScaledData,
                                                    ref roi, (float)emissivity, (float)bgTempC, transmissionCorrectionCoeff));

            using (ptrColorMap)
            {
                MemoryBlockHandle ptrColorMapClone = new MemoryBlockHandle(ptrColorMap);

                int i = 0;
                // The color map is stored with 4 bytes per pixel over the same region rectangle.
                return DisposableDataBlockImpl.New(ptrColorMapClone, 4 /*BPP*/, roi, ref i/*=discarded*/);
            }
        } // GetColorMapOfIRSensor3Ex(int, bool, Rectangle, double, double)

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool
            ExportIS2(int frameIndex, Bitmap visibleFrame, string filename, [MarshalAs(UnmanagedType.U1)] bool showProgressBar)
        {
            // Exports in three steps: clone this object, let the clone clean itself up for the
            // chosen frame and visible frame, then clone the cleaned object again and save that
            // second clone. Both clones are disposed by their using blocks, so this object is
            // never modified.
            IRCloneObject cloner = new IRCloneObject();
            using (IRLoadableHandle iiFlexCamCpy = new IRLoadableHandle(cloner.Clone(this, null, showProgressBar)))
            {
                IRMovieObjectISI irMovieObj = iiFlexCamCpy.GetHandle() as IRMovieObjectISI;
                // With the CleanupIS2 of this class, which returns false, nothing is saved and the
                // method returns false; the save happens only when an override reports success.
                bool ret = irMovieObj.CleanupIS2(frameIndex, visibleFrame);

                using (IRLoadableHandle irMovieObjCpy = new IRLoadableHandle(cloner.Clone(irMovieObj, null, showProgressBar)))
                {
                    if (ret) /*=performing clean-up and cloning operations does not fail*/
                    {
                        if (null != filename)
                        {
                            // Saving also needs a non-null file name; a null name runs the cleanup
                            // and cloning but writes nothing, and the result still reflects the
                            // cleanup.
                            irMovieObjCpy.GetHandle().File.SaveAs(filename, (IDebuggingLogger)null, showProgressBar);
                        }
                    }
                }

                return ret;
            }
        } // ExportIS2(int, Bitmap, string, bool)
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool CleanupIS2(int frameIndex, Bitmap visibleFrame)
        {
            // Cleanup is not implemented at this level and always reports failure, which stops
            // ExportIS2 from saving.
            return false;
        } // CleanupIS2(int, Bitmap)

        public virtual IIRBitmapGenerationSettings BitmapGenerationSettings
        {
            get
            {
                return _bmpGenerationSettings;
            }
            set
            {
                // A null value is rejected, so _bmpGenerationSettings is never null after
                // construction.
                if (null == value)
                {
                    throw new ArgumentNullException("settings");
                }

                // Assigning the same instance again does nothing and fires nothing.
                if (!ReferenceEquals(value, _bmpGenerationSettings))
                {
                    // Keeps a reference to the old settings object, not a copy; comparing it with
                    // the new one below works because the reference check has already shown they
                    // are different objects.
                    IRBitmapGenerationSettings cloneSettings = _bmpGenerationSettings;

                    // Detaching from the old object and attaching to the new one means
                    // HandlePropertyChange only hears changes from the settings in current use.
                    _bmpGenerationSettings.DetachPropertyChangeWatcher(this);
                    _bmpGenerationSettings = (IRBitmapGenerationSettings)(value);
                    ((PropertyChangeInitiator)value).AttachPropertyChangeWatcher(this);

                    // All changes from the new settings are collected into one batch and fired
                    // together by the Stop call at the end.
                    StartAccumulatingChanges();

                    NotifyBitmapGenerationSettingsChange();
                    // The new settings are applied in a set order, fractional zoom, IR bitmap
                    // size, PIP override, blending override, each without throwing on unsupported
                    // values; handled becomes true if any step reports a change.
                    bool handled = ChangeFractionalZoom(false/*=do not throw on unsupported zoom*/, _bmpGenerationSettings.FractionalZoom);
                    Size irBitmapSize = _bmpGenerationSettings.IRBitmapSize;
                    handled |= ChangeIRBitmapSize(irBitmapSize);
                    bool? pipMode = _bmpGenerationSettings.PIPModeOverride;
                    handled |= ChangePIPMode(false, pipMode, false);
                    int? blendingLevel = _bmpGenerationSettings.BlendingLevelOverride;
                    // ChangeBlendingLevel reports true on images without blending adjustment, so
                    // on such images handled is always true at this point.
                    handled |= ChangeBlendingLevel(false, blendingLevel, false);

                    // Do not throw on unsupported blending or pip unchanged values
                    //
                    if (!handled)
                    {
                        // When no step changed anything, an IRBitmap notification is still queued
                        // if the object type, pixel format or either interpolation mode differs,
                        // because those alter the rendered bitmap.
                        if (cloneSettings.BitmapObjectType != _bmpGenerationSettings.BitmapObjectType
                            || cloneSettings.BitmapFormat != _bmpGenerationSettings.BitmapFormat
                            || cloneSettings.IRPortionInterpolationMode != _bmpGenerationSettings.IRPortionInterpolationMode
                            || cloneSettings.VLPortionInterpolationMode != _bmpGenerationSettings.VLPortionInterpolationMode)
                        {
                            NotifyIRBitmapChange();
                        }
                    }

                    StopAccumulatingChanges(true/*=fire changes*/);
                }
            } // BitmapGenerationSettings/set
        } // BitmapGenerationSettings property
        public virtual AudioDataStream AudioAnnotation
        {
            get
            {
                // Audio annotation is not exposed: the getter returns null and the setter ignores
                // its value.
                return null;
            } // AudioAnnotation/get
            set
            {
            } // AudioAnnotation/set
        } // AudioAnnotation property

        /// <summary>
        /// GUID uniquely distinguishing the image data in the IS2 container
        /// </summary>
        public virtual Guid ImageDataGuid
        {
            get
            {
                IRMovieObjectBase movieObj = _imageObj;
                // The GUID comes from the loader of the movie object, the same loader the base
                // class was built with.
                IS2Loader loader = movieObj.GetLoader();

                return loader.GetImageDataGuid();
            }
        } // ImageDataGuid property
        /// <summary>
        /// Title or Title:filenamepostfix or filenamebase:filenamepostfix
        /// </summary>
        public virtual string Title
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // Title is stored and read through the movie object; this class keeps no copy.
                return irImageObj.GetTitle();
            } // Title/get
            set
            {
                IRMovieObjectBase irImageObj = _imageObj;

                irImageObj.SetTitle(value);
            } // Title/set
        } // Title property
        public virtual string AssetInformation
        {
            get
            {
                // Asset information is not supported here: null is returned and the setter does
                // nothing.
                return null;
            } // AssetInformation/get
            set
            {
            } // AssetInformation/set
        } // AssetInformation property
        public virtual string Severity
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // Severity is passed through to the movie object in both directions.
                return irImageObj.GetSeverity();
            } // Severity/get
            set
            {
                IRMovieObjectBase irImageObj = _imageObj;

                irImageObj.SetSeverity(value);
            } // Severity/set
        } // Severity property
        /// <summary>
        /// Shows/Hides marker annotations
        /// </summary>
        public virtual bool MarkersVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                if (null != irImageObj)
                {
                    // GetMarkerOverlay draws the frame label and every marker only when this
                    // returns true; with no movie object it is false.
                    return irImageObj.GetShowRadiometricAnnotations();
                }

                return false;
            } // MarkersVisible/get
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // With no movie object the setter silently does nothing.
                if (null != irImageObj)
                {
                    irImageObj.SetShowRadiometricAnnotations(value);
                }
            } // MarkersVisible/set
        } // MarkersVisible property

        public virtual IRMarker2 GetMarkerByIndex(IR_MARKER_TYPE markerType, int markerIndex)
        {
            // Standard marker types return their field and ignore the index; user-defined types
            // are checked against GetMarkerCount first, which throws ArgumentException for any
            // other type.
            switch (markerType)
            {
                case IR_MARKER_TYPE.STD_CENTER_POINT:
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    switch (markerType)
                    {
                        case IR_MARKER_TYPE.STD_CENTER_POINT:
                            return _centerPoint;
                        case IR_MARKER_TYPE.STD_CENTER_BOX:
                            return _centerBox;
                        case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                            return _hotPoint;
                        case IR_MARKER_TYPE.STD_COLDEST_POINT:
                            return _coldPoint;
                        case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                            return _fullIRSensorBox;
                    } // switch

                    throw new ArgumentException("markerType");
            } // switch

            int markerCount = GetMarkerCount(markerType);
            // The index must lie in 0 to count - 1 of that type's own list, unlike the flat index
            // of GetUserDefinedMarkerByIndex.
            if (!(0 <= markerIndex && markerIndex < markerCount))
            {
                throw new IndexOutOfRangeException("markerIndex");
            }

            switch (markerType)
            {
                case IR_MARKER_TYPE.POINT:
                    GC.KeepAlive(this);
                    return (IRMarker2)_pointMarkers[markerIndex];
                case IR_MARKER_TYPE.RECTANGLE:
                    GC.KeepAlive(this);
                    return (IRMarker2)_rectMarkers[markerIndex];
                case IR_MARKER_TYPE.LINE:
                    GC.KeepAlive(this);
                    return (IRMarker2)_lineMarkers[markerIndex];
                case IR_MARKER_TYPE.ELLIPSE:
                    GC.KeepAlive(this);
                    return (IRMarker2)_ellipseMarkers[markerIndex];
                case IR_MARKER_TYPE.POLYGON:
                    GC.KeepAlive(this);
                    return (IRMarker2)_polygonMarkers[markerIndex];
            } // switch

            throw new ArgumentException("markerType");
        } // GetMarkerByIndex(IR_MARKER_TYPE, int)
        public virtual IRMarker2 CreatePointRectEllipseMarker(IR_MARKER_TYPE markerType, Rectangle markerLocation, string markerName,
                                                              [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
        {
            // Only point, rectangle and ellipse markers are built here; lines and polygons have
            // their own methods, and any other type throws after the switch.
            switch (markerType)
            {
                case IR_MARKER_TYPE.POINT:
                case IR_MARKER_TYPE.RECTANGLE:
                case IR_MARKER_TYPE.ELLIPSE:
                    {
                        // Sanitize marker coordinates according to this IR image's characteristics
                        // -------- beginning :-------
                        Rectangle localmarkerLocation = GeometryHelpers.MakeSureRectHasNonNullArea(markerLocation);
                        // The three candidate limits are read fresh on each call, because zoom,
                        // rotation and PIP changes can alter the bitmap and area rectangles.
                        Rectangle irSensorLocation = GetIRSensorRect();
                        Rectangle irBitmapLocation = _imageObj.GetIRBitmapRect();
                        Rectangle irAreaLocation = _imageObj.GetIRAreaRect();
                        // Sensor coordinates are limited by the sensor rectangle; bitmap
                        // coordinates by the IR area when open flag bit 1 is clear and by the
                        // whole bitmap when it is set. For flags 0 in bitmap coordinates the IR
                        // area is the limit; for flags 2 it is the bitmap.
                        Rectangle constrainedMarkerLocation = sensorLocation
                                                                       ? irSensorLocation
                                                                       : 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & 1)
                                                                             ? irAreaLocation
                                                                             : irBitmapLocation;
                        // Containment is enforced only for sensor coordinates or when bit 1 is
                        // clear; bitmap coordinates with bit 1 set are not checked, so the
                        // whole-bitmap limit chosen above is not applied.
                        if (sensorLocation || 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & 1))
                        {
                            if (!(constrainedMarkerLocation.Contains(localmarkerLocation)))
                            {
                                throw new ArgumentException("markerLocation");
                            }
                        }

                        // A one-element array lets the bulk mapper convert the rectangle in place
                        // from bitmap to sensor coordinates; sensor coordinates are stored
                        // unchanged.
                        Rectangle[] rect2MapInto = new Rectangle[] { localmarkerLocation };
                        if (!sensorLocation)
                        {
                            _imageObj.GetCoordinatesMapper().MapIRImageBitmapRectsIntoIRSensorRects(rect2MapInto, rect2MapInto.Length);
                        }

                        // The caller's name is normalized first; an empty result gets a generated
                        // name from a type letter and the current count of that type.
                        string markerName2Finalize = IRMarkerImpl.NormalizeMarkerName(markerName);
                        if (string.IsNullOrEmpty(markerName2Finalize))
                        {
                            switch (markerType)
                            {
                                case IR_MARKER_TYPE.POINT:
                                    {
                                        // The count is taken before the new marker is added, so
                                        // the first unnamed point is "P0" and with two points
                                        // already present the next is "P2".
                                        int pointMarkerCount = GetMarkerCount(IR_MARKER_TYPE.POINT);
                                        markerName2Finalize = "P" + pointMarkerCount.ToString();
                                    }
                                    break;
                                case IR_MARKER_TYPE.RECTANGLE:
                                    {
                                        int rectMarkerCount = GetMarkerCount(IR_MARKER_TYPE.RECTANGLE);
                                        // Unnamed rectangles get "A" plus the rectangle count;
                                        // CreatePolygonMarker also uses "A", with the polygon
                                        // count.
                                        markerName2Finalize = "A" + rectMarkerCount.ToString();
                                    }
                                    break;
                                case IR_MARKER_TYPE.ELLIPSE:
                                    {
                                        int ellipseMarkerCount = GetMarkerCount(IR_MARKER_TYPE.ELLIPSE);
                                        markerName2Finalize = "E" + ellipseMarkerCount.ToString();
                                    }
                                    break;
                            }
                        }
                        // Sanitize marker coordinates according to this IR image's characteristics
                        // -------- end :-------

                        int iErr = 0;
                        // The target list and the setup are chosen together, so the wrapper ends
                        // up in the list that matches its type.
                        ArrayList markersCollection = null;
                        IIRMarkerSetup markerSetup = null;
                        switch (markerType)
                        {
                            case IR_MARKER_TYPE.POINT:
                                markersCollection = _pointMarkers;
                                {
                                    // iErr is filled by the movie object but not examined; a null
                                    // setup is what signals failure, and the break skips the
                                    // location step.
                                    IIRPointMarkerSetup pointMarkerSetup = (IIRPointMarkerSetup)_imageObj.CreatePointMarker(markerName2Finalize, ref iErr);
                                    markerSetup = pointMarkerSetup;
                                    if (null == pointMarkerSetup)
                                        break;

                                    // A point marker uses the top-left corner of the mapped
                                    // rectangle as its location.
                                    Point newLocation = new Point(rect2MapInto[0].Left, rect2MapInto[0].Top);
                                    pointMarkerSetup.SetPointLocation(newLocation);
                                }
                                break;
                            case IR_MARKER_TYPE.RECTANGLE:
                                markersCollection = _rectMarkers;
                                {
                                    IIRRectMarkerSetup rectMarkerSetup = (IIRRectMarkerSetup)_imageObj.CreateRectMarker(markerName2Finalize, ref iErr);
                                    markerSetup = rectMarkerSetup;
                                    if (null == rectMarkerSetup)
                                        break;

                                    rectMarkerSetup.SetRectLocation(rect2MapInto[0]);
                                }
                                break;
                            case IR_MARKER_TYPE.ELLIPSE:
                                markersCollection = _ellipseMarkers;
                                {
                                    IIREllipseMarkerSetup ellipseMarkerSetup = (IIREllipseMarkerSetup)_imageObj.CreateEllipseMarker(markerName2Finalize, ref iErr);
                                    markerSetup = ellipseMarkerSetup;
                                    if (null == ellipseMarkerSetup)
                                        break;

                                    ellipseMarkerSetup.SetEllipseLocation(rect2MapInto[0]);
                                }
                                break;
                        } // switch

                        // Any of the three creation calls returning null ends here with an
                        // IRAccessLibException, before any wrapper exists.
                        if (null == markerSetup)
                        {
                            // A general error condition has taken place
                            throw new IRAccessLibException();
                        }

                        // Finalize by setting the 'visible' stuff
                        markerSetup.SetVisible(visible);

                        // Wrap and track the newly created marker
                        IRMarkerImpl markerImpl = null;
                        // If building the wrapper or adding it to the list throws, the setup is
                        // deleted from the movie object before rethrowing, so the movie object
                        // does not keep a marker that this class cannot see.
                        try
                        {
                            markerImpl = new IRMarkerImpl(this, markerType, markerSetup);
                            markersCollection.Add(markerImpl);
                        } // try
                        catch (Exception)
                        {
                            GetMovieObj().DeleteMarker(markerSetup);
                            throw;
                        } // catch

                        // The new wrapper is last in its list, so its flat index is the sum of the
                        // lists before it plus its list position.
                        return markerImpl;
                    }
            } // switch

            throw new ArgumentException("markerType");
        } // CreatePointRectEllipseMarker(IR_MARKER_TYPE, Rectangle, string, bool, bool)
        public virtual IRMarker2 CreateLineMarker(Point lineStart, Point lineEnd, string markerName, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
        {
            // Create local points array as we may need to convert bitmap points to sensor points
            Point[] localPoints = new Point[] { lineStart, lineEnd };

            // Same limit choice as for point, rectangle and ellipse markers: sensor rectangle, IR
            // area while open flag bit 1 is clear, or whole bitmap.
            Rectangle irSensorLocation = GetIRSensorRect();
            Rectangle irBitmapLocation = _imageObj.GetIRBitmapRect();
            Rectangle irAreaLocation = _imageObj.GetIRAreaRect();
            Rectangle constrainedMarkerLocation = sensorLocation
                                                           ? irSensorLocation
                                                           : 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & 1)
                                                                 ? irAreaLocation
                                                                 : irBitmapLocation;
            // Both endpoints are checked against the limit before any mapping, and each failure
            // names its own argument.
            if (sensorLocation || 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & 1))
            {
                if (!constrainedMarkerLocation.Contains(lineStart))
                {
                    throw new ArgumentException("lineStart");
                }

                if (!constrainedMarkerLocation.Contains(lineEnd))
                {
                    throw new ArgumentException("lineEnd");
                }
            }

            if (!sensorLocation)
            {
                // The local two-point array is mapped in place, so the caller's points stay
                // unchanged.
                _imageObj.GetCoordinatesMapper().MapIRImageBitmapPointsIntoIRSensorPoints(localPoints, localPoints.Length);
            }

            string markerName2Finalize = IRMarkerImpl.NormalizeMarkerName(markerName);
            if (string.IsNullOrEmpty(markerName2Finalize))
            {
                // Unnamed lines get "L" plus the current line count, starting at "L0".
                int lineMarkerCount = GetMarkerCount(IR_MARKER_TYPE.LINE);
                markerName2Finalize = "L" + lineMarkerCount.ToString();
            }

            int iErr = 0;

            IIRLineMarkerSetup lineMarkerSetup = (IIRLineMarkerSetup)_imageObj.CreateLineMarker(markerName2Finalize, ref iErr);
            if (null == lineMarkerSetup)
            {
                // A general error condition has taken place
                throw new IRAccessLibException();
            }

            // Start and end come from the mapped array, so in bitmap mode they are already sensor
            // coordinates.
            lineMarkerSetup.SetStartLocation(localPoints[0]);
            lineMarkerSetup.SetEndLocation(localPoints[1]);

            // Finalize by setting the visibility state
            lineMarkerSetup.SetVisible(visible);

            IRMarkerImpl lineMarkerImpl = null;
            // A failure while wrapping or tracking deletes the setup from the movie object and
            // rethrows, as with the other marker kinds.
            try
            {
                lineMarkerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.LINE, lineMarkerSetup);
                _lineMarkers.Add(lineMarkerImpl);
            } // try
            catch (Exception)
            {
                GetMovieObj().DeleteMarker(lineMarkerSetup);
                throw;
            }

            return lineMarkerImpl;
        } // CreateLineMarker(Point, Point, string, bool, bool)
        public virtual IRMarker2 CreatePolygonMarker(Point[] polygonPoints, string markerName, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool sensorLocation)
        {
            if (null == polygonPoints)
            {
                throw new ArgumentNullException("polygonPoints");
            }

            // A polygon needs 3 to 65535 points; the upper bound keeps the count within the ushort
            // passed to SetPointList below.
            if (!(3 <= polygonPoints.Length && polygonPoints.Length <= 65535))
            {
                throw new ArgumentException("polygonPoints");
            }

            Rectangle irSensorLocation = GetIRSensorRect();
            Rectangle irBitmapLocation = _imageObj.GetIRBitmapRect();
            Rectangle irAreaLocation = _imageObj.GetIRAreaRect();
            Rectangle constrainedMarkerLocation = sensorLocation
                                                           ? irSensorLocation
                                                           : 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & 1)
                                                                 ? irAreaLocation
                                                                 : irBitmapLocation;
            // Every vertex is checked against the chosen limit under the same rule as other
            // markers.
            if (sensorLocation || 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & 1))
            {
                for (int i = 0; i < polygonPoints.Length; i++)
                {
                    if (!constrainedMarkerLocation.Contains(polygonPoints[i]))
                    {
                        throw new ArgumentException("polygonPoints");
                    }
                }
            }

            Point[] sensorLocationPoints;
            if (sensorLocation)
            {
                // Sensor coordinates are passed on as the caller's own array.
                sensorLocationPoints = polygonPoints;
            }
            else
            {
                // Bitmap coordinates are converted on a clone, so the caller's array keeps its
                // bitmap values.
                sensorLocationPoints = (Point[])(polygonPoints.Clone());
                _imageObj.GetCoordinatesMapper().MapIRImageBitmapPointsIntoIRSensorPoints(sensorLocationPoints, sensorLocationPoints.Length);
            }

            string markerName2Finalize = IRMarkerImpl.NormalizeMarkerName(markerName);
            if (string.IsNullOrEmpty(markerName2Finalize))
            {
                int polygonMarkerCount = GetMarkerCount(IR_MARKER_TYPE.POLYGON);
                // Unnamed polygons get "A" plus the polygon count, the same letter rectangles use.
                markerName2Finalize = "A" + polygonMarkerCount.ToString();
            }

            int iErr = 0;
            IIRPolygonMarkerSetup
                polygonMarkerSetup = (IIRPolygonMarkerSetup)_imageObj.CreatePolygonMarker(markerName2Finalize, ref iErr);

            if (null == polygonMarkerSetup)
            {
                // A general error condition has taken place
                throw new IRAccessLibException();
            }

            // SetPointList returns an error code and also receives the sensorLocation flag along
            // with the converted points.
            iErr = polygonMarkerSetup.SetPointList(sensorLocationPoints, (ushort)(sensorLocationPoints.Length), sensorLocation);

            // Any nonzero code removes the new setup from the movie object before throwing, so no
            // half-built polygon stays behind.
            if (iErr != 0 /*acc_OK*/)
            {
                GetMovieObj().DeleteMarker(polygonMarkerSetup);

                throw new IRAccessLibException();
            }

            // finalize by setting the visibility state
            polygonMarkerSetup.SetVisible(visible);

            IRMarkerImpl polygonMarkerImpl = null;
            try
            {
                polygonMarkerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.POLYGON, polygonMarkerSetup);
                _polygonMarkers.Add(polygonMarkerImpl);
            } // try
            catch (Exception)
            {
                GetMovieObj().DeleteMarker(polygonMarkerSetup);
                throw;
            }

            // GC.KeepAlive keeps this instance reachable until the new wrapper has been added to
            // its list.
            GC.KeepAlive(this);

            return polygonMarkerImpl;
        } // CreatePolygonMarker(Point[], string, bool, bool)

        public virtual float
            GetTransmissionCorrectionCoefficient()
        {
            IRMovieObjectBase irImageObj = _imageObj;

            IRSensor irSensorObject = irImageObj.GetIRSensor();

            // The transmission coefficient lives on the IR sensor object and is used by every
            // temperature read in this class.
            return irSensorObject.GetTransmissionCorrectionCoeff();
        } // GetTransmissionCorrectionCoefficient()
        public virtual float
            SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            IRSensor irSensorObject = irImageObj.GetIRSensor();

            irSensorObject.SetTransmissionCorrectionCoeff(transmissionCorrectionCoeff);
            // Returns the coefficient the sensor holds after the call, not the argument.
            return irSensorObject.GetTransmissionCorrectionCoeff();
        } // SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)

        public virtual int GetHumidityPercent()
        {
            // Humidity and distance are not modelled for this type: the getters return 0, the
            // setters ignore their input and return 0, and humidity transmission is always 1.0.
            return 0;
        }

        public virtual int SetHumidityPercent(int value)
        {
            return 0;
        }

        public virtual int GetDistanceMeters()
        {
            return 0;
        }

        public virtual int SetDistanceMeters(int value)
        {
            return 0;
        }

        public virtual float GetHumidityTransmission()
        {
            return 1.0f;
        }

        public virtual double GetTemperatureValueUnderDifferentAssumptions(System.Double temperatureC, System.Double origEmiss,
                                                                           System.Double origBGTemp, System.Double origTransmission,
                                                                           System.Double newEmiss, System.Double newBGTemp, System.Double newTransmission)
        {
            // Recomputes a temperature for changed emissivity, background and transmission
            // entirely in the movie object.
            return _imageObj.GetTemperatureValueUnderDifferentAssumptions(temperatureC, origEmiss, origBGTemp, origTransmission,
                                                                          newEmiss, newBGTemp, newTransmission);
        } // GetTemperatureValueUnderDifferentAssumptions(System.Double, System.Double, System.Double, System.Double, System.Double, System.Double, System.Double)
        public virtual double
            ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
        {
            // Converts a raw sensor value to Celsius for the given frame and correction values;
            // ConvertTempC2SensorValue below is the reverse call.
            return _imageObj.ConvertSensorValue2TempC(frameIndex, sensorValue, em, bgTempC, transmissionCoeff);
        } // ConvertSensorValue2TempC(int, float, float, float, float)
        public virtual double
            ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
        {
            return _imageObj.ConvertTempC2SensorValue(frameIndex, tempC, em, bgTempC, transmissionCoeff);
        } // ConvertTempC2SensorValue(int, float, float, float, float)
        public virtual void GetAutoscaleTemperatureRange(int frameIndex, TemperatureUnit desiredTempUnits,
                                                         [In, Out] ref float rangeMin,
                                                         [In, Out] ref float rangeMax)
        {
            IRMovieObjectBase irImageObj = _imageObj;
            // Celsius, Fahrenheit and Kelvin pass through; any other value, such as -1 cast to the
            // enum, is replaced by the movie object's default unit.
            TemperatureUnit units =
                ((TemperatureUnit.Celsius == desiredTempUnits) || (TemperatureUnit.Fahrenheit == desiredTempUnits) || (TemperatureUnit.Kelvin == desiredTempUnits))
                    ? desiredTempUnits
                    : irImageObj.GetDefaultTempUnits();

            // The movie object fills two locals with false and NaN as its extra arguments; the
            // caller's incoming values are ignored and overwritten.
            float tempMin = 0, tempMax = 0;
            irImageObj.GetAutoscaleTemperatureRange(frameIndex, units, false, float.NaN, ref tempMin, ref tempMax);
            rangeMin = tempMin;
            rangeMax = tempMax;

            GC.KeepAlive(this);
        } // GetAutoscaleTemperatureRange(int, TemperatureUnit, ref float, ref float)
        public virtual void GetAutoscaleTemperatureRange(TemperatureUnit desiredTempUnits,
                                                         [In, Out] ref float rangeMin,
                                                         [In, Out] ref float rangeMax)
        {
            GetAutoscaleTemperatureRange(0, desiredTempUnits, ref rangeMin, ref rangeMax);
        } // GetAutoscaleTemperatureRange(TemperatureUnit, ref float, ref float)

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Subscribing is allowed only when open flag bit 3 is set; otherwise the add
                // throws and no handler is stored.
                if (!IsOpenedInInteractiveMode())
                {
                    throw new IRAccessLibException(
                        "Image has not " + "been opened in interactive mode.");
                }

                // Delegate.Combine builds a new chain, so a collector created earlier in
                // StartAccumulatingChanges keeps the chain as it was then.
                _handlers = (PropertyChangedEventHandler)Delegate.Combine(_handlers, value);
            } // add
            remove
            {
                // Removal has no mode check, so a handler can always be removed.
                _handlers = (PropertyChangedEventHandler)Delegate.Remove(_handlers, value);
            } // remove
        } // PropertyChanged event

        protected virtual void raise_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            // Raises directly on the current chain, independent of the accumulation mechanism.
            if (null != _handlers)
            {
                _handlers(o, args);
            }
        }

        public virtual System.Drawing.Size ModelIRSensorSize
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;

                // The model sensor size is the divisor that turns marker sensor coordinates into
                // fractions when markers are drawn.
                return irImageObj.GetTIDeviceModelIRSensorSize();
            }
        }

        public virtual double VLAlphaMultiplier
        {
            // This type applies no extra alpha to the visible layer.
            get { return 1; }
        }

        public virtual CompassData CompassInfo
        {
            get
            {
                IRMovieObjectBase irImageObj = _imageObj;
                if (null != irImageObj)
                {
                    // Compass data comes from the movie object; GPS, air temperature and humidity
                    // data are always null for this type, and the dew point is NaN.
                    return irImageObj.CompassInfo;
                }
                return null;
            }
        }

        public virtual GPSData GPSInfo
        {
            get { return null; }
        }

        public virtual AirTemperatureData AirTemperatureInfo
        {
            get { return null; }
        }

        public virtual RelativeHumidityData RelativeHumidityInfo
        {
            get { return null; }
        }

        public virtual double GetDewpointValue()
        {
            return Double.NaN;
        }

        public virtual DistanceMeasurementData
            GetDistanceMeasurement(int frameIndex)
        {
            return null;
        } // GetDistanceMeasurement(int)

        public virtual ReferenceImages ReferenceImagesList
        {
            get
            {
                // A new wrapper around the movie object is created on every read.
                return new ReferenceImagesImpl(_imageObj);
            } // ReferenceImagesList/get
        } // ReferenceImagesList property

        /// <summary>
        /// Reacts only to changes from an IRBitmapGenerationSettings, whether or not anyone is
        /// subscribed. Property names are matched as strings, so renaming a settings property
        /// breaks this routing.
        /// </summary>
        internal virtual void HandlePropertyChange(object sender, PropertyChangedEventArgs args)
        {
            // Only senders whose runtime type is exactly IRBitmapGenerationSettings are handled; a
            // derived settings type would be ignored by this exact type comparison.
            if (null != sender)
            {
                if (sender.GetType() == typeof(IRBitmapGenerationSettings))
                {
                    // Each change is collected and fired as one batch, with the same bookkeeping
                    // the client setters use.
                    StartAccumulatingChanges();

                    string propName = args.PropertyName;
                    // The four named properties are re-applied without throwing on unsupported
                    // values; any other property name queues only an IRBitmap notification.
                    switch (propName)
                    {
                        case "IRBitmapSize":
                            {
                                Size newIRBitmapSize = _bmpGenerationSettings.IRBitmapSize;
                                ChangeIRBitmapSize(newIRBitmapSize);
                            } // statement block
                            break;
                        case "FractionalZoom":
                            ChangeFractionalZoom(false/*=do not throw on unsupported zoom*/, _bmpGenerationSettings.FractionalZoom);
                            break;
                        case "PIPModeOverride":
                            {
                                bool? pipModeOvr = _bmpGenerationSettings.PIPModeOverride;
                                ChangePIPMode(false/*=do not throw on unsupported PIP value*/, pipModeOvr, false);
                            } // statement block
                            break;
                        case "BlendingLevelOverride":
                            {
                                int? blendingLevelOvr = _bmpGenerationSettings.BlendingLevelOverride;
                                ChangeBlendingLevel(false/*=do not throw on unsupported blending value*/, blendingLevelOvr, false);
                            } // statement block
                            break;
                        default:
                            NotifyIRBitmapChange();
                            break;
                    } // switch

                    StopAccumulatingChanges(true /*=fire changes*/);
                }
            }
        }

        void IPropertyChangeWatcher.HandlePropertyChange(object sender, PropertyChangedEventArgs args)
        {
            // The explicit interface method forwards to the internal virtual one, so derived
            // classes can override the handling.
            HandlePropertyChange(sender, args);
        }

        // Handy constrain rule properties values
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool
            IsFusionLevelConstrained()
        {
            // Open flag bit 0 clear means the fusion level is constrained; for flags 9 (bits 0 and
            // 3) this returns false.
            return 0 == ((_irFile.GetOpenFlagsInternal()) & /*0x1*/ (1)) ? true : false;
        } // IsFusionLevelConstrained()
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool
            IsMarkerCoordinatesConstrainedByIRAreaOnly()
        {
            // Bit 1 clear means marker coordinates are constrained by the IR area only; the marker
            // creation methods test the same bit inline. For flags 9 this returns true.
            return 0 == ((_irFile.GetOpenFlagsInternal() >> 1) & /*0x2*/ (1)) ? true : false;
        } // IsMarkerCoordinatesConstrainedByIRAreaOnly()
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool
            IsIsothermsAllowedWithColorAlarms()
        {
            // Bit 2 set allows isotherms together with color alarms; for flags 9 this returns
            // false.
            return 0 == ((_irFile.GetOpenFlagsInternal() >> 2) & /*0x4*/ (1)) ? false : true;
        } // IsIsothermsAllowedWithColorAlarms()
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool
            IsOpenedInInteractiveMode()
        {
            // Bit 3 set means the image was opened in interactive mode, which gates
            // PropertyChanged subscriptions and change accumulation; for flags 9 this returns
            // true.
            return 0 == ((_irFile.GetOpenFlagsInternal() >> 3) & /*0x8*/ (1)) ? false : true;
        } // IsOpenedInInteractiveMode()

        internal System.Drawing.Rectangle
            GetIRBitmapRect()
        {
            return _imageObj.GetIRBitmapRect();
        } // GetIRBitmapRect()
        internal IRSensor
            GetIRSensor()
        {
            return _imageObj.GetIRSensor();
        } // GetIRSensor()
        internal System.Drawing.Rectangle
            GetIRSensorRect()
        {
            // The sensor rectangle is the containment limit for markers created in sensor
            // coordinates and the location of the full-sensor standard marker.
            return _imageObj.GetIRSensor().GetSensorRect();
        } // GetIRSensorRect()

        internal System.Drawing.Rectangle
            GetIRAreaRect()
        {
            return _imageObj.GetIRAreaRect();
        } // GetIRAreaRect()

        internal virtual double DisplayMinTempC
        {
            get
            {
                // The display minimum in Celsius without unit conversion, unlike
                // GetDisplayRangeMinTemp.
                return _imageObj.GetIRSensor().GetMinDisplayTempC(-1);
            }
        } // DisplayMinTempC/get

        internal virtual double DisplayMaxTempC
        {
            get
            {
                // The display maximum in Celsius without unit conversion.
                return _imageObj.GetIRSensor().GetMaxDisplayTempC(-1);
            }
        } // DisplayMaxTempC/get

        internal virtual Size IRSensorSize
        {
            get
            {
                return _imageObj.GetTIDeviceIRSensorSize();
            } // IRSensorSize/get
        } // IRSensorSize property

        internal virtual Size VLSensorSize
        {
            get
            {
                return _imageObj.GetTIDeviceVLSensorSize();
            } // VLSensorSize/get
        } // VLSensorSize property

        internal virtual IR_LENS_TYPE IRLensType
        {
            get
            {
                // The movie object's lens value is translated into the library's lens enum by
                // IRLensTypes; the primary lens getter below does the same.
                return IRLensTypes.ToIRLensType(_imageObj.GetIRLensType());
            } // IRLensType/get
        } // IRLensType property

        internal UInt32 GetEncodedTIDeviceSoftwareVersion()
        {
            return _imageObj.GetEncodedTIDeviceSoftwareVersion();
        }

        internal UInt32 GetEncodedTIDeviceFirmwareVersion()
        {
            return _imageObj.GetEncodedTIDeviceFirmwareVersion();
        }

        internal String GetTIDeviceModelName()
        {
            return _imageObj.GetTIDeviceModelName();
        }

        internal String GetTIDeviceSerialNumber()
        {
            return _imageObj.GetTIDeviceSerialNumber();
        }

        internal long GetTIDeviceCalibrationDateInWindowsFormat()
        {
            return (_imageObj.GetTIDeviceCalibrationDateInWindowsFormat());
        }

        internal int GetTIDeviceCalibrationRun()
        {
            return _imageObj.GetTIDeviceCalibrationRun();
        }

        internal IR_LENS_TYPE GetPrimaryIRLensType()
        {
            // Same translation as the IRLensType property; the add-on lens uses the movie object's
            // separate add-on value.
            return IRLensTypes.ToIRLensType(_imageObj.GetIRLensType());
        }

        internal String GetPrimaryIRLensDescription()
        {
            return _imageObj.GetIRLensDescription();
        }

        internal String GetPrimaryIRLensSerialNumber()
        {
            return _imageObj.GetIRLensSerialNumber();
        }

        internal IR_LENS_TYPE GetAddOnIRLensType()
        {
            return IRLensTypes.ToIRLensType(_imageObj.GetAddOnIRLensType());
        }

        internal String GetAddOnIRLensDescription()
        {
            return _imageObj.GetAddOnIRLensDescription();
        }

        internal String GetAddOnIRLensSerialNumber()
        {
            return _imageObj.GetAddOnIRLensSerialNumber();
        }

        internal System.Drawing.Rectangle GetCenterPointIRSensorLocation()
        {
            return _imageObj.GetCenterPointIRSensorLocation();
        }

        internal System.Drawing.Rectangle GetColdPointIRSensorLocation(int frameIndex)
        {
            // Hot and cold point locations are asked for each frame, since they follow the frame's
            // temperatures.
            return _imageObj.GetColdPointIRSensorLocation(frameIndex);
        }
        internal System.Drawing.Rectangle GetHotPointIRSensorLocation(int frameIndex)
        {
            return _imageObj.GetHotPointIRSensorLocation(frameIndex);
        }

        internal IIRPaletteScaleSetup InternalPaletteSettings
        {
            get
            {
                return _imageObj.GetPaletteSetup();
            } // InternalPaletteSettings/get
        } // InternalPaletteSettings property

        internal IIRIsothermScaleSetup InternalIsothermSettings
        {
            get
            {
                return _imageObj.GetIsothermSetup();
            } // InternalIsothermSettings/get
        } // InternalIsothermSettings property

        internal IIRColorAlarmScaleSetup InternalColorAlarmSettings
        {
            get
            {
                return _imageObj.GetTemperatureAlarmSetup();
            } // InternalColorAlarmSettings/get
        } // InternalColorAlarmSettings property

        internal override void PrepareForSave(
            [MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
        {
            // Save preparation runs in a set order: the movie object first, then each marker
            // wrapper, then the annotations property, then the base class, then thumbnails.
            _imageObj.PrepareForSave(persistingToDisk);

            // The five lists are walked in the same order as GetUserDefinedMarkerCount; every
            // element must be an IRMarkerImpl for the foreach cast.
            ArrayList[] collections = { _pointMarkers, _rectMarkers, _ellipseMarkers, _lineMarkers, _polygonMarkers };
            for (int i = 0; i < (int)(collections.Length); i++)
            {
                foreach (IRMarkerImpl markerImpl in collections[i])
                {
                    markerImpl.PrepareForSave(persistingToDisk);
                } // foreach
            } // for

            {
                IRAnnotationsBlockObject annotationsBlock = _annotationsBlock;
                // Annotations are written back only if the block was built during this session; an
                // untouched block leaves the stored property as it was.
                if (null != annotationsBlock)
                {
                    string annotationsBlockXml = null;

                    // Only selected annotations are serialized; when none are selected null is
                    // passed as the new value.
                    if (annotationsBlock.HasSelectedAnnotations)
                    {
                        annotationsBlockXml = _annotationsBlock.ToXml(true/*=selectedAnnotationsOnly*/);
                    }

                    SetPrivatePropertyInternal(_aGuid, annotationsBlockXml, true/*=private*/);
                }
            }

            // The base save step runs after the annotations property has been written.
            base.PrepareForSave(persistingToDisk);

            UpdateThumbnails(persistingToDisk);
        } // PrepareForSave(bool)
        internal override void
            DoAfterSaveProcessing()
        {
            // Thumbnails added for the save are removed afterwards; both thumbnail hooks are empty
            // here and meant for derived classes.
            RemoveThumbnails();
        } // DoAfterSaveProcessing()

        internal IRMovieObjectBase GetMovieObj()
        {
            return _imageObj;
        } // GetMovieObj()

        protected virtual void RemoveThumbnails()
        {
        } // RemoveThumbnails()

        protected virtual void UpdateThumbnails(
            [MarshalAs(UnmanagedType.U1)] bool persistingToDisk)
        {
        } // UpdateThumbnails(bool)

        protected static void ThrowObsoletedMethodCallException(String methodName, String replacementMethodName, String libVersion)
        {
            // Builds a message naming the method and library version and adds a line naming the
            // replacement only when one is given; it always throws NotSupportedException.
            string errMsg = "Method '" + methodName + "' has been obsoleted starting from the IRAccess Library release version " + libVersion + ".";
            if (null != replacementMethodName && replacementMethodName.Length > 0)
            {
                errMsg += "\r\nPlease switch your code on using replacement method '" + replacementMethodName + "'.";
            }

            throw new NotSupportedException(errMsg);
        }

        protected void StartAccumulatingChanges()
        {
            // Any collector left from an earlier batch is dropped first.
            _accumulatedChanges = null;

            // A collector exists only in interactive mode with at least one handler; otherwise
            // every Notify helper does nothing because they all test _accumulatedChanges for null.
            if (IsOpenedInInteractiveMode() && null != _handlers)
            {
                _accumulatedChanges = new PropertyChangesCollector(this, _handlers);
            }
        } // StartAccumulatingChanges()
        protected void StopAccumulatingChanges([MarshalAs(UnmanagedType.U1)] bool fireChanges)
        {
            // Outside interactive mode no collector was created, so there is nothing to fire or
            // clear.
            if (IsOpenedInInteractiveMode())
            {
                PropertyChangesCollector accumulatedChanges = _accumulatedChanges;
                if (null != accumulatedChanges)
                {
                    // The collector is cleared whether or not it fires, so a failed setter leaves
                    // no pending names for the next batch.
                    if (fireChanges)
                    {
                        accumulatedChanges.FireAccumulatedChanges();
                    }
                    _accumulatedChanges = null;
                }
            }
        } // StopAccumulatingChanges(bool)

        // Handy PIP mode stuff
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            GetEffectivePIPMode([MarshalAs(UnmanagedType.U1)] bool pipModeOnImageOpen)
        {
            // Without a control image the effective mode is false and the override field is left
            // untouched.
            if (null == _controlImage.GetHandle())
            {
                return false;
            }

            // Records the settings' PIP override as the local override, then uses it if present,
            // otherwise the mode the image was opened with.
            _pipModeSetting = (bool?)(_bmpGenerationSettings.PIPModeOverride);
            return _pipModeSetting.HasValue ? ((bool)(_pipModeSetting)) : pipModeOnImageOpen;
        } // GetEffectivePIPMode(bool)
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            ChangePIPMode([MarshalAs(UnmanagedType.U1)] bool throwOnInvalidPIP, System.Nullable<bool> newPIPMode, [MarshalAs(UnmanagedType.U1)] bool clientCall)
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Compares against the effective mode from the PIPMode property, which already
            // accounts for an override and for images without PIP support.
            bool previousPIPMode = irImageObj.GetPIPMode(), pipToBeApplied, nuPIPMode;

            pipToBeApplied = PIPMode;

            if (newPIPMode.HasValue)
            {
                nuPIPMode = (bool)(newPIPMode);

                // On PIP-capable images, a request for PIP is recorded as override unless
                // full-screen mode is required, and a request to turn PIP off unless PIP mode is
                // required.
                if (irImageObj.IsPIPModeSupported())
                {
                    if (nuPIPMode)
                    {
                        if (!irImageObj.IsFSModeRequired()) /* either Full IR or Half VL */
                        {
                            _pipModeSetting = newPIPMode;
                        }
                    }
                    else
                    {
                        if (!irImageObj.IsPIPModeRequired()) /* either Full VL or Half IR */
                        {
                            _pipModeSetting = newPIPMode;
                        }
                    }
                }
                else
                {
                    // On images without PIP support, only a request for PIP with throwing enabled
                    // fails; otherwise the request becomes false and the override is cleared.
                    if (nuPIPMode && throwOnInvalidPIP)
                    {
                        throw new NotSupportedException("PIP mode adjustment");
                    }

                    nuPIPMode = false;
                    _pipModeSetting = null;
                }
            }
            else
            {
                // A null request drops the override and returns to the mode stored in the movie
                // object.
                nuPIPMode = previousPIPMode;
                _pipModeSetting = null;
            }

            // The mode is applied only when it differs from the effective mode. With no override,
            // stored mode off and a supported image, a client request for PIP sets the override,
            // differs from false, calls SetPIPMode_ImageTypeSpecific(true, true) and returns true.
            if (pipToBeApplied != nuPIPMode)
            {
                // The mode is written to the file for client calls, or when no override remains,
                // so settings-driven overrides stay local to this object.
                SetPIPMode_ImageTypeSpecific(nuPIPMode, clientCall || !_pipModeSetting.HasValue);

                if (null != _accumulatedChanges)
                {
                    // A PIP change moves the IR area on the bitmap and changes the rendered
                    // bitmap, so both follow-up notifications are queued with it.
                    _accumulatedChanges.AddPropertyChange("PIPMode");

                    NotifyPIPAreaLocationChange();
                    NotifyIRBitmapChange();
                }

                return true;
            }

            return false;
        } // ChangePIPMode(bool, Nullable<bool>, bool)

        // Handy blending level stuff
        protected void InitBlendingLevelSetting()
        {
            // Takes the settings' blending override only when a control image exists; without one
            // the override stays null and the movie object's level is used.
            if (null != _controlImage.GetHandle())
            {
                _blendingLevelSetting = _bmpGenerationSettings.BlendingLevelOverride;
            }
        } // InitBlendingLevelSetting()
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            ChangeBlendingLevel([MarshalAs(UnmanagedType.U1)] bool throwOnInvalidLevel, System.Nullable<int> newBlendingLevel, [MarshalAs(UnmanagedType.U1)] bool clientCall)
        {
            IRMovieObjectBase irMovieObjectBase = _imageObj;

            // On images without blending adjustment nothing is changed and the method reports
            // true, which the BitmapGenerationSettings setter counts as handled.
            if (irMovieObjectBase.IsBlendingLevelAdjustmentSupported())
            {
                int previousBlendingLevel = irMovieObjectBase.GetBlendingLevel();
                // The level currently in effect is the override if set, otherwise the movie
                // object's level.
                int blendingLevelToBeApplied = (_blendingLevelSetting.HasValue) ? ((int)(_blendingLevelSetting)) : previousBlendingLevel;
                int nuBlendingLevel;

                if (newBlendingLevel.HasValue)
                {
                    int newBlendingLevelInt = (int)(newBlendingLevel);

                    // The request is clamped to 0..255: -20 becomes 0, 300 becomes 255 and 128
                    // stays 128.
                    nuBlendingLevel = (newBlendingLevelInt < 0)
                                          ? 0
                                          : ((255 >= newBlendingLevelInt) ? newBlendingLevelInt : 255);

                    if (irMovieObjectBase.IsBlendingLevelAdjustmentSupported())
                    {
                        _blendingLevelSetting = (System.Nullable<int>)(nuBlendingLevel);
                    }
                    else
                    {
                        if (throwOnInvalidLevel)
                        {
                            throw new NotSupportedException("Blending adjustment");
                        }

                        _blendingLevelSetting = null;
                        return false;
                    }
                }
                else
                {
                    // A null request clears the override and returns to the movie object's stored
                    // level.
                    nuBlendingLevel = previousBlendingLevel;
                    _blendingLevelSetting = null;
                }

                // Nothing is written or notified when the new level equals the one in effect.
                if (blendingLevelToBeApplied != nuBlendingLevel)
                {
                    // Client calls write to the movie object; settings-driven calls write only
                    // when no override remains. With a settings override of 100 over a stored 200,
                    // the override becomes 100 and the movie object keeps 200, while the
                    // BlendingLevel getter reports 100.
                    if (clientCall || !_blendingLevelSetting.HasValue)
                    {
                        irMovieObjectBase.SetBlendingLevel(nuBlendingLevel);
                    }

                    if (null != _accumulatedChanges)
                    {
                        _accumulatedChanges.AddPropertyChange("BlendingLevel");

                        NotifyIRBitmapChange();
                    }

                    return true;
                }

                return false;
            }

            return true;
        } // ChangeBlendingLevel(bool, Nullable<int>, bool)

        // Handy ir area size stuff
        [return: MarshalAs(UnmanagedType.U1)]
        protected Boolean
            ChangeIRBitmapSize(Size newSize)
        {
            bool irBitmapSizeChange = false, irFractionalZoomChange = false, irIntegralZoomChange = false, irMinIntegralZoomChange = false, irMaxIntegralZoomChange = false;
            // The movie object reports through five ref flags which derived values changed with
            // the new base size, and each set flag queues its notification.
            bool result = _imageObj.ChangeBaseIRImageBitmapSize(newSize, ref irBitmapSizeChange, ref irFractionalZoomChange,
                                                                ref irIntegralZoomChange, ref irMinIntegralZoomChange, ref irMaxIntegralZoomChange);
            if (result)
            {
                if (irBitmapSizeChange) NotifyIRBitmapSizeChange();
                if (irFractionalZoomChange) NotifyFractionalZoomChange();
                if (irIntegralZoomChange) NotifyZoomFactorChange();
                if (irMinIntegralZoomChange) NotifyMinSupportedZoomFactorChange();
                if (irMaxIntegralZoomChange) NotifyMaxSupportedZoomFactorChange();
            }

            // The result is the movie object's answer; false means nothing was queued here.
            return result;
        } // ChangeIRBitmapSize(Size)
        protected void NotifyIRBitmapSizeChange()
        {
            // A bitmap size change also moves the IR area on the bitmap and changes the rendered
            // bitmap, so all three names are queued together.
            if (null != _accumulatedChanges)
            {
                _accumulatedChanges.AddPropertyChange("IRBitmapSize");

                NotifyPIPAreaLocationChange();
                NotifyIRBitmapChange();
            }
        } // NotifyIRBitmapSizeChange()

        // Handy rotation angle stuff
        protected float GetCurrentRotationAngle()
        {
            float rotationAngle = 0.0f;
            // The call's success flag is ignored; if the movie object writes nothing, the angle
            // stays 0.0.
            _imageObj.GetCurrentRotationAngle(true, ref rotationAngle);
            return rotationAngle;
        } // GetCurrentRotationAngle()

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            ChangeRotationAngle(float newRotationAngle)
        {
            bool retCroppingRectChange = false;

            // The cropping-change flag from the movie object is not used further; every successful
            // rotation is reported as a bitmap size change.
            if (!_imageObj.ChangeRotationAngle(true, newRotationAngle, ref retCroppingRectChange))
            {
                return false;
            }

            NotifyIRBitmapSizeChange();

            return true;
        } // ChangeRotationAngle(float)

        // Handy zoom factor stuff
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            ChangeIntegralZoomFactor(int integralZoom)
        {
            bool retFractionalZoomChange = false;
            // A successful integral zoom may also change the fractional zoom, which is queued only
            // when the movie object reports it.
            if (!_imageObj.ChangeIntegralZoom(true, integralZoom, ref retFractionalZoomChange))
            {
                return false;
            }

            if (retFractionalZoomChange)
            {
                NotifyFractionalZoomChange();
            }

            NotifyIRBitmapSizeChange();

            return true;
        } // ChangeIntegralZoomFactor(int)
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            ChangeFractionalZoom([MarshalAs(UnmanagedType.U1)] bool thowOnInvalidZoom, float fractionalZoom)
        {
            bool retIntegralZoomChange = false;
            // The throw flag is passed to the movie object, which decides whether an unsupported
            // zoom throws or just returns false.
            if (!_imageObj.ChangeFractionalZoom(thowOnInvalidZoom, fractionalZoom, ref retIntegralZoomChange))
            {
                return false;
            }

            // A successful fractional zoom always queues FractionalZoom, and ZoomFactor too when
            // the integral factor changed with it.
            NotifyFractionalZoomChange();
            if (retIntegralZoomChange)
            {
                NotifyZoomFactorChange();
            }

            NotifyIRBitmapSizeChange();

            return true;
        } // ChangeFractionalZoom(bool, float)

        protected void NotifyMinSupportedZoomFactorChange()
        {
            if (null != _accumulatedChanges)
            {
                _accumulatedChanges.AddPropertyChange("MinSupportedZoomFactor");
            }
        } // NotifyMinSupportedZoomFactorChange()
        protected void NotifyMaxSupportedZoomFactorChange()
        {
            if (null != _accumulatedChanges)
            {
                _accumulatedChanges.AddPropertyChange("MaxSupportedZoomFactor");
            }
        } // NotifyMaxSupportedZoomFactorChange()
        protected void NotifyZoomFactorChange()
        {
            if (null != _accumulatedChanges)
            {
                // The name queued is "ZoomFactor", not the name of the Zoom property, so listeners
                // must match this string.
                _accumulatedChanges.AddPropertyChange("ZoomFactor");
            }
        } // NotifyZoomFactorChange()
        protected void NotifyFractionalZoomChange()
        {
            if (null != _accumulatedChanges)
            {
                _accumulatedChanges.AddPropertyChange("FractionalZoom");
            }
        } // NotifyFractionalZoomChange()

        // Other notifications stuff
        protected void NotifyBitmapGenerationSettingsChange()
        {
            if (null != _accumulatedChanges)
            {
                _accumulatedChanges.AddPropertyChange("BitmapGenerationSettings");
            }
        } // NotifyBitmapGenerationSettingsChange()
        protected void NotifyIRBitmapChange()
        {
            if (null != _accumulatedChanges)
            {
                // "IRBitmap" is the most common follow-up name: PIP, blending, size and settings
                // changes all queue it.
                _accumulatedChanges.AddPropertyChange("IRBitmap");
            }
        } // NotifyIRBitmapChange()
        protected void NotifyPIPAreaLocationChange()
        {
            if (null != _accumulatedChanges)
            {
                // The name queued is "IRAreaLocationOnIRBitmap", matching the property that
                // reports the IR area rectangle.
                _accumulatedChanges.AddPropertyChange("IRAreaLocationOnIRBitmap");
            }
        } // NotifyPIPAreaLocationChange()
        protected virtual void InvalidateTempMarkersStatistics()
        {
            // The standard markers are called directly, so they must have been created by the
            // marker initializer before emissivity or background can be changed.
            _centerPoint.InvalidateTempStatistics();
            _centerBox.InvalidateTempStatistics();
            _hotPoint.InvalidateTempStatistics();
            _coldPoint.InvalidateTempStatistics();
            _fullIRSensorBox.InvalidateTempStatistics();

            // Every user-defined marker is also invalidated, so its next temperature read
            // recomputes with the new correction values.
            ArrayList[] collections = { _pointMarkers, _rectMarkers, _ellipseMarkers, _lineMarkers, _polygonMarkers };
            for (int collectionIndex = 0; collectionIndex < (int)(collections.Length); collectionIndex++)
            {
                ArrayList col = collections[collectionIndex];
                for (int i = 0; i < col.Count; i++)
                {
                    ((IRMarkerImpl)(col[i])).InvalidateTempStatistics();
                } // for
            } // for
        } // InvalidateTempMarkersStatistics()

        protected void SetPIPMode_ImageTypeSpecific([MarshalAs(UnmanagedType.U1)] bool pip, [MarshalAs(UnmanagedType.U1)] bool setPIPOnFile)
        {
            IRMovieObjectBase irMovieObjectBase = _imageObj;

            // Throws on images without PIP support, so callers must check support before asking
            // for a mode change.
            if (!irMovieObjectBase.IsPIPModeSupported())
            {
                throw new NotSupportedException("PIP Mode adjustment");
            }

            // The second argument decides whether the mode is also stored in the file.
            irMovieObjectBase.SetPIPMode(pip, setPIPOnFile);
        } // SetPIPMode_ImageTypeSpecific(bool, bool)

        // ******************
        // FlexCam private stuff
        protected virtual void CheckImageLevelRadiometryData_FlexCam()
        {
            // The image-level radiometry check needs the image info handle to be filled; an empty
            // handle is reported as a file error.
            if (null == _iiFlexCam.GetHandle())
            {
                throw new IRAccessLibException("IR image file error: Image information not found");
            }

            TemperatureUnit defaultUnits = _iiFlexCam.GetHandle().GetDisplayTemperatureUnits();
            // Display units other than Celsius, Fahrenheit or Kelvin are replaced by Celsius in
            // the image info, so later unit lookups always get one of these three.
            switch (defaultUnits)
            {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    break;
                default:
                    _iiFlexCam.GetHandle().SetDisplayTemperatureUnits(TemperatureUnit.Celsius);
                    break;
            } // switch

            // A background temperature rejected by TempHelpers.IsValidTempC fails the whole check
            // with an exception.
            if (!TempHelpers.IsValidTempC(_iiFlexCam.GetHandle().GetBgTempC()))
            {
                throw new IRAccessLibException("IR image file error: Detected invalid background temperature value");
            }

            GC.KeepAlive(this);
        } // CheckImageLevelRadiometryData_FlexCam()
        protected virtual void InitMarkers_FlexCam()
        {
            IRMovieObjectBase irImageObj = _imageObj;

            // Builds the five standard markers first: center point, center box, hottest and
            // coldest point from the movie object, and a full-sensor box from a new rectangle
            // segment.
            _centerPoint = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_CENTER_POINT, irImageObj.GetCenterPoint());

            // The full-sensor box uses a new rectangle segment not owned by the movie object, set
            // to the whole sensor rectangle.
            IIRRectMarkerSetup irRectMarkerSetup = new RectMarkerSegment(null);
            Rectangle irSensorRect = irImageObj.GetIRSensor().GetSensorRect();
            irRectMarkerSetup.SetRectLocation(irSensorRect);

            IIRRectMarkerSetup centerBox = irImageObj.GetCenterBox();
            // For this camera family the center box is moved to the rectangle reported by that
            // family's movie object type; the cast fails if the movie object is of another type.
            if (IR_CAMERA_FAMILY.TI_ROMULUS == CameraInfo.IRCameraFamily)
            {
                var irMovieObjectRomulus = (IRImage.IRMovieObjectRomulus)irImageObj;
                System.Drawing.Rectangle centerBoxRectangle = irMovieObjectRomulus.GetCenterBoxRectangle();
                centerBox.SetRectLocation(centerBoxRectangle);
            }

            _centerBox = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_CENTER_BOX, centerBox);
            _hotPoint = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_HOTTEST_POINT, irImageObj.GetHotPoint());
            _coldPoint = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_COLDEST_POINT, irImageObj.GetColdPoint());
            _fullIRSensorBox = new IRMarkerImpl(this, IR_MARKER_TYPE.STD_FULL_IR_SENSOR, irRectMarkerSetup);

            {
                // The marker error code is filled by each read but not examined.
                int max, i = 0;
                int markerErr = 0;

                // Each existing setup of the first four kinds gets one wrapper, appended in the
                // movie object's own order.
                max = irImageObj.GetPointMarkersCount();
                for (; i < max; i++)
                {
                    IRMarkerImpl markerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.POINT, irImageObj.GetPointMarker(i, ref markerErr));
                    _pointMarkers.Add(markerImpl);
                }

                max = irImageObj.GetRectMarkersCount();
                for (i = 0; i < max; i++)
                {
                    IRMarkerImpl markerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.RECTANGLE, irImageObj.GetRectMarker(i, ref markerErr));
                    _rectMarkers.Add(markerImpl);
                }

                max = irImageObj.GetEllipseMarkersCount();
                for (i = 0; i < max; i++)
                {
                    IRMarkerImpl markerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.ELLIPSE, irImageObj.GetEllipseMarker(i, ref markerErr));
                    _ellipseMarkers.Add(markerImpl);
                }

                max = irImageObj.GetLineMarkersCount();
                for (i = 0; i < max; i++)
                {
                    IRMarkerImpl markerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.LINE, irImageObj.GetLineMarker(i, ref markerErr));
                    _lineMarkers.Add(markerImpl);
                }

                // The polygon count is read on every pass because uninitialized polygons are
                // deleted on the way. With three polygons where the second is not initialized:
                // index 1 is deleted, the count drops to 2, the index steps back to 0 and then
                // forward to 1, which now holds the former third polygon.
                for (int i2 = 0; i2 < irImageObj.GetPolygonMarkersCount(); i2++)
                {
                    IIRPolygonMarkerSetup polyMarkerSetup = (IIRPolygonMarkerSetup)irImageObj.GetPolygonMarker(i2, ref markerErr);
                    if (!polyMarkerSetup.IsInitialized())
                    {
                        irImageObj.DeleteMarker(polyMarkerSetup);
                        i2--;
                        continue;
                    }

                    IRMarkerImpl markerImpl = new IRMarkerImpl(this, IR_MARKER_TYPE.POLYGON, polyMarkerSetup);
                    _polygonMarkers.Add(markerImpl);
                }
            }
        } // InitMarkers_FlexCam()
        protected unsafe void SetAudioDataStream(AudioDataStream strm)
        {
            IRMovieObjectBase irMovieObj = _imageObj;

            IS2Loader irMovieObjLoader = irMovieObj.GetLoader();

            // Any existing audio segment is deleted first, so a null stream still removes the
            // stored audio before the exception below.
            int idx = irMovieObjLoader.FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA);
            if (0 <= idx)
            {
                irMovieObjLoader.DeleteSegment(_loader.GetAudioSegmentAt(idx));
            }

            if (null == strm)
            {
                throw new IRAccessLibException();
            }

            int err = 0;
            // A new audio segment is created, then the first audio segment is searched again and
            // used if found, so the loading below targets the segment the loader lists first.
            AudioDataSegment adSegment = irMovieObjLoader.CreateAudioSegment(SegmentType.ST_AUDIO_DATA, ref err);
            idx = irMovieObjLoader.FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA);
            if (0 <= idx /*=exists*/)
            {
                adSegment = irMovieObjLoader.GetAudioSegmentAt(idx);
            }

            // The explicit cast throws for a stream of another concrete type; the null check after
            // it only catches a null cast result.
            GladiatorAudioStream strmClone = (GladiatorAudioStream)strm;
            if (null != strmClone)
            {
                // Samples are taken as 16-bit values, and the native block is sized at two bytes
                // per sample by shifting left once: 1000 samples need 2000 bytes.
                short[] strmClonePODBuffer = (short[])strmClone.GetHardwareCompatibleAudioData(0, typeof(short));
                int strmClonePODBufferLength = strmClonePODBuffer.Length;
                // An empty sample buffer leaves the new segment without loaded audio.
                if (strmClonePODBufferLength > 0)
                {
                    using (MemoryBlockHandle strmClonePODBufferPtr =
                           new MemoryBlockHandle(MemoryBlock.New((UInt32)(strmClonePODBufferLength << 1))))
                    {
                        short* strmClonePODBufferPtrVoidStar = (short*)(strmClonePODBufferPtr.op_MemberSelection().GetMemoryPtrDirect());
                        // Copies sample by sample into native memory, then loads the segment from
                        // that block; the block handle is disposed when the using block ends.
                        for (int i = 0; i < strmClonePODBufferLength; i++)
                        {
                            *strmClonePODBufferPtrVoidStar = strmClonePODBuffer[i];
                            strmClonePODBufferPtrVoidStar = strmClonePODBufferPtrVoidStar + 1;
                        }

                        adSegment.LoadAudioStream(strmClonePODBufferPtr, ref err/*=discarded*/);
                    }
                }
            }
        } // SetAudioDataStream(AudioDataStream)
        protected AudioDataStream GetAudioDataStream()
        {
            IRMovieObjectBase irImageObj = _imageObj;

            IS2Loader loader = irImageObj.GetLoader();

            int err = 0;
            int idx = loader.FindFirstSegmentOfType(SegmentType.ST_AUDIO_DATA);

            AudioDataSegment adSegment;
            if (idx < 0)
            {
                // When no audio segment exists one is created, so reading audio can change the
                // loader's segment list; a failed creation throws.
                if (null == (adSegment = loader.CreateAudioSegment(SegmentType.ST_AUDIO_DATA, ref err)))
                {
                    throw new IRAccessLibException();
                }
            }
            else
            {
                adSegment = loader.GetAudioSegmentAt(idx);
            }

            AudioFileHandle loadedAudioStreamPtr = default(AudioFileHandle);
            // The audio file handle is filled by the segment, and the error code is not examined.
            adSegment.GetAudioFile(ref loadedAudioStreamPtr, ref err);
            try
            {
                // release() hands the native audio pointer to the new stream object; the finally
                // block then disposes the handle that held it.
                return new GladiatorAudioStream(loadedAudioStreamPtr.release(), AudioStreamType.AudioDataSource);
            }
            finally
            {
                loadedAudioStreamPtr.Dispose();
            }
        } // GetAudioDataStream()

        // Handy markers display
        protected Bitmap GetMarkerOverlay(string frameLabel, System.Int32 frameIndex, Size overlaySize, Rectangle displayRect, TemperatureUnit units)
        {
            using (BitmapHandle ovlyBmpPtr = new BitmapHandle())
            {
                // The drawing area is the overlay size centered in a 480 by 640 bitmap: a 320 by
                // 240 area starts at ((480 - 320) / 2, (640 - 240) / 2) = (80, 200).
                Rectangle ovlyBmpArea = new Rectangle((480 - overlaySize.Width) / 2, (640 - overlaySize.Height) / 2, overlaySize.Width, overlaySize.Height);

                try
                {
                    // The bitmap is 32-bit ARGB so unpainted pixels stay transparent over the IR
                    // background.
                    ovlyBmpPtr.reset(new Bitmap(480, 640, PixelFormat.Format32bppArgb));
                }
                catch (OutOfMemoryException)
                {
                    ovlyBmpPtr.reset(null);
                }

                // -1 as the unit means the movie object's default unit.
                if (-1 == (int)units)
                {
                    units = _imageObj.GetDefaultTempUnits();
                }

                // Labels and markers are placed for the current rotation angle.
                float rotationAngle = GetCurrentRotationAngle();

                using (GraphicsHandle gfx = new GraphicsHandle())
                {
                    gfx.reset(Graphics.FromImage(ovlyBmpPtr.PeekBitmap()));

                    if (gfx.GetHandle() != null)
                    {
                        Color ovlyBmpBgColor = Color.FromArgb(0x00/*alpha*/, 0, 0, 0);
                        gfx.GetHandle().FillRectangle((Brush)(new SolidBrush(ovlyBmpBgColor)), ovlyBmpArea);

                        // Frame label and all markers are drawn only when markers are visible;
                        // otherwise the overlay stays empty.
                        if (((ISimpleMarkerCollection)Markers).MarkersVisible)
                        {
                            // Drawing order is frame label, center point, center box, hottest,
                            // coldest, then user-defined markers, so later ones paint over earlier
                            // ones.
                            DrawFrameID(frameLabel, frameIndex, rotationAngle, gfx.GetHandle(), ovlyBmpArea, displayRect, false /* not for printing */);

                            // Draw snapshot point marker.
                            {
                                Size topLevelDrawingSurfaceSize = ovlyBmpArea.Size;
                                Rectangle currentParentRect = ovlyBmpArea;
                                // The center point uses its configured color, with opaque white
                                // when none is configured.
                                IRMarker pMarkerInst = GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT);
                                Color cColor = GetMarkerConfig_Color(pMarkerInst);
                                DrawPointMarker(frameIndex, pMarkerInst, rotationAngle, cColor, gfx.GetHandle(),
                                                currentParentRect, topLevelDrawingSurfaceSize, displayRect, units, false/*=not for printing*/);
                            }

                            // Draw snapshot rect markers.
                            {
                                Size topLevelDrawingSurfaceSize = ovlyBmpArea.Size;
                                Rectangle currentParentRect = ovlyBmpArea;
                                IRMarker cbmInst = GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);
                                DrawRectangleEllipseLineMarker(frameIndex, cbmInst, rotationAngle, gfx.GetHandle(),
                                                               currentParentRect, topLevelDrawingSurfaceSize, displayRect, units, false/*=not for printing*/);
                            }

                            // Draw snapshot hot & cold markers.
                            {
                                Size topLevelDrawingSurfaceSize = ovlyBmpArea.Size;
                                Rectangle currentParentRect = ovlyBmpArea;
                                // The hot and cold markers are drawn with their own red and blue
                                // colors rather than configured colors.
                                DrawHotColdMarker(frameIndex, true, rotationAngle, gfx.GetHandle(), currentParentRect, topLevelDrawingSurfaceSize, displayRect, units, false/*=not for printing*/);

                                topLevelDrawingSurfaceSize = ovlyBmpArea.Size;
                                currentParentRect = ovlyBmpArea;
                                DrawHotColdMarker(frameIndex, false, rotationAngle, gfx.GetHandle(), currentParentRect, topLevelDrawingSurfaceSize, displayRect, units, false/*=not for printing*/);
                            }

                            // Draw snapshot user-defined markers.
                            {
                                Size topLevelDrawingSurfaceSize = ovlyBmpArea.Size;
                                Rectangle currentParentRect = ovlyBmpArea;
                                // User-defined markers are drawn in flat index order: points,
                                // rectangles, ellipses, lines, polygons.
                                DrawUserDefinedMarkers(frameIndex, rotationAngle, gfx.GetHandle(), currentParentRect, topLevelDrawingSurfaceSize, displayRect, units, false/*=not for printing*/);
                            }
                        }

                        // The Graphics object is released before the bitmap is handed out, so
                        // drawing is complete when the caller gets it.
                        gfx.reset(null);
                    }

                    // release() transfers the bitmap to the caller; the using block then disposes
                    // only the emptied handle.
                    return ovlyBmpPtr.release();
                }
            }
        } // GetMarkerOverlay(string, int, Size, Rectangle, TemperatureUnit)
        // DrawFrameID
        protected void DrawFrameID(string frameLabel, int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent, Rectangle displayRect, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            // The font size follows the drawing surface and display rectangle rules of GetFont.
            Font fontMarkerName = GetFont(rectParent.Size, displayRect, forPrinting);
            SizeF size = g.MeasureString("A", fontMarkerName);

            // Compute top-left corner points and set alignment for text box.
            // Note:  The bottom-left corner will be 0, 0 in a non-rotated image.
            //        After accounting for rotation, size of text, and buffer,
            //        the top-left corner should be in the image by a few pixels.
            float xCoordStart = rectParent.Left;
            // The anchor corner follows the rotation angle, truncated to an int: 0 gives
            // bottom-left of the parent, 90 bottom-right, 180 top-right and 270 top-left; an angle
            // such as 90.7 counts as 90.
            float yCoordStart = rectParent.Bottom;
            switch ((int)rotationAngle)
            {
                case 90:
                    xCoordStart = rectParent.Right;
                    yCoordStart = rectParent.Bottom;
                    break;
                case 180:
                    xCoordStart = rectParent.Right;
                    yCoordStart = rectParent.Top;
                    break;
                case 270:
                    xCoordStart = rectParent.Left;
                    yCoordStart = rectParent.Top;
                    break;
            } // switch

            // In PIP mode the anchor is a corner of the full 480 by 640 surface instead of the
            // parent rectangle.
            if (PIPMode)
            {
                xCoordStart = 0;
                yCoordStart = 640;

                switch ((int)rotationAngle)
                {
                    case 90:
                        xCoordStart = 480;
                        break;
                    case 180:
                        xCoordStart = 480;
                        yCoordStart = 0;
                        break;
                    case 270:
                        yCoordStart = 0;
                        break;
                } // switch
            }

            // A one-pixel rectangle at the anchor lets DrawMarkerText place the label from a point
            // with bottom-left alignment.
            Rectangle rect = new Rectangle((int)xCoordStart, (int)yCoordStart, 1, 1);

            Brush textBoxBrush = new SolidBrush(Color.FromArgb(255, 64, 64, 64));
            Brush textBrush = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
            PointF xyCoord = new PointF(xCoordStart, yCoordStart);

            Size topLevelDrawingSurfaceSize = rectParent.Size;

            DrawMarkerText(rotationAngle, ContentAlignment.BottomLeft, fontMarkerName, frameLabel, g, rect, topLevelDrawingSurfaceSize, displayRect, textBoxBrush, textBrush, false, forPrinting);

            // Brushes and the font are created per call and disposed here after drawing.
            if (textBrush != null)
                ((IDisposable)textBrush).Dispose();
            if (textBoxBrush != null)
                ((IDisposable)textBoxBrush).Dispose();
            if (fontMarkerName != null)
                ((IDisposable)fontMarkerName).Dispose();
        } // DrawFrameID
        protected void DrawCenterBoxMarker(int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent,
                                           Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            // The center box is drawn with the same routine as user-defined rectangles, ellipses
            // and lines.
            IRMarker cbmInst = GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX);

            DrawRectangleEllipseLineMarker(frameIndex, cbmInst, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        } // DrawCenterBoxMarker(int, float, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)
        protected void DrawCenterPointMarker(int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent,
                                             Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            IRMarker markerInst = GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT);
            // Uses the configured marker color, with opaque white as the default.
            Color markerColor = GetMarkerConfig_Color(markerInst);

            DrawPointMarker(frameIndex, markerInst, rotationAngle, markerColor, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        } // DrawCenterPointMarker(int, float, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)
        protected void DrawHotColdMarker(int frameIndex, [MarshalAs(UnmanagedType.U1)] bool drawHotMarker, float rotationAngle, Graphics g, Rectangle rectParent,
                                         Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            // Create hot/cold marker translucent color.
            Color markerTranslucentColor;
            IRMarker marker;
            // The hottest point is opaque red and the coldest opaque blue; an invisible marker
            // gets a fully transparent color, and DrawPointMarker returns early for it anyway.
            if (drawHotMarker)
            {
                marker = GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT);
                markerTranslucentColor = (marker.Visible) ? Color.FromArgb(255, 255, 0, 0) : Color.FromArgb(0, 0, 0, 0);
            }
            else
            {
                marker = GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT);
                markerTranslucentColor = (marker.Visible) ? Color.FromArgb(255, 0, 0, 255) : Color.FromArgb(0, 0, 0, 0);
            }

            DrawPointMarker(frameIndex, marker, rotationAngle, markerTranslucentColor, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        } // DrawHotColdMarker(int, bool, float, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)

        protected Rectangle GetLocation(Graphics g, Font font, string label, Rectangle markerRect, float rotationAngle, ContentAlignment textAlignment,
                                        Size topLevelDrawingSurfaceSize, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            SizeF textSizeF = new SizeF();

            // measure string and compute graphics unit coordinates
            textSizeF = g.MeasureString(label, font);
            // Measured text size is rounded up to whole pixels: 37.2 by 13.6 becomes 38 by 14.
            Size textSize = new Size((int)(Math.Ceiling(textSizeF.Width)), (int)(Math.Ceiling(textSizeF.Height)));
            // The alignment is turned with the image so the label keeps its side relative to the
            // rotated marker.
            ContentAlignment alignment = RotateTextAlignment(textAlignment, rotationAngle);

            Rectangle myMarkerRect = markerRect;
            Size myTextBufferPixels = textBufferPixels;
            // For quarter turns the marker rectangle's coordinates and sizes and the buffer's
            // dimensions are swapped, so offsets are computed in rotated space.
            if (rotationAngle == 90.0f || rotationAngle == 270.0f)
            {
                Rectangle r90270 = new Rectangle(markerRect.Top, markerRect.Left, markerRect.Height, markerRect.Width);
                myMarkerRect = r90270;
                Size sz90270 = new Size(textBufferPixels.Height, textBufferPixels.Width);
                myTextBufferPixels = sz90270;
            }

            Point textDrawingLocation = GetTextDrawingLocation(alignment, myMarkerRect, rotationAngle, textSize, myTextBufferPixels);
            // The result is relative to the marker's top-left corner; GetDrawLocation adds the
            // marker position.
            Rectangle ret = new Rectangle(textDrawingLocation, textSize);

            return ret;
        } // GetLocation(Graphics, Font, string, Rectangle, float, ContentAlignment, Size, bool)
        protected Point GetTextDrawingLocation(ContentAlignment textAlignment, Rectangle markerRect, float rotationAngle, Size textSize, Size textBufferPixels)
        {
            Point ret = new Point(0, 0);
            // Offsets are relative to the marker's top-left corner. At 0 degrees with text 40 by
            // 12 and a 2 by 2 buffer, TopLeft gives (-(40 + 2), -(12 + 2)) = (-42, -14);
            // MiddleCenter for a 20 by 10 marker gives (10 - 20, 5 - 6) = (-10, -1).
            if (0.0f == rotationAngle)
            {
                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        ret.X = -(textSize.Width + textBufferPixels.Width);
                        break;

                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        {
                            int halfRectWidth = markerRect.Width / 2;
                            ret.X = halfRectWidth - textSize.Width / 2;
                        }
                        break;

                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        ret.X = markerRect.Width + textBufferPixels.Width;
                        break;
                } // switch

                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        ret.Y = -(textSize.Height + textBufferPixels.Height);
                        break;

                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        {
                            int halfRectHeight = markerRect.Height / 2;
                            ret.Y = halfRectHeight - textSize.Height / 2;
                        }
                        break;

                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        ret.Y = markerRect.Height + textBufferPixels.Height;
                        break;
                } // switch
            }
            // 90 Degrees
            else if (90.0f == rotationAngle)
            {
                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;
                            ret.X = -halfTextWidth - halfTextHeight - textBufferPixels.Height;
                        }
                        break;

                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        {
                            int halfRectHeight = markerRect.Height / 2;
                            ret.X = halfRectHeight - textSize.Width / 2;
                        }
                        break;

                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;
                            int rHeight = markerRect.Height;
                            ret.X = textBufferPixels.Height + (halfTextHeight - halfTextWidth + rHeight);
                        }
                        break;
                } // switch

                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;
                            int rWidth = markerRect.Width;
                            ret.Y = textBufferPixels.Width + (halfTextWidth - halfTextHeight + rWidth);
                        }
                        break;

                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        {
                            int halfRectWidth = markerRect.Width / 2;
                            ret.Y = halfRectWidth - textSize.Height / 2;
                        }
                        break;

                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;
                            ret.Y = -halfTextHeight - halfTextWidth - textBufferPixels.Width;
                        }
                        break;
                } // switch
            }
            // 180 Degrees
            else if (180.0f == rotationAngle)
            {
                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        ret.X = markerRect.Width + textBufferPixels.Width;
                        break;

                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        {
                            int halfRectWidth = markerRect.Width / 2;
                            ret.X = halfRectWidth - textSize.Width / 2;
                        }
                        break;

                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        ret.X = -(textSize.Width + textBufferPixels.Width);
                        break;
                } // switch

                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        ret.Y = markerRect.Height + textBufferPixels.Height;
                        break;

                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        {
                            int halfRectHeight = markerRect.Height / 2;
                            ret.Y = halfRectHeight - textSize.Height / 2;
                        }
                        break;

                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        ret.Y = -(textSize.Height + textBufferPixels.Height);
                        break;
                } // switch
            }
            // 270 Degrees
            else if (270.0f == rotationAngle)
            {
                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.TopRight:
                        {
                            int halfTextHeight = textSize.Height / 2;
                            int halfTextWidth = textSize.Width / 2;
                            int rHeight = markerRect.Height;
                            ret.X = textBufferPixels.Height + (halfTextHeight - halfTextWidth + rHeight);
                        }
                        break;

                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.MiddleRight:
                        {
                            int halfRectHeight = markerRect.Height / 2;
                            ret.X = halfRectHeight - textSize.Width / 2;
                        }
                        break;

                    case ContentAlignment.BottomLeft:
                    case ContentAlignment.BottomCenter:
                    case ContentAlignment.BottomRight:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;
                            ret.X = -halfTextWidth - halfTextHeight - textBufferPixels.Height;
                        }
                        break;
                } // switch

                switch (textAlignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;
                            ret.Y = -halfTextHeight - halfTextWidth - textBufferPixels.Width;
                        }
                        break;

                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        {
                            int halfRectWidth = markerRect.Width / 2;
                            ret.Y = halfRectWidth - textSize.Height / 2;
                        }
                        break;

                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        {
                            int halfTextWidth = textSize.Width / 2;
                            int halfTextHeight = textSize.Height / 2;

                            int rWidth = markerRect.Width;
                            ret.Y = textBufferPixels.Width + (halfTextWidth - halfTextHeight + rWidth);
                        }
                        break;
                } // switch
            }

            // Angles other than exactly 0, 90, 180 or 270 fall through every branch and return
            // (0,0).
            return ret;
        } // GetTextDrawingLocation(ContentAlignment, Rectangle, float, Size, Size)
        protected Rectangle GetDrawLocation(Graphics g, System.Drawing.Font font, string label, Rectangle markerRect, float rotationAngle, System.Drawing.ContentAlignment textAlignment,
                                            Size topLevelDrawingSurfaceSize, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            // Canonicalizing first gives a marker with positive width and height, whichever way it
            // was drawn.
            markerRect = MakeCanonical(markerRect);

            // compute drawing location and drawing text box
            Rectangle rect = GetLocation(g, font, label, markerRect, rotationAngle, textAlignment, topLevelDrawingSurfaceSize, forPrinting);
            // Adds the marker's top-left to the relative text box: for a marker at (100,50) and a
            // relative box (-42,-14,40,12) the result spans (58,36) to (98,48).
            float left = rect.Left + markerRect.Left;
            float right = rect.Right + markerRect.Left;
            float top = rect.Top + markerRect.Top;
            float bottom = rect.Bottom + markerRect.Top;

            return Rectangle.FromLTRB((int)(left), (int)(top), (int)(right), (int)(bottom));
        } // GetDrawLocation(Graphics, Font, string, Rectangle, float, ContentAlignment, Size, bool)
        protected unsafe void AdjustBoundingRect(IR_MARKER_TYPE markerType, float rotationAngle, [MarshalAs(UnmanagedType.U1)] bool isPIP,
                                                 float* x1, float* y1, float* x2, float* y2)
        {
            // Nudges a marker's bounding corners by constant pixel offsets chosen by marker type,
            // rotation angle and, for some types, PIP mode; the four values are changed in place
            // through the pointers. Hottest, coldest and full-sensor markers and angles other than
            // the four quarter turns are left unchanged.
            switch (markerType)
            {
                case IR_MARKER_TYPE.STD_CENTER_BOX:
                case IR_MARKER_TYPE.RECTANGLE:
                    if (0.0f == rotationAngle)
                    {
                        *x1 += 2;
                        *y1 += 2;
                        *x2 += 0;
                        *y2 += 1;
                    }
                    else if (90.0f == rotationAngle)
                    {
                        *x1 += 3;
                        *y1 += -3;
                        *x2 += 1;
                        *y2 += -4;
                    }
                    else if (180.0f == rotationAngle)
                    {
                        *x1 += -2;
                        *y1 += -3;
                        *x2 += -3;
                        *y2 += -4;
                    }
                    else if (270.0f == rotationAngle)
                    {
                        *x1 += -3;
                        *y1 += 2;
                        *x2 += -4;
                        *y2 += 1;
                    }
                    break;
                case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                case IR_MARKER_TYPE.STD_COLDEST_POINT:
                case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
                    break;
                case IR_MARKER_TYPE.POINT:
                    if (!isPIP)
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += -1;
                            *y1 += 0;
                            *x2 += 0;
                            *y2 += 0;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += 0;
                            *y1 += -4;
                            *x2 += 0;
                            *y2 += 0;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += -3;
                            *y1 += -4;
                            *x2 += -0;
                            *y2 += -0;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += -3;
                            *y1 += -0;
                            *x2 += -0;
                            *y2 += -0;
                        }
                    }
                    else
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += 1;
                            *y1 += 1;
                            *x2 += 0;
                            *y2 += 0;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += 1;
                            *y1 += -2;
                            *x2 += 0;
                            *y2 += 0;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += -2;
                            *y1 += -2;
                            *x2 += -0;
                            *y2 += -0;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += -2;
                            *y1 += 2;
                            *x2 += -0;
                            *y2 += -0;
                        }
                    }
                    break;
                case IR_MARKER_TYPE.LINE:
                    if (!isPIP)
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += -0;
                            *y1 += -1;
                            *x2 += 0;
                            *y2 += -0;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += 1;
                            *y1 += -6;
                            *x2 += 1;
                            *y2 += -5;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += -4;
                            *y1 += -6;
                            *x2 += -3;
                            *y2 += -5;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += -5;
                            *y1 += -1;
                            *x2 += -4;
                            *y2 += 0;
                        }
                    }
                    else
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += -0;
                            *y1 += -1;
                            *x2 += 0;
                            *y2 += -0;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += 1;
                            *y1 += -6;
                            *x2 += 1;
                            *y2 += -5;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += -4;
                            *y1 += -6;
                            *x2 += -3;
                            *y2 += -5;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += -5;
                            *y1 += -1;
                            *x2 += -4;
                            *y2 += -0;
                        }
                    }
                    break;
                case IR_MARKER_TYPE.ELLIPSE:
                    if (!isPIP)
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += -1;
                            *y1 += 1;
                            *x2 += -2;
                            *y2 += 1;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += -0;
                            *y1 += -4;
                            *x2 += -1;
                            *y2 += -4;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += -4;
                            *y1 += -4;
                            *x2 += -5;
                            *y2 += -5;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += -5;
                            *y1 += 1;
                            *x2 += -7;
                            *y2 += 1;
                        }
                    }
                    else
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += -1;
                            *y1 += 1;
                            *x2 += -2;
                            *y2 += 1;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += -0;
                            *y1 += -4;
                            *x2 += -1;
                            *y2 += -4;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += -4;
                            *y1 += -4;
                            *x2 += -5;
                            *y2 += -5;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += -5;
                            *y1 += 1;
                            *x2 += -6;
                            *y2 += 0;
                        }
                    }
                    break;
                case IR_MARKER_TYPE.POLYGON:
                    if (0.0f == rotationAngle)
                    {
                        *x1 += -0;
                        *y1 += 1;
                        *x2 += 0;
                        *y2 += 1;
                    }
                    else if (90.0f == rotationAngle)
                    {
                        *x1 += 1;
                        *y1 += -4;
                        *x2 += 1;
                        *y2 += -3;
                    }
                    else if (180.0f == rotationAngle)
                    {
                        *x1 += -4;
                        *y1 += -4;
                        *x2 += -3;
                        *y2 += -3;
                    }
                    else if (270.0f == rotationAngle)
                    {
                        *x1 += -5;
                        *y1 += 1;
                        *x2 += -4;
                        *y2 += 2;
                    }
                    break;
                case IR_MARKER_TYPE.TEXT:
                    if (!isPIP)
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += 0;
                            *y1 += -2;
                            *x2 += -0;
                            *y2 += -0;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += 6;
                            *y1 += -2;
                            *x2 += 0;
                            *y2 += 0;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += 3;
                            *y1 += 4;
                            *x2 += -0;
                            *y2 += -0;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += 2;
                            *y1 += 1;
                            *x2 += -0;
                            *y2 += -0;
                        }
                    }
                    else
                    {
                        if (0.0f == rotationAngle)
                        {
                            *x1 += -2;
                            *y1 += -2;
                            *x2 += -0;
                            *y2 += -0;
                        }
                        else if (90.0f == rotationAngle)
                        {
                            *x1 += 6;
                            *y1 += -3;
                            *x2 += 0;
                            *y2 += 0;
                        }
                        else if (180.0f == rotationAngle)
                        {
                            *x1 += 4;
                            *y1 += 4;
                            *x2 += -0;
                            *y2 += -0;
                        }
                        else if (270.0f == rotationAngle)
                        {
                            *x1 += 0;
                            *y1 += 4;
                            *x2 += -0;
                            *y2 += -0;
                        }
                    }
                    break;
            } // switch
        } // AdjustBoundingRect(IR_MARKER_TYPE, float, bool, float*, float*, float*, float*)

        protected LineOriginLocation getLineOriginLocation(float rotationAngle, Rectangle rectParent, [MarshalAs(UnmanagedType.U1)] bool isParentALineMarker)
        {
            // Non-line parents always get FurthestRight.
            LineOriginLocation ret = LineOriginLocation.FurthestRight;
            if (isParentALineMarker)
            {
                // For line parents, the signs of width and height, that is the line's direction
                // from start to end, together with the angle choose the side. Width -5 and height
                // 3 at 0 degrees gives FurthestUp; at 90 it gives FurthestLeft.
                if (0 > rectParent.Width && 0 > rectParent.Height)
                {
                    if (0.0f == rotationAngle) ret = LineOriginLocation.FurthestLeft;
                    else if (90.0f == rotationAngle) ret = LineOriginLocation.FurthestDown;
                    else if (180.0f == rotationAngle) ret = LineOriginLocation.FurthestRight;
                    else if (270.0f == rotationAngle) ret = LineOriginLocation.FurthestUp;
                }
                else if (0 > rectParent.Width && 0 <= rectParent.Height)
                {
                    if (0.0f == rotationAngle) ret = LineOriginLocation.FurthestUp;
                    else if (90.0f == rotationAngle) ret = LineOriginLocation.FurthestLeft;
                    else if (180.0f == rotationAngle) ret = LineOriginLocation.FurthestDown;
                    else if (270.0f == rotationAngle) ret = LineOriginLocation.FurthestRight;
                }
                else if (0 <= rectParent.Width && 0 > rectParent.Height)
                {
                    if (0.0f == rotationAngle) ret = LineOriginLocation.FurthestDown;
                    else if (90.0f == rotationAngle) ret = LineOriginLocation.FurthestRight;
                    else if (180.0f == rotationAngle) ret = LineOriginLocation.FurthestUp;
                    else if (270.0f == rotationAngle) ret = LineOriginLocation.FurthestLeft;
                }
                else if (0.0f == rotationAngle) ret = LineOriginLocation.FurthestRight;
                else if (90.0f == rotationAngle) ret = LineOriginLocation.FurthestUp;
                else if (180.0f == rotationAngle) ret = LineOriginLocation.FurthestLeft;
                else if (270.0f == rotationAngle) ret = LineOriginLocation.FurthestDown;
            }

            return ret;
        } // getLineOriginLocation(float, Rectangle, bool)
        protected Rectangle GetLocationOfTextBox(
            string label, Font font, float rotationAngle, ContentAlignment textAlignment,
            Graphics g,
            Point originalGraphicLocation,
            Size topLevelDrawingSurfaceSize,
            Rectangle rectMarker,
            Point markerCenter,
            LineOriginLocation lineOriginLocation,
            [MarshalAs(UnmanagedType.U1)] bool forPrinting, [MarshalAs(UnmanagedType.U1)] bool isParentALineMarker)
        {
            // Text size is measured and rounded up, and the marker size is swapped for quarter
            // turns, as in GetLocation.
            SizeF size = g.MeasureString(label, font);
            Size textSize = new Size((int)(Math.Ceiling(size.Width)), (int)(Math.Ceiling(size.Height)));
            Size markerSize = new Size(rectMarker.Width, rectMarker.Height);

            if (rotationAngle == 90.0f || rotationAngle == 270.0f)
            {
                markerSize.Width = rectMarker.Height;
                markerSize.Height = rectMarker.Width;
            }

            Size markerHalfSize = markerSize;
            // The marker rectangle is centered on the origin, and text rectangles from
            // CalcTextMarkerLocation are expressed around the same center.
            Rectangle markerRectOfTextboxQuadrant = new Rectangle(-markerHalfSize.Width / 2, -markerHalfSize.Height / 2,
                                                                  markerHalfSize.Width, markerHalfSize.Height);

            Rectangle rect = CalcTextMarkerLocation(textSize, markerSize, textAlignment);

            // Line markers adjust the box for the line direction instead of using the overlap
            // search below.
            if (isParentALineMarker)
                rect = CalcTextMarkerLocationForLine(rect, markerRectOfTextboxQuadrant, lineOriginLocation, textAlignment);

            // The 480 by 640 surface is expressed in marker-centered coordinates: for a marker at
            // (100,200) it becomes (-100,-200,480,640). At 90 degrees it becomes
            // (-440,-100,640,480), since adjRect.Bottom is -200 + 640 = 440.
            Rectangle topLevelDrawingSurfaceRect = new Rectangle(-markerCenter.X, -markerCenter.Y, 480, 640);
            Rectangle adjRect = new Rectangle(-markerCenter.X, -markerCenter.Y, 480, 640);
            if (90.0f == rotationAngle)
            {
                Rectangle translatedTopLevelDrawingSurfaceRect = new Rectangle(-adjRect.Bottom, adjRect.X, 640, 480);
                topLevelDrawingSurfaceRect = translatedTopLevelDrawingSurfaceRect;
            }
            else if (180.0f == rotationAngle)
            {
                Rectangle translatedTopLevelDrawingSurfaceRect = new Rectangle(-adjRect.Right, -adjRect.Bottom, 480, 640);
                topLevelDrawingSurfaceRect = translatedTopLevelDrawingSurfaceRect;
            }
            else if (270.0f == rotationAngle)
            {
                Rectangle translatedTopLevelDrawingSurfaceRect = new Rectangle(adjRect.Y, -adjRect.Right, 640, 480);
                topLevelDrawingSurfaceRect = translatedTopLevelDrawingSurfaceRect;
            }

            // The label is first moved back inside the surface with KeepWithinRect.
            Rectangle adjLocation = KeepWithinRect(topLevelDrawingSurfaceRect, rect);

            // If a non-line label still overlaps the marker, other alignments are tried in enum
            // value order until one clamped box stops overlapping; if none does, the first clamped
            // box is returned.
            if (!isParentALineMarker && adjLocation.IntersectsWith(markerRectOfTextboxQuadrant))
            {
                Rectangle stepAdjLocation = adjLocation;
                for (int stepIndex = (int)(ContentAlignment.TopLeft);
                     stepIndex < (int)(ContentAlignment.BottomRight);
                     stepIndex++)
                {
                    rect = CalcTextMarkerLocation(textSize, markerSize, (ContentAlignment)(stepIndex));

                    stepAdjLocation = KeepWithinRect(topLevelDrawingSurfaceRect, rect);

                    if (!stepAdjLocation.IntersectsWith(markerRectOfTextboxQuadrant))
                    {
                        adjLocation = stepAdjLocation;
                        break;
                    } // if ( not intersection )
                } // for
            }

            return adjLocation;
        } // GetLocationOfTextBox(string, Font, float, ContentAlignment, Graphics, Point, Size, Rectangle, Point, LineOriginLocation, bool, bool)

        protected Rectangle CalcTextMarkerLocation(Size textSize, Size markerSize, ContentAlignment textAlignment)
        {
            Rectangle ret = new Rectangle();

            // This method uses its own 2-pixel buffer, independent of the textBufferPixels field
            // that GetLocation uses.
            System.Drawing.Size textBufferPixels = new System.Drawing.Size(2, 2);

            // Boxes are placed around the marker center. For TopLeft with text 40 by 12 and a 20
            // by 10 marker: X = -(40 + 10) - 2 = -52, Y = -(12 + 5) - 2 = -19. A value outside the
            // nine named alignments returns an empty rectangle at the origin.
            switch (textAlignment)
            {
                case ContentAlignment.TopLeft:
                    {
                        int halfMarkerHeight = markerSize.Height / 2;
                        int halfMarkerWidth = markerSize.Width / 2;
                        ret = new Rectangle(-(textSize.Width + halfMarkerWidth) - textBufferPixels.Width,
                                            -(textSize.Height + halfMarkerHeight) - textBufferPixels.Height,
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.TopCenter:
                    {
                        int halfMarkerHeight = markerSize.Height / 2;
                        ret = new Rectangle(-(textSize.Width / 2), -(textSize.Height + halfMarkerHeight) - textBufferPixels.Height,
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.TopRight:
                    {
                        int halfMarkerHeight = markerSize.Height / 2;
                        int halfMarkerWidth = markerSize.Width / 2;
                        ret = new Rectangle(textBufferPixels.Width + halfMarkerWidth,
                                            -(textSize.Height + halfMarkerHeight) - textBufferPixels.Height,
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.MiddleLeft:
                    {
                        int halfMarkerWidth = markerSize.Width / 2;
                        ret = new Rectangle(-(textSize.Width + halfMarkerWidth) - textBufferPixels.Width,
                                            -(textSize.Height / 2),
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.MiddleCenter:
                    ret = new Rectangle(-(textSize.Width / 2), -(textSize.Height / 2),
                                        textSize.Width, textSize.Height);
                    break;

                case ContentAlignment.MiddleRight:
                    {
                        int halfMarkerWidth = markerSize.Width / 2;
                        ret = new Rectangle(textBufferPixels.Width + halfMarkerWidth, -(textSize.Height / 2),
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.BottomLeft:
                    {
                        int halfMarkerHeight = markerSize.Height / 2;
                        int halfMarkerWidth = markerSize.Width / 2;
                        ret = new Rectangle(-(textSize.Width + halfMarkerWidth) - textBufferPixels.Width,
                                            textBufferPixels.Height + halfMarkerHeight,
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.BottomCenter:
                    {
                        int halfMarkerHeight = markerSize.Height / 2;
                        ret = new Rectangle(-(textSize.Width / 2), textBufferPixels.Height + halfMarkerHeight,
                                            textSize.Width, textSize.Height);
                    }
                    break;

                case ContentAlignment.BottomRight:
                    {
                        int halfMarkerHeight = markerSize.Height / 2;
                        int halfMarkerWidth = markerSize.Width / 2;
                        ret = new Rectangle(textBufferPixels.Width + halfMarkerWidth, textBufferPixels.Height + halfMarkerHeight,
                                            textSize.Width, textSize.Height);
                    }
                    break;
            } // switch

            return ret;
        } // CalcTextMarkerLocation(Size, Size, ContentAlignment)

        protected RectangleF
            adjustLocationForLineOverlap(RectangleF unadjustedTextLocation, RectangleF newLocationF, float markerLineSlope, ContentAlignment alignment)
        {
            // default = '0';
            //
            PointF delta = new PointF(0, 0);

            // standard buffer in PIXELS between the end of the line 
            // and the text box start.
            SizeF buffer = new SizeF(2, 2);

            // Don't forget that the unadjustedTextLocation is being centered under the marker, so
            // POSITIVE numbers are part of those calculations
            delta.X = -(buffer.Width + (unadjustedTextLocation.Width * (float).5));
            // The base shift is minus the 2-pixel buffer plus half the box size on each axis: a 40
            // by 12 box gives (-22, -8). Each alignment either returns the unadjusted box for
            // slopes it accepts or adds further shifts for steep or diagonal slopes.
            delta.Y = -(buffer.Height + (unadjustedTextLocation.Height * (float).5));

            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    {
                        // For TopLeft, slopes from -0.3 to 2.5 keep the unadjusted box. A slope of
                        // 3.0 doubles the base shift: X = -22 - 22 = -44 and Y = -8 - 8 = -16 for
                        // a 40 by 12 box.
                        if (markerLineSlope >= -0.3f && markerLineSlope <= 2.5f)
                        {
                            // the unadjusted text box location is being respected in "this" quadrant ->
                            return unadjustedTextLocation;
                        }

                        if (markerLineSlope < -2.5f || markerLineSlope > 2.5f)
                        {
                            delta.X = delta.X - (buffer.Width + (unadjustedTextLocation.Width * (float).5));
                            delta.Y = delta.Y - (buffer.Height + (unadjustedTextLocation.Height * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.TopCenter:
                    {
                        // TopCenter keeps the box for steep lines beyond ±1.66 and pushes it
                        // further up for slopes between 0.66 and 1.66 in magnitude.
                        if (markerLineSlope > 1.66f || markerLineSlope < -1.66f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (0.66f < markerLineSlope && markerLineSlope <= 1.66f
                            || -1.66f < markerLineSlope && markerLineSlope <= -.66f)
                        {
                            delta.Y -= (buffer.Height + (unadjustedTextLocation.Height * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.TopRight:
                    {
                        if (markerLineSlope <= 0.3f && markerLineSlope >= -2.5f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (markerLineSlope < -2.5f || markerLineSlope > 2.5f)
                        {
                            delta.X += (buffer.Width + (unadjustedTextLocation.Width * (float).5));
                            delta.Y -= (buffer.Height + (unadjustedTextLocation.Height * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.MiddleLeft:
                    {
                        if (-.66f < markerLineSlope && markerLineSlope < .66f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (0.66f < markerLineSlope && markerLineSlope <= 1.66f
                            || -1.66f < markerLineSlope && markerLineSlope <= -.66f)
                        {
                            delta.X -= (buffer.Width + (unadjustedTextLocation.Width * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.MiddleCenter:
                    // MiddleCenter adds nothing, so only the base shift is applied to it.
                    delta.X += 0;
                    delta.Y += 0;
                    break;
                case ContentAlignment.MiddleRight:
                    {
                        if (-.66f < markerLineSlope && markerLineSlope < .66f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (0.66f < markerLineSlope && markerLineSlope <= 1.66f
                            || -1.66f < markerLineSlope && markerLineSlope <= -.66f)
                        {
                            delta.X += (buffer.Width + (unadjustedTextLocation.Width * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.BottomLeft:
                    {
                        if (markerLineSlope <= 0.3f && markerLineSlope >= -2.5f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (markerLineSlope < -2.5f || markerLineSlope > 2.5f)
                        {
                            delta.X -= (buffer.Width + (unadjustedTextLocation.Width * (float).5));
                            delta.Y += (buffer.Height + (unadjustedTextLocation.Height * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.BottomCenter:
                    {
                        if (markerLineSlope > 1.66f || markerLineSlope < -1.66f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (0.66f < markerLineSlope && markerLineSlope <= 1.66f
                            || -1.66f < markerLineSlope && markerLineSlope <= -.66f)
                        {
                            delta.Y += (buffer.Height + (unadjustedTextLocation.Height * (float).5));
                        }
                    }
                    break;
                case ContentAlignment.BottomRight:
                    {
                        if (markerLineSlope >= -0.3f && markerLineSlope <= 2.5f)
                        {
                            return unadjustedTextLocation;
                        }

                        if (markerLineSlope < -2.5f || markerLineSlope > 2.5f)
                        {
                            delta.X += (buffer.Width + (unadjustedTextLocation.Width * (float).5));
                            delta.Y += (buffer.Height + (unadjustedTextLocation.Height * (float).5));
                        }
                    }
                    break;
            } // switch

            // The shift is applied to the second rectangle, not to the unadjusted one.
            newLocationF.X += delta.X;
            newLocationF.Y += delta.Y;

            return newLocationF;
        } // adjustLocationForLineOverlap(RectangleF, RectangleF, float, ContentAlignment)

        protected Rectangle KeepWithinRect(Size topLevelDrawingSurfaceSize, Rectangle adjLocation)
        {
            // Make sure rect is within browsing area.
            Rectangle browsingAreaRect = new Rectangle(new Point(0, 0), topLevelDrawingSurfaceSize);
            // The browsing area starts at (0,0) with the given size; a box fully inside is
            // returned unchanged.
            if (browsingAreaRect.Contains(adjLocation))
            {
                return adjLocation;
            }

            // Shifts the box back inside on each axis. In a 480 by 640 area a box at (470,630)
            // sized 20 by 20 exceeds right and bottom by 10 and moves to (460,620); a left
            // overflow is checked first, so a box wider than the area ends flush left and still
            // overflows on the right.
            int dxPos = 0, dyPos = 0;

            // Shift left or right depending on overlap.
            if (adjLocation.Left < browsingAreaRect.Left)
            {
                dxPos = browsingAreaRect.Left - adjLocation.Left;
            }
            else if (adjLocation.Right > browsingAreaRect.Right)
            {
                dxPos = browsingAreaRect.Right - adjLocation.Right;
            }

            // Shift up or down depending on overlap.
            if (adjLocation.Top < browsingAreaRect.Top)
            {
                dyPos = browsingAreaRect.Top - adjLocation.Top;
            }
            else if (adjLocation.Bottom > browsingAreaRect.Bottom)
            {
                dyPos = browsingAreaRect.Bottom - adjLocation.Bottom;
            }

            adjLocation.Offset(dxPos, dyPos);

            return adjLocation;
        } // KeepWithinRect(Size, Rectangle)
        protected Rectangle KeepWithinRect(Rectangle rectParent, Rectangle adjLocation)
        {
            // Make sure rect is within browsing area.
            if (rectParent.Contains(adjLocation))
            {
                return adjLocation;
            }

            int dxPos, dyPos;
            dxPos = dyPos = 0;

            // Shift left or right depending on overlap.
            if (adjLocation.Left < rectParent.Left)
            {
                dxPos = rectParent.Left - adjLocation.Left;
            }
            else if (adjLocation.Right > rectParent.Right)
            {
                dxPos = rectParent.Right - adjLocation.Right;
            }

            // Shift up or down depending on overlap.
            if (adjLocation.Top < rectParent.Top)
            {
                dyPos = rectParent.Top - adjLocation.Top;
            }
            else if (adjLocation.Bottom > rectParent.Bottom)
            {
                dyPos = rectParent.Bottom - adjLocation.Bottom;
            }

            adjLocation.Offset(dxPos, dyPos);

            return adjLocation;
        } // KeepWithinRect(Rectangle, Rectangle)
        protected ContentAlignment RotateTextAlignment(ContentAlignment value, float rotationAngle)
        {
            // Maps each alignment to the one it becomes when the image is turned by the given
            // angle: at 90 degrees TopLeft becomes BottomLeft and TopRight becomes TopLeft;
            // MiddleCenter never changes, and other angles return the value unchanged.
            if (rotationAngle == 90.0f)
            {
                switch (value)
                {
                    case ContentAlignment.TopLeft: return ContentAlignment.BottomLeft;
                    case ContentAlignment.TopCenter: return ContentAlignment.MiddleLeft;
                    case ContentAlignment.TopRight: return ContentAlignment.TopLeft;
                    case ContentAlignment.MiddleLeft: return ContentAlignment.BottomCenter;
                    case ContentAlignment.MiddleCenter: return ContentAlignment.MiddleCenter;
                    case ContentAlignment.MiddleRight: return ContentAlignment.TopCenter;
                    case ContentAlignment.BottomLeft: return ContentAlignment.BottomRight;
                    case ContentAlignment.BottomCenter: return ContentAlignment.MiddleRight;
                    case ContentAlignment.BottomRight: return ContentAlignment.TopRight;
                } // switch
            }
            else if (rotationAngle == 180.0f)
            {
                switch (value)
                {
                    case ContentAlignment.TopLeft: return ContentAlignment.BottomRight;
                    case ContentAlignment.TopCenter: return ContentAlignment.BottomCenter;
                    case ContentAlignment.TopRight: return ContentAlignment.BottomLeft;
                    case ContentAlignment.MiddleLeft: return ContentAlignment.MiddleRight;
                    case ContentAlignment.MiddleCenter: return ContentAlignment.MiddleCenter;
                    case ContentAlignment.MiddleRight: return ContentAlignment.MiddleLeft;
                    case ContentAlignment.BottomLeft: return ContentAlignment.TopRight;
                    case ContentAlignment.BottomCenter: return ContentAlignment.TopCenter;
                    case ContentAlignment.BottomRight: return ContentAlignment.TopLeft;
                } // switch
            }
            else if (rotationAngle == 270.0f)
            {
                switch (value)
                {
                    case ContentAlignment.TopLeft: return ContentAlignment.TopRight;
                    case ContentAlignment.TopCenter: return ContentAlignment.MiddleRight;
                    case ContentAlignment.TopRight: return ContentAlignment.BottomRight;
                    case ContentAlignment.MiddleLeft: return ContentAlignment.TopCenter;
                    case ContentAlignment.MiddleCenter: return ContentAlignment.MiddleCenter;
                    case ContentAlignment.MiddleRight: return ContentAlignment.BottomCenter;
                    case ContentAlignment.BottomLeft: return ContentAlignment.TopLeft;
                    case ContentAlignment.BottomCenter: return ContentAlignment.MiddleLeft;
                    case ContentAlignment.BottomRight: return ContentAlignment.BottomLeft;
                } // switch
            }

            return value;
        } // RotateTextAlignment(ContentAlignment, float)
        protected Rectangle MakeCanonical(Rectangle r)
        {
            // Turns a rectangle with negative width or height into one with positive size covering
            // the same area: (10,10,-4,6) becomes (6,10,4,6).
            return Rectangle.FromLTRB(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom),
                                      Math.Max(r.Left, r.Right), Math.Max(r.Top, r.Bottom));
        } // MakeCanonical(Rectangle)

        protected ContentAlignment GetMarkerConfig_ContentAlignment(IRMarker marker, RectangleF markerExtent, ContentAlignment defaultValue)
        {
            ContentAlignment ret = defaultValue;
            // The "LabelAlignment" entry is parsed with Enum.Parse, which throws for an unknown
            // name; without the entry the default is used.
            IConfigDataContainer markerConfig = marker.ConfigData;
            if
                (
                    null != markerConfig
                    &&
                    GetMarkerConfigIndex(markerConfig, "LabelAlignment") >= 0
                )
            {
                string contentAlignmentString = GetMarkerConfigData(markerConfig, "LabelAlignment");
                ret = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), contentAlignmentString);
            }

            // MiddleCenter is always replaced by TopCenter, so a label never sits on the marker's
            // center.
            return (ContentAlignment.MiddleCenter != ret) ? ret : ContentAlignment.TopCenter;
        } // GetMarkerConfig_ContentAlignment(IRMarker, RectangleF, ContentAlignment)
        protected Color GetMarkerConfig_Color(IRMarker marker)
        {
            // Opaque white is the default; a "MarkerColor" entry is parsed with the invariant
            // culture and can be a named color such as "Red" or a hex form such as "#FF0000".
            Color markerColor = Color.FromArgb(255, 255, 255, 255);
            IConfigDataContainer markerConfig = marker.ConfigData;
            if (null != markerConfig)
            {
                ColorConverter colorConverter = new ColorConverter();
                string colorString = GetMarkerConfigData(markerConfig, "MarkerColor");
                if (!string.IsNullOrEmpty(colorString))
                {
                    markerColor = ((Color)(colorConverter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, colorString)));
                }
            }

            return markerColor;
        } // GetMarkerConfig_Color(IRMarker)
        protected ContentAlignment GetLabelAlignment_BestPick(RectangleF location)
        {
            // Always returns TopCenter, whatever the location.
            return ContentAlignment.TopCenter;
        } // GetLabelAlignment_BestPick(RectangleF)

        protected string GetMarkerConfigData(IConfigDataContainer config, string key)
        {
            string retVal = string.Empty;
            if (null != config)
            {
                // Missing keys or a null container give String.Empty; the item status from the
                // container is not examined.
                int setupIndex = GetMarkerConfigIndex(config, key);
                if (setupIndex >= 0)
                {
                    Int32 itemStatus = 0;
                    retVal = config.GetConfigItemData(setupIndex, ref itemStatus);
                }
            } // if

            return retVal;
        } // GetMarkerConfigData(IConfigDataContainer, string)
        protected int GetMarkerConfigIndex(IConfigDataContainer config, string key)
        {
            // Linear search over the container's keys; the first key for which CompareTo reports
            // equality wins, and -1 means not found or no container.
            int ret = -1;
            if (null != config)
            {
                int max = config.GetConfigItemsCount();
                for (int i = 0; i < max; i++)
                {
                    Int32 itemStatus = 0;
                    string retKeyConfig = config.GetConfigItemKey(i, ref itemStatus);

                    if (0 == retKeyConfig.CompareTo(key))
                    {
                        ret = i;
                        break;
                    } // if
                } // for
            }

            return ret;
        } // GetMarkerConfigIndex(IConfigDataContainer, string)
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool
            GetMarkerConfigBool(IConfigDataContainer config, string key, [MarshalAs(UnmanagedType.U1)] bool defaultValue)
        {
            bool ret = defaultValue;

            if (null != config && GetMarkerConfigIndex(config, key) >= 0)
            {
                string value = GetMarkerConfigData(config, key);
                // bool.TryParse sets ret to false when it fails, so an unparsable value yields
                // false rather than the default; the default only survives when the key is absent.
                bool.TryParse(value, out ret);
            }

            return ret;
        } // GetMarkerConfigBool(IConfigDataContainer, string, bool)
        protected System.Drawing.Font
            GetFont(Size drawingSurfaceSize,
                    Rectangle displayRect,
                    [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            // Starts from the system default font size in points.
            float fontMarkerSize = SystemFonts.DefaultFont.SizeInPoints;
            // For printing, the size steps with the surface width: up to 320 gives 10 points, up
            // to 640 gives 14, up to 1280 gives 28, and anything wider gives 24.
            if (forPrinting)
            {
                if (320 >= drawingSurfaceSize.Width)
                {
                    fontMarkerSize = 10;
                }
                else if (640 >= drawingSurfaceSize.Width)
                {
                    fontMarkerSize = 14;
                }
                else if (1280 >= drawingSurfaceSize.Width)
                {
                    fontMarkerSize = 28;
                }
                else
                {
                    fontMarkerSize = 24;
                }
            }
            else
            {
                // On screen, the smaller side of the display rectangle decides: below 480 the size
                // scales by 480 over that side plus 0.571, so a 240-pixel side doubles the default
                // size and adds 0.571; 480 or more, or an empty rectangle, keeps the default.
                int nDrawingSurfaceSize =
                    (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;

                float drawingSurfaceSizeF = nDrawingSurfaceSize;
                if (0 < drawingSurfaceSizeF && 480 > drawingSurfaceSizeF)
                {
                    fontMarkerSize = (float)((fontMarkerSize * 480.0) / drawingSurfaceSizeF + 0.571);
                }
            }

            return new Font(FontFamily.GenericSansSerif, fontMarkerSize, FontStyle.Regular);
        } // GetFont(Size, Rectangle, bool)
        protected void DrawPointMarker(int frameIndex, IRMarker marker, float rotationAngle, Color markerColor, Graphics g, Rectangle rectParent,
                                       Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            // Invisible markers are skipped entirely, including their label.
            if (marker.Visible)
            {
                Size irSensorSize = ModelIRSensorSize;

                // The marker's sensor location is divided by the model sensor size to get
                // fractions, then multiplied by the parent rectangle's size to get drawing
                // coordinates.
                Point ptMarker = marker.GetSensorLocation(frameIndex).Location;

                // Compute and translate pixel fractional markerCenter from snapshot to dialog rect coords.
                double markerCenterXFract = (double)(float)ptMarker.X / ((float)(irSensorSize.Width));
                double markerCenterYFract = (double)(float)ptMarker.Y / ((float)(irSensorSize.Height));

                // Draw crosshair.
                int crosshairDiameter = 5;
                // The crosshair grows as the display shrinks: a 240-pixel smaller side gives 480 /
                // 240 * 5 = 10, 480 gives 5, and 960 gives 2 after truncation; an empty display
                // keeps 5.
                int browsingAreaSize = (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;
                float fBrowsingAreaSize = browsingAreaSize;
                if (0.0f < fBrowsingAreaSize)
                {
                    crosshairDiameter = (int)(480.0 / fBrowsingAreaSize * 5.0);
                }

                // The text location is kept in fractional coordinates with a small constant
                // extent; it is passed to the alignment lookup.
                RectangleF textLocationF = new RectangleF((float)markerCenterXFract, (float)markerCenterYFract, 0.05f, 0.05f);

                markerCenterXFract *= rectParent.Width;
                markerCenterYFract *= rectParent.Height;

                // The crosshair box is the diameter plus one pixel on each side around the center:
                // a diameter of 10 gives radius 5 and a 12-pixel box starting 6 pixels left of and
                // above the center.
                int radius = crosshairDiameter / 2;
                Rectangle crosshairRect = new Rectangle((int)(markerCenterXFract) - radius - 1,
                                                        (int)(markerCenterYFract) - radius - 1,
                                                        crosshairDiameter + 2,
                                                        crosshairDiameter + 2);

                // Get text location and alignment.
                ContentAlignment alignment = ContentAlignment.MiddleRight; // hardcoded default alignment
                // Without configuration the label goes MiddleRight; with configuration the
                // "LabelAlignment" entry is used, with TopCenter as its default.
                if (null != marker.ConfigData)
                {
                    alignment = GetMarkerConfig_ContentAlignment(marker, textLocationF, ContentAlignment.TopCenter);
                }

                string frameLabel = GetMarkerLabelText(frameIndex, marker, units);

                Brush textBoxBrush = new SolidBrush(Color.FromArgb(255, 64, 64, 64));
                Brush markerBrush = new SolidBrush(markerColor);

                DrawPointMarker_Internal(frameIndex, rotationAngle, alignment, frameLabel.ToString(),
                                         g, rectParent, topLevelDrawingSurfaceSize, crosshairRect, displayRect,
                                         textBoxBrush, markerBrush, forPrinting);

                // Both brushes are created per marker and disposed after drawing.
                if (textBoxBrush != null)
                    ((IDisposable)textBoxBrush).Dispose();
                if (markerBrush != null)
                    ((IDisposable)markerBrush).Dispose();
            }
        }// DrawPointMarker(int, IRMarker, float, Color, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)
        protected void DrawPointMarker(int frameIndex, IRMarker marker, float rotationAngle, Graphics g, Rectangle rectParent,
                                       Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            Color markerColor = GetMarkerConfig_Color(marker);
            DrawPointMarker(frameIndex, marker, rotationAngle, markerColor, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
        } // DrawPointMarker(int, IRMarker, float, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)
        protected void DrawPolygonMarker(int frameIndex, IRMarker marker, float rotationAngle, Graphics g, Rectangle rectParent, Size topLevelDrawingSurfaceSize,
                                         Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            if (marker.Visible)
            {
                Size irSensorSize = ModelIRSensorSize;

                // Polygon vertices come in sensor coordinates and are scaled into the parent
                // rectangle with rounding.
                Point[] points = marker.GetPolygonCoordinates(true);
                int npts = points.Length;

                // Compute and translate pixel fractional polygonCenter from snapshot to dialog rect coords.
                int scriptCounter;
                for (scriptCounter = 0; scriptCounter < npts; scriptCounter++)
                {
                    float tmp = points[scriptCounter].X;
                    float x = tmp / ((float)(irSensorSize.Width));

                    tmp = points[scriptCounter].Y;
                    float y = tmp / ((float)(irSensorSize.Height));

                    // Each coordinate is rounded to the nearest pixel and offset by the parent's
                    // origin: with sensor width 320, parent (80,0,320,…) and x = 160, the fraction
                    // 0.5 gives 80 + floor(160 + 0.5) = 240.
                    double fractionalAbsCoordinate = Math.Floor((float)(rectParent.Width) * x + 0.5);
                    x = (float)(rectParent.X + fractionalAbsCoordinate);
                    fractionalAbsCoordinate = Math.Floor((float)(rectParent.Height) * y + 0.5);
                    y = (float)(rectParent.Y + fractionalAbsCoordinate);

                    points[scriptCounter].X = (int)(x);
                    points[scriptCounter].Y = (int)(y);
                } // for

                int x0, y0, width, height;
                {
                    int xMax, yMax;
                    // Finds the bounding box; the else-if is enough because a value below the
                    // current minimum can never also be above the current maximum.
                    xMax = x0 = points[0].X;
                    yMax = y0 = points[0].Y;
                    for (scriptCounter = 1; scriptCounter < npts; scriptCounter++)
                    {
                        Point currPoint = points[scriptCounter];

                        if (x0 > currPoint.X) x0 = currPoint.X;
                        else if (xMax < currPoint.X) xMax = currPoint.X;

                        if (y0 > currPoint.Y) y0 = currPoint.Y;
                        else if (yMax < currPoint.Y) yMax = currPoint.Y;
                    } // for

                    width = xMax - x0;
                    height = yMax - y0;
                } // local block

                Rectangle markerBoundingRect = Rectangle.FromLTRB(x0, y0, x0 + width, y0 + height);
                RectangleF textLocationF = RectangleF.FromLTRB(x0, y0, x0 + width, y0 + height);

                IConfigDataContainer markerConfig = marker.ConfigData;

                // Get text location and alignment.
                ContentAlignment alignment
                    = GetMarkerConfig_ContentAlignment(marker, textLocationF, ContentAlignment.MiddleRight);

                // get display min, max & average booleans
                bool displayMin = true, displayMax = true, displayAvg = true;
                {
                    string settings = "DisplayMinOnLabel";
                    if (null != markerConfig && GetMarkerConfigIndex(markerConfig, settings) >= 0)
                    {
                        string value = GetMarkerConfigData(markerConfig, settings);
                        bool.TryParse(value, out displayMin);
                    }

                    settings = "DisplayMaxOnLabel";
                    if (null != markerConfig && GetMarkerConfigIndex(markerConfig, settings) >= 0)
                    {
                        string value = GetMarkerConfigData(markerConfig, settings);
                        bool.TryParse(value, out displayMax);
                    }

                    settings = "DisplayAvgOnLabel";
                    if (null != markerConfig && GetMarkerConfigIndex(markerConfig, settings) >= 0)
                    {
                        string value = GetMarkerConfigData(markerConfig, settings);
                        bool.TryParse(value, out displayAvg);
                    }
                } // block

                // Get marker color.
                Color markerColor = GetMarkerConfig_Color(marker);

                Color lineColor = Color.FromArgb(255, 0, 0, 0);
                Pen markerPen, linePen;
                {
                    int browsingAreaSize = (displayRect.Width < displayRect.Height) ? displayRect.Width : displayRect.Height;

                    double penWidth = 1;
                    double fBrowsingAreaSize = browsingAreaSize;
                    if (fBrowsingAreaSize > 0)
                    {
                        // Pen width scales with the display: a 480-pixel smaller side gives 1.24
                        // and a 240-pixel side gives 2.48; the dark outline pen is 2.25 times
                        // wider, drawn beneath the colored pen.
                        penWidth = 480 / fBrowsingAreaSize * 1.24;
                    }

                    markerPen = new Pen(markerColor, (float)penWidth);

                    linePen = new Pen(lineColor, (float)(penWidth * 3 * 0.75));
                    {
                        int length = points.Length;
                        // Zero or one point draws nothing, two points draw a single segment, and
                        // three or more draw each edge between distinct consecutive points plus a
                        // closing edge from the first point to the last.
                        switch (length)
                        {
                            case 0:
                            case 1:
                                break;
                            case 2: /* OLD VERSION OF DrawPolyMarker USED TO DRAW A LINE ... */
                                DrawPolygonLine(g, rotationAngle, linePen, markerPen, points[0], points[1], 1);
                                break;
                            default:
                                {
                                    Point prevPoint, currPoint;
                                    prevPoint = points[0];
                                    for (int i = 1; i < length; i++, prevPoint = currPoint)
                                    {
                                        currPoint = points[i];
                                        if (prevPoint != currPoint)
                                        {
                                            DrawPolygonLine(g, rotationAngle, linePen, markerPen, prevPoint, currPoint, 1);
                                        }
                                    }

                                    DrawPolygonLine(g
                                                    , rotationAngle
                                                    , linePen
                                                    , markerPen
                                                    , points[0]
                                                    , points[points.Length - 1]
                                                    , 1);
                                }
                                break;
                        } // switch
                    } // local block
                }

                // The label font uses the top-level surface size, while the label itself is
                // clamped to the parent rectangle size.
                Font polygonFont = GetFont(topLevelDrawingSurfaceSize, displayRect, forPrinting);

                Brush textBoxBrush = new SolidBrush(Color.FromArgb(255, 64, 64, 64));
                Brush markerBrush = new SolidBrush(markerColor);

                string frameLabel = GetMarkerLabelText(frameIndex, marker, units);

                DrawMarkerText(rotationAngle, alignment,
                               polygonFont, frameLabel.ToString(), g, markerBoundingRect, rectParent.Size, displayRect,
                               textBoxBrush, markerBrush, false/*=not a line*/, forPrinting);

                if (polygonFont != null)
                    ((IDisposable)polygonFont).Dispose();
                if (linePen != null)
                    ((IDisposable)linePen).Dispose();
                if (markerPen != null)
                    ((IDisposable)markerPen).Dispose();
                if (markerBrush != null)
                    ((IDisposable)markerBrush).Dispose();
                if (textBoxBrush != null)
                    ((IDisposable)textBoxBrush).Dispose();
            }
        } // DrawPolygonMarker(int, IRMarker, float, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)
        protected void DrawUserDefinedMarkers(int frameIndex, float rotationAngle, Graphics g, Rectangle rectParent,
                                              Size topLevelDrawingSurfaceSize, Rectangle displayRect, TemperatureUnit units, [MarshalAs(UnmanagedType.U1)] bool forPrinting)
        {
            IRMarker marker;

            // Walks the flat index order; any type other than the five user-defined kinds is drawn
            // as nothing.
            int markerCount = GetUserDefinedMarkerCount();
            for (int i = 0; i < markerCount; i++)
            {
                marker = GetUserDefinedMarkerByIndex(i);
                switch ((marker.Type))
                {
                    case IR_MARKER_TYPE.POINT:
                        Color markerColor = GetMarkerConfig_Color(marker);
                        DrawPointMarker(frameIndex, marker, rotationAngle, markerColor, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
                        break;

                    case IR_MARKER_TYPE.RECTANGLE:
                    case IR_MARKER_TYPE.LINE:
                    case IR_MARKER_TYPE.ELLIPSE:
                        DrawRectangleEllipseLineMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
                        break;

                    case IR_MARKER_TYPE.POLYGON:
                        DrawPolygonMarker(frameIndex, marker, rotationAngle, g, rectParent, topLevelDrawingSurfaceSize, displayRect, units, forPrinting);
                        break;
                } // switch
            } // for
        } // DrawUserDefinedMarkers(int, float, Graphics, Rectangle, Size, Rectangle, TemperatureUnit, bool)

        // for user-defined and std markers
        protected string GetMarkerLabelText(int frameIndex, IRMarker marker, TemperatureUnit units)
        {
            // Returns an empty string for invisible markers and for markers without configuration.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(50);
            if (marker.Visible)
            {
                IR_MARKER_TYPE markerType = marker.Type;

                IConfigDataContainer markerConfig = marker.ConfigData;
                if (null != markerConfig)
                {
                    switch (markerType)
                    {
                        case IR_MARKER_TYPE.STD_CENTER_POINT:
                        case IR_MARKER_TYPE.STD_HOTTEST_POINT:
                        case IR_MARKER_TYPE.STD_COLDEST_POINT:
                        case IR_MARKER_TYPE.POINT:
                            {
                                // Point-like markers show the name only when "DisplayNameOnLabel"
                                // parses to true, and the average temperature unless
                                // "DisplayTempOnLabel" is present and parses to anything other
                                // than true.
                                string loc = "DisplayNameOnLabel";
                                bool displayName = false;
                                if (GetMarkerConfigIndex(markerConfig, loc) >= 0)
                                {
                                    string value = GetMarkerConfigData(markerConfig, loc);
                                    bool.TryParse(value, out displayName);
                                }

                                loc = "DisplayTempOnLabel";
                                bool displayTemp = true;
                                if (GetMarkerConfigIndex(markerConfig, loc) >= 0)
                                {
                                    string value = GetMarkerConfigData(markerConfig, loc);
                                    bool.TryParse(value, out displayTemp);
                                }

                                if (displayName)
                                {
                                    string str = marker.Name;
                                    sb.AppendLine(str);
                                }

                                if (displayTemp)
                                {
                                    double sal = marker.GetAvgTemp(frameIndex, units);
                                    // Each line ends with a newline from AppendLine, and
                                    // temperatures use one decimal in the current culture.
                                    sb.AppendLine(sal.ToString("F1"));
                                }
                            }
                            break;

                        case IR_MARKER_TYPE.STD_CENTER_BOX:
                        case IR_MARKER_TYPE.RECTANGLE:
                        case IR_MARKER_TYPE.LINE:
                        case IR_MARKER_TYPE.ELLIPSE:
                        case IR_MARKER_TYPE.POLYGON:
                            {
                                // Area markers default to no name and to maximum, average and
                                // minimum shown; an entry that cannot be parsed turns its item
                                // off, since TryParse yields false on failure.
                                string loc = "DisplayNameOnLabel";
                                bool displayName = false;
                                if (GetMarkerConfigIndex(markerConfig, loc) >= 0)
                                {
                                    string value = GetMarkerConfigData(markerConfig, loc);
                                    bool.TryParse(value, out displayName);
                                }

                                loc = "DisplayMinOnLabel";
                                bool displayMin = true;
                                if (GetMarkerConfigIndex(markerConfig, loc) >= 0)
                                {
                                    string value = GetMarkerConfigData(markerConfig, loc);
                                    bool.TryParse(value, out displayMin);
                                }

                                loc = "DisplayMaxOnLabel";
                                bool displayMax = true;
                                if (GetMarkerConfigIndex(markerConfig, loc) >= 0)
                                {
                                    string value = GetMarkerConfigData(markerConfig, loc);
                                    bool.TryParse(value, out displayMax);
                                }

                                loc = "DisplayAvgOnLabel";
                                bool displayAvg = true;
                                if (GetMarkerConfigIndex(markerConfig, loc) >= 0)
                                {
                                    string value = GetMarkerConfigData(markerConfig, loc);
                                    bool.TryParse(value, out displayAvg);
                                }

                                if (displayName)
                                {
                                    string str = marker.Name;
                                    sb.AppendLine(str);
                                }

                                // Lines appear in the order maximum, average, minimum. A rectangle
                                // named A0 with name shown and 31.24, 25.0 and 19.96 gives "A0",
                                // then the MAX text " = 31.2", the AVG text " = 25.0" and the MIN
                                // text " = 20.0", each on its own line.
                                if (displayMax)
                                {
                                    // The words before each value come from the language lookup,
                                    // so they follow the current language.
                                    string max1 = LanguageLookup.GetString("MAX");
                                    double max = marker.GetMaxTemp(frameIndex, units);
                                    sb.AppendLine(max1 + " = " + max.ToString("F1"));
                                }

                                if (displayAvg)
                                {
                                    string avg1 = LanguageLookup.GetString("AVG");
                                    double avg = marker.GetAvgTemp(frameIndex, units);
                                    sb.AppendLine(avg1 + " = " + avg.ToString("F1"));
                                }

                                if (displayMin)
                                {
                                    string min1 = LanguageLookup.GetString("MIN");
                                    double min = marker.GetMinTemp(frameIndex, units);
                                    sb.AppendLine(min1 + " = " + min.ToString("F1"));
                                }
                            }
                            break;
                    } // switch
                } // if
            } // if

            string label = sb.ToString();
            return label;
        } // GetMarkerLabelText(int, IRMarker, TemperatureUnit)
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Managed resources are released only when called with true; with false nothing
            // happens here.
            if (disposing)
            {
                try
                {
                    // The nested finally blocks make the image info handle and then the control
                    // image handle be disposed even if _Dispose or the first handle disposal
                    // throws.
                    _Dispose();
                }
                finally
                {
                    try
                    {
                        ((IDisposable)(_iiFlexCam)).Dispose();
                    }
                    finally
                    {
                        ((IDisposable)(_controlImage)).Dispose();
                    }
                }
            }
        } // Dispose(bool)
        public void Dispose()
        {
            // Finalization is suppressed after a full dispose.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        } // Dispose()

        /// <summary>
        /// imageLoader private data held by strong reference
        /// </summary>
        protected IRMovieObjectBase _imageObj;
        /// <summary>
        /// Null means no local PIP override; a value overrides the movie object's mode in the
        /// PIPMode getter.
        /// </summary>
        protected bool? _pipModeSetting;

        /// <summary>
        /// Null means no local blending override; a value overrides the movie object's level in the
        /// BlendingLevel getter.
        /// </summary>
        protected int? _blendingLevelSetting;
        /// <summary>
        /// The handler chain is only extended in interactive mode; StartAccumulatingChanges hands
        /// the current chain to each new collector.
        /// </summary>
        protected PropertyChangedEventHandler _handlers;
        /// <summary>
        /// Non-null only between StartAccumulatingChanges and StopAccumulatingChanges, and only
        /// when someone is subscribed in interactive mode.
        /// </summary>
        protected PropertyChangesCollector _accumulatedChanges;

        /// <summary>
        /// Supplies the open flags that decide marker limits, fusion constraint, isotherm rules and
        /// interactive mode.
        /// </summary>
        protected IRFileExObject_internal _irFile;
        /// <summary>
        /// Never null after construction; this object listens to it through HandlePropertyChange
        /// once the setter has attached it.
        /// </summary>
        protected IRBitmapGenerationSettings _bmpGenerationSettings;
        /// <summary>
        /// An IRMovieObjectISI will own a (private) strong reference to a control image, if available
        /// </summary>
        protected readonly ControlImageHandle _controlImage;
        /// <summary>
        /// Created lazily by the CameraInfo getter.
        /// </summary>
        protected IRCameraInfo _cameraInfo;

        /// <summary>
        /// An IRMovieObjectISI will own a (private) strong reference to its image data instance
        /// which has been built by the loader, if available
        /// </summary>
        protected readonly ImageInfoHandle2 _iiFlexCam;
        /// <summary>
        /// Both field-of-view proxies are built on first read; the VL one stays null while the
        /// movie object has no VL control.
        /// </summary>
        protected ISensorFOV _irSensorFOV;
        protected ISensorFOV _vlSensorFOV;
        protected IRPaletteObject _palette;
        /// <summary>
        /// The five standard markers stay null until the marker initializer runs, and
        /// InvalidateTempMarkersStatistics needs all five.
        /// </summary>
        protected IRMarkerImpl _centerPoint;
        protected IRMarkerImpl _centerBox;
        protected IRMarkerImpl _hotPoint;
        protected IRMarkerImpl _coldPoint;
        protected IRMarkerImpl _fullIRSensorBox;
        /// <summary>
        /// User-defined markers hold IRMarkerImpl wrappers, one list per kind, each in the movie
        /// object's order with new markers appended.
        /// </summary>
        protected ArrayList _pointMarkers;
        protected ArrayList _rectMarkers;
        protected ArrayList _ellipseMarkers;
        protected ArrayList _lineMarkers;
        protected ArrayList _polygonMarkers;

        /// <summary>
        /// Built on first read of Annotations and written back by PrepareForSave.
        /// </summary>
        protected IRAnnotationsBlockObject _annotationsBlock;

        protected string _comments;

        /// <summary>
        /// Built lazily from the movie object's meter data; null while there is none.
        /// </summary>
        protected ISelmetraWirelessMeterData _meterData;
        /// <summary>
        /// The spacing between a marker and its label used by GetLocation, swapped for quarter-turn
        /// rotations.
        /// </summary>
        protected Size textBufferPixels;

        #endregion // Instance members
    } // class IRMovieObjectISI
} // namespace Selmetra.Thermography.IRAccess1
