/*
 * A packed image-info record whose presentation options are bit fields of one 32-bit word,
 * basicPresentationFlags. Bits 0-7 hold the inverted IR alpha, 8-13 the language, and bits 14-19
 * are single flags: PIP, cold, hot, center point, center box and radiometric annotations. Bits
 * 20-22 hold the temperature units, bit 23 centre-box min/max, bits 24-26 the date, time and
 * compass flags, and bits 27-28 the display mode. Every property reads or rewrites its slice of
 * that word through Bit. The marker and BasicPresentationFlags projections are built from those
 * properties, so their results depend on the same bits.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  [Serializable]
  public struct THERMAL_IMAGE_INFO_DATA_V1_0
  {
    public uint version;
    public uint structSize;
    public uint vlDataWidth;
    public uint vlDataHeight;
    public long encodedImageDateTime64;
    public uint basicPresentationFlags;
    public float emissivity;
    public float transmissionCorrectionCoefficient;
    public float bgTempC;
    public int coldPointPixelIndex;
    public float coldPointBgTempC;
    public float coldPointEmissivity;
    public int hotPointPixelIndex;
    public float hotPointBgTempC;
    public float hotPointEmissivity;
    public int centerPointPixelIndex;
    public uint numCenterPointPixels;
    public float centerPointBgTempC;
    public float centerPointEmissivity;
    public float centerBoxTempC;
    public float centerBoxEmissivity;
    public int zoomFactor;
    public int primaryIRLensType;
    public int addOnIRLensType;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public ushort[] primaryIRLensDescription32Chars;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public ushort[] primaryIRLensSerial32Chars;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public ushort[] addOnIRLensDescription32Chars;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public ushort[] addOnIRLensSerial32Chars;

    private const int _sensorWidth = 320;
    private const int _sensorHeight = 240;

    /// <summary>
    /// Decodes the 64-bit stamp: the low 32 bits are milliseconds since the start of the day, bits
    /// 32-39 the day, bits 40-47 the month and bits 48-63 the year.
    /// </summary>
    public THERMAL_IMAGE_DATE_TIME ImageDateTime => new THERMAL_IMAGE_DATE_TIME()
    {
      millisecondsSinceStartOfTheDay = (int) (this.encodedImageDateTime64 & (long) uint.MaxValue),
      day = (int) ((this.encodedImageDateTime64 >> 32) & 0xFF), // 8 bits
      month = (int) ((this.encodedImageDateTime64 >> 40) & 0xFF), // 8 bits
      year4Digits = (int) ((this.encodedImageDateTime64 >> 48) & 0xFFFF) // 16 bits
    };

    /// Returns the center point marker associated with this thermal image.
    public USER_DEFINED_MARKER_POINT GetCenterpoint(int irSensorColumnCount)
    {
      // The stored linear pixel index is turned into a point using the caller's column count. The
      // marker is enabled only when radiometric annotations are shown and bit 17 is set.
      var centerpoint = GProtoHelpers.CreateStockPoint();
      centerpoint.markerPixelIndex = PixelUtilities.ConvertIndexToPoint(centerPointPixelIndex, irSensorColumnCount);
      centerpoint.characteristics.markerEnabledFlag =
        this.BasicPresentationFlags.showRadiometricAnnotations && this.ShowCenterPoint;
      return centerpoint;
    }

    /// Returns the center point marker associated with this thermal image.
    public USER_DEFINED_MARKER_POINT Centerpoint => GetCenterpoint(_sensorWidth);

    /// Returns the center box marker associated with this thermal image.
    public USER_DEFINED_MARKER_RECTANGLE GetCenterbox(int irSensorColumnCount, int irSensorRowCount)
    {
      // The box spans the middle half of the sensor on each axis, and int casts truncate. For the
      // default 320x240 this gives UL (80,60) and LR (240,180).
      var centerbox = GProtoHelpers.CreateStockRectangle();
      var UL = new PointStructure
      {
        X = (int) (irSensorColumnCount * 0.25),
        Y = (int) (irSensorRowCount * 0.25)
      };
      var LR = new PointStructure
      {
        X = (int) (irSensorColumnCount * 0.75),
        Y = (int) (irSensorRowCount * 0.75)
      };

      centerbox.markerPixelIndexUL = UL;
      centerbox.markerPixelIndexLR = LR;
      centerbox.characteristics.markerEnabledFlag =
        this.BasicPresentationFlags.showRadiometricAnnotations && this.ShowCenterBox;
      return centerbox;
    }

    /// Returns the center box marker associated with this thermal image.
    public USER_DEFINED_MARKER_RECTANGLE Centerbox => GetCenterbox(_sensorWidth, _sensorHeight);

    public byte IRAlphaLevel
    {
      // The stored byte is 255 minus the alpha, so an all-zero field reads as 255. Setting 200
      // stores 55.
      get => (byte) (byte.MaxValue - Bit.Get(this.basicPresentationFlags, 0U, 8U));
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 0U, 8U, (uint) byte.MaxValue - value);
    }

    public uint LanguageCode
    {
      get => (uint) (byte)Bit.Get(this.basicPresentationFlags, 8U, 6U);
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 8U, 6U, value);
    }

    public bool PIPMode
    {
      get => Bit.Get(this.basicPresentationFlags, 14U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 14U, 1U, value ? 1U : 0U);
    }

    public bool ShowColdPoint
    {
      get => Bit.Get(this.basicPresentationFlags, 15U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 15U, 1U, value ? 1U : 0U);
    }

    public bool ShowHotPoint
    {
      get => Bit.Get(this.basicPresentationFlags, 16U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 16U, 1U, value ? 1U : 0U);
    }

    public bool ShowCenterPoint
    {
      get => Bit.Get(this.basicPresentationFlags, 17U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 17U, 1U, value ? 1U : 0U);
    }

    public bool ShowCenterBox
    {
      get => Bit.Get(this.basicPresentationFlags, 18U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 18U, 1U, value ? 1U : 0U);
    }

    public bool ShowRadiometricAnnotations
    {
      get => Bit.Get(this.basicPresentationFlags, 19U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 19U, 1U, value ? 1U : 0U);
    }

    /// <summary>
    /// The units field has 3 bits, but only 0-2 are accepted.
    /// </summary>
    public TEMP_UNIT PresentationTempUnits
    {
      get
      {
        var value = Bit.Get(this.basicPresentationFlags, 20U, 3U);
        if (value > 2U)
        {
          // A stored 3-7 is replaced with 1 and written back, so this getter changes the struct.
          // For example, a stored 5 returns (TEMP_UNIT)1 and the field then holds 1.
          value = 1U;
          this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 20U, 3U, value);
        }

        return (TEMP_UNIT) value;
      }
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 20U, 3U, (uint) value);
    }

    public bool UseCenterBoxMinMax
    {
      get => Bit.Get(this.basicPresentationFlags, 23U, 1U) != 0U;
      set => this.basicPresentationFlags =
        Bit.SetInt32(this.basicPresentationFlags, 23U, 1U, value ? 1U : 0U);
    }

    public uint DateFormat
    {
      get => (uint) (byte) Bit.Get(this.basicPresentationFlags, 24U, 1U);
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 24U, 1U, value);
    }

    public uint TimeFormat
    {
      get => (uint) (byte) Bit.Get(this.basicPresentationFlags, 25U, 1U);
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 25U, 1U, value);
    }

    public uint CompassMode
    {
      get => (uint) (byte) Bit.Get(this.basicPresentationFlags, 26U, 1U);
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 26U, 1U, value);
    }

    /// <summary>
    /// This is the only two-bit option field (bits 27-28), so it can hold 0-3.
    /// </summary>
    public uint DisplayMode
    {
      get => (uint) (byte) Bit.Get(this.basicPresentationFlags, 27U, 2U);
      set => this.basicPresentationFlags = Bit.SetInt32(this.basicPresentationFlags, 27U, 2U, value);
    }

    public THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB BasicPresentationFlags
    {
      // irAlphaLevel is 255 minus IRAlphaLevel, which gives back the raw bits 0-7. A raw 55 gives
      // IRAlphaLevel 200, and irAlphaLevel here is 55. The hot, cold and center marker flags are
      // not carried over, and showLogo is always false.
      get => new THERMAL_IMAGE_BASIC_PRESENTATION_FLAGS_VGPB()
      {
        irAlphaLevel = 255 - this.IRAlphaLevel,
        languageCode = (int) this.LanguageCode,
        pipMode = this.PIPMode ? 1 : 0,
        showRadiometricAnnotations = this.ShowRadiometricAnnotations,
        presentationTempUnits = this.PresentationTempUnits,
        showCompass = this.CompassMode != 0U,
        showLogo = false,
        digitalZoom = this.zoomFactor
      };
      set
      {
        // For inputs 0-255, Math.Abs(x - 255) is 255 - x, and the IRAlphaLevel setter inverts it
        // again. So the raw bits end up equal to irAlphaLevel: 55 becomes 200, which is stored as
        // 55, matching the getter.
        this.IRAlphaLevel = (byte) Math.Abs(value.irAlphaLevel - (int) byte.MaxValue);
        this.LanguageCode = (uint) (byte) value.languageCode;
        // A negative pipMode leaves the PIP bit unchanged.
        if (value.pipMode > 0)
          this.PIPMode = true;
        else if (value.pipMode == 0)
          this.PIPMode = false;
        this.ShowRadiometricAnnotations = value.showRadiometricAnnotations;
        this.PresentationTempUnits = value.presentationTempUnits;
        this.CompassMode = value.showCompass ? 1U : 0U;
        this.zoomFactor = (int) value.digitalZoom;
      }
    }
  }
}
