/*
 * Holds the options used to produce bitmaps from IR images: output size, fractional zoom, bitmap
 * object type, pixel format, separate IR and VL interpolation modes, and optional PIP and blending
 * overrides. Each setter first checks the new value, either through Validators or through the
 * static IsSupported methods, which ask IRImgISI. Only after the check passes does the setter
 * store the value and raise PropertyChanged. The static constructor builds four shared presets
 * through those same setters, so the presets pass the same checks as caller input. Equality
 * compares all eight stored fields one by one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRAccess1
{
    /// <summary>
    /// Observable settings for generating bitmaps. Each setter validates and stores the new value,
    /// then notifies, and does nothing at all when the value is unchanged. A rejected value throws
    /// and leaves the old value in place.
    /// </summary>
    public sealed class IRBitmapGenerationSettings : PropertyChangeInitiator,
                                                     IIRBitmapGenerationSettings,
                                                     IEquatable<IRBitmapGenerationSettings>
    {
        /// <summary>
        /// Written once, in the static constructor, and has no setter.
        /// </summary>
        private static IRBitmapGenerationSettings _initialLibraryReleaseSettings;
        private static IRBitmapGenerationSettings _lowQualityHighSpeed;
        private static IRBitmapGenerationSettings _mediumQualityMediumSpeed;
        private static IRBitmapGenerationSettings _highQualityLowSpeed;

        /// <summary>
        /// Both constructors start every instance at this size of 320 by 240.
        /// </summary>
        public static readonly Size DEFAULT_BITMAP_SIZE;
        public static readonly BITMAP_OBJECT_TYPE DEFAULT_BITMAP_OBJECT_TYPE;
        private Size _irBitmapSize;
        /// <summary>
        /// Starts at 1. It must stay finite and above zero, and the size scaled by it must also be
        /// finite. For example, 320x240 with a zoom of 0.5 gives 160x120.
        /// </summary>
        private float _fractionalZoom;
        private BITMAP_OBJECT_TYPE _bitmapObjectType;
        private PixelFormat _bitmapFormat;
        private InterpolationMode _irInterpolationMode;
        private InterpolationMode _vlInterpolationMode;
        /// <summary>
        /// Null here and in the blending field means that no override applies.
        /// </summary>
        private bool? _pipModeOverride;
        private int? _blendingOverride;

        /// <summary>
        /// The preset instances are built after the defaults are assigned, because their
        /// constructors read DEFAULT_BITMAP_SIZE and DEFAULT_BITMAP_OBJECT_TYPE.
        /// </summary>
        static IRBitmapGenerationSettings()
        {
            DEFAULT_BITMAP_SIZE = new Size(320, 240);
            DEFAULT_BITMAP_OBJECT_TYPE = BITMAP_OBJECT_TYPE.NET_BITMAP;
            // These shared presets are mutable. A caller that changes one changes it for every
            // user.
            _initialLibraryReleaseSettings = new IRBitmapGenerationSettings();
            // The presets are filled in through the public setters, so each value goes through
            // validation. If IRImgISI reported a mode or type as unsupported, this static
            // constructor would throw and the type could not be used.
            _initialLibraryReleaseSettings.BitmapObjectType = BITMAP_OBJECT_TYPE.STDOLE_PICTURE;
            _lowQualityHighSpeed = new IRBitmapGenerationSettings();
            _lowQualityHighSpeed.BitmapObjectType = BITMAP_OBJECT_TYPE.NET_BITMAP;
            // Changing a mode goes through IsSupportedIRPortionInterpolationMode with throwOnError
            // set, so an unsupported mode throws instead of being stored.
            _lowQualityHighSpeed.IRPortionInterpolationMode = InterpolationMode.NearestNeighbor;
            _lowQualityHighSpeed.VLPortionInterpolationMode = InterpolationMode.NearestNeighbor;
            // Same as a default instance apart from the explicitly set object type.
            _mediumQualityMediumSpeed = new IRBitmapGenerationSettings();
            _mediumQualityMediumSpeed.BitmapObjectType = BITMAP_OBJECT_TYPE.NET_BITMAP;
            _highQualityLowSpeed = new IRBitmapGenerationSettings();
            _highQualityLowSpeed.BitmapObjectType = BITMAP_OBJECT_TYPE.NET_BITMAP;
            _highQualityLowSpeed.IRPortionInterpolationMode = InterpolationMode.Bicubic;
            _highQualityLowSpeed.VLPortionInterpolationMode = InterpolationMode.Bicubic;
        }

        /// <summary>
        /// Differs from a default instance only in using BT_WINDOWS_DIB instead of BT_PORTABLE.
        /// </summary>
        internal static IRBitmapGenerationSettings InitialLibraryReleaseSettings
        {
            get { return _initialLibraryReleaseSettings; }
        }

        /// <summary>
        /// BT_DEFAULT and any unlisted value map to DEFAULT_BITMAP_OBJECT_TYPE. They are not
        /// rejected.
        /// </summary>
        public IRBitmapGenerationSettings(BITMAP_OBJECT_TYPE bitmapObjectType)
        {
            // The size and zoom are assigned directly, without the validation the setters run.
            // 320x240 at zoom 1 passes anyway.
            _irBitmapSize = DEFAULT_BITMAP_SIZE;
            _fractionalZoom = 1;
            // This constructor does not call Validators, so no object type makes it throw. By
            // contrast, the BitmapObjectType setter throws on DEFAULT or an unlisted value.
            switch (bitmapObjectType)
            {
                case BITMAP_OBJECT_TYPE.STDOLE_PICTURE:
                    _bitmapObjectType = BITMAP_OBJECT_TYPE.STDOLE_PICTURE;
                    break;
                case BITMAP_OBJECT_TYPE.NET_BITMAP:
                    _bitmapObjectType = BITMAP_OBJECT_TYPE.NET_BITMAP;
                    break;
                case BITMAP_OBJECT_TYPE.WPF_IMAGESOURCE:
                    _bitmapObjectType = BITMAP_OBJECT_TYPE.WPF_IMAGESOURCE;
                    break;
                default:
                    _bitmapObjectType = DEFAULT_BITMAP_OBJECT_TYPE;
                    break;
            }

            // The pixel format and both interpolation modes are assigned without being checked
            // against the supported lists.
            _bitmapFormat = PixelFormat.Format32bppRgb;
            _irInterpolationMode = InterpolationMode.Default;
            _vlInterpolationMode = InterpolationMode.Default;
            _pipModeOverride = null;
            _blendingOverride = null;
        }

        /// <summary>
        /// Produces the same state as the other constructor when that one is given
        /// DEFAULT_BITMAP_OBJECT_TYPE.
        /// </summary>
        public IRBitmapGenerationSettings()
        {
            _irBitmapSize = DEFAULT_BITMAP_SIZE;
            _fractionalZoom = 1;
            _bitmapObjectType = DEFAULT_BITMAP_OBJECT_TYPE;
            _bitmapFormat = PixelFormat.Format32bppRgb;
            _irInterpolationMode = InterpolationMode.Default;
            _vlInterpolationMode = InterpolationMode.Default;
            _pipModeOverride = null;
            _blendingOverride = null;
        }

        /// <summary>
        /// Returns the shared static instance itself, not a new object.
        /// </summary>
        public static IRBitmapGenerationSettings DefaultLowQualityHighSpeedSettings
        {
            get { return _lowQualityHighSpeed; }
        }

        public static IRBitmapGenerationSettings DefaultMediumQualityMediumSpeedSettings
        {
            get { return _mediumQualityMediumSpeed; }
        }

        public static IRBitmapGenerationSettings DefaultHighQualityLowSpeedSettings
        {
            get { return _highQualityLowSpeed; }
        }

        /// <summary>
        /// Returns the array that IRImgISI exposes for this list.
        /// </summary>
        public static InterpolationMode[] SupportedIRPortionInterpolationModes
        {
            get { return IRImgISI.SupportedIRPortionInterpolationModes; }
        }

        public static InterpolationMode[] SupportedVLPortionInterpolationModes
        {
            get { return IRImgISI.SupportedVLPortionInterpolationModes; }
        }

        public static PixelFormat[] SupportedBitmapFormats
        {
            get { return IRImgISI.SupportedBitmapFormats; }
        }

        /// <summary>
        /// The flag chooses between returning false and throwing. Setters pass true, so for them
        /// the result is always true whenever the call returns.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsSupportedBitmapFormat(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            PixelFormat bitmapFormat)
        {
            var supported = IRImgISI.IsSupportedPixelFormat(bitmapFormat);
            if (!supported && throwOnError)
            {
                // The message shows the format as its numeric enum value because of the int cast,
                // not by its name.
                throw new IRAccessLibException(
                    string.Format(
                        "Unsupported bitmap format: {0}", (int) bitmapFormat));
            }

            return supported;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsSupportedIRPortionInterpolationMode(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            InterpolationMode mode)
        {
            var supported = IRImgISI.IsSupportedIRInterpolationMode(mode);
            if (!supported && throwOnError)
            {
                throw new IRAccessLibException(
                    string.Format(
                        "Unsupported IR interpolation mode: {0}", (int) mode));
            }

            return supported;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsSupportedVLPortionInterpolationMode(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            InterpolationMode mode)
        {
            var supported = IRImgISI.IsSupportedVLInterpolationMode(mode);
            if (!supported && throwOnError)
            {
                throw new IRAccessLibException(
                    string.Format(
                        "Unsupported VL interpolation mode: {0}", (int) mode));
            }

            return supported;
        }

        /// <summary>
        /// Changing only the size re-checks the zoom against the new size. With the Validators
        /// shown, the size check itself accepts everything, even 0x0 or negative sizes, because 0
        /// or a negative value times a valid zoom is still finite.
        /// </summary>
        public Size IRBitmapSize
        {
            get { return _irBitmapSize; }

            set
            {
                // The size is checked against the current zoom, so that the pair stays valid
                // together.
                if (_irBitmapSize != value)
                {
                    // The return value is ignored. Because throwOnError is true, a rejection can
                    // only surface as an exception, and that happens before the field is assigned.
                    Validators.IsValidIRBitmapSize(true, value);
                    Validators.IsValidFractionalZoomForIRBitmapSize(true, value, _fractionalZoom);

                    _irBitmapSize = value;

                    // Only event subscribers are checked here. When there are none, the attached
                    // watchers are not notified either.
                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("IRBitmapSize"));
                    }
                }
            }
        }

        public float FractionalZoom
        {
            get { return _fractionalZoom; }

            set
            {
                // The comparison uses float equality, so NaN never equals the stored value and
                // always reaches validation, which rejects it.
                if (_fractionalZoom != value)
                {
                    // The check uses the current size. For example, with 320x240, a zoom of 2.5
                    // gives 800x600 and is accepted, while 0, -1 or infinity throw "Invalid zoom".
                    Validators.IsValidFractionalZoomForIRBitmapSize(true, _irBitmapSize, value);

                    _fractionalZoom = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("FractionalZoom"));
                    }
                }
            }
        }

        public BITMAP_OBJECT_TYPE BitmapObjectType
        {
            get { return _bitmapObjectType; }

            set
            {
                // Only a changed value reaches validation. An unlisted cast value throws here,
                // even though the constructor would quietly have mapped it to the default.
                if (_bitmapObjectType != value)
                {
                    // allowDefault is false, so BT_DEFAULT cannot be stored through this setter.
                    Validators.IsValidBitmapObjectType(true, value, false);

                    _bitmapObjectType = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("BitmapObjectType"));
                    }
                }
            }
        }

        public PixelFormat BitmapFormat
        {
            get { return _bitmapFormat; }

            set
            {
                if (_bitmapFormat != value)
                {
                    // The result is discarded. Unsupported formats throw from inside the call, so
                    // the field is never assigned.
                    IsSupportedBitmapFormat(true, value);

                    _bitmapFormat = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("BitmapFormat"));
                    }
                }
            }
        }

        public InterpolationMode IRPortionInterpolationMode
        {
            get { return _irInterpolationMode; }

            set
            {
                if (value != _irInterpolationMode)
                {
                    // The IR and VL modes are checked against separate lists from IRImgISI, so a
                    // mode may be accepted for one portion and rejected for the other.
                    IsSupportedIRPortionInterpolationMode(true, value);

                    _irInterpolationMode = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("IRPortionInterpolationMode"));
                    }
                }
            }
        }

        public InterpolationMode VLPortionInterpolationMode
        {
            get { return _vlInterpolationMode; }

            set
            {
                if (value != _vlInterpolationMode)
                {
                    IsSupportedVLPortionInterpolationMode(true, value);

                    _vlInterpolationMode = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("VLPortionInterpolationMode"));
                    }
                }
            }
        }

        public bool? PIPModeOverride
        {
            get { return _pipModeOverride; }

            set
            {
                // These overrides are not validated. Null means no override, and any int, even
                // outside 0..255, is stored as it is.
                if (!Equals(_pipModeOverride, value))
                {
                    _pipModeOverride = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("PIPModeOverride"));
                    }
                }
            }
        }

        public int? BlendingLevelOverride
        {
            get { return _blendingOverride; }

            set
            {
                // No range check here. A level such as 300 is stored unchanged, and
                // Validators.NormalizeBlendingLevel or IsValidBlendingLevel are not called.
                if (!Equals(_blendingOverride, value))
                {
                    _blendingOverride = value;

                    if (_handlers != null)
                    {
                        raise_PropertyChanged(this,
                                              new PropertyChangedEventArgs("BlendingLevelOverride"));
                    }
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Equals(IRBitmapGenerationSettings other)
        {
            // The typed overload keeps the reference and null checks on, because its argument has
            // not been screened the way the object overload screens it.
            return EqualsInternal(other, false);
        }

        /// <summary>
        /// Only the exact runtime type is accepted. Validation is then skipped because the null and
        /// type checks are already done.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            // A type comparison rather than an is-check. The class is sealed, so the two give the
            // same answer.
            if (typeof (IRBitmapGenerationSettings) != other.GetType())
            {
                return false;
            }

            return EqualsInternal((IRBitmapGenerationSettings) other, true);
        }

        /// <summary>
        /// Maps null, false and true to 0, 1 and 2. It is not used by the equality code shown.
        /// </summary>
        private int PIPSettingHash
        {
            get
            {
                return !_pipModeOverride.HasValue
                           ? 0
                           : (_pipModeOverride.Value ? 2 : 1);
            }
        }

        /// <summary>
        /// Maps a stored value straight through unchanged.
        /// </summary>
        private int BlendingSettingHash
        {
            // Uses -1 for null, which cannot clash with a blending level in 0..255.
            get { return !_blendingOverride.HasValue ? -1 : _blendingOverride.Value; }
        }

        /// <summary>
        /// Compares the size by Width and Height, the zoom by float equality, and the remaining
        /// fields by value. Two fresh default instances therefore compare equal.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool EqualsInternal(
            IRBitmapGenerationSettings other,
            [MarshalAs(UnmanagedType.U1)] bool skipValidation)
        {
            // The public typed Equals routes here with validation on, which guards against a null
            // argument.
            if (!skipValidation)
            {
                // The same reference returns true at once, without comparing any fields.
                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                if (other == null)
                {
                    return false;
                }
            }

            // Zoom is compared with float equality, so a NaN zoom would never compare equal.
            return _irBitmapSize == other._irBitmapSize && _fractionalZoom == other._fractionalZoom &&
                   _bitmapObjectType == other._bitmapObjectType && _bitmapFormat == other._bitmapFormat &&
                   _irInterpolationMode == other._irInterpolationMode &&
                   _vlInterpolationMode == other._vlInterpolationMode &&
                   Equals(_pipModeOverride, other._pipModeOverride) &&
                   Equals(_blendingOverride, other._blendingOverride);
        }
    }
}
