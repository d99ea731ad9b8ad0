/*
 * Builds and caches a ColorMapper that turns camera energy values into 32-bit ARGB colors for one
 * frame of a thermal image. GetColorMap fills three cached tables in a fixed order: energy to
 * pixel value (temperature) from the pixel value source, pixel value to color, and energy to
 * color, which combines the first two. The pixel-value-to-color table is either a linear spread of
 * the palette or, in ultracontrast mode for some camera families, a histogram-driven mapping.
 * Property-changed events from the palette settings, the palette and the energy source null only
 * the tables they affect, so the next GetColorMap rebuilds only those tables. A change of
 * calibration range index between frames discards all of them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using LibInstructionSet = Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using TI_FAMILY = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Holds the cached tables and the settings needed to rebuild them; every rebuild happens
    /// lazily inside GetColorMap, never inside the event handler.
    /// </summary>
    public class ColorEngine_Implementation : ColorEngine
    {
        /// <summary>
        /// Factory that creates the engine and runs Init, which stores the sources, subscribes to
        /// their change events and reads the camera family, so a fresh instance is ready for
        /// GetColorMap.
        /// </summary>
        public static ColorEngine_Implementation New(ImageEnergySource energyDataSource, ImagePixelValueSource pixelValueDataSource, IRPalette palette, ref Dictionary<string, object> sourceData)
        {
            ColorEngine_Implementation ret = new ColorEngine_Implementation();
            ret.Init(energyDataSource, pixelValueDataSource, palette, ref sourceData);
            return ret;
        }

        #region  Private fields
        /// <summary>
        /// Supplies frames, min/max pixel locations and raw energy values; its PropertyChanged is
        /// watched so calibration or emissivity changes invalidate tables.
        /// </summary>
        private ImageEnergySource _energyDataSource;
        /// <summary>
        /// Converts energy to pixel values (temperatures); for the Gemini ultracontrast path it
        /// must also be an ImageTemperatureSource_GeminiSpecific.
        /// </summary>
        private ImagePixelValueSource _pixelValueDataSource;
        /// <summary>
        /// Palette settings (scheme, temperature range, autoscale, ultracontrast, saturation
        /// colors) plus color alarm and isotherm settings; both it and its Settings raise the
        /// events handled below.
        /// </summary>
        private IRPalette _palette;

        /// <summary>
        /// Calibration range index the cached energy-to-pixel-value table was built for; it starts
        /// at -1 so the first frame's index does not match, and it is updated only when that table
        /// is rebuilt.
        /// </summary>
        private int _calRangeIndex = -1;
        /// <summary>
        /// Pixel value per energy, indexed by energy minus _minEnergyValueInTables, so entry 0
        /// belongs to the lowest energy.
        /// </summary>
        private float[] _energyToPixelValueTable;
        /// <summary>
        /// One ARGB color per energy from _minEnergyValueInTables to _maxEnergyValueInTables
        /// inclusive; derived from both other tables, so it is dropped whenever either of them is.
        /// </summary>
        private int[] _energyToColorTable;
        /// <summary>
        /// Color per pixel-value bucket: index = (pixelValue - _minPixelValue) *
        /// _pixelValueScalingFactor, e.g. 10.5 with minimum -20 and factor 64 gives index 1952.
        /// </summary>
        private int[] _pixelValueToColorTable;
        /// <summary>
        /// Last mapper built; GetColorMap returns it unchanged until an event or a calibration
        /// range change sets it to null.
        /// </summary>
        private ColorMapper _colorMapper;

        /// <summary>
        /// Energy range of the cached tables; GetColorMap overwrites both through out parameters
        /// when the energy-to-pixel-value table is fetched.
        /// </summary>
        private int _minEnergyValueInTables;
        /// <summary>
        /// Lower and upper pixel values covered by _pixelValueToColorTable and the bucket-per-unit
        /// factor; all three are replaced by the out values of GetPixelValueToColorTable before
        /// being used.
        /// </summary>
        private float _minPixelValue = -20;
        private float _maxPixelValue = 2000;
        private float _pixelValueScalingFactor = 1;
        private int _maxEnergyValueInTables = UInt16.MaxValue;

        /// <summary>
        /// Camera family used to pick ultracontrast variants and bucket counts; stays at Gemini
        /// when the source data has no camera info.
        /// </summary>
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY _cameraFamily = Selmetra.Thermography.IRAccess.ProtocolBuffers.TI_FAMILY.TI_FAMILY_GEMINI;

        /// <summary>
        /// Shared source dictionary; the EBT info and per-frame palette data are read from it.
        /// </summary>
        private Dictionary<string, object> _sourceData;
        /// <summary>
        /// Emissivity, background temperature and transmission values used when converting energies
        /// and temperatures.
        /// </summary>
        private EBT_Implementation _ebtInfo;

        /// <summary>
        /// Palette generators created on demand, one per scheme key; entries are never removed,
        /// while the lookup table itself is regenerated on each GetColorTable call.
        /// </summary>
        private Dictionary<IR_PALETTE, Palette> _palettes = new Dictionary<IR_PALETTE, Palette>();
        /// <summary>
        /// Bucket count used when no explicit count is requested; ultracontrast mode can replace it
        /// per camera family.
        /// </summary>
        private int _paletteBucketCount = 1024;

        #endregion  Private fields

        /// <summary>
        /// Stores the inputs, then builds _ebtInfo from the stored dictionary, so _sourceData must
        /// be set first. One handler serves all three event sources and decides by property name
        /// what to discard. The camera family is only replaced when GetCameraInfo returns a value.
        /// </summary>
        void Init(ImageEnergySource energyDataSource, ImagePixelValueSource pixelValueDataSource, IRPalette palette, ref Dictionary<string, object> sourceData)
        {
            _sourceData = sourceData;
            _energyDataSource = energyDataSource;
            _pixelValueDataSource = pixelValueDataSource;
            _palette = palette;
            _ebtInfo = EBT_Implementation.New(ref _sourceData);

            _palette.Settings.PropertyChanged += Settings_PropertyChanged;
            _palette.PropertyChanged += Settings_PropertyChanged;
            _energyDataSource.PropertyChanged += Settings_PropertyChanged;


            TI_FAMILY camFamily;
            var camInfo = DictionaryBufferHelpers.GetCameraInfo(_sourceData);
            if( camInfo != null )
            {
                camFamily = camInfo.cameraFamily;
                _cameraFamily = camFamily;
            }

        }
        
        /// <summary>
        /// Invalidates cached tables by property-name prefix, compared case-insensitively, so
        /// "PaletteScheme" matches "Palette". Calibration and emissivity/transmissivity/background
        /// changes drop the energy-based tables; palette, color alarm and isotherm changes drop the
        /// color tables. The energy-to-color table is dropped in every case because it depends on
        /// both others. Names with no matching prefix leave all caches and the mapper untouched.
        /// </summary>
        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool resetColorMap = false;
            if (e.PropertyName.StartsWith("Calibration", StringComparison.InvariantCultureIgnoreCase))
            {
                _energyToPixelValueTable = null;
                _energyToColorTable = null;
                resetColorMap = true;
            }

            // Emissivity, transmissivity and background temperature feed the energy-to-pixel-value
            // conversion, so that table and everything built from it must be rebuilt; the
            // pixel-value-to-color table is kept.
            if (e.PropertyName.StartsWith("Emissivity", StringComparison.InvariantCultureIgnoreCase) ||
                e.PropertyName.StartsWith("Transmissivity", StringComparison.InvariantCultureIgnoreCase) ||
                e.PropertyName.StartsWith("BackgroundTemperature", StringComparison.InvariantCultureIgnoreCase))
            {
                _energyToPixelValueTable = null;
                _energyToColorTable = null;
                resetColorMap = true;
            }

            // Only colors change here, so the energy-to-pixel-value table is kept and only the two
            // color tables are rebuilt.
            if (e.PropertyName.StartsWith("Palette", StringComparison.InvariantCultureIgnoreCase) || e.PropertyName.StartsWith("ColorAlarm", StringComparison.InvariantCultureIgnoreCase) || e.PropertyName.StartsWith("Isotherm", StringComparison.InvariantCultureIgnoreCase))
            {
                _energyToColorTable = null;
                _pixelValueToColorTable = null;
                resetColorMap = true;
            }
           
            // Any invalidation also drops the mapper, because it holds copies of the old tables
            // and would otherwise keep being returned.
            if (resetColorMap)
                _colorMapper = null;

        }

        /// <summary>
        /// Returns the cached mapper or rebuilds it for the frame's calibration range. Order
        /// matters: the energy-to-pixel-value table comes first because autoscale in the
        /// pixel-value-to-color builders converts energies through GetPixelValue. The
        /// energy-to-color table comes last because it reads both other tables and the
        /// min/max/scaling fields. Each table is rebuilt only if null, so a palette change reuses
        /// the energy-to-pixel-value table.
        /// </summary>
        public ColorMapper GetColorMap(int frameIndex)
        {
            IRDataFrame df = _energyDataSource.GetIRDataFrameForSingleFrame(frameIndex);
            // A frame from a different calibration range makes every cached table invalid,
            // including the pixel-value-to-color table, whose autoscaled range came from the old
            // conversion.
            if (_calRangeIndex != df.CalRangeIndex)
            {
                _colorMapper = null;
                _energyToPixelValueTable = null;
                _pixelValueToColorTable = null;
                _energyToColorTable = null;
            }
            if (_colorMapper == null)
            {
                if (_energyToPixelValueTable == null)
                {
                    // The out parameters write straight into the energy range fields that
                    // GetPixelValue and GetEnergyToColorTable use for indexing.
                    _energyToPixelValueTable = _pixelValueDataSource.GetEnergyToPixelValueTable(df.CalRangeIndex,
                                                                                               (EmissivityBGTempTransmission) _ebtInfo ,
                                                                                                out _minEnergyValueInTables,
                                                                                                out _maxEnergyValueInTables);
                    // Recorded only here, so the range index always matches the table actually
                    // built.
                    _calRangeIndex = df.CalRangeIndex;
                }

                if (_pixelValueToColorTable == null)
                {
                    // Also replaces _minPixelValue, _maxPixelValue and _pixelValueScalingFactor,
                    // which the energy-to-color step and the mapper need together with this table.
                    _pixelValueToColorTable = GetPixelValueToColorTable(frameIndex, out _minPixelValue, out _maxPixelValue, out _pixelValueScalingFactor);
                }

                if (_energyToColorTable == null)
                {
                    _energyToColorTable = GetEnergyToColorTable();
                }

                // The mapper gets copies of the arrays, so it and the cached tables never share
                // the same array instances.
                _colorMapper = ColorMapper_Implementation.New(_minEnergyValueInTables, _maxEnergyValueInTables, _minPixelValue, _maxPixelValue, _pixelValueScalingFactor, (int[]) _energyToColorTable.Clone(), (int[]) _pixelValueToColorTable.Clone());
            }
            return _colorMapper;
        }
       
        /// <summary>
        /// Chooses the table builder. Ultracontrast uses the Romulus variant for Romulus and
        /// Nemesis, and the Gemini variant for Gemini, Streaming, Rex and Aurora. Any other family,
        /// and non-ultracontrast mode, falls through to the linear builder. The reported minimum
        /// and maximum are the padded bounds that index 0 and the table end correspond to.
        /// </summary>
        int[] GetPixelValueToColorTable(int frameIndex, out float minTemperature, out float maxTemperature, out float pixelValueScalingFactor)
        {
            int[] pixelValueToColorTable = null;
            float minTemp = 0f,
                  maxTemp = 0f;
            pixelValueScalingFactor = 1;

            bool ultracontrastMode = _palette.Settings.UltraContrastMode;
            if(ultracontrastMode)
            {
                // Families not listed, such as TI_FAMILY_COMBOTOOL, leave the table null here and
                // get the linear table, even though GetColorTable still gives COMBOTOOL a
                // 256-bucket palette in ultracontrast mode.
                switch (_cameraFamily)
                {
                    case TI_FAMILY.TI_FAMILY_ROMULUS:
                    case TI_FAMILY.TI_FAMILY_NEMESIS:
                        pixelValueToColorTable = GetPixelValueToColorTable_RomulusUltracontrast(frameIndex, out minTemp, out maxTemp, out pixelValueScalingFactor);
                        break;
                    case TI_FAMILY.TI_FAMILY_GEMINI:
                    case TI_FAMILY.TI_FAMILY_STREAMING:
                    case TI_FAMILY.TI_FAMILY_REX:
                    case TI_FAMILY.TI_FAMILY_AURORA:
                        pixelValueToColorTable = GetPixelValueToColorTable_GeminiUltracontrast(frameIndex, out minTemp, out maxTemp, out pixelValueScalingFactor);
                        break;
                }
            }

            if (pixelValueToColorTable == null)
            {
                // null if not in ultracontrast mode or the camera family has no ultracontrast support
                pixelValueToColorTable = GetPixelValueToColorTable_Linear(frameIndex, out minTemp, out maxTemp, out pixelValueScalingFactor);
            }

            minTemperature = minTemp;
            maxTemperature = maxTemp;

            return pixelValueToColorTable;
        }

        /// <summary>
        /// Range of table entries [firstBucketIndex, lastBucketIndex) to overwrite with one ARGB
        /// color; the end index is exclusive.
        /// </summary>
        protected struct ColorOverrideRecord
        {
            public int colorValue;
            public int firstBucketIndex;
            public int lastBucketIndex;
        }
        /// <summary>
        /// Clamps both ends to the table length, then fills the half-open range. The unsigned cast
        /// turns a negative start into a huge value, so Min yields Length and nothing is written:
        /// first = -5 on a 100-entry table gives 100, and the loop does not run. A last index at or
        /// below the start also writes nothing. The record is a struct passed by value, so the
        /// clamping does not reach the caller. The result is always true.
        /// </summary>
        protected bool OverrideColors(int[] colorValueTable, ColorOverrideRecord record)
        {
            bool ret = true;

            record.firstBucketIndex = (int)Math.Min((uint)record.firstBucketIndex, (uint)(colorValueTable.Length));
            record.lastBucketIndex = Math.Min(record.lastBucketIndex, colorValueTable.Length);

            for (int i = record.firstBucketIndex; i < record.lastBucketIndex; i++)
            {
                colorValueTable[i] = record.colorValue;
            }

            return ret;
        }


        /// <summary>
        /// Uses the default bucket count of _paletteBucketCount.
        /// </summary>
        private int[] GetColorTable(IR_PALETTE palScheme)
        {
            return GetColorTable(palScheme, _paletteBucketCount);
        }
        /// <summary>
        /// Gets or creates the palette for the scheme and generates a lookup table of ARGB ints. An
        /// unknown scheme switches to BLUE_RED and is cached under the BLUE_RED key, so it runs the
        /// default branch again on each call. In ultracontrast mode the bucket count is forced per
        /// family: 243 for Romulus/Nemesis and 256 for Gemini/Aurora/ComboTool/Streaming, even when
        /// a count was requested, as GetEnergyToColorTable does. The first and last entries are
        /// then replaced by saturation colors or copies of their neighbours.
        /// </summary>
        private int[] GetColorTable(IR_PALETTE palScheme, int requestedBucketCount)
        {
            Palette pal = null;
            if (!_palettes.TryGetValue(palScheme, out pal))
            {
                switch (palScheme)
                {
                    case IR_PALETTE.GRAYSCALE:
                        pal = new GrayScalePalette(false, true);
                        break;
                    case IR_PALETTE.GRAYSCALE_INVERTED:
                        pal = new GrayScalePalette(true, true);
                        break;
                    case IR_PALETTE.BLUE_RED:
                        pal = new BlueRedPalette(false, true);
                        break;
                    case IR_PALETTE.HIGH_CONTRAST:
                        pal = new HighContrastPalette(false, true);
                        break;
                    case IR_PALETTE.HOT_METAL:
                    case IR_PALETTE.HOT_METAL_VT:
                        pal = new HotMetalPalette(false, true);
                        break;
                    case IR_PALETTE.IRONBOW:
                        pal = new IronBowPalette(false, true);
                        break;
                    case IR_PALETTE.AMBER:
                        pal = new AmberPalette(false, true);
                        break;
                    case IR_PALETTE.AMBER_INVERTED:
                        pal = new AmberPalette(true, true);
                        break;
                    case IR_PALETTE.HIGH_CONTRAST_VT:
                        pal = new HighContrastPalette(false, true);
                        break;
                    case IR_PALETTE.RAINBOW:
                        pal = new RainbowPalette(false, true);
                        break;
                    case IR_PALETTE.IRONBOW_VT:
                        pal = new IronBowPalette(false, true);
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_BLRED:
                        pal = new PhantomPalette_thvblred();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_VBW:
                        pal = new PhantomPalette_thvbw();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_VIRON:
                        pal = new PhantomPalette_thviron();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_RAINBOW:
                        pal = new PhantomPalette_thvrainb();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_VVARIO:
                        pal = new PhantomPalette_thvvario();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_STUF10:
                        pal = new PhantomPalette_stuf10();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_BKRED:
                        pal = new PhantomPalette_thvbkred();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_FIRE:
                        pal = new PhantomPalette_thvfire();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_MENTHOL:
                        pal = new PhantomPalette_thvmenthol();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_SEPIA:
                        pal = new PhantomPalette_thvsepia();
                        break;
                    case IR_PALETTE.PALSCHEME_PHANTOM_SWVARIO:
                        pal = new PhantomPalette_thvswvario();
                        break;
                    default:
                        palScheme = IR_PALETTE.BLUE_RED;
                        if (!_palettes.TryGetValue(palScheme, out pal))
                        {
                            pal = new BlueRedPalette(false, true);
                        }
                        break;
                }

                _palettes[palScheme] = pal;
            }
            int bucketCount = requestedBucketCount;
            if (_palette.Settings.UltraContrastMode)
            {
                switch (_cameraFamily)
                {
                    case TI_FAMILY.TI_FAMILY_ROMULUS:
                    case TI_FAMILY.TI_FAMILY_NEMESIS:
                        bucketCount = 243;
                        break;
                    case TI_FAMILY.TI_FAMILY_GEMINI:
                    case TI_FAMILY.TI_FAMILY_AURORA:
                    case TI_FAMILY.TI_FAMILY_COMBOTOOL:
                    case TI_FAMILY.TI_FAMILY_STREAMING:
                        bucketCount = 256;
                        break;
                }
            }

            // A new table is generated on each call, so the end-entry edits below never reach the
            // cached Palette object.
            int[] lut = pal.Generate32bppLookupTable(bucketCount);

            // With saturation colors on, entry 0 is the low-temperature color and the last entry
            // the high one; the table builders use exactly these two entries for temperatures
            // outside the displayed range.
            if (_palette.Settings.AreSaturationColorsInUse)
            {
                Color undercolor, overcolor;
                _palette.Settings.GetHighTempSaturationColor(out overcolor);
                _palette.Settings.GetLowTempSaturationColor(out undercolor);

                lut[0] = undercolor.ToArgb();
                lut[lut.Length - 1] = overcolor.ToArgb();
            }
            else
            {
                // Without saturation colors each end copies its neighbour, e.g. with 1024 buckets
                // lut[0] = lut[1] and lut[1023] = lut[1022], so out-of-range areas show the
                // nearest real palette color.
                lut[0] = lut[1];
                lut[lut.Length - 1] = lut[lut.Length - 2];
            }

            return lut;
        }

        /// <summary>
        /// Looks up the pixel value for an energy, or returns NaN when no table is loaded. Both
        /// branches give offset = -min: with min -100, energy -40 gives offset 100 and index 60.
        /// Energies outside the table clamp to its first or last entry instead of throwing.
        /// </summary>
        float GetPixelValue(int calRangeIndex, int energyValue)
        {
            float ret = float.NaN;
            if (_energyToPixelValueTable != null)
            {
                int offset = -_minEnergyValueInTables;
                if (_minEnergyValueInTables < 0)
                    offset = Math.Abs(_minEnergyValueInTables);

                int index = energyValue + offset;
                if(index < 0)
                    index = 0;
                else if (index >= _energyToPixelValueTable.Length)
                {
                    index = _energyToPixelValueTable.Length - 1;
                }
                ret = _energyToPixelValueTable[index];
            }
            return ret;
        }

        /// <summary>
        /// Builds one color per energy, length max - min + 1, e.g. 0..65535 gives 65536 entries.
        /// Each energy's pixel value is converted to a pixel-value-table index. Values below the
        /// range take entry 0, values at or above the maximum take the last entry, and in-range
        /// values take (pVal - min) * factor, clamped to the end. A failing pixel-value lookup
        /// leaves the entry at 0, while a failing color lookup writes opaque black.
        /// </summary>
        int[] GetEnergyToColorTable()
        {
            int arrayLength = (_maxEnergyValueInTables - _minEnergyValueInTables) + 1;

            int[] energyToColor = new int[arrayLength];

            // With neither table available, the palette itself is stretched across the energy
            // range, with one palette bucket per energy value.
            if ((_pixelValueToColorTable == null) && (_energyToPixelValueTable == null))
            {
                IR_PALETTE pal = _palette.Settings.PaletteScheme;
                energyToColor = GetColorTable(pal, arrayLength);
            }
            else
            {
                int colorValue = 0;
                for (int i = _minEnergyValueInTables; i <= _maxEnergyValueInTables; i++)
                {
                    try
                    {
                        float pVal = _energyToPixelValueTable[i - _minEnergyValueInTables];

                        if (pVal < _minPixelValue)
                            colorValue = _pixelValueToColorTable[0];
                        else if (pVal >= _maxPixelValue)
                            colorValue = _pixelValueToColorTable[_pixelValueToColorTable.Length - 1];
                        else
                        {

                            // Example: min -20, factor 64, pVal 10.5 gives (30.5 * 64) = 1952.
                            int index = (int)((pVal - _minPixelValue) * _pixelValueScalingFactor);
                            if (index >= _pixelValueToColorTable.Length)
                                index = _pixelValueToColorTable.Length - 1;

                            try
                            {
                                colorValue = _pixelValueToColorTable[index];
                            }
                            catch ( Exception )
                            {
                                colorValue = Color.Black.ToArgb();
                            }
                        }
                        if (i - _minEnergyValueInTables < energyToColor.Length)
                        {
                            try
                            {
                                energyToColor[i - _minEnergyValueInTables] = colorValue;
                            }
                            catch ( Exception )
                            {

                            }
                        }
                    }
                    catch ( Exception )
                    {
                        
                    }
                }
            }
            return energyToColor;
        }

        /// <summary>
        /// Linear pixel-value-to-color table. The display range comes from the palette settings, or
        /// from the frame's coldest and hottest pixels when autoscale is on. It is padded by one
        /// degree each way to form the table's bounds, bucketed by a scaling factor, and filled
        /// with a linear palette spread. Color alarms or, failing that, isotherms are painted over
        /// it. Example: range 20..30 gives bounds 19..31, delta 12, factor 64 and 768 entries;
        /// entries [0,64) get the first palette color, [704,768) the last, and [64,704) the spread.
        /// </summary>
        int[] GetPixelValueToColorTable_Linear(int frameIndex, out float minTemperature, out float maxTemperature, out float temperatureScalingFactor)
        {
            float minTemp = (float)(_palette.Settings.TempRange.GetLowBoundaryTemp());
            float maxTemp = (float)((_palette.Settings.TempRange.GetHighBoundaryTemp()));

            if (_palette.Settings.AutoscaleMode)
            {
                int colorValue = 1;

                int minEnergy, maxEnergy;
                Point minPoint, maxPoint;
                var correctionDataIndex = 0;

                // The min/max locations are turned into energies and then into temperatures
                // through the cached energy-to-pixel-value table, so that table must already be
                // built, as GetColorMap ensures.
                _energyDataSource.GetMinMaxLocations(frameIndex, out minPoint, out maxPoint);
                minEnergy = _energyDataSource.GetEnergyValue(frameIndex, minPoint, _ebtInfo, out colorValue, out correctionDataIndex);
                maxEnergy = _energyDataSource.GetEnergyValue(frameIndex, maxPoint, _ebtInfo, out colorValue, out correctionDataIndex);

                // The correction data index is passed along, but the conversion uses whatever
                // table is currently cached.
                minTemp = GetPixelValue(correctionDataIndex, minEnergy);
                maxTemp = GetPixelValue(correctionDataIndex, maxEnergy);

                // Widens the autoscaled range by 1% of its span on each side: 20..30 becomes
                // 19.9..30.1.
                double adj = maxTemp - minTemp;
                minTemp -= (float)(adj / 100);
                maxTemp += (float)(adj / 100);

                // Autoscale writes the computed range back into the palette settings, so callers
                // reading TempRange see the range actually used.
                _palette.Settings.TempRange.SetLowBoundaryTemp(minTemp);
                _palette.Settings.TempRange.SetHighBoundaryTemp(maxTemp);

            }
            // The one-degree padding keeps room below minTemp and above maxTemp for the
            // saturation-color bands filled next.
            minTemperature = minTemp;
            minTemperature -= 1;
            maxTemperature = maxTemp;
            maxTemperature += 1;

            double deltaInC = (double)(maxTemperature - minTemperature);

            // If delta is high, lose precision, otherwise we get 
            // an array of bad puffed up memory 
            if (deltaInC > 500)
            {
                // Buckets per degree: 1 above 500 degrees of span, 16 above 100, otherwise 64. A
                // 600-degree span then needs 600 entries rather than 38400.
                temperatureScalingFactor = 1;
            }
            else if (deltaInC > 100)
            {
                temperatureScalingFactor = 16;
            }
            else
            {
                temperatureScalingFactor = 64;
            }
            // Truncates toward zero; example 64 * 12 = 768 buckets.
            int totalBuckets = (int)(temperatureScalingFactor * deltaInC);
            int[] tempTable;
            // A negative count, from a maximum more than two degrees below the minimum, yields an
            // empty table rather than an allocation with a negative size.
            if (totalBuckets >= 0)
            {
                tempTable = new int[totalBuckets];
            }
            else
            {
                return new int[0];
            }

            // Positions of the unpadded range inside the table; with padding 1 and factor 64,
            // minTempIndex is 64.
            int minTempIndex = (int)((minTemp - minTemperature) * temperatureScalingFactor);
            int maxTempIndex = (int)((maxTemp - minTemperature) * temperatureScalingFactor);

            // Palette lookup table with saturation/edge colors already set in its first and last
            // entries.
            int[] paletteColorTable = GetColorTable(_palette.Settings.PaletteScheme);
            {
                // Fills the padding below the range with the palette's first entry, i.e. the low
                // saturation or edge color.
                ColorOverrideRecord rec = new ColorOverrideRecord();
                rec.colorValue = paletteColorTable[0];
                rec.firstBucketIndex = 0;
                rec.lastBucketIndex = minTempIndex;
                OverrideColors(tempTable, rec);
            }
            {
                // Fills from the top of the range to the table end with the palette's last entry.
                ColorOverrideRecord rec = new ColorOverrideRecord();
                rec.colorValue = paletteColorTable[paletteColorTable.Length - 1];
                rec.firstBucketIndex = maxTempIndex;
                rec.lastBucketIndex = totalBuckets;
                OverrideColors(tempTable, rec);
            }


            // Fills [minTempIndex, maxTempIndex) with the proportional palette spread; the bands
            // written above lie outside this range.
            PopulateColorTable_Linear(paletteColorTable, minTemp, maxTemp,
                   minTempIndex, maxTempIndex, ref tempTable);

            {
                // Alarms take precedence over isotherms; when both are enabled only the alarm is
                // drawn. Records are converted from degrees to table indices with the same offset
                // and factor as the table itself.
                ColorOverrideRecord[] recs = null;
                if (_palette.IsColorAlarmsEnabled)
                {
                    // Alarm buckets get ARGB 0, i.e. transparent black.
                    int alarmColor = System.Drawing.Color.FromArgb(0, 0, 0, 0).ToArgb();

                    double colorAlarmRange_minInC = _palette.ColorAlarmSettings.TempRange.GetLowBoundaryTemp();
                    double colorAlarmRange_maxInC = _palette.ColorAlarmSettings.TempRange.GetHighBoundaryTemp();

                    // A negative start would make OverrideColors write nothing, so the alarm
                    // minimum is clamped to 0 here; the end index is left as computed and is
                    // clamped inside OverrideColors.
                    int colorAlarmRange_minInC_inIndex = (int)((colorAlarmRange_minInC - minTemperature) * temperatureScalingFactor);
                    if (colorAlarmRange_minInC_inIndex < 0)
                        colorAlarmRange_minInC_inIndex = 0;

                    int colorAlarmRange_maxInC_inIndex = (int)((colorAlarmRange_maxInC - minTemperature) * temperatureScalingFactor);

                    // Bucket ranges painted per alarm type in this method: AboveThreshold paints
                    // [0, min) and [max, total-1), InsideRange paints [min, max), BelowThreshold
                    // and DewPoint paint [0, max-1), and OutsideRange paints [min, total-1).
                    switch ( _palette.ColorAlarmSettings.AlarmRange)
                    {
                        case ColorAlarmRangeSelection.AlarmAboveThreshold:
                            recs = new ColorOverrideRecord[2];
                            recs[0].firstBucketIndex = 0;
                            recs[0].lastBucketIndex = colorAlarmRange_minInC_inIndex;

                            recs[1].firstBucketIndex = colorAlarmRange_maxInC_inIndex;
                            recs[1].lastBucketIndex = totalBuckets - 1;
                            recs[1].colorValue = alarmColor;
                            break;
                        case ColorAlarmRangeSelection.AlarmInsideRange:
                            recs = new ColorOverrideRecord[1];

                            recs[0].firstBucketIndex = colorAlarmRange_minInC_inIndex;
                            recs[0].lastBucketIndex = colorAlarmRange_maxInC_inIndex;
                            break;
                        case ColorAlarmRangeSelection.AlarmBelowThreshold:
                        case ColorAlarmRangeSelection.AlarmDewPoint:
                            recs = new ColorOverrideRecord[1];
                            recs[0].firstBucketIndex = 0;
                            recs[0].lastBucketIndex = colorAlarmRange_maxInC_inIndex - 1;
                            break;
                        case ColorAlarmRangeSelection.AlarmOutsideRange:
                            recs = new ColorOverrideRecord[1];
                            recs[0].firstBucketIndex = colorAlarmRange_minInC_inIndex;
                            recs[0].lastBucketIndex = totalBuckets - 1;
                            
                            break;
                    }
                    // Sets the color of the first record for every alarm type; the second record
                    // of AboveThreshold was already set above.
                    recs[0].colorValue = alarmColor;
                }
                else
                    if (_palette.IsIsothermsEnabled)
                {
                    // Keeps only the RGB bits of the isotherm color, so its alpha byte becomes 0.
                    int alarmColor = _palette.IsothermSettings.IsothermColor.ToArgb();
                    // Example: opaque red 0xFFFF0000 becomes 0x00FF0000.
                    alarmColor = (alarmColor & 0xffffff);

                    double temp_lower = _palette.IsothermSettings.TempRange.GetLowBoundaryTemp();
                    double temp_higher = _palette.IsothermSettings.TempRange.GetHighBoundaryTemp();

                    int temp_lower_inIndex = (int)((temp_lower - minTemperature) * temperatureScalingFactor);
                    int temp_higher_inIndex = (int)((temp_higher - minTemperature) * temperatureScalingFactor);

                    recs = new ColorOverrideRecord[1];
                    recs[0].colorValue = alarmColor;

                    recs[0].firstBucketIndex = temp_lower_inIndex;
                    recs[0].lastBucketIndex = temp_higher_inIndex;
                }

                // Records are applied in array order, so a later record overwrites an earlier one
                // where they overlap.
                if (recs != null)
                {
                    for( int i = 0; i < recs.Length; i++ )
                        OverrideColors(tempTable, recs[i]);
                }
            }

            return tempTable;
        }
        
        /// <summary>
        /// Spreads the whole palette across table entries [minIndex, maxIndex): each entry takes
        /// the palette index len * (i - minIndex) / range, which stays below len because the
        /// fraction is below 1. Example: 1024 palette entries over indices 64..704 (range 640) maps
        /// i = 384 to fraction 0.5 and palette entry 512. An empty range writes nothing, and the
        /// result is always LIB_NO_ERR.
        /// </summary>
        LibInstructionSet.ErrorCodes PopulateColorTable_Linear(int[] paletteColorTable,
                                                            float resultPaletteColorTable_minTemperature, float resultPaletteColorTable_maxTemperature,
                                                            int resultPaletteColorTable_minTemperatureIndex, int resultPaletteColorTable_maxTemperatureIndex, ref int[] paletteColorTable_Result)
        {
            LibInstructionSet.ErrorCodes ret = ErrorCodes.LIB_NO_ERR;

            double paletteColorTable_length = paletteColorTable.Length;
            double indexRange = resultPaletteColorTable_maxTemperatureIndex - resultPaletteColorTable_minTemperatureIndex;
            for (int i = resultPaletteColorTable_minTemperatureIndex; i < resultPaletteColorTable_maxTemperatureIndex; i++)
            {
                double indexPercentage = (i - resultPaletteColorTable_minTemperatureIndex) / indexRange;

                int paletteColorTable_index = (int)(paletteColorTable_length * indexPercentage);
                paletteColorTable_Result[i] = paletteColorTable[paletteColorTable_index];
            }

            return ret;
        }

        /// <summary>
        /// Same proportional mapping and arithmetic as PopulateColorTable_Linear, including the
        /// exclusive upper index.
        /// </summary>
        LibInstructionSet.ErrorCodes PopulateColorTable_Linear_Integer(int[] paletteColorTable,
                                                            float resultPaletteColorTable_minTemperature, float resultPaletteColorTable_maxTemperature,
                                                            int resultPaletteColorTable_minTemperatureIndex, int resultPaletteColorTable_maxTemperatureIndex, ref int[] paletteColorTable_Result)
        {
            LibInstructionSet.ErrorCodes ret = ErrorCodes.LIB_NO_ERR;

            double paletteColorTable_length = paletteColorTable.Length;
            double indexRange = resultPaletteColorTable_maxTemperatureIndex - resultPaletteColorTable_minTemperatureIndex;
            for (int i = resultPaletteColorTable_minTemperatureIndex; i < resultPaletteColorTable_maxTemperatureIndex; i++)
            {
                double indexPercentage = (i - resultPaletteColorTable_minTemperatureIndex) / indexRange;

                int paletteColorTable_index = (int)(paletteColorTable_length * indexPercentage);
                paletteColorTable_Result[i] = paletteColorTable[paletteColorTable_index];
            }

            return ret;
        }

        /// <summary>
        /// Gemini ultracontrast table: same range, padding, scaling factor, edge bands and
        /// alarm/isotherm overlay as the linear builder. The middle band is filled by
        /// GenerateUltraContrastColorMap_Gemini, which may itself fall back to the linear spread.
        /// Autoscale here reads energies with no EBT info passed to GetEnergyValue.
        /// </summary>
        int[] GetPixelValueToColorTable_GeminiUltracontrast(int frameIndex, out float minTemperature, out float maxTemperature, out float temperatureScalingFactor)
        {
            float minTemp = (float)(_palette.Settings.TempRange.GetLowBoundaryTemp());
            float maxTemp = (float)((_palette.Settings.TempRange.GetHighBoundaryTemp()));

            if (_palette.Settings.AutoscaleMode)
            {
                Point minPoint, maxPoint;
                int minEnergy, maxEnergy;
                int colorValue;
                var correctionDataIndex = 0;

                _energyDataSource.GetMinMaxLocations(frameIndex, out minPoint, out maxPoint);
                minEnergy = _energyDataSource.GetEnergyValue(frameIndex, minPoint, null, out colorValue, out correctionDataIndex);
                maxEnergy = _energyDataSource.GetEnergyValue(frameIndex, maxPoint, null, out colorValue, out correctionDataIndex);

                minTemp = GetPixelValue(correctionDataIndex, minEnergy);
                maxTemp = GetPixelValue(correctionDataIndex, maxEnergy);

                double adj = maxTemp - minTemp;
                minTemp -= (float)(adj / 100);
                maxTemp += (float)(adj / 100);

                _palette.Settings.TempRange.SetLowBoundaryTemp(minTemp);
                _palette.Settings.TempRange.SetHighBoundaryTemp(maxTemp);

            }
            minTemperature = minTemp;
            minTemperature -= 1;
            maxTemperature = maxTemp;
            maxTemperature += 1;

            double deltaInC = (double)(maxTemperature - minTemperature);

            // If delta is high, lose precision, otherwise we get 
            // an array of bad puffed up memory 
            if (deltaInC > 500)
            {
                temperatureScalingFactor = 1;
            }
            else if (deltaInC > 100)
            {
                temperatureScalingFactor = 16;
            }
            else
            {
                temperatureScalingFactor = 64;
            }
            // Same bucket arithmetic as the linear builder: 20..30 padded to 19..31 gives 768
            // entries.
            int totalBuckets = (int)(temperatureScalingFactor * deltaInC);
            // No guard for a negative count here, unlike the linear builder.
            int[] tempTable = new int[totalBuckets];

            int minTempIndex = (int)((minTemp - minTemperature) * temperatureScalingFactor);
            int maxTempIndex = (int)((maxTemp - minTemperature) * temperatureScalingFactor);

            int[] paletteColorTable = GetColorTable(_palette.Settings.PaletteScheme);
            {
                ColorOverrideRecord rec = new ColorOverrideRecord();
                rec.colorValue = paletteColorTable[0];
                rec.firstBucketIndex = 0;
                rec.lastBucketIndex = minTempIndex;
                OverrideColors(tempTable, rec);
            }
            {
                ColorOverrideRecord rec = new ColorOverrideRecord();
                rec.colorValue = paletteColorTable[paletteColorTable.Length - 1];
                rec.firstBucketIndex = maxTempIndex;
                rec.lastBucketIndex = totalBuckets;
                OverrideColors(tempTable, rec);
            }

            // Writes only between minTempIndex and maxTempIndex; it reads palette lookup data
            // sized by GetColorTable, which in ultracontrast mode is 256 entries for
            // Gemini/Aurora/Streaming.
            GenerateUltraContrastColorMap_Gemini(frameIndex, paletteColorTable, minTemp, maxTemp, minTempIndex, maxTempIndex, ref tempTable);
            

            {
                ColorOverrideRecord[] recs = null;
                if (_palette.IsColorAlarmsEnabled)
                {
                    int alarmColor = System.Drawing.Color.FromArgb(0, 0, 0, 0).ToArgb();

                    double colorAlarmRange_minInC = _palette.ColorAlarmSettings.TempRange.GetLowBoundaryTemp();
                    double colorAlarmRange_maxInC = _palette.ColorAlarmSettings.TempRange.GetHighBoundaryTemp();

                    // Alarm indices use the padded minimum; a negative start makes the matching
                    // record write nothing in OverrideColors.
                    int colorAlarmRange_minInC_inIndex = (int)((colorAlarmRange_minInC - minTemperature) * temperatureScalingFactor);
                    int colorAlarmRange_maxInC_inIndex = (int)((colorAlarmRange_maxInC - minTemperature) * temperatureScalingFactor);

                    // Bucket ranges per alarm type in this method: AboveThreshold paints [0, min)
                    // and [max, total-1), InsideRange paints [min, max), BelowThreshold and
                    // DewPoint paint [0, min), and OutsideRange paints [max, total-1).
                    switch (_palette.ColorAlarmSettings.AlarmRange)
                    {
                        case ColorAlarmRangeSelection.AlarmAboveThreshold:
                            recs = new ColorOverrideRecord[2];
                            recs[0].firstBucketIndex = 0;
                            recs[0].lastBucketIndex = colorAlarmRange_minInC_inIndex;

                            recs[1].firstBucketIndex = colorAlarmRange_maxInC_inIndex;
                            recs[1].lastBucketIndex = totalBuckets - 1;
                            recs[1].colorValue = alarmColor;
                            break;
                        case ColorAlarmRangeSelection.AlarmInsideRange:
                            recs = new ColorOverrideRecord[1];

                            recs[0].firstBucketIndex = colorAlarmRange_minInC_inIndex;
                            recs[0].lastBucketIndex = colorAlarmRange_maxInC_inIndex;
                            break;
                        case ColorAlarmRangeSelection.AlarmBelowThreshold:
                        case ColorAlarmRangeSelection.AlarmDewPoint:
                            recs = new ColorOverrideRecord[1];
                            recs[0].firstBucketIndex = 0;
                            recs[0].lastBucketIndex = colorAlarmRange_minInC_inIndex;
                            break;
                        case ColorAlarmRangeSelection.AlarmOutsideRange:
                            recs = new ColorOverrideRecord[1];
                            recs[0].firstBucketIndex = colorAlarmRange_maxInC_inIndex ;
                            recs[0].lastBucketIndex = totalBuckets - 1;
                            break;
                    }
                    // Applies the alarm color to the first record; AboveThreshold's second record
                    // already has it.
                    recs[0].colorValue = alarmColor;
                }
                else
                    if (_palette.IsIsothermsEnabled)
                {
                    // Isotherm color with alpha cleared, as in the linear builder.
                    int alarmColor = _palette.IsothermSettings.IsothermColor.ToArgb();
                    alarmColor = (alarmColor & 0xffffff);

                    double temp_lower = _palette.IsothermSettings.TempRange.GetLowBoundaryTemp();
                    double temp_higher = _palette.IsothermSettings.TempRange.GetHighBoundaryTemp();

                    int temp_lower_inIndex = (int)((temp_lower - minTemperature) * temperatureScalingFactor);
                    int temp_higher_inIndex = (int)((temp_higher - minTemperature) * temperatureScalingFactor);

                    recs = new ColorOverrideRecord[1];
                    recs[0].colorValue = alarmColor;

                    recs[0].firstBucketIndex = temp_lower_inIndex;
                    recs[0].lastBucketIndex = temp_higher_inIndex;
                }

                if (recs != null)
                {
                    for (int i = 0; i < recs.Length; i++)
                        OverrideColors(tempTable, recs[i]);
                }
            }

            return tempTable;
        }
        
        /// <summary>
        /// Fills the displayed range from the frame's energy histogram instead of a linear spread.
        /// It converts the display temperatures to energy-scale values and clips the histogram to
        /// them, scales partial end bins, and folds bins into at most palette-length groups. One
        /// sparse outlier group may be dropped, and the rest are handed as ratios to
        /// AssignColorsBasedOnRatios. Whenever the data is too narrow, does not overlap, falls in
        /// one bin or has too few pixels, it falls back to PopulateColorTable_Linear.
        /// </summary>
        LibInstructionSet.ErrorCodes GenerateUltraContrastColorMap_Gemini(int frameIndex, int[] paletteColors_Starting,
                                    float resultPaletteColorTable_minTemperature, float resultPaletteColorTable_maxTemperature,
                                    int resultPaletteColorTable_minTemperatureIndex, int resultPaletteColorTable_maxTemperatureIndex, ref int[] paletteColorTable_Result)
        {
            int correctionDataIndex = 0;
            int calDataType = 0;

            // One energy value per pixel; its length is used later as the frame's pixel count for
            // the outlier limit.
            int[] energyValues = PixelUtilities.Flatten(_energyDataSource.GetEnergyValues(frameIndex, false, out correctionDataIndex, out calDataType));

            bool is14BitCamera = true;

            // number of bits that index a truncated bin
            int numberOfBinsInHistogram = 8;

            // Number of table entries to fill; the narrowness checks below compare value spans and
            // pixel counts against it.
            int totalPaletteColorBuckets = resultPaletteColorTable_maxTemperatureIndex - resultPaletteColorTable_minTemperatureIndex;

            int totalCameraColorBucketsAvailable = energyValues.Length;

            // Calculate the histogram, truncating our energy values dependent on the size of the color range we have to works with (bins)
            bool ignoreFirstExistingSetOfPixels_inGeminiGenerateUltraContrastHistogram = false;

            // The conversions below call methods on this object, so the pixel value source has to
            // be this Gemini-specific type.
            ImageTemperatureSource_GeminiSpecific GemTemp = _pixelValueDataSource as ImageTemperatureSource_GeminiSpecific;

            // Compute the P values for min and max temperature of the LOE
            int iPMeasuredMin;
            int iPMeasuredMax;

            // Converts the display range to values compared directly with the histogram values
            // below, using the current emissivity, background temperature and transmission.
            iPMeasuredMin = GemTemp.ComputePMeasured(calDataType, resultPaletteColorTable_minTemperature, _ebtInfo.GetEmissivity(), _ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius), _ebtInfo.GetTransmissionCorrectionCoefficient());
            iPMeasuredMax = GemTemp.ComputePMeasured(calDataType, resultPaletteColorTable_maxTemperature, _ebtInfo.GetEmissivity(), _ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius), _ebtInfo.GetTransmissionCorrectionCoefficient());

            int histogramMinValueBinNumber, histogramMaxValueBinNumber;
            int histogramMinValue, histogramMaxValue;

            // Histogram over the frame's energies; it exposes the min and max value seen, per-bin
            // counts, and the shift that turns a value into a bin number.
            var histogramEngine = new UltraContrast_Histogram_Gemini(energyValues, 3);

            histogramMinValue = histogramEngine.MinEncounteredValue;
            histogramMaxValue = histogramEngine.MaxEncounteredValue;

            // A value's bin is value >> BinCountProducingShift, so each bin covers 1 << shift
            // consecutive values.
            histogramMinValueBinNumber = histogramMinValue >> histogramEngine.BinCountProducingShift;
            histogramMaxValueBinNumber = histogramMaxValue >> histogramEngine.BinCountProducingShift;

            // After having calculated histogramMinValue and histogramMaxValue, essentially, restrict the Ultracontrast Histogram
            // to values that correspond to the P ranges we are concerned about (without truncated P bits)
            
            
            if ((histogramMaxValue - histogramMinValue + 1) <= totalPaletteColorBuckets)
            {
                return PopulateColorTable_Linear(paletteColors_Starting, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result);
            }



            // The flag is a constant false, so the clipping and partial-bin block below always
            // runs.
            var ignoreLLMTOutsideOfValidICordRange = ignoreFirstExistingSetOfPixels_inGeminiGenerateUltraContrastHistogram;
            if (!ignoreLLMTOutsideOfValidICordRange)
            {
                // A display range entirely above or below the image's values leaves no histogram
                // data to shape the colors, so the linear spread is used.
                if ((iPMeasuredMax <= histogramMinValue) || (iPMeasuredMin >= histogramMaxValue))
                {
                    return PopulateColorTable_Linear(paletteColors_Starting, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result);
                }
                // all range values within a range we don;t want to ignore


                var newMinValue = Math.Max(histogramMinValue, iPMeasuredMin);
                // Clips the value range to the overlap of the image's values and the display
                // range; the bin limits below come from this clipped range.
                var newMaxValue = Math.Min(histogramMaxValue, iPMeasuredMax);

                if ((newMaxValue - newMinValue + 1) <= totalPaletteColorBuckets)
                {
                    return PopulateColorTable_Linear(paletteColors_Starting, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result);
                }

                histogramMinValueBinNumber = newMinValue >> histogramEngine.BinCountProducingShift;
                histogramMaxValueBinNumber = newMaxValue >> histogramEngine.BinCountProducingShift;
                

                iPMeasuredMin = newMinValue;
                iPMeasuredMax = newMaxValue;
                
                //figure out how much to scale the next bucket by.
                if ((newMaxValue >> histogramEngine.BinCountProducingShift) != (newMinValue >> histogramEngine.BinCountProducingShift))
                {
                    
                     // When the clipped minimum is not on a bin boundary, the count of the bin it
                     // falls in is scaled down by the temperature fraction (T(next) - T(newMin)) /
                     // (T(next) - T(last)). The three temperatures are computed at the values
                     // lastBinNumber, nextBinNumber and newMinValue, with emissivity 1, background
                     // 20 °C and transmission 1. The neighbour value is capped at 65535.
                     if ((newMinValue & ((1 << histogramEngine.BinCountProducingShift) - 1)) != 0)
                    {
                        var lastBinNumber = ((newMinValue >> histogramEngine.BinCountProducingShift));
                        var nextBinNumber = Math.Min(UInt16.MaxValue, lastBinNumber + (1 << histogramEngine.BinCountProducingShift));

                        if (newMinValue < nextBinNumber)
                        {
                            var nextBinTempC = GemTemp.ComputeTempC(calDataType, nextBinNumber, 1, bgTempC: 20, tr: 1);
                            var totalRange = nextBinTempC - GemTemp.ComputeTempC(calDataType, lastBinNumber, 1, bgTempC: 20, tr: 1);

                            var valueOfInterest = nextBinTempC - GemTemp.ComputeTempC(calDataType, newMinValue, 1, bgTempC: 20, tr: 1);

                            histogramEngine.Counts[lastBinNumber] = (int)(histogramEngine.Counts[lastBinNumber] * (valueOfInterest/totalRange));
                        }
                    }


                    // Same treatment at the top: the count of the bin holding newMaxValue is
                    // scaled by (T(newMax) - T(last)) / (T(next) - T(last)), using the same fixed
                    // conversion parameters.
                    var unrounded = newMaxValue & ((1 << histogramEngine.BinCountProducingShift) - 1);
                    if (unrounded != 0)
                    {
                        var LastBinNumber = (newMaxValue >> histogramEngine.BinCountProducingShift);
                        var nextBinNumber = Math.Min(UInt16.MaxValue, LastBinNumber + (1 << histogramEngine.BinCountProducingShift));
                        
                        if (newMaxValue < nextBinNumber)
                        {
                            var totalRange = GemTemp.ComputeTempC(calDataType, LastBinNumber, 1, bgTempC: 20, tr: 1);
                            var initTempC = totalRange;
                            totalRange = GemTemp.ComputeTempC(calDataType, nextBinNumber, 1, bgTempC: 20, tr: 1);
                            totalRange -= initTempC;

                            var valueOfInterest = GemTemp.ComputeTempC(calDataType, newMaxValue, 1, bgTempC: 20, tr: 1);
                            valueOfInterest -= initTempC;

                            histogramEngine.Counts[LastBinNumber] = (int)(histogramEngine.Counts[LastBinNumber] * (valueOfInterest / totalRange));
                        }
                    }
                }
                else
                {
                    // When the clipped range lies inside a single bin, a histogram cannot
                    // distinguish anything, so the linear spread is used.
                    return PopulateColorTable_Linear(paletteColors_Starting, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result);
                }
            }

            // The folded arrays have one slot per palette entry; the folded index of a bin is bin
            // >> (8 - BinCountProducingShift).
            int totalOfAllCounts = 0;
            int[] pixelBinCounts_truncated = new int[paletteColors_Starting.Length];
            int[] PStartingValueInBin_truncated = new int[paletteColors_Starting.Length];

            // This should be the scaling between the number of histogram bins and the number of bins that Legacy code expects
            int histogramTruncationShiftAmount_inBits = numberOfBinsInHistogram - histogramEngine.BinCountProducingShift;

            // For each folded group, records the first energy value of its first bin: bin <<
            // BinCountProducingShift. AssignColorsBasedOnRatios uses these as group start
            // positions.
            for (int binNumber = 0; binNumber < histogramEngine.Counts.Length; binNumber += (1 << histogramTruncationShiftAmount_inBits))
            {
                PStartingValueInBin_truncated[binNumber >> histogramTruncationShiftAmount_inBits] = binNumber << histogramEngine.BinCountProducingShift;
            }

            for (int bin = histogramMinValueBinNumber; bin <= histogramMaxValueBinNumber; bin++)
            {
                // Only bins within the clipped range are counted, so pixels outside the displayed
                // temperatures do not influence the color spread.
                totalOfAllCounts += histogramEngine.Counts[bin];
                pixelBinCounts_truncated[bin >> histogramTruncationShiftAmount_inBits] += histogramEngine.Counts[bin];
            }

            // First and last folded groups that contain counted bins; only these take part in
            // outlier removal and ratio calculation.
            var minimumTruncatedIndex = histogramMinValueBinNumber >> histogramTruncationShiftAmount_inBits;
            var maximumTruncatedIndex = histogramMaxValueBinNumber >> histogramTruncationShiftAmount_inBits;

            if ((totalOfAllCounts <= (uint)totalPaletteColorBuckets) || (minimumTruncatedIndex == maximumTruncatedIndex))
            {
                // Falls back to the linear spread when there are no more counted pixels than table
                // entries, or all of them fall in one folded group.
                return PopulateColorTable_Linear(paletteColors_Starting, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result);
            }
            
            // The flag is a constant true here, so the outlier step always runs.
            if (is14BitCamera)
            {
                const double desiredMaximumProportionOfSomethingOutOfBounds = 64.0;
                double truncatedTotalPopulation = (double)totalCameraColorBucketsAvailable;

                // Limit sqrt(N / 64) with N the frame's pixel count; e.g. 307200 pixels gives
                // sqrt(4800) ≈ 69.28, rounded to 69.
                double maximumPopulationAllowed /* S_ABS_OFFSET */ = Math.Sqrt(truncatedTotalPopulation / desiredMaximumProportionOfSomethingOutOfBounds);

                uint integerMaximumPopulationAllowed = (uint)((maximumPopulationAllowed) + 0.5);


                if ((integerMaximumPopulationAllowed > 0) && (maximumPopulationAllowed != 0))
                {
                    int numberOfBinsAboveZero = 0;
                    int onlyBinWithContent = 0;
                    int onlyBinWithContent_index = -1;

                    //Count the number of bins that are greater than zero
                    for (int x = minimumTruncatedIndex; x <= maximumTruncatedIndex; ++x)
                    {
                        // Counts groups whose population is non-zero but at or below the limit,
                        // remembering the first such group.
                        if (pixelBinCounts_truncated[x] != 0)
                        {
                            ++numberOfBinsAboveZero;
                            if (pixelBinCounts_truncated[x] <= integerMaximumPopulationAllowed)
                            {
                                if (onlyBinWithContent_index < 0)
                                {
                                    onlyBinWithContent_index = x;
                                }
                                ++onlyBinWithContent;
                            }
                        }
                    }

                    // Drops that group only when exactly one sparse group exists and the counted
                    // total is at least 63 times the limit. With total 300000 and limit 69.28, the
                    // ratio ≈ 4330 qualifies, so that group's pixels are removed from the spread.
                    if ((onlyBinWithContent == 1) && ((totalOfAllCounts / maximumPopulationAllowed) >= (desiredMaximumProportionOfSomethingOutOfBounds - 1.0)))
                    {

                        //Remove the single value below S_ABS_OFFSET and reduce the total accordingly.
                        totalOfAllCounts -= pixelBinCounts_truncated[onlyBinWithContent_index];
                        pixelBinCounts_truncated[onlyBinWithContent_index] = 0;
                    }
                }
            }

            if (totalOfAllCounts == 0)
            {
                // If removing the outlier left no pixels, ratios would divide by zero, so the
                // linear spread is used.
                return PopulateColorTable_Linear(paletteColors_Starting, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result);
            }

            // Total after outlier removal, so the ratios of the remaining groups sum to 1.
            double truncatedTotalPopulation_float = totalOfAllCounts;

            double[] pixelBinRatios = new double[paletteColors_Starting.Length]; // Stores ratio of pixels in a particular bin to total number of available pixels)

            // Groups outside the counted range keep ratio 0 and therefore get no palette colors.
            for (int x = minimumTruncatedIndex; x <= maximumTruncatedIndex; ++x)
            {
                pixelBinRatios[x] = (double)pixelBinCounts_truncated[x] / (truncatedTotalPopulation_float);
            }

            // calDataType is passed in the calRangeIndex position, so the same conversion type is
            // used for all P computations there.
            return AssignColorsBasedOnRatios(histogramEngine, paletteColors_Starting, PStartingValueInBin_truncated, pixelBinRatios, minimumTruncatedIndex, maximumTruncatedIndex, resultPaletteColorTable_minTemperature, resultPaletteColorTable_maxTemperature, resultPaletteColorTable_minTemperatureIndex, resultPaletteColorTable_maxTemperatureIndex, ref paletteColorTable_Result, calDataType);
            
        }

         /// <summary>
         /// Maps each table entry to a palette color by cumulative group share. Each group's ratio
         /// becomes a number of palette colors, e.g. 0.25 of 256 gives 64. An entry's temperature
         /// is converted to a P value, its group is found, and the color index is the colors of all
         /// earlier groups plus its proportional position inside its group. Groups with many pixels
         /// thus get more palette colors. The loop writes both ends of the index range inclusively.
         /// </summary>
         LibInstructionSet.ErrorCodes AssignColorsBasedOnRatios(UltraContrast_Histogram_Gemini histogram, int[] paletteColorTable, int[] PStartingValues, double[] ratios, 
             int firstBinIndex, int lastBinIndex,
                                                            double resultPaletteColorTable_minTemperature, double resultPaletteColorTable_maxTemperature,
                                                            int resultPaletteColorTable_minTemperatureIndex, int resultPaletteColorTable_maxTemperatureIndex, ref int[] paletteColorTable_Result, int calRangeIndex)
        {
            LibInstructionSet.ErrorCodes ret = ErrorCodes.LIB_NO_ERR;

            double emissivity = _ebtInfo.GetEmissivity();
            double backgroundTemp_inDegC = _ebtInfo.GetBackgroundTemp(TemperatureUnit.Celsius);
            double transmissivity = _ebtInfo.GetTransmissionCorrectionCoefficient();

            var gemTempSrc = _pixelValueDataSource as ImageTemperatureSource_GeminiSpecific;

            int pMeasuredPosition;

            // Temperature step per table entry, e.g. 10 degrees over 640 entries gives 0.015625.
            double tempBucketSize = (double) (resultPaletteColorTable_maxTemperature - resultPaletteColorTable_minTemperature) /
                                              (double) (resultPaletteColorTable_maxTemperatureIndex -
                                              resultPaletteColorTable_minTemperatureIndex);
            // P value of the bottom display temperature; it fixes the starting group and is used
            // as that group's lower edge.
            pMeasuredPosition = gemTempSrc.ComputePMeasured(calRangeIndex, resultPaletteColorTable_minTemperature, emissivity,
                                                                backgroundTemp_inDegC, transmissivity);
            gemTempSrc.ComputePMeasured(calRangeIndex, resultPaletteColorTable_maxTemperature, emissivity,
                                                                backgroundTemp_inDegC, transmissivity);

            double baseTempForBucket = resultPaletteColorTable_minTemperature;

            int selectedColor_PStartingIndex = 0;
            int selected_PStartingValue = 0;
            int next_PStartingValue = 0;
            
            // Finds the first group start above the starting P value and selects the group before
            // it, taking the starting P as its lower edge and the next group's start as its upper
            // edge. If no start is above it, the selection stays at group 0 with zero edges.
            for (int i = 0; i < PStartingValues.Length - 1; i++)
            {
                if (pMeasuredPosition < PStartingValues[i])
                {
                    selectedColor_PStartingIndex = i - 1;
                    selected_PStartingValue = pMeasuredPosition;
                    next_PStartingValue = PStartingValues[(i -1) + 1];
                    
                    break;
                }
            }

            int multipliedBinRatio_Sum = 1;
            // Converts ratios in place to palette color counts, rounded: 0.25 * 256 = 64.
            for (int i = 0; i < ratios.Length; i++)
            {
                ratios[i] = Math.Round(ratios[i] * (paletteColorTable.Length));
            }

            // Running start index: 1 plus the color counts of all groups before the selected one;
            // the adding starts at 1, so index 0 is reached only through the clamp.
            for (int i = 0; i < selectedColor_PStartingIndex; i++)
            {
                multipliedBinRatio_Sum += (int)ratios[i];
            }

            int paletteColorTable_MaxIndex = paletteColorTable.Length - 1;
            // Walks the temperature upward by tempBucketSize per entry, recomputing its P value
            // each time.
            for (int tableIndex = resultPaletteColorTable_minTemperatureIndex; tableIndex <= resultPaletteColorTable_maxTemperatureIndex; tableIndex++)
            {
                int predictedValueForStartOfTableIndex = gemTempSrc.ComputePMeasured(calRangeIndex, baseTempForBucket, emissivity,
                                                                                     backgroundTemp_inDegC, transmissivity);

                // When the P value leaves the current group's edges and exceeds the group's start,
                // the code moves to the next group and adds the finished group's colors to the
                // running start. At most one group is advanced per table entry.
                if (predictedValueForStartOfTableIndex < selected_PStartingValue ||
                    predictedValueForStartOfTableIndex > next_PStartingValue)
                {
                    if (predictedValueForStartOfTableIndex > PStartingValues[selectedColor_PStartingIndex])
                    {
                        multipliedBinRatio_Sum += (int) ratios[selectedColor_PStartingIndex];
                        ++selectedColor_PStartingIndex;
                        if (selectedColor_PStartingIndex > PStartingValues.Length - 1)
                        {
                            selectedColor_PStartingIndex = PStartingValues.Length - 1;
                        }
                        selected_PStartingValue = PStartingValues[selectedColor_PStartingIndex];
                        next_PStartingValue = PStartingValues[selectedColor_PStartingIndex + 1];
                    }
                }

                // Fractional position inside the group, e.g. a P value halfway between the edges
                // gives 0.5; values below the lower edge are clamped to 0.
                double indexPercentage = ((double)predictedValueForStartOfTableIndex - selected_PStartingValue) /
                                            (next_PStartingValue - selected_PStartingValue);

                if (indexPercentage < 0)
                    indexPercentage = 0;

                // Example: running start 65, group share 64 colors, position 0.5 gives index 65 +
                // 32 = 97.
                int index_inPixels = (int)(indexPercentage * ratios[selectedColor_PStartingIndex]);
                int predictedColorTableIndex = multipliedBinRatio_Sum + index_inPixels;

                // Indices past the palette end are clamped to its last entry, which GetColorTable
                // set to the high saturation or edge color.
                if (predictedColorTableIndex > paletteColorTable_MaxIndex)
                    predictedColorTableIndex = paletteColorTable_MaxIndex;
                

                paletteColorTable_Result[tableIndex] = paletteColorTable[predictedColorTableIndex];
                baseTempForBucket += tempBucketSize;
            }

            return ret;
        }

        /// <summary>
        /// Proportional palette spread over [minIndex, maxIndex), computed the same way as
        /// PopulateColorTable_Linear.
        /// </summary>
        LibInstructionSet.ErrorCodes AssignColorsBasedOnRatios_old(int[] paletteColorTable, double[] ratios,
                                                            float resultPaletteColorTable_minTemperature, float resultPaletteColorTable_maxTemperature,
                                                            int resultPaletteColorTable_minTemperatureIndex, int resultPaletteColorTable_maxTemperatureIndex, ref int[] paletteColorTable_Result)
        {
            LibInstructionSet.ErrorCodes ret = ErrorCodes.LIB_NO_ERR;

            double paletteColorTable_length = paletteColorTable.Length;
            double indexRange = resultPaletteColorTable_maxTemperatureIndex - resultPaletteColorTable_minTemperatureIndex;
            for (int i = resultPaletteColorTable_minTemperatureIndex; i < resultPaletteColorTable_maxTemperatureIndex; i++)
            {
                double indexPercentage = (i - resultPaletteColorTable_minTemperatureIndex) / indexRange;

                int paletteColorTable_index = (int)(paletteColorTable_length * indexPercentage);
                paletteColorTable_Result[i] = paletteColorTable[paletteColorTable_index];
            }

            return ret;
        }


        /// <summary>
        /// Romulus ultracontrast table: same range, padding, scaling factor and edge bands as the
        /// linear builder. The middle band is filled by GenerateUltraContrastColorMap from the
        /// frame's pixel values. Autoscale takes min/max energies directly from the energy source
        /// instead of from pixel locations.
        /// </summary>
        int[] GetPixelValueToColorTable_RomulusUltracontrast(int frameIndex, out float minTemperature, out float maxTemperature, out float temperatureScalingFactor)
        {
            float minTemp = (float)(_palette.Settings.TempRange.GetLowBoundaryTemp());
            float maxTemp = (float)((_palette.Settings.TempRange.GetHighBoundaryTemp()));

            if( _palette.Settings.AutoscaleMode )
            {
                int minEnergy, maxEnergy;
                int correctionDataIndex;

                // Also yields the correction data index, which is passed to GetPixelValue along
                // with the energies.
                _energyDataSource.GetMinMax(frameIndex, out minEnergy, out maxEnergy, out correctionDataIndex);
                minTemp = GetPixelValue(correctionDataIndex, minEnergy);
                maxTemp = GetPixelValue(correctionDataIndex, maxEnergy);

                double adj = maxTemp - minTemp;
                minTemp -= (float)(adj / 100);
                maxTemp += (float)(adj / 100);

                _palette.Settings.TempRange.SetLowBoundaryTemp(minTemp);
                _palette.Settings.TempRange.SetHighBoundaryTemp(maxTemp);
                
            }
            minTemperature = minTemp;
            minTemperature -= 1;
            maxTemperature = maxTemp;
            maxTemperature += 1;

            double deltaInC = (double)(maxTemperature - minTemperature);

            // If delta is high, lose precision, otherwise we get 
            // an array of bad puffed up memory 
            if (deltaInC > 500)
            {
                temperatureScalingFactor = 1;
            }
            else if (deltaInC > 100)
            {
                temperatureScalingFactor = 16;
            }
            else
            {
                temperatureScalingFactor = 64;
            }
            // Same bucket arithmetic: 20..30 padded to 19..31 gives 768 entries at factor 64.
            int totalBuckets = (int)(temperatureScalingFactor * deltaInC);
            int[] tempTable = new int[totalBuckets];

            int minTempIndex = (int)((minTemp - minTemperature) * temperatureScalingFactor);
            int maxTempIndex = (int)((maxTemp - minTemperature) * temperatureScalingFactor);

            int[] paletteColorTable = GetColorTable(_palette.Settings.PaletteScheme);
            {
                ColorOverrideRecord rec = new ColorOverrideRecord();
                rec.colorValue = paletteColorTable[0];
                rec.firstBucketIndex = 0;
                rec.lastBucketIndex = minTempIndex;
                OverrideColors(tempTable, rec);
            }
            {
                ColorOverrideRecord rec = new ColorOverrideRecord();
                rec.colorValue = paletteColorTable[paletteColorTable.Length - 1];
                rec.firstBucketIndex = maxTempIndex;
                rec.lastBucketIndex = totalBuckets;
                OverrideColors(tempTable, rec);
            }

            // Pixel values for every pixel of the frame, fetched with no EBT info; their count
            // sets the 0.25% trimming threshold in GenerateUltraContrastColorMap.
            float[] temps = PixelUtilities.Flatten(_pixelValueDataSource.GetPixelValues(frameIndex, false, (EmissivityBGTempTransmission)null));
            // Fills entries from minTempIndex onward, one per table position in the display range.
            GenerateUltraContrastColorMap(frameIndex, paletteColorTable, true, temps, TemperatureUnit.Celsius,
                                 temperatureScalingFactor,
                                 minTemp, maxTemp, minTempIndex, maxTempIndex, ref tempTable);



            {
                ColorOverrideRecord[] recs = null;
                if (_palette.IsColorAlarmsEnabled)
                {
                    int alarmColor = System.Drawing.Color.FromArgb(0, 0, 0, 0).ToArgb();

                    double colorAlarmRange_minInC = _palette.ColorAlarmSettings.TempRange.GetLowBoundaryTemp();
                    double colorAlarmRange_maxInC = _palette.ColorAlarmSettings.TempRange.GetHighBoundaryTemp();

                    // Alarm indices use the padded minimum; a negative start makes the
                    // corresponding record write nothing.
                    int colorAlarmRange_minInC_inIndex = (int)((colorAlarmRange_minInC - minTemperature) * temperatureScalingFactor);
                    int colorAlarmRange_maxInC_inIndex = (int)((colorAlarmRange_maxInC - minTemperature) * temperatureScalingFactor);
                    // Bucket ranges per alarm type in this method: AboveThreshold paints [0, min)
                    // and [max, total-1), InsideRange paints [min, max), BelowThreshold and
                    // DewPoint paint [0, min), and OutsideRange paints [max, total-1).
                    switch ( _palette.ColorAlarmSettings.AlarmRange)
                    {
                        case ColorAlarmRangeSelection.AlarmAboveThreshold:
                            recs = new ColorOverrideRecord[2];
                            recs[0].firstBucketIndex = 0;
                            recs[0].lastBucketIndex = colorAlarmRange_minInC_inIndex ;

                            recs[1].firstBucketIndex = colorAlarmRange_maxInC_inIndex ;
                            recs[1].lastBucketIndex = totalBuckets - 1;
                            recs[1].colorValue = alarmColor;
                            break;
                        case ColorAlarmRangeSelection.AlarmInsideRange:
                            recs = new ColorOverrideRecord[1];

                            recs[0].firstBucketIndex = colorAlarmRange_minInC_inIndex;
                            recs[0].lastBucketIndex = colorAlarmRange_maxInC_inIndex;
                            break;
                        case ColorAlarmRangeSelection.AlarmBelowThreshold:
                        case ColorAlarmRangeSelection.AlarmDewPoint:
                            recs = new ColorOverrideRecord[1];
                            recs[0].firstBucketIndex = 0;
                            recs[0].lastBucketIndex = colorAlarmRange_minInC_inIndex;
                            break;
                        case ColorAlarmRangeSelection.AlarmOutsideRange:
                            recs = new ColorOverrideRecord[1];
                            recs[0].firstBucketIndex = colorAlarmRange_maxInC_inIndex;
                            recs[0].lastBucketIndex = totalBuckets - 1;
                            break;
                    }
                    // Colors the first record for every alarm type; AboveThreshold's second record
                    // was set inside the case.
                    recs[0].colorValue = alarmColor;
                }
                else
                    if (_palette.IsIsothermsEnabled)
                {
                    // Isotherm color with its alpha byte cleared, as in the other builders.
                    int alarmColor = _palette.IsothermSettings.IsothermColor.ToArgb();
                    alarmColor = (alarmColor & 0xffffff);

                    double temp_lower = _palette.IsothermSettings.TempRange.GetLowBoundaryTemp();
                    double temp_higher = _palette.IsothermSettings.TempRange.GetHighBoundaryTemp();

                    int temp_lower_inIndex = (int)((temp_lower - minTemperature) * temperatureScalingFactor);
                    int temp_higher_inIndex = (int)((temp_higher - minTemperature) * temperatureScalingFactor);

                    recs = new ColorOverrideRecord[1];
                    recs[0].colorValue = alarmColor;

                    recs[0].firstBucketIndex = temp_lower_inIndex;
                    recs[0].lastBucketIndex = temp_higher_inIndex;
                }

                if (recs != null)
                {
                    for( int i = 0; i < recs.Length; i++ )
                        OverrideColors(tempTable, recs[i]);
                }
            }

            return tempTable;
        }
        #region Gen color map ultracontrast

        /// <summary>
        /// 16.16 fixed point: the integer goes to the upper 16 bits, so 5 becomes 327680.
        /// </summary>
        static uint UC_TO_FIXED(ushort x)
        {
            return ((uint)x) << 16;
        }
        /// <summary>
        /// Drops the fraction: 327680 + 32768 (5.5) gives 5; adding half before calling this rounds
        /// to nearest.
        /// </summary>
        static ushort UC_TO_INT(uint x)
        {
            return ((ushort)(x >> 16));
        }

        const bool DEBUG_ULTRACONTRAST = false;

        /// <summary>
        /// Internal temperature units per degree Celsius used by TEMP_CELSIUS and TEMP_INTERN.
        /// </summary>
        private double Romulus_DeviceInfo_ScaleFactor = 64;
        private bool ULTRACONTRAST_CALCULATIONS_USING_SIMD;

        /// <summary>
        /// Internal units to degrees: 1632 gives 25.5.
        /// </summary>
        private double TEMP_CELSIUS(int x)
        {
            return ((float)x / Romulus_DeviceInfo_ScaleFactor);
        }
        /// <summary>
        /// Degrees to internal units, truncated: 25.5 gives 1632. The result fits a short only for
        /// about ±512 degrees.
        /// </summary>
        private short TEMP_INTERN(double Celsius)
        {
            return ((short)(Celsius * Romulus_DeviceInfo_ScaleFactor));
        }

        /// <summary>
        /// Palette size minus two end entries, e.g. 256 gives 254.
        /// </summary>
        int GetColorsEntriesCountWithSaturationColors(int paletteTableColorCount)
        {
            return (paletteTableColorCount - 2);
        }
        /// <summary>
        /// Palette size minus four entries, e.g. 256 gives 252.
        /// </summary>
        int GetColorsEntriesCountWithoutSaturationColors(int paletteTableColorCount)
        {
            return (paletteTableColorCount - 4);
        }
        /// <summary>
        /// Fixed index 2 for any table size.
        /// </summary>
        int GetFirstNonSaturatedColorIndex(int paletteTableColorCount)
        {
            return 2;
        }
        /// <summary>
        /// Fixed index 0 for any table size.
        /// </summary>
        int GetLowSaturationColorIndex(int paletteTableColorCount)
        {
            return 0;
        }
        /// <summary>
        /// Third entry from the end, e.g. 253 for a 256-entry palette.
        /// </summary>
        int GetLastNonSaturatedColorIndex(int paletteTableColorCount)
        {
            return (paletteTableColorCount - 3);
        }

        /// <summary>
        /// Romulus histogram mapping. It bins the frame's temperatures into 1024 bins over the
        /// display range, trims 0.25% of pixels at each end, and accumulates floor(log2(count)) per
        /// bin into a running total. It then blends that log curve with a linear ramp, weighted by
        /// the scene's temperature span, to give each bin a palette index. Finally each table
        /// entry's temperature is converted to a bin and takes that bin's color. Mixing parameters
        /// come from the frame's palette data when present, otherwise from the defaults below.
        /// </summary>
        LibInstructionSet.ErrorCodes GenerateUltraContrastColorMap(int frameIndex, int[] paletteColors_Starting, 
                                        bool inputTempsRepresentIRSensorTemperatureMap, float[] temps, TemperatureUnit tempUnits,
                             float tempToColorScalingFactor, 
                            float resultPaletteColorTable_minTemperature, float resultPaletteColorTable_maxTemperature, 
                            int resultPaletteColorTable_minTemperatureIndex, int resultPaletteColorTable_maxTemperatureIndex, ref int[] paletteColorTable_Result)
        {
            // Number of table entries to fill, e.g. 704 - 64 = 640.
            int colorRange = resultPaletteColorTable_maxTemperatureIndex - resultPaletteColorTable_minTemperatureIndex;

            // Pixel count of the frame, used for the trimming threshold.
            int totalBuckets = temps.Length;
            
            var histogram = new UltraContrast_Histogram_Romulus();

            int numberOfBinsInHistogram = 1024;

            // Palette index layout for a palette of length L: lastFreeColor = L - 2 and
            // firstNonSaturatedColor = 1, e.g. 254 and 1 for 256 entries.
            int lowestFreeColor   = 0;
            int highestFreeColor  = paletteColors_Starting.Length - 1;
            int firstFreeColor    = lowestFreeColor;
            bool saturationColorsInUse = _palette.Settings.AreSaturationColorsInUse;
            int lastFreeColor = highestFreeColor - 1;
            int firstNonSaturatedColor = firstFreeColor + 1;

            double desiredTemperatureBottom_C = resultPaletteColorTable_minTemperature;
            double desiredTemperatureTop_C = resultPaletteColorTable_maxTemperature;

            // Internal temperature units per bin in 16.16 fixed point: 20..30 gives (1920 - 1280)
            // << 16 / 1023 = 41000, about 0.0098 degrees per bin.
            int resultingHistogram_to_IR_sensorEnergy_ScalingFactor = (TEMP_INTERN(desiredTemperatureTop_C) - TEMP_INTERN(desiredTemperatureBottom_C)) << 16;
            resultingHistogram_to_IR_sensorEnergy_ScalingFactor = resultingHistogram_to_IR_sensorEnergy_ScalingFactor / (numberOfBinsInHistogram - 1);

            // Go through all pixels on a first pass, to record the number of them that display at each intensity
            histogram.Process(temps, numberOfBinsInHistogram, desiredTemperatureBottom_C, desiredTemperatureTop_C);

            // Maps each histogram bin to a palette color index
            uint[] pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin = new UInt32[numberOfBinsInHistogram];
            
            // Trimmed bin range; starts as the full 0..1023 and narrows below.
            int minCalBinFromPixelCorrectionTable = 0;
            int maxCalBinFromPixelCorrectionTable = (numberOfBinsInHistogram - 1);

            Double minimumPercentageOfPixelsWeWantToConsider = 0.0025;

            // Example: 307200 pixels gives 768; fewer than 400 pixels gives 0, which skips both
            // trimming loops.
            int minimumIntensitySensorSourcePixelsCount = (int)(minimumPercentageOfPixelsWeWantToConsider * totalBuckets);

            int index;

            // Skip the coldest pixels, up to the given share of all pixels
            int accumulatedPixels = 0;
            // Walks up from bin 0 adding counts. Bins whose running total stays below the
            // threshold are set to the first non-saturated color. The loop stops one bin past the
            // bin that crossed the threshold.
            while (accumulatedPixels < minimumIntensitySensorSourcePixelsCount && minCalBinFromPixelCorrectionTable < numberOfBinsInHistogram - 1)
            {
                accumulatedPixels += histogram.buckets[minCalBinFromPixelCorrectionTable].count;
                if (accumulatedPixels < minimumIntensitySensorSourcePixelsCount)
                    pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[minCalBinFromPixelCorrectionTable] = (uint)firstNonSaturatedColor;
                minCalBinFromPixelCorrectionTable++;
            }

            // If almost every pixel was consumed, trimming is abandoned and bins 1..1022 are used.
            if (minCalBinFromPixelCorrectionTable >= numberOfBinsInHistogram - 1)
            {
                minCalBinFromPixelCorrectionTable = 1;
                maxCalBinFromPixelCorrectionTable = numberOfBinsInHistogram - 2;
            }
            else
            {
                // Steps back to the bin where the threshold was crossed, so that bin starts the
                // accumulated range.
                if (minCalBinFromPixelCorrectionTable > 0)
                    minCalBinFromPixelCorrectionTable--;

                // Skip the hottest pixels the same way
                maxCalBinFromPixelCorrectionTable = numberOfBinsInHistogram - 1;
                // Walks down from bin 1023 the same way, ending one bin below the last bin added,
                // and always keeps at least one bin above the lower limit.
                accumulatedPixels = 0;
                while (accumulatedPixels < minimumIntensitySensorSourcePixelsCount && maxCalBinFromPixelCorrectionTable > minCalBinFromPixelCorrectionTable + 1)
                {
                    accumulatedPixels += histogram.buckets[maxCalBinFromPixelCorrectionTable].count;
                    maxCalBinFromPixelCorrectionTable--;
                }
            }

            // Accumulate the logarithm of each bin's pixel count
            uint log2Count = (uint)histogram.FloorLog2OfCount(histogram.buckets[minCalBinFromPixelCorrectionTable].count);
            // Starts the running log total at least at the first non-saturated color. Example
            // counts 1, 8, 100 give floor-log2 values 0, 3, 6 and running totals 1, 4, 10.
            pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[minCalBinFromPixelCorrectionTable] = Math.Max(log2Count, (uint)firstNonSaturatedColor);
            for (index = minCalBinFromPixelCorrectionTable + 1; index <= maxCalBinFromPixelCorrectionTable; index++)
            {
                log2Count = (uint)histogram.FloorLog2OfCount(histogram.buckets[index].count);
                pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] = log2Count + pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index - 1];
            }
            // Bins above the trimmed range keep the final total, so the curve stays flat there.
            for (index = maxCalBinFromPixelCorrectionTable + 1; index < numberOfBinsInHistogram; index++)
            {
                pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] = pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index - 1];
            }

            // Colors for temperatures outside the used bin limits, e.g. 253 above and 2 below for
            // a 256-entry palette.
            int colorAboveRange = lastFreeColor - 1;
            int colorBelowRange = firstNonSaturatedColor + 1;
            float tempResolution = 64f;

            // Widens a near-zero span by 0.01 degree each way so the bin scale below has no zero
            // divisor.
            if (Math.Abs(desiredTemperatureTop_C - desiredTemperatureBottom_C) < 0.01)
            {
                desiredTemperatureTop_C += 0.01;
                desiredTemperatureBottom_C -= 0.01;
            }
            // Bins per internal temperature unit in 16.16: 20..30 gives (1023 << 16) / 640 =
            // 104755; the lookup below divides by 65535.
            int tempToBinScale = ((numberOfBinsInHistogram - 1) << 16) / (int)((desiredTemperatureTop_C - desiredTemperatureBottom_C) * tempResolution);

            // Defaults for the log/linear mix, replaced by the frame's ultracontrast palette data
            // when it exists.
            ushort logLinMixTempMaxMin = 0x0F05;
            ushort logLinMix = 65;
            short paramA = -47;
            short paramB = 933;

            IR_PALETTE_DATA_VGPB paletteData = null;
            DictionaryBufferHelpers.GetPaletteData(frameIndex, ref _sourceData, out paletteData);
            // The palette data object returned for the frame is read directly, so it has to exist
            // for every frame passed here.
            if (paletteData.ultracontrastRomulus != null)
            {
                logLinMixTempMaxMin = (ushort)paletteData.ultracontrastRomulus.ultraContrastLogLinMixTempMaxMin;
                logLinMix = (ushort)paletteData.ultracontrastRomulus.ultraContrastLogLinMix;
                paramA = (short)paletteData.ultracontrastRomulus.ultraContrastParamA;
                paramB = (short)paletteData.ultracontrastRomulus.ultraContrastParamB;
            }

            // First and last usable palette indices in 16.16, e.g. 1 and 254 for a 256-entry
            // palette.
            uint fixedFirstColor = UC_TO_FIXED((ushort)firstNonSaturatedColor);
            uint fixedLastColor = UC_TO_FIXED((ushort)lastFreeColor);
            // Linear weights out of 256; with logLinMix 65 the minimum is 256 * 65 / 100 = 166.
            uint minLinearWeight = (uint)(256 * logLinMix / 100);
            uint maxLinearWeight = 256;
            // Low byte is the span below which the mapping is fully linear, high byte the span
            // above which the minimum linear weight applies; 0x0F05 gives 5 and 15.
            uint mixTempMin = logLinMixTempMaxMin & 0xFFu;
            uint mixTempMax = (uint)((logLinMixTempMaxMin >> 8) & 0xFF);

            // Widen the used bin range depending on the temperature span of the scene
            double sceneSpanC = TEMP_CELSIUS(((maxCalBinFromPixelCorrectionTable - minCalBinFromPixelCorrectionTable) * resultingHistogram_to_IR_sensorEnergy_ScalingFactor) >> 16);
            // Scene span from trimmed bins 100..900 at 20..30: (800 * 41000) >> 16 = 500 units =
            // 7.8125 degrees. Extension = (int)(-47 * 7.8125) + 933 = -367 + 933 = 566 bins, so
            // the extension shrinks as the span grows.
            int binExtension = (int)(paramA * sceneSpanC);
            binExtension += paramB;
            if (binExtension < 0)
                binExtension = 0;

            // Extends the used bins by binExtension on each side, clamped to 0..1023; in the
            // example 100 - 566 and 900 + 566 become 0 and 1023.
            int lowLimitBin = minCalBinFromPixelCorrectionTable - binExtension;
            int highLimitBin = maxCalBinFromPixelCorrectionTable + binExtension;
            if (lowLimitBin < 0)
                lowLimitBin = 0;
            if (highLimitBin > numberOfBinsInHistogram - 1)
                highLimitBin = numberOfBinsInHistogram - 1;

            // Mix of linear and logarithmic mapping, depending on the temperature span
            uint sceneSpanWholeC = (uint)sceneSpanC;
            // Linear weight falls from 256 to the minimum as the whole-degree span goes from the
            // low to the high mix temperature; span 7 with 5..15 gives 256 - 2 * 90 / 10 = 238,
            // leaving 18 for the log part.
            uint linearWeight;
            if (sceneSpanWholeC <= mixTempMin)
            {
                linearWeight = maxLinearWeight;
            }
            else if (sceneSpanWholeC >= mixTempMax)
            {
                linearWeight = minLinearWeight;
            }
            else
            {
                if (mixTempMax - mixTempMin == 0)
                    mixTempMax++;
                linearWeight = maxLinearWeight - (sceneSpanWholeC - mixTempMin) * (maxLinearWeight - minLinearWeight) / (mixTempMax - mixTempMin);
            }

            uint logWeight = 256u - linearWeight;
            // Running log total at the top of the trimmed range; forced to at least 1 because it
            // is a divisor.
            uint logTotal = pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[maxCalBinFromPixelCorrectionTable];
            if (logTotal == 0)
                logTotal++;
            // Scales the log curve so its top maps to lastFreeColor in proportion to the log
            // weight.
            uint logScale = (uint)(logWeight * fixedLastColor / (int)logTotal);

            // Linear ramp per bin from firstNonSaturatedColor to lastFreeColor across the used
            // bins; zero when only one bin is used.
            uint linearStep;
            if (highLimitBin - lowLimitBin == 0)
                linearStep = 0;
            else
                linearStep = (uint)(linearWeight * (fixedLastColor - fixedFirstColor) / (highLimitBin - lowLimitBin));

            // Adds the linear part's starting color, weighted the same way as the ramp.
            uint linearOffset = linearWeight * fixedFirstColor;
            uint half = UC_TO_FIXED(1) >> 1;

            for (index = lowLimitBin; index <= highLimitBin; index++)
            {
                // Weighted sum of the log and linear parts divided by 256, then rounded by adding
                // half before truncating. With linear weight 256, bin lowLimitBin maps to
                // firstNonSaturatedColor and bin highLimitBin to lastFreeColor.
                uint fixedColor = (uint)(pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] * logScale + (index - lowLimitBin) * linearStep + linearOffset) / 256u;
                fixedColor += half;
                pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] = UC_TO_INT(fixedColor);
            }
            // Bins above the used range take the last free color.
            for (index = highLimitBin + 1; index < numberOfBinsInHistogram; index++)
            {
                pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] = (uint)lastFreeColor;
            }
            // Raises the low end of the used range to at least the first non-saturated color,
            // stopping at the first bin already above it.
            for (index = lowLimitBin; pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] < (uint)(firstNonSaturatedColor + 1) && index < highLimitBin; index++)
            {
                if (pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] < (uint)firstNonSaturatedColor)
                    pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[index] = (uint)firstNonSaturatedColor;
            }

            // With saturation colors on, the outermost bins are pinned to the first non-saturated
            // and last free colors.
            if (saturationColorsInUse)
            {
                pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[0] = (uint)firstNonSaturatedColor;
                pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[numberOfBinsInHistogram - 1] = (uint)lastFreeColor;
            }

            // Fill the requested temperature range from the bin to color mapping
            int bottomTempInternal = (int)(desiredTemperatureBottom_C * tempResolution);
            // The display range walked in tempStep increments, one per table entry; the example 10
            // degrees over 640 entries gives 1/64 degree per entry.
            double currentTemp = resultPaletteColorTable_minTemperature;
            double tempStep = (double)(resultPaletteColorTable_maxTemperature - resultPaletteColorTable_minTemperature) / (double)colorRange;
            for (index = 0; index < colorRange; index++)
            {
                try
                {
                    int colorIndex;
                    // Temperature to bin: 25 degrees in 20..30 gives (1600 - 1280) * 104755 /
                    // 65535 ≈ 511.5, truncated to bin 511.
                    int bin = (int)((currentTemp * tempResolution - bottomTempInternal) * tempToBinScale / 65535d);
                    // Bins outside the used limits take the fixed below/above colors, so mapping
                    // entries are only read for bins between lowLimitBin and highLimitBin.
                    if (bin < lowLimitBin)
                        colorIndex = colorBelowRange;
                    else if (bin > highLimitBin)
                        colorIndex = colorAboveRange;
                    else
                        colorIndex = (int)pixelBinMinimumsAfterTransformationByCorrectedPixelCountsPerBin[bin];

                    // A failed lookup is swallowed, leaving that entry as it was before.
                    paletteColorTable_Result[index + resultPaletteColorTable_minTemperatureIndex] = paletteColors_Starting[colorIndex];
                    currentTemp += tempStep;
                }
                catch (Exception)
                {
                }
            }

            return ErrorCodes.LIB_NO_ERR;
        }

        private void UpdateHistogramWithTransparency(ref UltraContrast_Histogram_Romulus histogram, UInt32[] pixelCorrectionTable, double em, double bgTempC)
        {
        }
        #endregion
    }
}
