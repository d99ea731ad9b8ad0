/*
 * Keeps the IR library's palette settings on the image in step with the palette object.
 * palette_PaletteChanged receives a change hint and dispatches it to update methods. Each method
 * copies one aspect (saturation colours, colour scheme, isotherm or colour-alarm thresholds,
 * temperature range) into the IRImg palette settings and then invalidates the image. After any
 * hint handled outside initialization, the histogram is invalidated and Dirty is set.
 * CalculateNewPaletteForFixedImage recomputes the palette's Celsius limits from stored energy
 * values when the object parameters change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;


namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
	public partial class OANemesisImage : IsiImage, IFusion2, IReferenceImagesContainer, IAudioAnnotationContainer,
		ICapabilities, IRSensorBulkData, CompassData, GPSData, AirTemperatureData, RelativeHumidityData,
		Interfaces.CameraTypes.CameraType_Interface
	{
		public static readonly WaveFormatEx GladiatorAudioFormat = WaveFormatPCM.CreateStdPCMFormat(AudioSamplingFrequency._8KHz, 1, 16);

		private void CalculateNewPaletteForFixedImage(double old_emissivity, double old_backgroundTemp, double old_transmission,
			double new_emissivity, double new_backgroundTemp, double new_transmission)
		{
			Selmetra.Thermography.IRAccess.TemperatureRange range = this.TempRange;

			// calculatingFixedImagePalette is true only while the palette range is being set from
			// the converted values below.
			calculatingFixedImagePalette = true;

			// The stored min and max energy values are converted for the current movie frame with
			// the new emissivity, background temperature and transmission. This keeps the palette
			// tied to the same sensor values while its temperature limits move.
			double min = this.IrImage.EBT.ConvertSensorValue2TempC(this.MovieFrameIndex, (float)paletteMin_EnergyValue,
				(float)new_emissivity, (float)new_backgroundTemp, (float)new_transmission);
			double max = this.IrImage.EBT.ConvertSensorValue2TempC(this.MovieFrameIndex, (float)paletteMax_EnergyValue,
				(float)new_emissivity, (float)new_backgroundTemp, (float)new_transmission);

			palette.Range.SetMinMaxValues(Selmetra.Thermography.IRAccess.TemperatureUnit.Celsius, min, max);

			calculatingFixedImagePalette = false;
		}

		private void palette_PaletteChanged(object sender, PaletteChangedHint e)
		{
			// While initializing, every hint is ignored, including the histogram invalidation and
			// the Dirty flag at the end.
			if (initializing) 
				return;

			switch (e)
			{
				case PaletteChangedHint.ColorAlarmChanged: UpdateSaturationColors(); break;
				case PaletteChangedHint.ColorSchemeChanged: UpdateColorScheme(); break;
				// The isotherm settings are applied before the colour scheme is re-applied.
				case PaletteChangedHint.IsothermPaletteChanged: 
					UpdateIsotherm();
					UpdateColorScheme(); 
					break;
                case PaletteChangedHint.IsothermThresholdsChanged:
					UpdateIsotherm();
					// Threshold changes jump into the range case, so the isotherm update is
					// followed by the same range check and copy.
					goto case PaletteChangedHint.PaletteRangeChanged;
                case PaletteChangedHint.PaletteRangeChanged:
					// The range is copied to the image settings only when it lies within
					// displayRange. Otherwise the palette range is constrained to displayRange,
					// and nothing is copied in this call.
					if (displayRange.Contains(palette.Range))
					{
						// For movies, a range set here turns autoscale off in the image's palette
						// settings.
						if( ImageType == IRAccess.ImageTypes.IRMovie) (this.Attributes as IRImg).Palette.Settings.AutoscaleMode = false;
						UpdatePaletteRange(); 

						if (IsFixedImage) CalculatePaletteYVAluesForFixedImage();
					}
					else
						palette.Range.Constrain(displayRange);
					break;

				case PaletteChangedHint.ColorAlarmThresholdsChanged:
					UpdateIsotherm();
					UpdateColorScheme();
					InvalidateImage();
					break;
				case PaletteChangedHint.UltraContrastChanged:
					// The ultra-contrast flag is copied to the image settings, and then the scheme
					// is re-applied.
					bool uc_enabled = palette.UltraContrastEnabled;
					(this.Attributes as IRImg).Palette.Settings.UltraContrastMode = uc_enabled;
					UpdateColorScheme();
					break;
                // MajorChange and any hint not listed re-apply all four aspects: saturation,
                // scheme, isotherm and range.
                case PaletteChangedHint.MajorChange:
                default:
					UpdateSaturationColors();
					UpdateColorScheme(); 
					UpdateIsotherm();
					UpdatePaletteRange();
					break;
			}

			InvalidateHistogram();
			Dirty = true;
		}

		private void UpdateSaturationColors()
		{
			// Custom_Disabled, and any type not listed, leave the image's saturation settings as
			// they are; only the image is invalidated. None, by contrast, turns saturation colours
			// off.
			switch (palette.SaturationColorType)
			{
				case PaletteSaturationType.Standard:
                    (IrImage as IRImg).Palette.Settings.EnableSaturationColors(true);
                    (IrImage as IRImg).Palette.Settings.SelectStdSaturationColors();
					break;
				
                case PaletteSaturationType.BlueRed:
                    (IrImage as IRImg).Palette.Settings.EnableSaturationColors(true);
                    (IrImage as IRImg).Palette.Settings.SetSaturationColors(Color.Blue, Color.Red);
					break;
				
                case PaletteSaturationType.BlackWhite:
                    (IrImage as IRImg).Palette.Settings.EnableSaturationColors(true);
                    (IrImage as IRImg).Palette.Settings.SetSaturationColors(Color.Black, Color.White);
					break;
				
                case PaletteSaturationType.Custom:
                    (IrImage as IRImg).Palette.Settings.EnableSaturationColors(true);
                    (IrImage as IRImg).Palette.Settings.SetSaturationColors(palette.SaturationColorLow, palette.SaturationColorHigh);
					break;
				case PaletteSaturationType.None:
                    (IrImage as IRImg).Palette.Settings.EnableSaturationColors(false);
					break;
				case PaletteSaturationType.Custom_Disabled:
					break;
			}

			InvalidateImage();
		}

		private void UpdateColorScheme()
        {
			(this.Attributes as IRImg).Palette.Settings.PaletteScheme = (IR_PALETTE) palette.ColorScheme.key;

			InvalidateImage();
        }

		private void UpdateIsotherm()
		{
			if (this.Attributes == null)
				return;

			bool change = false;

			// The three alarm modes are tested separately, and each one sets change. Boundaries
			// are converted to the image's temperature units and narrowed to float.
			if (palette != null && palette.ColorAlarm != null)
			{
				if (ColorAlarmMode.Isotherm == palette.ColorAlarm.AlarmMode)
				{
					TemperatureAlarm alarm = palette.ColorAlarm;

					(this.Attributes as IRImg).Palette.EnableIsotherms(true);
					// Isotherm mode forces the alarm to cover the inside of its range and turns on
					// isotherm mode in the colour-alarm settings when those settings exist.
					alarm.AlarmRange = ColorAlarmRangeSelection.AlarmInsideRange;
					if ((this.Attributes as IRImg).Palette.ColorAlarmSettings != null)
						(this.Attributes as IRImg).Palette.ColorAlarmSettings.IsothermMode = true;
					(this.Attributes as IRImg).Palette.IsothermSettings.TempRange.SetLowBoundaryTemp((float)alarm.ThresholdValues.Min.GetAs(Attributes.TempUnits));
					(this.Attributes as IRImg).Palette.IsothermSettings.TempRange.SetHighBoundaryTemp((float)alarm.ThresholdValues.Max.GetAs(Attributes.TempUnits));
					(this.Attributes as IRImg).Palette.IsothermSettings.IsothermColor = alarm.IsothermColor;

					change = true;
				}

				if (ColorAlarmMode.ColorAlarm == palette.ColorAlarm.AlarmMode)
				{
					TemperatureAlarm alarm = palette.ColorAlarm;
					(this.Attributes as IRImg).Palette.ColorAlarmSettings.TempRange.SetLowBoundaryTemp((float)alarm.ThresholdValues.Min.GetAs(Attributes.TempUnits));
					(this.Attributes as IRImg).Palette.ColorAlarmSettings.TempRange.SetHighBoundaryTemp((float)alarm.ThresholdValues.Max.GetAs(Attributes.TempUnits));

					change = true;
				}

				if (ColorAlarmMode.Disabled == palette.ColorAlarm.AlarmMode)
				{
					(this.Attributes as IRImg).Palette.EnableIsotherms(false);
					change = true;
				}
			}
			
			// The image is redrawn only if one of the three modes matched.
			if (change)
				InvalidateImage();
		}

		private void UpdateColorAlarm()
		{
			InvalidateImage();
		}

		/// <summary>
		/// Palette limits are converted to the image's temperature units before being narrowed to
		/// float.
		/// </summary>
		private void UpdatePaletteRange()
		{
			(this.Attributes as IRImg).Palette.Settings.TempRange.SetLowBoundaryTemp((float)palette.Range.Min.GetAs(Attributes.TempUnits));
			(this.Attributes as IRImg).Palette.Settings.TempRange.SetHighBoundaryTemp((float)palette.Range.Max.GetAs(Attributes.TempUnits));

			InvalidateImage();
		}
	}
}
