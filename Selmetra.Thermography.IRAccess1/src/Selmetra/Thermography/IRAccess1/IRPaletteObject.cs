using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using System.Runtime.ExceptionServices;  // For the HandleProcessFlags attribute

namespace Selmetra.Thermography.IRAccess1
{  
    // The C#/.Net managed wrapper for IRAccess's IRPaletteObject class.  A IRPaletteObject
    // keeps track of an image's palette settings, isotherm settings, and alarm settings.
    //
    // IRPaletteObject.Settings keeps track of palette settings.  IRPaletteObject.IsothermSettings
    // keeps track of isotherm settings, and IRPaletteObject.ColorAlarmSettings keeps track of
    // alarm settings.
    // 
    public sealed partial class IRPaletteObject : IRPalette3 , IDisposable
    {           
        internal const int STD_PALETTE_ENTRIES_COUNT = 1024;

        // Minimum size of a fixed-sized palette
        public const int MIN_PALETTE_ENTRIES_COUNT = 4;

        // Maximum size of a fixed-sized palette
        public const int MAX_PALETTE_ENTRIES_COUNT = 1024;

        // When returning values into the managed environment, return a number to represent the
        // "unset" limit
        public static readonly double LOWEST_LOW_BOUNDARY_TEMP_LIMIT_CELSIUS = -100d;
        public static readonly double HIGHEST_HIGH_BOUNDARY_TEMP_LIMIT_CELSIUS = 2000d;

        internal PropertyChangedEventHandler _handlers;

        private TemperatureUnit _defaultUnits;
        private double _displayMinC;
        private double _displayMaxC;
        private IRImgISI _img;
        private IRMovieObjectISI _movie;
        private IIRPaletteScaleSetup _internalPaletteSettings;
        private IIRIsothermScaleSetup _internalIsothermSettings;
        private IIRColorAlarmScaleSetup _internalColorAlarmSettings;
        private PaletteTempRange _paletteTempRange;
        private IRPaletteSettingsImpl _paletteSettings;
        private IRIsothermSettingsImpl _isothermSettings;
        private IRColorAlarmSettingsImpl _colorAlarmSettings;
        private readonly ClrMarshal.TCMapperHandle _tcMapper;

        // The following are checks that should only be performed whenever the C# managed
        // wrapper is being used.  The native IRAccessLib27 and back-ends will provide
        // a reasonable default value.

        [return : MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidPaletteEntriesCount([MarshalAs(UnmanagedType.U1)] bool throwIfInvalid, int numPaletteColorBuckers)
        {
            // Both ends are inclusive, so 4 and 1024 are valid and 3 and 1025 are not.
            if (numPaletteColorBuckers >= MIN_PALETTE_ENTRIES_COUNT && numPaletteColorBuckers <= MAX_PALETTE_ENTRIES_COUNT)
            {
                return true;
            }
            else
            {
                if (throwIfInvalid)
                {
                    throw new IRAccessLibException(
                        String.Format("Invalid palette colors bucket count: {0}", numPaletteColorBuckers)        
                        );
                }
                return false;
            }
        }

        // An IRPaletteObject's temperature units are controlled by whether or not the
        // orginator of the IRPaletteObject includes this information.  We feel that it
        // is important at the C#/.Net managed IRAccess/OpenAccess level to always know
        // the temperature units.

        // In C#/.Net, when we need to default the temperature units, we always user
        // temperature data from an IRImg/IRMovieFrame parent object.
        // 
        internal TemperatureUnit GetDefaultTempUnits()
        {
            // Delegate the parent object to provide a descent default temperature units
            if (null != _img)
            {
                // The image takes precedence over the movie when both are set.
                return _img.TempUnits;
            }
            else
            {
                if (null != _movie)
                {
                    return _movie.TempUnits;
                }
                else
                {
                    // No parent image or movie .. we have no better default temperature
                    // units than our client provided us.
                    // 
                    return this._defaultUnits;
                }
            }
        }

        #region OF-700-202 PropertyChanged event

        #region Public

        // Client code can specify an event handler that will be called whenever
        // any of the persisted properties of this instance changes.
        // 
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Handlers are combined without locking. Concurrent subscribe and unsubscribe
                // calls can lose one another.
                _handlers = (PropertyChangedEventHandler)Delegate.Combine(_handlers, value);
            }
            remove
            {
                _handlers = (PropertyChangedEventHandler)Delegate.Remove(_handlers, value);
            }
        }

        #endregion

        #region Protected

        // Any native method that changes the persisted data of this instance
        // should invoke this method, passing in the name of the changed property.
        // Calling this method causes the client-code specified event handler to be called.
        // 
        protected void raise_PropertyChanged(object o, PropertyChangedEventArgs args)
        {
            if (_handlers != null)
                _handlers(o, args);
        }

        #endregion

        #endregion

        // == C#/.Net 2.0 and IRPalette3 Interface ==================================
        #region IRPalette3 Interface
        // Retrieve an object that to work with this IRPaletteObject's settings.
        public IRPaletteSettings Settings
        {
            get
            {
                return _paletteSettings;
            }       
        }
        
        // Retrieve an object that to work with the IRImgISI this palette is associated with.
        public IRImg IRImage
        {
            get
            {
                return _img;
            }
        }

        // Retrieve an object that to work with this IRPaletteObject's iostherm settings.
        public IRIsothermSettings IsothermSettings
        {
            get
            {
                return _isothermSettings;
            }
        }

        // Retrieve an object that to work with this IRPaletteObject's color alarm settings.
        public IRColorAlarmSettings ColorAlarmSettings
        {
            get
            {
                return _colorAlarmSettings;
            }
        }

        // We did not expose the internal MonochromeMode enum.  Instead we allow accessors
        // to check the various combinations of states.

        // Get whether or not isotherms are generating using the scale setup settings or
        // hide the isotherm scale colors and show the original scale colors.
        public bool IsIsothermsEnabled
        {
            get
            {
                return (null != _internalIsothermSettings) &&
                       (_internalIsothermSettings.IsEnabled());
            }
        }

        // Get whether or not temperature ranges are generating using the scale setup settings
        // or hide the temperature alarms colors and show the original scale colors.
        public bool IsColorAlarmsEnabled
        {
            get
            {
                return (null != _internalColorAlarmSettings) &&
                       (_internalColorAlarmSettings.IsEnabled());
            }
        }

        // Set whether or not isotherms are generating using the scale setup settings.
        // Will return false and have no effect if this instance has no isotherms.
        // Returns the state of the isotherms (after having made any requested changes).
        [return : MarshalAs(UnmanagedType.U1)]
        public bool EnableIsotherms([MarshalAs(UnmanagedType.U1)] bool enable)
        {
            if (null == _internalIsothermSettings)
            {
                // We specialize in a way that in our C#/.Net managed environment we may
                // never have null isotherm data.  The natve IRAccessLib27 is currently
                // more liberal when it comes to such things.

                return false;
            }
            else
            {
                // Disabling never removes the isotherm. It only hides it, and the call returns
                // false whether or not anything changed.
                if (enable == false)
                {
                    // OF-190-203 says that an isotherm is always there .. but it is can be hided
                    // (not displayed)
                    //
                    if (_internalIsothermSettings.IsEnabled())
                    {
                        _internalIsothermSettings.Enable(false);

                        // Any change to an overlay's enabled state invalidates the mapper, so the
                        // next color lookup rebuilds with the new settings. Calls that change
                        // nothing skip the rebuild.
                        _tcMapper.GetHandle().Invalidate();
                    }
                    return false;
                }
                else
                {
                    // When the parent forbids both overlays at once, these branches turn color
                    // alarms off, enable isotherms and return the requested state.
                    if ((null != _img) && (false == _img.IsIsothermsAllowedWithColorAlarms()))
                    {
                        // Bug 2170 - [16261] - Isotherm and color alarms
                        //   are both enabled at the same time
                        //
                        if (null == _internalIsothermSettings)
                        {
                            return false;
                        }
                        else
                        {
                            if ((null != _internalColorAlarmSettings) && _internalColorAlarmSettings.IsEnabled())
                            {
                                _internalColorAlarmSettings.Enable(false);
                                _tcMapper.GetHandle().Invalidate();
                            }
                            if (false == _internalIsothermSettings.IsEnabled())
                            {
                                _internalIsothermSettings.Enable(enable);
                                _tcMapper.GetHandle().Invalidate();
                            }
                            return enable;
                        }
                    }
                    else if ((null != _movie) && (false == _movie.IsIsothermsAllowedWithColorAlarms()))
                    {
                        if (null == _internalIsothermSettings)
                        {
                            return false;
                        }
                        else
                        {
                            if ((null != _internalColorAlarmSettings) && _internalColorAlarmSettings.IsEnabled())
                            {
                                _internalColorAlarmSettings.Enable(false);
                                _tcMapper.GetHandle().Invalidate();
                            }
                            if (false == _internalIsothermSettings.IsEnabled())
                            {
                                _internalIsothermSettings.Enable(enable);
                                _tcMapper.GetHandle().Invalidate();
                            }
                            return enable;
                        }
                    }
                    else if (false == _internalIsothermSettings.IsEnabled())
                    {
                        _internalIsothermSettings.Enable(enable);

                        _tcMapper.GetHandle().Invalidate();
                    }
                    return true;
                }
            }
        }

        // Set whether or not temperature ranges are generating using the scale setup settings.
        // Will return false and have no effect if this instance has no temperature ranges.
        // Returns the state of the color alarms (after having made any requested changes).
        [return : MarshalAs(UnmanagedType.U1)]
        public bool EnableColorAlarms([MarshalAs(UnmanagedType.U1)] bool enable)
        {
            // This whole method returns false without acting when there is no isotherm setup, even
            // if color alarms exist.
            if (null != _internalIsothermSettings)
            {
                if (null == _internalColorAlarmSettings)
                {
                    // We specialize in a way that in our C#/.Net managed environment we may
                    // never have null color alarm data.  The natve IRAccessLib27 is
                    // currently more liberal when it comes to such things.

                    return false;
                }
                else
                {
                    if (enable == false)
                    {
                        if (_internalColorAlarmSettings.IsEnabled())
                        {
                            _internalColorAlarmSettings.Enable(false);

                            _tcMapper.GetHandle().Invalidate();
                        }
                        return false;
                    }
                    else
                    {
                        // Enabling color alarms turns isotherms off first when the parent image or
                        // movie does not allow both at once.
                        if ((null != _img) && (false == _img.IsIsothermsAllowedWithColorAlarms()))
                        {
                            // Bug 2170 - [16261] - Isotherm and color alarms
                            //   are both enabled at the same time
                            //
                            if ((_internalIsothermSettings.IsEnabled()))
                            {
                                _internalIsothermSettings.Enable(false);
                                _tcMapper.GetHandle().Invalidate();
                            }
                        }
                        else if ((null != _movie) && (false == _movie.IsIsothermsAllowedWithColorAlarms()))
                        {
                            if (_internalIsothermSettings.IsEnabled())
                            {
                                _internalIsothermSettings.Enable(false);
                                _tcMapper.GetHandle().Invalidate();
                            }
                        }

                        if (false == _internalColorAlarmSettings.IsEnabled())
                        {
                            _internalColorAlarmSettings.Enable(true);

                            _tcMapper.GetHandle().Invalidate();
                        }

                        return true;
                    }
                }
            }
            return false;
        }
        
        // Convert the requested temperature based on the current setup of this palette.
        // The supplied temperature should be of the supplied temperature unit.   There
        // is no degree size translaton performed here.
        // 
        // This method may return an out-of-range color if the specified temperature falls
        // outside the range of the palette setup.
        // 
        public Color GetPaletteColorForTemp(int frameIndex, double dblTemp, TemperatureUnit tu)
        {
            // Any value other than Fahrenheit, Kelvin or Celsius falls back to the parent's units,
            // then to the client-supplied default.
            switch (tu)
            {
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                case TemperatureUnit.Celsius:
                    break;
                default:
                    tu = GetDefaultTempUnits();
                    break;
            }
            // This throws for a temperature outside the valid range for the unit before any
            // conversion happens.
            Validators.IsValidTempValue(throwIfInvalid: true, temp: dblTemp, tu: tu);

            // The native lookup takes a Celsius float, so double precision is lost here. For
            // example, 98.6 °F becomes 37 °C.
            float tempC = (float)dblTemp;
            TempHelpers.ConvertTemp(ref tempC, tu, TemperatureUnit.Celsius);
             
            uint theArgbColor = 0;
            // A nonzero status from the native mapper is turned into an exception, never into a
            // default color.
            if (_tcMapper.GetHandle().GetPaletteColorARGBForTempC(frameIndex, tempC, -1, -1, -1, ref theArgbColor) != 0)
            {
                IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\Palette.cpp", 450);
            }
            // This keeps the instance reachable until the native call has returned, so disposal
            // cannot release the mapper mid-call.
            GC.KeepAlive(this);
            return Color.FromArgb((int)theArgbColor);
        }

        // Convert the requested temperature based on the current setup of this palette.
        // The supplied temperature should be of the supplied temperature unit.   There
        // is no degree size translaton performed here.
        // 
        // This method may return an out-of-range color if the specified temperature falls
        // outside the range of the palette setup.
        // 
        public Color GetPaletteColorForTemp(double dblTemp, TemperatureUnit tu)
        {
            // This overload always maps against frame 0.
            return GetPaletteColorForTemp(frameIndex: 0, dblTemp: dblTemp, tu: tu);
        }

        // Return true if this IRPaletteObject instance is associated with a physical
        // IRImgISI.
        // 
        public bool IsAssociatedWithIRImage
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return null != _img;
            }
        }

        // The actual count can be a large value .. for example if the palette has saturation
        // colors.
        //
        public int PaletteEntriesCount
        {
            get
            {
                // This count includes saturation colors, so it can differ from the size that was
                // requested.
                return _tcMapper.GetHandle().GetPaletteEntriesCountWithSaturationColors();
            }
        }

        // Retrieve an array of floats that represent the palette's temperature buckets' temperature
        // entries in the specified temperature units.
        public float[] GetPaletteTemperatureEntries(int frameIndex, int numEntries, TemperatureUnit desiredTempUnits)
        {
            float[] buckets = GetPaletteBucketsSetup(frameIndex, numEntries, desiredTempUnits);
            return buckets;
        }
        public float[] GetPaletteTemperatureEntries(int numEntries, TemperatureUnit desiredTempUnits)
        {
            return GetPaletteTemperatureEntries(frameIndex: 0, numEntries: numEntries, desiredTempUnits: desiredTempUnits);
        }

        // Retrieve an array of uints in 0xAARRGGBB format that represent the actual 32-bit color
        // associated with each temperature entry of the current palette.  The returned entries
        // include the saturation colors.
        public uint[] GetPaletteARGBEntries(int numEntries, [MarshalAs(UnmanagedType.U1)] bool useIsothermSettings, [MarshalAs(UnmanagedType.U1)] bool useColorAlarmsSettings)
        {
            uint[] paletteEntriesColors = GetLinearPaletteARGBEntries(numEntries, useIsothermSettings, useColorAlarmsSettings);
            return paletteEntriesColors;
        }
        
        // Retrieve an array of Color values that represent the actual 32-bit colors
        // associated with each temperature entry of the current palette.  The value
        // returned is the contents of a method-provided array.
        // 
        public Color[] GetPaletteColorEntries(int numEntries, [MarshalAs(UnmanagedType.U1)] bool useIsothermSettings, [MarshalAs(UnmanagedType.U1)] bool useColorAlarmsSettings)
        {
            return GetLinearPaletteColorEntries(numEntries, useIsothermSettings, useColorAlarmsSettings);
        }

        // Convert the temperature samples in the supplied (temps, numTemps) array into
        // 32-bit ARGB colors.
        public unsafe void InplaceConvertTempsIntoARGBColors(
            int frameIndex, void* temps, int numTemps,
            [MarshalAs(UnmanagedType.U1)] bool tempsAreDoubles,
            TemperatureUnit tempUnits,
            [MarshalAs(UnmanagedType.U1)] bool useIsothermSettings, 
            [MarshalAs(UnmanagedType.U1)] bool useColorAlarmsSettings, int alphaChannelValue)
        {
            // Overlay flags travel to the native side as all-bits-set (~0) for true and 0 for
            // false.
            int useAlarmsColors = useColorAlarmsSettings ? ~0 : 0;
            int useIsothermsColors = useIsothermSettings ? ~0 : 0;
            DoInplaceTemperatureConversion(
                frameIndex,
                trustGivenTemperatures: false,
                temperaturesRepresentedByDoubles: tempsAreDoubles,
                convertIntoARGBColors: true,
                temperatureUnits: tempUnits,
                temperatures: temps, numTemperatures: numTemps,
                useUltraContrastMode: 0,
                useIsotherms: useIsothermsColors,
                useTemperatureAlarms: useAlarmsColors, alphaChannelValue: alphaChannelValue);
        }
        
        // Convenient for frame 0 temperature samples
        public unsafe void InplaceConvertTempsIntoARGBColors(
            void* temps, int numTemps,
            [MarshalAs(UnmanagedType.U1)] bool tempsAreDoubles,
            TemperatureUnit tempUnits,
            [MarshalAs(UnmanagedType.U1)] bool useIsothermSettings,
            [MarshalAs(UnmanagedType.U1)] bool useColorAlarmsSettings, int alphaChannelValue)
        {
            InplaceConvertTempsIntoARGBColors(frameIndex: 0, temps: temps, numTemps: numTemps,
                tempsAreDoubles: tempsAreDoubles,
                tempUnits: tempUnits,
                useIsothermSettings: useIsothermSettings, useColorAlarmsSettings: useColorAlarmsSettings, alphaChannelValue: alphaChannelValue);
        }

        // Autoscale the palette with the temperature range that represents the
        // low/mid points found in the parent IRImg/IRMovieObjectISI.
        public void AutoScale(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
        {
            // With neither an image nor a movie, the range stays 0..0 and is applied as-is.
            float rMin = 0, rMax = 0;

            // An error will be thrown if this instane is not associated with an image or movie!
            if (null != _img)
            {
                _img.GetAutoscaleTemperatureRange(TemperatureUnit.Celsius, ref rMin, ref rMax);
            }
            // When both an image and a movie are present, the movie's frame-0 range overwrites the
            // image's.
            if (null != _movie)
            {
                _movie.GetAutoscaleTemperatureRange(0, TemperatureUnit.Celsius, ref rMin, ref rMax);
            }

            float tmpRangeMin = rMin, tmpRangeMax = rMax;

            // We always compute the rMin/rMax values that represent the new temperature range
            // into CELSIUS.  When using this instance to set/edit the range let OpenAccess
            // do the "heavy lifting" to only apply any desired temperature translation necessary.
            TemperatureUnit dataTempUnits = _paletteTempRange.TempUnits;
            // The stored boundaries use the palette range's own units. The values returned to the
            // caller use desiredTempUnits.
            if (dataTempUnits != TemperatureUnit.Celsius)
            {
                float tmpMin = rMin;
                TempHelpers.ConvertTemp(ref tmpMin, TemperatureUnit.Celsius, dataTempUnits);
                tmpRangeMin = tmpMin;

                float tmpMax = rMax;
                TempHelpers.ConvertTemp(ref tmpMax, TemperatureUnit.Celsius, dataTempUnits);
                tmpRangeMax = tmpMax;
            }

            // The low boundary is set before the high one. These boundaries are applied before
            // autoscale mode is switched on.
            _paletteTempRange.SetLowBoundaryTemp(tmpRangeMin);
            _paletteTempRange.SetHighBoundaryTemp(tmpRangeMax);

            _internalPaletteSettings.SetAutoScaleMode(true);

            switch (desiredTempUnits)
            {
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                case TemperatureUnit.Celsius:
                    {
                        float rMinTRAN = rMin;

                        TempHelpers.ConvertTemp(ref rMinTRAN, TemperatureUnit.Celsius, desiredTempUnits);
                        rangeMin = rMinTRAN;
                    }
                    break;
                // For an unrecognized unit, the caller receives the values in the palette range's
                // units, not the parent's default units.
                default:
                    rangeMin = tmpRangeMin;
                    break;
            }
            switch (desiredTempUnits)
            {
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                case TemperatureUnit.Celsius:
                    {
                        float rMaxTRAN = rMax;

                        TempHelpers.ConvertTemp(ref rMaxTRAN, TemperatureUnit.Celsius, desiredTempUnits);
                        rangeMax = rMaxTRAN;
                    }
                    break;
                default:
                    rangeMax = tmpRangeMax;
                    break;
            }

            GC.KeepAlive(this);

        }
        
        // Get or set how color alarm regions overlay each other.
        public ColorAlarmMode AlarmMode
        {
            get
            {
                // This always reports ColorAlarm. The setter ignores its value.
                return ColorAlarmMode.ColorAlarm;
            }
            set
            {
                // Not supported.
            }
        }
        #endregion
        // == IRPaletteObject Implementation ========================================
        #region Implementation

        // internal DisplayMinTempC { get; }
        internal double DisplayMinTempC
        {
            get
            {
                return _displayMinC;
            }
        }

        // internal DisplayMaxTempC { get; }
        internal double DisplayMaxTempC
        {
            get
            {
                return _displayMaxC;
            }
        }

        internal IIRPaletteScaleSetup GetInternalPaletteSettings()
        {
            return _internalPaletteSettings;
        }

        internal IIRIsothermScaleSetup GetInternalIsothermSettings()
        {
            return _internalIsothermSettings;
        }

        internal IIRColorAlarmScaleSetup GetInternalColorAlarmSettings()
        {
            return _internalColorAlarmSettings;
        }

        internal PaletteTempRange GetPaletteTempRange()
        {
            return _paletteTempRange;
        }

        internal IsothermTempRange GetIsothermTempRange()
        {
            return _paletteTempRange.GetIsothermTempRange();
        }

        internal ColorAlarmTempRange GetColorAlarmTempRange()
        {
            return _paletteTempRange.GetColorAlarmTempRange();
        }

        /// <summary>
        /// The next lookup rebuilds the palette from the current settings.
        /// </summary>
        internal void Invalidate()
        {
            // Forget about any previously used palette
            _tcMapper.GetHandle().Invalidate();
        }

        // Retrieve auto scale temperatures from BOTH image types (IRImg and IRMovieObjectISI)
        internal void GetAutoscaleTemperatureRange(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
        {
            if (null != _img)
            {
                _img.GetAutoscaleTemperatureRange(desiredTempUnits, ref rangeMin, ref rangeMax);
            }
            if (null != _movie)
            {
                _movie.GetAutoscaleTemperatureRange(0, desiredTempUnits, ref rangeMin, ref rangeMax);
            }
        }
        
        internal unsafe void DoInplaceTemperatureConversion(
            int frameIndex,
            [MarshalAs(UnmanagedType.U1)] bool trustGivenTemperatures,
            [MarshalAs(UnmanagedType.U1)] bool temperaturesRepresentedByDoubles,
            [MarshalAs(UnmanagedType.U1)] bool convertIntoARGBColors, 
            TemperatureUnit temperatureUnits,
            void* temperatures, int numTemperatures,
            int useUltraContrastMode, int useIsotherms, int useTemperatureAlarms, int alphaChannelValue)
        {
            // The buffer is reinterpreted as floats or doubles depending on
            // temperaturesRepresentedByDoubles. The caller must supply at least numTemperatures
            // elements of that type.
            if (temperatures == null)
            {
                throw new ArgumentNullException("temperatures");
            }
            if (numTemperatures <= 0)
            {
                throw new ArgumentException("numTemperatures");
            };
            switch (temperatureUnits)
            {
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                case TemperatureUnit.Celsius:
                    break;
                default:
                    temperatureUnits = GetDefaultTempUnits();
                    break;
            }

            // Alpha values outside 0..255 are replaced with fully opaque 255 rather than being
            // truncated. For example, 300 becomes 255, while 128 stays 128.
            byte alphaChannelByte = 0 <= alphaChannelValue && alphaChannelValue <= 255 ? (byte)alphaChannelValue : (byte)255;
            
            int result;
            if (false == temperaturesRepresentedByDoubles)
            {
                // A value of 1 asks the native mapper for palette indexes instead of ARGB values.
                // The results overwrite the caller's buffer in place.
                byte convertIsIntoColorIndexes = (byte)(!convertIntoARGBColors ? 1 : 0);
                result = _tcMapper.GetHandle().InplaceConvertTempsIntoARGBColorsOrColorIndexes(frameIndex, false, convertIsIntoColorIndexes != 0, false, trustGivenTemperatures, (float*)temperatures, numTemperatures, temperatureUnits, Single.NaN, Single.NaN, Single.NaN, useUltraContrastMode, useIsotherms, useTemperatureAlarms, alphaChannelByte);
            }
            else
            {
                byte convertIsIntoColorIndexes = (byte)(!convertIntoARGBColors ? 1 : 0);
                result = _tcMapper.GetHandle().InplaceConvertTempsIntoARGBColorsOrColorIndexes(frameIndex, false, convertIsIntoColorIndexes != 0, false, trustGivenTemperatures, (double*)temperatures, numTemperatures, temperatureUnits, Single.NaN, Single.NaN, Single.NaN, useUltraContrastMode, useIsotherms, useTemperatureAlarms, alphaChannelByte);
            }
            if (result != 0)
            {
                IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\Palette.cpp", 610);
            }
            GC.KeepAlive(this);
        }

        internal TCMapper GetTCMapper()
        {
            return _tcMapper.GetHandle();
        }

        internal uint[] GetLinearPaletteARGBEntries(int numEntries, [MarshalAs(UnmanagedType.U1)] bool useIsothermSettings, [MarshalAs(UnmanagedType.U1)] bool useColorAlarmsSettings)
        {
            int numPaletteEntriesInstalled = 0;
            // Check if the caller wants to retrieve color entries of a palette of a size different than
            // the current physical palette size.
            //
            bool createTransientPalette = IsValidPaletteEntriesCount(false, numEntries) && (numEntries != _tcMapper.GetHandle().GetPaletteEntriesCountWithSaturationColors());
            if (createTransientPalette)
            {
                // Create a transient palette with the requested palette size.
                //
                using (IRPaletteObject transientPalette = new IRPaletteObject(numEntries, this))
                {
                    // We are now able to create the same set of TCMappers that the this instance
                    // would have if asked to do so.
                    //
                    int useAlarmsColors = useColorAlarmsSettings ? ~0 : 0;
                    int useIsothermsColors = useIsothermSettings ? ~0 : 0;
                    return transientPalette._tcMapper.GetHandle().GetPaletteARGBEntries(0, 0, useIsothermsColors, useAlarmsColors, ref numPaletteEntriesInstalled);
                }
            }
            else
            {
                int useAlarmsColors = useColorAlarmsSettings ? ~0 : 0;
                int useIsothermsColors = useIsothermSettings ? ~0 : 0;
                return _tcMapper.GetHandle().GetPaletteARGBEntries(0, 0, useIsothermsColors, useAlarmsColors, ref numPaletteEntriesInstalled);
            }
        }         

        internal float[] GetPaletteBucketsSetup(int frameIndex, int numEntries, TemperatureUnit desiredTempUnits)
        {
            switch (desiredTempUnits)
            {
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                case TemperatureUnit.Celsius:
                    break;
                default:
                    desiredTempUnits = GetDefaultTempUnits();
                    break;
            }
            int numPaletteEntriesInstalled = 0;

            // Check if the caller wants to retrieve color entries of a palette of a size different than
            // the current physical palette size.
            //
            bool createTransientPalette = IsValidPaletteEntriesCount(false, numEntries) && (numEntries != _tcMapper.GetHandle().GetPaletteEntriesCountWithSaturationColors());
            if (createTransientPalette)
            {
                // Create a transient palette with a physical and sampled palette having the
                // requested size.
                //
                using (IRPaletteObject transientPalette = new IRPaletteObject(numEntries, this))
                {
                    GC.KeepAlive(this);
                    return transientPalette._tcMapper.GetHandle().GetPaletteBucketsSetup(frameIndex, 0, desiredTempUnits, ref numPaletteEntriesInstalled);
                }
            }
            else
            {
                GC.KeepAlive(this);
                return _tcMapper.GetHandle().GetPaletteBucketsSetup(frameIndex, 0, desiredTempUnits, ref numPaletteEntriesInstalled);
            }
        }

        #region Initialization

        // The palette of an image or a movie: the settings are the parent's, the mapper is built
        // from them.
        internal IRPaletteObject(IRImgISI img)
        {
            _img = img;
            _defaultUnits = img.TempUnits;
            _internalPaletteSettings = img.InternalPaletteSettings;
            _internalIsothermSettings = img.InternalIsothermSettings;
            _internalColorAlarmSettings = img.InternalColorAlarmSettings;
            _tcMapper = new ClrMarshal.TCMapperHandle(null);
            Initialize();
        }

        internal IRPaletteObject(IRMovieObjectISI movie)
        {
            _movie = movie;
            _defaultUnits = movie.TempUnits;
            _internalPaletteSettings = movie.InternalPaletteSettings;
            _internalIsothermSettings = movie.InternalIsothermSettings;
            _internalColorAlarmSettings = movie.InternalColorAlarmSettings;
            _tcMapper = new ClrMarshal.TCMapperHandle(null);
            Initialize();
        }

        // A transient copy of source whose mapper has numEntries palette colors.
        internal IRPaletteObject(int numEntries, IRPaletteObject source)
        {
            _img = source._img;
            _movie = source._movie;
            _defaultUnits = source._defaultUnits;
            _internalPaletteSettings = source._internalPaletteSettings;
            _internalIsothermSettings = source._internalIsothermSettings;
            _internalColorAlarmSettings = source._internalColorAlarmSettings;
            _numPaletteEntries = numEntries;
            _tcMapper = new ClrMarshal.TCMapperHandle(null);
            Initialize();
        }

        // The palette color count of the mapper; 0 takes the size field of the palette data.
        private readonly int _numPaletteEntries;

        protected void Initialize()
        {            
            // Keep track of temperature ranges of each underlying image object.
            double calRangeMinCelsius = 0d, calRangeMaxCelsius = 0d;
            if (null != _img)
            {
                _displayMinC = _img.DisplayMinTempC;
                _displayMaxC = _img.DisplayMaxTempC;
                calRangeMinCelsius = _img.GetCalibrationRangeMinTemp(TemperatureUnit.Celsius);
                calRangeMaxCelsius = _img.GetCalibrationRangeMaxTemp(TemperatureUnit.Celsius);
            }
            else
            {
                if (null != _movie)
                {
                    _displayMinC = _movie.DisplayMinTempC;
                    _displayMaxC = _movie.DisplayMaxTempC;
                    calRangeMinCelsius = _movie.GetCalibrationRangeMinTemp(TemperatureUnit.Celsius);
                    calRangeMaxCelsius = _movie.GetCalibrationRangeMaxTemp(TemperatureUnit.Celsius);
                }
            }

            const double shifftConst = 1.0;

            // A calibration range of exactly 0..0 is treated as absent. The display range pulled
            // in by 1 °C on each side stands in for it, so display 10..40 gives 11..39. The union
            // taken below then keeps 10..40.
            if (0d == calRangeMinCelsius && 0d == calRangeMaxCelsius)
            {                
                calRangeMinCelsius = _displayMinC + shifftConst;
                calRangeMaxCelsius = _displayMaxC - shifftConst;
            }

            // Every image has a palette.
            // We can now add/update min/max 
            double imgMinCelsius = _displayMinC;
            double imgMinTempTmp = imgMinCelsius;
            double imgMaxTemp = _displayMaxC;
            const double MINIMUM_DELTA = 0.1;
            const double ABSOLUTE_ZERO_IN_C = -273.15;
            // Both ranges must span at least 0.1 °C, have max above min, and have min above
            // absolute zero. Otherwise construction throws. For example, display -20..120 with
            // calibration -40..150 passes, and the widened range becomes -40..150.
            bool maxvalide = imgMaxTemp > imgMinTempTmp && imgMaxTemp - imgMinTempTmp >= MINIMUM_DELTA && imgMinTempTmp > ABSOLUTE_ZERO_IN_C;
            byte actualCalRangeMax = (byte)(maxvalide ? 1 : 0);
            byte actualCalRangeMin = (byte)((calRangeMaxCelsius > calRangeMinCelsius && calRangeMaxCelsius - calRangeMinCelsius >= MINIMUM_DELTA
                 && calRangeMinCelsius > ABSOLUTE_ZERO_IN_C) ? 1 : 0);
            if (0 != actualCalRangeMax && 0 != actualCalRangeMin)
            {
                // The display range is widened to cover the calibration range. It is never
                // narrowed.
                _displayMinC = Math.Min(imgMinCelsius, calRangeMinCelsius);
                _displayMaxC = Math.Max(_displayMaxC, calRangeMaxCelsius);
            }
            else
            {
                // One or both of the temperatures is absolute zero or closed!
                throw new IRAccessLibException();                
            }
            // At the same time we compute the temperature range, we can create "our models"

            // 1. The IRPaletteObject's internal temperature ranges
            //
            _paletteTempRange = new PaletteTempRange(this);

            // 2. Default palette settings.
            //
            _paletteSettings = new IRPaletteSettingsImpl(this);
            _isothermSettings = new IRIsothermSettingsImpl(this);
            // A color alarm settings object is created only when there is a native alarm setup.
            // ColorAlarmSettings stays null otherwise.
            if (null != _internalColorAlarmSettings)
            {
                _colorAlarmSettings = new IRColorAlarmSettingsImpl(this);

                // Bug 2170 - [16261] - Isotherm and color alarms are both enabled at the same time
                //
                if (IsColorAlarmsEnabled && IsIsothermsEnabled)
                {
                    if ((null != _img) && (false == _img.IsIsothermsAllowedWithColorAlarms()))
                    {
                        _internalIsothermSettings.Enable(false);
                    }
                    else if ((null != _movie) && (false == _movie.IsIsothermsAllowedWithColorAlarms()))
                    {
                        _internalIsothermSettings.Enable(false);
                    }
                }
            }

            // Keep track of the sensor.

            int numPaletteEntriesInstalled = 0;

            IRSensor sensor;
            if (null != _img)
            {
                sensor = _img.GetImageObj().GetIRSensor();
            }
            else
            {
                // If there is no image, the movie is assumed to be present. With neither set, this
                // line throws a NullReferenceException.
                sensor = _movie.GetMovieObj().GetIRSensor();
            }


            IIRPaletteScaleSetup sps = _internalPaletteSettings;

            // The mapper is built from the palette, isotherm and color alarm setups that are held
            // at this point. That is why the settings objects and the isotherm/alarm exclusivity
            // check come first.
            _tcMapper.reset(TCMapperFactory.New(
                0 != _numPaletteEntries ? _numPaletteEntries : (int)sps.GetIRPaletteData().
                    ReadPaletteSizeField(),
                sensor, sps, _internalIsothermSettings,
                _internalColorAlarmSettings, ref numPaletteEntriesInstalled));

            // A null mapper handle means construction failed. Every other member dereferences the
            // handle without checking it.
            if (_tcMapper.GetHandle() == null)
            {
                throw new IRAccessLibException();
            }
            GC.KeepAlive(this);
        }
        #endregion

        #region Initialization

        public void NoOperation() { }

        #endregion
        #endregion

        #region Dispose

        /// <summary>
        /// This attribute lets the finally block run even if native code has corrupted process
        /// state, so the mapper handle is still released.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the managed mapper wrapper is released. Without a finalizer, this runs only
            // when Dispose is called explicitly.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    ((IDisposable)_tcMapper).Dispose();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after the mapper has been released.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
