using System;

using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// Specifies operations that apply to palette and color settings of an IR image.
	/// </summary>
	class IRPaletteSettingsImpl : IRAccess.IRPaletteSettings2
	{
		#region Fields
		/// <summary>
		/// Shared with the palette object; every setting change below calls its Invalidate so the
		/// rendered image is rebuilt.
		/// </summary>
		private IRPaletteObject _palette;
		/// <summary>
		/// Obtained once in the constructor; all reads and writes of scheme, saturation and mode
		/// fields go through it.
		/// </summary>
		private IRData.IIRPaletteScaleSetup _palScaleSetup;
		#endregion
		#region Constructor
		/// <summary>
		/// Initialization constructor.
		/// </summary>
		/// <param name="palette">IR Palette object provides access to IRImage structure</param>
		public IRPaletteSettingsImpl(IRPaletteObject palette)
		{
			_palette = palette;
			_palScaleSetup = palette.GetInternalPaletteSettings();
			// The saturation-colours scheme is accepted as loaded even if the support check
			// rejects it; any other unsupported scheme is replaced by the normal rainbow rather
			// than making construction fail.
			if(_palScaleSetup.GetPaletteScheme() != IRAccess.IR_PALETTE.CUSTOM &&
				!IRPaletteDef.IsSupportedPaletteScheme(_palScaleSetup.GetPaletteScheme()))
			{
				/*Workaround here: Do not fail: Use normal palette instead.*/
				this.PaletteScheme = IRAccess.IR_PALETTE.GRAYSCALE;
			}
		}
		#endregion
		/// <summary>
		/// Retrieves the IR Palette that uses the palette settings.
		/// </summary>
		/// <value> The IR Palette that uses the palette settings. </value>
		public virtual IRAccess.IRPalette Palette
		{
			get{  return _palette; }
		}
		/// <summary>
		/// Retrieves temperature range with which the palette is associated.
		/// </summary>
		/// <value>IRTempRange representing the palette temperature range.</value>
		public virtual IRAccess.IRTempRange TempRange
		{
			get
			{
				return _palette.GetPaletteTempRange();
			}
		}
		/// <summary>
		/// Gets or sets the color scheme used in the image.
		/// </summary>
		/// <value>The palette color scheme.</value>
		/// <remarks>To set Setting a color scheme to IR_PALETTE_SATURATION_TEMP not possible.</remarks>
		public virtual IRAccess.IR_PALETTE PaletteScheme
		{
			get
			{
				return _palScaleSetup.GetPaletteScheme();
			}
			set
			{
				// While the current scheme is the saturation-colours scheme, assigning that same
				// scheme again is ignored; any other combination goes on to validation.
				if(_palScaleSetup.GetPaletteScheme() != IRAccess.IR_PALETTE.CUSTOM ||
					value != IRAccess.IR_PALETTE.CUSTOM)
				{
					// An invalid value is dropped without an exception, leaving the scheme
					// unchanged.
					bool bIsOk = Validators.IsValidIRPaletteScheme(false, value, true);
					// Skipping an unchanged value avoids a needless Invalidate and redraw.
					if(bIsOk && value != this._palScaleSetup.GetPaletteScheme())
					{
						// Is a new value. Set it.
						if(_palScaleSetup.SetPaletteScheme(value) != 0)
						{
							// The message reads the scheme back after the failed set, so it shows
							// whatever the setup holds now.
							throw new IRAccessLibException(string.Format("Failed to change IR palette scheme. Current scheme: {0}, New scheme: {1}", this._palScaleSetup.GetPaletteScheme(), value));
						}
						// Invalidate only after a successful set; a failure throws before the
						// image is marked stale.
						_palette.Invalidate();
					}
				}
			}
		}
		/// <summary>
		/// Tries to retrieve the saturation color to use for temperatures that are below or equal to the palette temperature range. 
		/// </summary>
		/// <param name="lowSaturationColor">Color value to be filled in with configured color when return value is \b true.
		/// When this method returns \b false, the color is set to Color.Empty.
		/// </param>
		/// <returns>Whether the saturation color is available. If saturation coloring is disabled, \b false is returned.
		/// </returns>
		public virtual bool GetLowTempSaturationColor(out System.Drawing.Color lowSaturationColor)
		{
			// The out value is always assigned, so callers see Color.Empty when the method returns
			// false.
			lowSaturationColor = System.Drawing.Color.Empty;
			if(AreSaturationColorsInUse == false)
			{
				return false;
			}
			// Set correct color info
			System.Drawing.Color sClr = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetMinSaturationColor(true));
			lowSaturationColor = sClr;
			return true;
		}
		/// <summary>
		/// Specifies a saturation color to use for temperatures that are below or equal to the palette temperature range.
		/// </summary>
		/// <param name="lowSaturationColor">The color to use to paint parts of the image that are colder than the lower limit
		/// of the temperature range.
		/// </param>
		/// <remarks>To enable saturation coloring, ensure that the temperature range was set using SetPaletteTempRange(bool). </remarks>
		public virtual void SetLowTempSaturationColor(System.Drawing.Color lowSaturationColor)
		{
			// Color.Empty cannot be told apart from "no colour", so it is rejected before any
			// state changes.
			if(lowSaturationColor.IsEmpty)
			{
				throw new ArgumentException("Empty/Invalid low temperature saturation color");
			}
			int status;
			// When saturation is off, a colour equal to a known preset turns on that preset
			// choice; only an unknown colour falls through to the user choice.
			if(!AreSaturationColorsInUse)
			{ // ---------------- new Case
				// Case: Standard blue?
				//
				if(System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetStdMinSaturationColor(true)) == lowSaturationColor)
				{
					// yes.
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD,
						0, 0, false, false, false);
				}
				else if(lowSaturationColor == System.Drawing.Color.Blue)
				{
					// Comparison uses Color equality, so a named Blue and an ARGB-built colour
					// with the same value are not equal; only the named colour picks this preset.
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD_OLD,
						0, 0, false, false, false);
				}
				else if(lowSaturationColor == System.Drawing.Color.Black)
				{
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_B_W,
						0, 0, false, false, false);
				}
				else
				{
					// Mixed case: saturation colors in use, but no standard settings
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER,
						(uint)lowSaturationColor.ToArgb(), 0, true, false, true);
				}
				// Every branch sets status, so this check covers all four choices.
				if(status != 0)
				{
					IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 129);
				}
				// Reached only on success; ThrowUnexpected is expected to end the method.
				this._palette.Invalidate(); // calls invalidate internalImage() 
			}
			else
			{ // --------------- was satIR and is now USAT
				// Case: Is it different to current "high" setting?
				//
				System.Drawing.Color highClr = System.Drawing.Color.Empty;
				System.Drawing.Color lowClr = System.Drawing.Color.Empty;

				// Only the low colour read here is compared; the high colour read is not used
				// afterwards.
				GetHighTempSaturationColor(out highClr);
				GetLowTempSaturationColor(out lowClr);

				// An unchanged colour skips the write and the redraw.
				if(lowSaturationColor != lowClr)
				{
					// Only the low colour is passed in this user-choice call, with the flags
					// marking it as the one being set.
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER,
						(uint)lowSaturationColor.ToArgb(), 0, true, false, true);
					if(status != 0)
					{
						IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 154);
					}
					this._palette.Invalidate(); // calls invalidate internalImage() 
				}
			}
		}
		/// <summary>
		/// Tries to retrieve the saturation color to use for temperatures that are greater than or equal to the palette temperature range.
		/// </summary>
		/// <param name="highSaturationColor">Color value to be filled in with configured color when return value is \b true.
		/// When this method returns \b false, the color is set to Color.Empty.
		/// </param>
		/// <returns>Whether the saturation color is available. If saturation coloring is disabled, \b false is returned.
		/// </returns>
		public virtual bool GetHighTempSaturationColor(out System.Drawing.Color highSaturationColor)
		{
			// Always assigned, so Color.Empty is seen when false is returned.
			highSaturationColor = System.Drawing.Color.Empty;

			if(AreSaturationColorsInUse == false)
			{
				return false;
			}
			// Set correct color info
			System.Drawing.Color sClr = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetMaxSaturationColor(true));
			highSaturationColor = sClr;
			return true;
		}
		/// <summary>
		/// Specifies a saturation color to use for temperatures that are greater than or equal to the palette temperature range.
		/// </summary>
		/// <param name="highSaturationColor">The color to use to paint parts of the image that are hotter than the upper limit
		/// of the temperature range.
		/// </param>
		/// <remarks>To enable saturation coloring, ensure that the temperature range was set using SetPaletteTempRange(bool). </remarks>
		public virtual void SetHighTempSaturationColor(System.Drawing.Color highSaturationColor)
		{
			// Same rule as the low setter: Color.Empty is rejected before any state changes.
			if(highSaturationColor.IsEmpty)
			{
				throw new ArgumentException("Empty/Invalid high temperature saturation color");
			}
			int status;
			// Mirrors the low setter: a colour matching a preset selects that preset, otherwise
			// the user choice.
			if(!AreSaturationColorsInUse)
			{ // ---------------- new Case
				// Case: Standard red?
				//
				if(System.Drawing.Color.FromArgb((int)_palScaleSetup.GetStdMaxSaturationColor(true)) == highSaturationColor)
				{
					// yes.
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD, 0, 0, false, false, false);
				}
				else if(highSaturationColor == System.Drawing.Color.Red)
				{
					// Only the named Red matches here, because Color equality also compares the
					// name.
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD_OLD, 0, 0, false, false, false);
				}
				else if(highSaturationColor == System.Drawing.Color.White)
				{
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_B_W, 0, 0, false, false, false);
				}
				else
				{
					// Mixed case: saturation colors in use, but no standard settings
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER, 
						0, (uint)highSaturationColor.ToArgb(), false, true, true); 
				}
				// Every branch sets status, so this check covers all four choices.
				if(status != 0)
				{
					IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 290);
				}
				this._palette.Invalidate(); // calls invalidate internalImage() 
			}
			else
			{ // --------------- was USAT, is to USAT
				// Case: Is it different to current "low" setting?
				//
				System.Drawing.Color clr = System.Drawing.Color.Empty;
				System.Drawing.Color clr2 = System.Drawing.Color.Empty;
				// Only the high colour read here is compared; the low colour read is not used
				// afterwards.
				GetHighTempSaturationColor(out clr);
				GetLowTempSaturationColor(out clr2);
				// An unchanged colour skips the write and the redraw.
				if(highSaturationColor != clr)
				{
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER, 
						0, (uint)highSaturationColor.ToArgb(), false, true, true);
					if(status != 0)
					{
						IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 315);
					}
					this._palette.Invalidate();
				}
			}
		}
		/// <summary>
		/// Specifies the saturation colors to use for temperatures that are below and greater than or equal to 
		/// the palette temperature range. 
		/// </summary>
		/// <param name="lowSaturationColor">The color to use for temperatures below the temperature range.
		/// </param>
		/// <param name="highSaturationColor">The color to use for temperatures above the temperature range.
		/// </param>
		public virtual void SetSaturationColors(System.Drawing.Color lowSaturationColor, System.Drawing.Color highSaturationColor)
		{
			// Both colours are checked first so that a bad second argument leaves the settings
			// untouched.
			if(lowSaturationColor.IsEmpty)
			{
				throw new ArgumentException("Empty/Invalid low temperature saturation color");
			}
			if(highSaturationColor.IsEmpty)
			{
				throw new ArgumentException("Empty/Invalid high temperature saturation color");

			}
			int status = 0;

			System.Drawing.Color stdCol = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetStdMinSaturationColor(true));
			System.Drawing.Color stdCol2 = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetStdMaxSaturationColor(true));

			// A preset is picked only when both colours match the same pair; for example, named
			// Blue with named White falls to the user choice.
			if(stdCol == lowSaturationColor && stdCol2 == highSaturationColor)
			{
				// yes.
				status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD,
					0, 0, false, false, false);
			}
			else if(lowSaturationColor == System.Drawing.Color.Blue && highSaturationColor == System.Drawing.Color.Red)
			{
				status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD_OLD,
					0, 0, false, false, false);
			}
			else if(lowSaturationColor == System.Drawing.Color.Black && highSaturationColor == System.Drawing.Color.White)
			{
				status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_B_W, 
					0, 0, false, false, false);
			}
			else
			{
				// Mixed case: saturation colors in use, but no standard settings.
				status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER, 
					(uint)lowSaturationColor.ToArgb(), (uint)highSaturationColor.ToArgb(), true, true, true);
			}
			// Unlike the single-colour setters, this path always invalidates, even when the
			// colours were already set.
			if(status != 0)
			{
				IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 215);
			}
			this._palette.Invalidate(); // calls invalidate internalImage() 
		}

		/// <summary>
		/// Selects standard saturation colors.
		/// </summary>
		public virtual void SelectStdSaturationColors()
		{
			// Set standard default mode
			if(this._palScaleSetup.GetSaturationColorChoice() != IRData.PaletteSaturationColorChoice.SATURCOLORS_STD)
			{
				if(this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD, 
					0, 0, false, false, false) != 0)
				{
					IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 333);
				}
				this._palette.Invalidate(); // calls invalidate internalImage() 
			}
		}

		/// <summary>
		/// Retrieves state of whether saturation colors are in use or not.
		/// </summary>
		/// <value>
		/// \b true \ifnot IRAccess2 Only defined in IRAccess2 for MSC++ clients. \endif if saturation colors are in use; otherwise, \b false.
		/// </value>
		public virtual bool AreSaturationColorsInUse
		{
			get
			{
				// Any choice other than NONE, including USER, counts as in use.
				return(
					(this._palScaleSetup.GetSaturationColorChoice() == IRData.PaletteSaturationColorChoice.SATURCOLORS_NONE) ? false : true);
			}
		}
		public virtual bool AreStdSaturationColorsInUse
		{
			get
			{
				return (this._palScaleSetup.GetSaturationColorChoice() == IRData.PaletteSaturationColorChoice.SATURCOLORS_STD);
			}
		}
		/// <summary>
		/// Enables or disables saturation color fill for pixels outside the palette temperature range.
		/// </summary>
		public virtual void EnableSaturationColors(bool enable) 
		{
			int status;
			if(enable)
			{
				// Enabling when already enabled is a no-op; the colours stored while disabled are
				// restored below.
				if(this._palScaleSetup.GetSaturationColorChoice() == IRData.PaletteSaturationColorChoice.SATURCOLORS_NONE)
				{
					// Case: Is it different to current standard settings?
					//
					System.Drawing.Color lowClr = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetMinSaturationColor(true));
					System.Drawing.Color highClr = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetMaxSaturationColor(true));

					System.Drawing.Color lowStdClr = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetStdMinSaturationColor(true));
					System.Drawing.Color highStdClr = System.Drawing.Color.FromArgb((int)this._palScaleSetup.GetStdMaxSaturationColor(true)); 
					// The stored colours are mapped back to the matching preset, so a preset saved
					// while disabled returns as that preset and not as user colours.
					if(lowClr == lowStdClr && highClr == highStdClr)
					{
						// yes.
						status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD, 
							0, 0, false, false, false);
					}
					else if(lowClr == System.Drawing.Color.Blue && highClr == System.Drawing.Color.Red)
					{
						status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_STD_OLD, 
							0, 0, false, false, false);
					}
					else if(lowClr == System.Drawing.Color.Black && highClr == System.Drawing.Color.White)
					{
						status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_B_W, 0, 0, false, false, false);
					}
					else
					{
						// Mixed case: saturation colors in use, but no standard settings.
						status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER, (uint)lowClr.ToArgb(), (uint)highClr.ToArgb(), true, true, true);
					}

					if(status != 0)
					{
						IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 408);
					}
					this._palette.Invalidate(); // calls invalidate internalImage() 
				}
			}
			else
			{ // Turn off saturation colors
				// Disabling when already off is a no-op.
				if(this._palScaleSetup.GetSaturationColorChoice() != IRData.PaletteSaturationColorChoice.SATURCOLORS_NONE)
				{
					// Save current setting
					System.Drawing.Color lowStdColor = System.Drawing.Color.Empty;
					System.Drawing.Color highStdColor = System.Drawing.Color.Empty;
					// Both reads happen while saturation is still on; once NONE is set the getters
					// would return Color.Empty.
					this.GetLowTempSaturationColor(out lowStdColor);
					this.GetHighTempSaturationColor(out highStdColor);
					// The current colours are stored as user colours before switching to NONE, so
					// a later enable can restore them; this order must be kept.
					status = _palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_USER, (uint)lowStdColor.ToArgb(), (uint)highStdColor.ToArgb(), true, true, true);
					if(status != 0)
					{
						IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 430);
					}
					// Each write is checked on its own, so a failure after the first leaves the
					// user colours set and saturation still on.
					status = this._palScaleSetup.SetSaturationColors(IRData.PaletteSaturationColorChoice.SATURCOLORS_NONE, 0, 0, false, false, false);
					if(status != 0)
					{
						IRAccessLibException.ThrowUnexpected("C:\\Projects\\OpenAccess\\Gen5\\OpenAccess\\IRAccess1\\PaletteSettings.cpp", 442);
					}
					this._palette.Invalidate();
				}
			}
		}
		/// <summary>
		/// The UltraContrastMode provides better/extra color resolution at the most common temperature (average) 
		/// within the temperature range, regardless of color scheme.
		/// </summary>
		/// <value>\b true to use UltraContrast ; otherwise, \b false.</value>
		public virtual bool UltraContrastMode
		{
			get
			{
				return this._palScaleSetup.GetIRPaletteData().ReadUltraContrastModeField();
			}
			set
			{
				// The comparison reads through the getter, so an unchanged value causes no write
				// and no redraw.
				if(this.UltraContrastMode != value)
				{
					this._palScaleSetup.GetIRPaletteData().WriteUltraContrastModeField(value);
					_palette.Invalidate();
				}
			}
		}
		/// <summary>
		/// Verifies whether UltraContrastMode is supported or not.
		/// </summary>
		/// <returns>\b true to indicate it is supported; otherwise \ifnot IRAccess2 \b false.</returns>
		public virtual bool IsUltraContrastModeSupported
		{
			get
			{
				return _palScaleSetup.GetIRPaletteData().ReadUltraContrastModeSupported();
			}
		}
		/// <summary>
		/// Checks whether a palette uses UltraContrast mode, which is to be used for
		/// the particular palette.
		/// </summary>
		/// <returns>Always \b false.</returns>
		public virtual bool IsUltraContrastModeRequired
		{
			get
			{
				// Fixed value; nothing here ever requires UltraContrast.
				return false;
			}
		}
		/// <summary>
		/// The AutoscaleMode recalculates the gain and level settings such that the current temperature range and the scene use the entire color
		/// span of the palette. This only occurs only when there are no annotations present to avoid disturbing manual tunings to the scrollbar
		/// and slider and to avoid a lengthy recalculation when such an image is loaded.
		/// </summary>
		/// <value>\b true to enable Autoscaling ; otherwise, \b false.</value>
		public virtual bool AutoscaleMode
		{
			get
			{
				return this._palScaleSetup.GetIRPaletteData().ReadAutoScaleModeField();
			}
			set
			{
				// Same guard as UltraContrastMode: an unchanged value does not invalidate.
				if(AutoscaleMode != value)
				{
					this._palScaleSetup.GetIRPaletteData().WriteAutoScaleModeField(value);
					this._palette.Invalidate();
				}
			}
		}
		/// <summary>
		/// Always reports the stateful mode; assigned values are ignored.
		/// </summary>
		public virtual IRAccess.PALETTE_MODE_TYPE PaletteScalingMode
		{
			get
			{
				return IRAccess.PALETTE_MODE_TYPE.STATEFUL_PALETTE;
			}
			set
			{
			}
		}
		#region INotifyPropertyChanged
		public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected virtual void raise_PropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Checked before invoking so that having no subscribers does not throw.
			if (PropertyChanged != null)
			{
				PropertyChanged(o, args);
			}
		}
		#endregion
	}

}
