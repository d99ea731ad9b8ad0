/*
 * Converts a palette settings segment between its binary layouts and a protocol buffer message.
 * Load decodes the bytes as IR_PALETTE_DATA_V3, falls back to IR_PALETTE_DATA_V2, and keeps
 * whichever succeeds in _record. NextGenRepresentation routes to the V3 or V2 converter by the
 * runtime type of _record, so the converters only work after a successful Load. The converters map
 * the legacy alarm flags and isotherm switch onto one tempAlarmMode value and back. Save then
 * serializes whatever the setter left in _record.
 */
namespace Selmetra.Thermography.IRAccess.LegacyIS2 {
    using System;


    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Utilities;
    using System.IO;

    using PALETTE_SCHEMES_PBM = ProtocolBuffers.PaletteSchemes;
    using PALETTE_SATURATION_COLOR_CHOICE_PBM = ProtocolBuffers.PaletteSaturationColorChoice;
    using PALETTE_MODE_TYPE_PBM = ProtocolBuffers.PaletteModeType;
    using TEMP_ALARM_MODE_NG = ProtocolBuffers.TEMP_ALARM_MODE;
    using ISOTHERM_COLOR_CHOICE_PBM = ProtocolBuffers.IsothermColorChoice;
    using PALETTE_SCALE_MODE_PBM = ProtocolBuffers.PaletteScaleMode;

    public class PaletteDataSegment_Romulus : DataSegment {
        /// <summary>
        /// Boxed IR_PALETTE_DATA_V3 or IR_PALETTE_DATA_V2 from Load, or null before a successful
        /// Load; its runtime type selects the converter.
        /// </summary>
        private Object _record;

        public PaletteDataSegment_Romulus()
            : base(SegmentTypes.ST_PALETTEDATA) {
        }
        ~PaletteDataSegment_Romulus() {
        }

        public override bool Initialized {
            // True once Load has succeeded, since in this class only Load assigns _cachedData.
            get { return (null != _cachedData); }
        }



        protected override int Load(byte[] segmentData, ref ErrorCodes err) {
            Object record = null;
            // V3 is tried first, and V2 is tried only when RawDeserialize returns null for V3.
            record = RawDeserialize(segmentData, 0, typeof(IR_PALETTE_DATA_V3));
            if (record == null) {
                record = RawDeserialize(segmentData, 0, typeof(IR_PALETTE_DATA_V2));
                if (record == null) {
                    // Neither layout decoded: _record and _cachedData keep their previous values.
                    return -1;
                }
            }
            _record = record;
            _cachedData = segmentData;
            return segmentData.Length;
        }

        /// <summary>
        /// Requires an EndianBinaryWriter, which is set to big-endian and left that way; the return
        /// value is the stream position change.
        /// </summary>
        public override int Save(BinaryWriter writerParam, ref ErrorCodes err) {
            (writerParam as EndianBinaryWriter).BigEndian = true;
            BinaryWriter _writer = (BinaryWriter)(writerParam as EndianBinaryWriter);
            long initialPos = _writer.BaseStream.Position;
            // Serializes _record rather than _cachedData, so changes made through the setters are
            // what gets saved.
            byte[] h = RawSerialize(_record);
            _writer.Write(h);
            return (int)(_writer.BaseStream.Position - initialPos);
        }

        /// <summary>
        /// Returns null, and ignores assignments, when _record is neither layout, as is the case
        /// before Load.
        /// </summary>
        public virtual Object NextGenRepresentation {
            get {
                Object retval = null;
                if (_record is IR_PALETTE_DATA_V3) {
                    retval = NextGenRepresentation_V3;
                } else if (_record is IR_PALETTE_DATA_V2) {
                    retval = NextGenRepresentation_V2;
                }
                return retval;
            }
            set {
                if (_record is IR_PALETTE_DATA_V3) {
                    NextGenRepresentation_V3 = value;
                } else if (_record is IR_PALETTE_DATA_V2) {
                    NextGenRepresentation_V2 = value;
                }
            }
        }
        /// <summary>
        /// Builds a new message from the V3 record on each get; changes to that message reach
        /// _record only when it is assigned back through the setter.
        /// </summary>
        public virtual Object NextGenRepresentation_V3 {
            get {
                ProtocolBuffers.IR_PALETTE_DATA_VGPB p = new ProtocolBuffers.IR_PALETTE_DATA_VGPB();

                IR_PALETTE_DATA_V3 s = (IR_PALETTE_DATA_V3)_record;
                p.paletteSize = (int)s.paletteSize;
                // Enum fields are converted through their integer values, so each legacy number
                // becomes the message enum member with the same number.
                p.paletteScheme = (PALETTE_SCHEMES_PBM)((int)(s.paletteScheme));
                p.paletteScaleMode = (PALETTE_SCALE_MODE_PBM)((int)(s.paletteScaleMode));
                p.paletteSaturationColorsChoice = (PALETTE_SATURATION_COLOR_CHOICE_PBM)((int)(s.paletteSaturationColorsChoice));
                p.ultraContrastMode = (PALETTE_MODE_TYPE_PBM)((int)(uint)(s.ultraContrastMode));
                p.paletteRangeMinTempC = s.paletteRangeMinTempC;
                p.paletteRangeMaxTempC = s.paletteRangeMaxTempC;
                // Starts as DISABLED and stays so when the alarm is off, or when it is on with
                // neither bound enabled.
                TEMP_ALARM_MODE_NG alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_DISABLED;

                // The alarm thresholds are copied only when the alarm is enabled; otherwise they
                // are not set here.
                if (true == s.tempAlarmFlags.TempAlarmEnabled) {
                    p.tempAlarmRangeMinTempC = s.tempAlarmRangeMinTempC;
                    p.tempAlarmRangeMaxTempC = s.tempAlarmRangeMaxTempC;

                    // Both bounds enabled: the inside flag decides the mode, e.g. min+max+inside
                    // gives BETWEEN, and min+max alone gives OUTSIDE.
                    if ((true == s.tempAlarmFlags.TempAlarmRangeMinEnabled) && (true == s.tempAlarmFlags.TempAlarmRangeMaxEnabled)) {
                        /* Ignore TempAlarmRangeMin and TempAlarmRangeMax flags, used instead TempAlarmRangeInside flag. */
                        if (true == s.tempAlarmFlags.TempAlarmRangeInside) {
                            alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                        } else {
                            alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS;
                        }
                    } else {
                        // With one bound, min only gives BELOW_MIN and max only gives ABOVE_MAX.
                        if (true == s.tempAlarmFlags.TempAlarmRangeMinEnabled) {
                            alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD;
                        }
                        if (true == s.tempAlarmFlags.TempAlarmRangeMaxEnabled) {
                            alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD;
                        }
                    }
                }

                // Isotherm takes precedence: it overrides any alarm mode and replaces the
                // message's range with the isotherm range.
                if (0 != s.isothermEnabled) {
                    alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ISOTHERM;
                    p.tempAlarmRangeMinTempC = s.isothermRangeMinTempC;
                    p.tempAlarmRangeMaxTempC = s.isothermRangeMaxTempC;
                }

                p.tempAlarmMode = alarmMode;
                p.minManualPaletteSpanTempC = s.minManualPaletteSpanTempC;
                p.minAutoPaletteSpanTempC = s.minAutoPaletteSpanTempC;
                // Unsigned colours are cast to int, and in an unchecked context the bits are kept,
                // e.g. 0xFFFFFFFF becomes -1; the setter casts them back to uint.
                p.paletteMinSaturationColorRGB32 = (int)s.paletteMinSaturationColorRGB32;
                p.paletteMaxSaturationColorRGB32 = (int)s.paletteMaxSaturationColorRGB32;
                p.isothermColorChoice = (ISOTHERM_COLOR_CHOICE_PBM)((int)(s.isothermColorChoice));
                p.isothermColorRGB = (int)s.isothermColorRGB;

                // Ultracontrast parameters are read only from V3; the V2 converter sets this part
                // of the message to null.
                ProtocolBuffers.ULTRACONTRAST_CONFIG_ROMULUS uc = new ProtocolBuffers.ULTRACONTRAST_CONFIG_ROMULUS();
                uc.ultraContrastLogLinMixTempMaxMin = s.ultraContrastLogLinMixTempMaxMin;
                uc.ultraContrastLogLinMix = s.ultraContrastLogLinMix;
                uc.ultraContrastParamA = s.ultraContrastParamA;
                uc.ultraContrastParamB = s.ultraContrastParamB;
                uc.ultraContrastSpare1 = s.ultraContrastSpare1;
                uc.ultraContrastSpare2 = s.ultraContrastSpare2;

                p.ultracontrastRomulus = uc;
                
                return p;
            }
            set {
                // value must be an IR_PALETTE_DATA_VGPB and _record must be a V3, or the casts
                // throw InvalidCastException.
                ProtocolBuffers.IR_PALETTE_DATA_VGPB vgpb = (ProtocolBuffers.IR_PALETTE_DATA_VGPB)value;

                IR_PALETTE_DATA_V3 r = (IR_PALETTE_DATA_V3)_record;
                r.paletteSize = (uint)vgpb.paletteSize;
                r.paletteScheme = (int)vgpb.paletteScheme;
                r.paletteScaleMode = (int)vgpb.paletteScaleMode;
                r.paletteSaturationColorsChoice = (int)vgpb.paletteSaturationColorsChoice;
                r.ultraContrastMode = (uint)((int)vgpb.ultraContrastMode);

                r.paletteRangeMinTempC = vgpb.paletteRangeMinTempC;
                r.paletteRangeMaxTempC = vgpb.paletteRangeMaxTempC;

                // The message carries one range pair, and the mode decides whether it lands in the
                // alarm fields or the isotherm fields.
                float minTempC = vgpb.tempAlarmRangeMinTempC;
                float maxTempC = vgpb.tempAlarmRangeMaxTempC;

                // Alarm and isotherm are both switched off first, so each case turns on only what
                // it needs, and an unlisted mode value leaves both off.
                r.tempAlarmFlags.TempAlarmEnabled = false;
                r.isothermEnabled = 0;

                switch (vgpb.tempAlarmMode) {
                    // Only the enable flag is cleared; the bound flags, the inside flag and the
                    // stored thresholds keep their previous values.
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_DISABLED:
                        r.tempAlarmFlags.TempAlarmEnabled = false;
                        break;
                    // Each alarm case sets all four flags and stores both thresholds, including
                    // the one whose bound is disabled.
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = false;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeInside = false;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = false;
                        r.tempAlarmFlags.TempAlarmRangeInside = false;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeInside = true;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeInside = false;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    // The range goes to the isotherm fields and the inside flag is set; the alarm
                    // thresholds and bound flags keep their previous values.
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ISOTHERM:
                        r.tempAlarmFlags.TempAlarmEnabled = false;
                       
                        r.tempAlarmFlags.TempAlarmRangeInside = true;
                        r.isothermEnabled = 1;
                        r.isothermRangeMinTempC = minTempC;
                        r.isothermRangeMaxTempC = maxTempC;
                        break;
                }

                // Ultracontrast parameters in the message are not copied back, so the record keeps
                // the values it was loaded with.
                r.minManualPaletteSpanTempC = vgpb.minManualPaletteSpanTempC;
                r.minAutoPaletteSpanTempC = vgpb.minAutoPaletteSpanTempC;
                // Casting back to uint restores the bit pattern that the getter turned into an
                // int.
                r.paletteMinSaturationColorRGB32 = (uint)vgpb.paletteMinSaturationColorRGB32;
                r.paletteMaxSaturationColorRGB32 = (uint)vgpb.paletteMaxSaturationColorRGB32;
                r.isothermColorChoice = (int)vgpb.isothermColorChoice;
                r.isothermColorRGB = (uint)vgpb.isothermColorRGB;
                // Stores the edited record back into _record, which is what Save serializes.
                _record = r;
            }
        }


        /// <summary>
        /// Performs the same field mapping as the V3 converter for the fields V2 shares, but reads
        /// and writes the alarm flags differently and carries no ultracontrast parameters.
        /// </summary>
        public virtual Object NextGenRepresentation_V2 {
            get {
                ProtocolBuffers.IR_PALETTE_DATA_VGPB p = new ProtocolBuffers.IR_PALETTE_DATA_VGPB();

                IR_PALETTE_DATA_V2 s = (IR_PALETTE_DATA_V2)_record;
                p.paletteSize = (int)s.paletteSize;
                p.paletteScheme = (PALETTE_SCHEMES_PBM)((int)(s.paletteScheme));
                p.paletteScaleMode = (PALETTE_SCALE_MODE_PBM)((int)(s.paletteScaleMode));
                p.paletteSaturationColorsChoice = (PALETTE_SATURATION_COLOR_CHOICE_PBM)((int)(s.paletteSaturationColorsChoice));
                p.ultraContrastMode = (PALETTE_MODE_TYPE_PBM)((int)(uint)(s.ultraContrastMode));
                p.paletteRangeMinTempC = s.paletteRangeMinTempC;
                p.paletteRangeMaxTempC = s.paletteRangeMaxTempC;
                TEMP_ALARM_MODE_NG alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_DISABLED;

                if (true == s.tempAlarmFlags.TempAlarmEnabled) {
                    p.tempAlarmRangeMinTempC = s.tempAlarmRangeMinTempC;
                    p.tempAlarmRangeMaxTempC = s.tempAlarmRangeMaxTempC;

                    // The inside flag is tested first and on its own, so inside with only min
                    // enabled still yields BETWEEN.
                    if (true == s.tempAlarmFlags.TempAlarmRangeInside) {
                        alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                    } else if ((true == s.tempAlarmFlags.TempAlarmRangeMinEnabled) && (true == s.tempAlarmFlags.TempAlarmRangeMaxEnabled)) {
                        alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS;
                    } else {
                        if (true == s.tempAlarmFlags.TempAlarmRangeMinEnabled) {
                            alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD;
                        }
                        if (true == s.tempAlarmFlags.TempAlarmRangeMaxEnabled) {
                            alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD;
                        }
                    }
                }

                // As in V3, an enabled isotherm replaces the alarm mode and range in the message.
                if (0 != s.isothermEnabled) {
                    alarmMode = TEMP_ALARM_MODE_NG.TEMP_ALARM_ISOTHERM;
                    p.tempAlarmRangeMinTempC = s.isothermRangeMinTempC;
                    p.tempAlarmRangeMaxTempC = s.isothermRangeMaxTempC;
                }

                p.tempAlarmMode = alarmMode;
                p.minManualPaletteSpanTempC = s.minManualPaletteSpanTempC;
                p.minAutoPaletteSpanTempC = s.minAutoPaletteSpanTempC;
                p.paletteMinSaturationColorRGB32 = (int)s.paletteMinSaturationColorRGB32;
                p.paletteMaxSaturationColorRGB32 = (int)s.paletteMaxSaturationColorRGB32;
                p.isothermColorChoice = (ISOTHERM_COLOR_CHOICE_PBM)((int)(s.isothermColorChoice));
                p.isothermColorRGB = (int)s.isothermColorRGB;
                // V2 has no ultracontrast block, so the message field is set to null.
                p.ultracontrastRomulus = null;


                return p;
            }
            set {
                ProtocolBuffers.IR_PALETTE_DATA_VGPB vgpb = (ProtocolBuffers.IR_PALETTE_DATA_VGPB)value;

                // value must be an IR_PALETTE_DATA_VGPB and _record must be a V2, or the casts
                // throw InvalidCastException.
                IR_PALETTE_DATA_V2 r = (IR_PALETTE_DATA_V2)_record;
                r.paletteSize = (uint)vgpb.paletteSize;
                r.paletteScheme = (int)vgpb.paletteScheme;
                r.paletteScaleMode = (int)vgpb.paletteScaleMode;
                r.paletteSaturationColorsChoice = (int)vgpb.paletteSaturationColorsChoice;
                r.ultraContrastMode = (uint)((int)vgpb.ultraContrastMode);

                r.paletteRangeMinTempC = vgpb.paletteRangeMinTempC;
                r.paletteRangeMaxTempC = vgpb.paletteRangeMaxTempC;

                float minTempC = vgpb.tempAlarmRangeMinTempC;
                float maxTempC = vgpb.tempAlarmRangeMaxTempC;

                // Alarm and isotherm start switched off, so an unlisted mode value leaves both
                // off.
                r.tempAlarmFlags.TempAlarmEnabled = false;
                r.isothermEnabled = 0;

                // These cases set TempAlarmRangeInverted, not the inside flag the getter reads: it
                // is true for ABOVE_MAX, BELOW_MIN and OUTSIDE, and false for BETWEEN.
                switch (vgpb.tempAlarmMode) {
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_DISABLED:
                        r.tempAlarmFlags.TempAlarmEnabled = false;
                        break;
                    // Only the max bound is enabled here, and the min bound is cleared.
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = false;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeInverted = true;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    // Only the min bound is enabled here, and the max bound is cleared.
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = false;
                        r.tempAlarmFlags.TempAlarmRangeInverted = true;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeInverted = false;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                        r.tempAlarmFlags.TempAlarmEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        r.tempAlarmFlags.TempAlarmRangeInverted = true;

                        r.tempAlarmRangeMinTempC = minTempC;
                        r.tempAlarmRangeMaxTempC = maxTempC;
                        break;
                    // Isotherm leaves every alarm bound flag and the alarm thresholds as they
                    // were.
                    case TEMP_ALARM_MODE_NG.TEMP_ALARM_ISOTHERM:
                        r.tempAlarmFlags.TempAlarmEnabled = false;
                        r.isothermEnabled = 1;
                        r.isothermRangeMinTempC = minTempC;
                        r.isothermRangeMaxTempC = maxTempC;
                        break;
                }

                r.minManualPaletteSpanTempC = vgpb.minManualPaletteSpanTempC;
                r.minAutoPaletteSpanTempC = vgpb.minAutoPaletteSpanTempC;
                r.paletteMinSaturationColorRGB32 = (uint)vgpb.paletteMinSaturationColorRGB32;
                r.paletteMaxSaturationColorRGB32 = (uint)vgpb.paletteMaxSaturationColorRGB32;
                r.isothermColorChoice = (int)vgpb.isothermColorChoice;
                r.isothermColorRGB = (uint)vgpb.isothermColorRGB;
                // The edited record is stored back into _record for Save.
                _record = r;
            }
        }
    }
}
