/*
 * Keeps three temperature ranges for an infrared palette: the palette scale itself, an isotherm
 * band and a color-alarm band. Each range stores its boundaries in Celsius inside a settings
 * object taken from the palette, and caches them in _rangeMin and _rangeMax in the units the
 * caller sees. TempRangeBase converts between those units and clamps requested boundaries to the
 * palette's display limits while keeping a minimum span. It then calls the subclass's Invalidate,
 * which decides whether the palette must redraw. PaletteTempRange creates the isotherm range and,
 * when the palette has color-alarm settings, the color-alarm range, and after every palette change
 * pulls both back inside the new palette scale. IRColorAlarmSettingsImpl exposes the color-alarm
 * options over the same palette.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IRAccess1
{
	// The TempRangeBase class encapsulates the palette and/or calorimetric range settings.
	internal abstract partial class TempRangeBase : IRTempRange2
	{
		/// <summary>
		/// _palette supplies display limits, default units and invalidation; the three settings
		/// objects come from it in the constructor and hold the Celsius boundaries each subclass
		/// reads and writes.
		/// </summary>
		protected IRPaletteObject			_palette;
		protected IIRPaletteScaleSetup		_paletteSettings;
		protected IIRIsothermScaleSetup		_isothermSettings;
		protected IIRColorAlarmScaleSetup	_colorAlarmSettings;
		/// <summary>
		/// _rangeUnits, _rangeMin and _rangeMax cache the boundaries in units; every boundary
		/// adjustment, unit change and containment check refreshes them, and SetLowBoundaryTemp and
		/// SetHighBoundaryTemp return them.
		/// </summary>
		protected TemperatureUnit			_rangeUnits;
		protected double					_rangeMin;
		protected double					_rangeMax;
		/// <summary>
		/// When true the range follows the palette's default units and _rangeUnits is only a
		/// snapshot of them; ChangeTempUnitsTo clears it when an explicit Celsius, Fahrenheit or
		/// Kelvin choice differs from the active units.
		/// </summary>
		protected bool						_defaultUnits;

		// The units in force: the palette's default units while this range follows them.
		protected TemperatureUnit ActiveTempUnits => _defaultUnits ? _palette.GetDefaultTempUnits() : _rangeUnits;

		/// <summary>
		/// Subclasses report, in active units, the interval within which a boundary may be moved;
		/// constrained narrows it using the palette scale and the minimum span.
		/// </summary>
		public abstract void GetAdjustmentIntervalForHighBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit);

		public abstract void GetAdjustmentIntervalForLowBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit);

		public abstract double LowBoundaryTempC
		{
			get; protected set;
		}

		public abstract double HighBoundaryTempC
		{
			get; protected set;
		}

		public abstract float MinSpanC
		{
			get;
		}

		/// <summary>
		/// Receives the Celsius boundaries read before the change, so the subclass can compare them
		/// with the current ones and redraw only on a real change.
		/// </summary>
		protected abstract void Invalidate(double origMin, double origMax);

		/// <summary>
		/// Starts in following mode with _rangeUnits set to the palette default; _rangeMin and
		/// _rangeMax are left for the subclass constructors to fill.
		/// </summary>
		public TempRangeBase(IRPaletteObject palette)
		{
			_palette = palette;
			_paletteSettings = palette.GetInternalPaletteSettings();
			_isothermSettings = _palette.GetInternalIsothermSettings();
			_colorAlarmSettings = _palette.GetInternalColorAlarmSettings();
			_rangeUnits = _palette.GetDefaultTempUnits();
			_defaultUnits = true;
		}
		public virtual TemperatureUnit TempUnits
		{
			get
			{
				if (!_defaultUnits)
				{
					return _rangeUnits;
				}

				// While following, each read refreshes the snapshot so a change of the palette's
				// default is picked up; the cached _rangeMin and _rangeMax are not reconverted
				// here.
				if (_rangeUnits != ActiveTempUnits)
				{
					_rangeUnits = ActiveTempUnits;
				}

				return _rangeUnits;
			}
			set
			{
				ChangeTempUnitsTo(value);
			}
		}
		/// <summary>
		/// The limit comes from the palette's display range, not from this range's settings, and is
		/// converted from Celsius on each read.
		/// </summary>
		public virtual double LowBoundaryTempLimit
		{
			get
			{
				TemperatureUnit toTempUnits = ActiveTempUnits;
				double tempCDepends = _palette.DisplayMinTempC;
				TempHelpers.ConvertTemp(ref tempCDepends, TemperatureUnit.Celsius, toTempUnits);
				return tempCDepends;
			}
		}
		public virtual double HighBoundaryTempLimit
		{
			get
			{
				TemperatureUnit toTempUnits = ActiveTempUnits;
				double tempCDepends = _palette.DisplayMaxTempC;
				TempHelpers.ConvertTemp(ref tempCDepends, TemperatureUnit.Celsius, toTempUnits);
				return tempCDepends;
			}
		}
		// The boundaries in the range's units.
		public virtual double GetLowBoundaryTemp()
		{
			double temp = LowBoundaryTempC;
			TempHelpers.ConvertTemp(ref temp, TemperatureUnit.Celsius, ActiveTempUnits);
			return temp;
		}
		public virtual double GetHighBoundaryTemp()
		{
			double temp = HighBoundaryTempC;
			TempHelpers.ConvertTemp(ref temp, TemperatureUnit.Celsius, ActiveTempUnits);
			return temp;
		}
		/// <summary>
		/// Passes desiredMin to the validator in active units, snapshots the Celsius boundaries,
		/// clamps through AdjustLowerBoundary, lets Invalidate compare, and returns the new low
		/// boundary in active units; the high boundary may also have moved.
		/// </summary>
		public virtual double SetLowBoundaryTemp(double desiredMin)
		{
			Validators.IsValidTempValue(true, desiredMin, ActiveTempUnits);
			double origMin = LowBoundaryTempC;
			double origMax = HighBoundaryTempC;
			AdjustLowerBoundary(desiredMin);
			Invalidate(origMin, origMax);
			return _rangeMin;
		}
		public virtual double SetHighBoundaryTemp(double desiredMax)
		{
			Validators.IsValidTempValue(true, desiredMax, ActiveTempUnits);
			double origMin = LowBoundaryTempC;
			double origMax = HighBoundaryTempC;
			AdjustUpperBoundary(desiredMax);
			Invalidate(origMin, origMax);
			return _rangeMax;
		}
		public virtual ColorAlarmRangeSelection GetAlarmMode()
		{
			// This method is overridden in the ColorAlarmTempRange class.
			throw new NotSupportedException("Not supported for this temperature range object");
		}
		public virtual void SetAlarmMode(ColorAlarmRangeSelection alarmMode)
		{
			// This method is overridden in the ColorAlarmTempRange class.
			throw new NotSupportedException("Not supported for this temperature range object");
		}
		public virtual int GetTempLocationWithinRange(double temp, TemperatureUnit tempUnits)
		{
			throw new NotSupportedException("Method 'GetTempLocationWithinRange' is obsoleted");
		}
		/// <summary>
		/// The span is a temperature difference, so Fahrenheit scales it by 1.8 without the 32
		/// offset and Kelvin equals Celsius; for example 0.1 °C gives 0.18 °F.
		/// </summary>
		public virtual float MinSpan
		{
			get
			{
				if (ActiveTempUnits == TemperatureUnit.Fahrenheit)
				{
					return (float) (MinSpanC * 1.8f);
				}

				return (float) MinSpanC;
			}
		}

		/// <summary>
		/// The base and palette ranges report no adjustment; the isotherm and color-alarm ranges
		/// override this to clamp themselves to the palette scale.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool EnsureContainmentWithinPaletteRange()
		{
			return false;
		}

		/// <summary>
		/// An explicit Celsius, Fahrenheit or Kelvin leaves following mode unless it already is the
		/// active unit; any other value returns to following the palette default. When units do
		/// change, the Celsius boundaries are reconverted so _rangeMin, _rangeMax and _rangeUnits
		/// agree.
		/// </summary>
		protected virtual void ChangeTempUnitsTo(TemperatureUnit newTempUnits)
		{
			TemperatureUnit newTempUnitsId = newTempUnits;

			switch (newTempUnits)
			{
			case TemperatureUnit.Celsius:		// fallthrough
			case TemperatureUnit.Fahrenheit:
			case TemperatureUnit.Kelvin:

				// Already in these units: nothing changes, and following mode stays on if it was
				// on.
				if (ActiveTempUnits == newTempUnits)
				{
					// GC.KeepAlive keeps this object reachable up to this point of the method.
					GC.KeepAlive(this);
					return;
				}

				_defaultUnits = false;
				break;
			default:
				// Following mode is switched on before the comparison, so the early return still
				// leaves the range following the palette default, with the cache not reconverted.
				_defaultUnits = true;
				if (_rangeUnits == _palette.GetDefaultTempUnits())
				{
					GC.KeepAlive(this);
					return;
				}
				newTempUnitsId = _palette.GetDefaultTempUnits();
				break;
			}

			// The new cache is derived from the Celsius boundaries held in the settings, not from
			// the old cached values.
			double newRangeMin = LowBoundaryTempC;
			double newRangeMax = HighBoundaryTempC;
			TempHelpers.ConvertTemp(ref newRangeMin, TemperatureUnit.Celsius, newTempUnitsId);
			TempHelpers.ConvertTemp(ref newRangeMax, TemperatureUnit.Celsius, newTempUnitsId);

			_rangeMin = newRangeMin;
			_rangeMax = newRangeMax;
			_rangeUnits = newTempUnitsId;

			GC.KeepAlive(this);
		}
		/// <summary>
		/// Clamps a requested low boundary, given in active units, to the palette display range and
		/// keeps at least MinSpanC between the boundaries, moving the high boundary when needed.
		/// Example with display -20 to 120 °C, MinSpanC 2 and high at 30: a request of 29.5 sets
		/// high to 31.5 and low to 29.5; 119 sets high to 120 and low to 118; -30 sets low to -20
		/// only.
		/// </summary>
		protected void AdjustLowerBoundary(double desiredMin)
		{
			TemperatureUnit desiredMinTempUnits = ActiveTempUnits;
			double desiredMinC = desiredMin;
			TempHelpers.ConvertTemp(ref desiredMinC, desiredMinTempUnits, TemperatureUnit.Celsius);

			if (desiredMinC < _palette.DisplayMinTempC)
			{
				LowBoundaryTempC = _palette.DisplayMinTempC;
			}
			else if (desiredMinC > _palette.DisplayMaxTempC - MinSpanC)
			{
				// Too close to the display maximum: both boundaries are pinned to the top of the
				// display range, MinSpanC apart.
				HighBoundaryTempC = _palette.DisplayMaxTempC;
				LowBoundaryTempC = _palette.DisplayMaxTempC - MinSpanC;
			}
			else
			{
				// Pushes the high boundary up so the span does not drop below MinSpanC.
				if (desiredMinC > (HighBoundaryTempC - MinSpanC))
				{
					HighBoundaryTempC = MinSpanC + desiredMinC;
				}
				LowBoundaryTempC = desiredMinC;
			}
			// Both cached values are refreshed because either boundary may have changed.
			TemperatureUnit uToTempUnits;
			double ulowerRangeOut;
			uToTempUnits = ActiveTempUnits;
			ulowerRangeOut = LowBoundaryTempC;
			TempHelpers.ConvertTemp(ref ulowerRangeOut, TemperatureUnit.Celsius, uToTempUnits);
			_rangeMin = ulowerRangeOut;
			TemperatureUnit lToTempUnits;
			double lupperRangeOut;
			lToTempUnits = ActiveTempUnits;
			lupperRangeOut = HighBoundaryTempC;
			TempHelpers.ConvertTemp(ref lupperRangeOut, TemperatureUnit.Celsius, lToTempUnits);
			_rangeMax = lupperRangeOut;
		}
		/// <summary>
		/// Mirror of AdjustLowerBoundary: below display min + MinSpanC both boundaries are pinned
		/// to the bottom of the display range; above the display maximum only the high boundary is
		/// clamped; otherwise the low boundary is pulled down when the gap would fall under
		/// MinSpanC. Example with display -20 to 120 °C, span 2 and low at 30: a request of 30.5
		/// sets low to 28.5 and high to 30.5.
		/// </summary>
		protected void AdjustUpperBoundary(double desiredMax)
		{
			double paletteMinTempC = _palette.DisplayMinTempC;
			double paletteMaxTempC = _palette.DisplayMaxTempC;
			double paletteMinSpanC = MinSpanC;
			TemperatureUnit desiredMaxTempUnits = ActiveTempUnits;
			double desiredMaxC = desiredMax;
			TempHelpers.ConvertTemp(ref desiredMaxC, desiredMaxTempUnits, TemperatureUnit.Celsius);

			if (desiredMaxC < paletteMinTempC + paletteMinSpanC)
			{
				LowBoundaryTempC = paletteMinTempC;
				HighBoundaryTempC = paletteMinTempC + paletteMinSpanC;
			}
			else if (desiredMaxC > paletteMaxTempC)
			{
				HighBoundaryTempC = paletteMaxTempC;
			}
			else
			{
				double tempC = MinSpanC;
				if (desiredMaxC < LowBoundaryTempC + tempC)
				{
					LowBoundaryTempC = desiredMaxC - MinSpanC;
				}
				HighBoundaryTempC = desiredMaxC;
			}
			TemperatureUnit uToTempUnits;
			double ulowerRangeOut;
			uToTempUnits = ActiveTempUnits;
			ulowerRangeOut = LowBoundaryTempC;
			TempHelpers.ConvertTemp(ref ulowerRangeOut, TemperatureUnit.Celsius, uToTempUnits);
			_rangeMin = ulowerRangeOut;
			TemperatureUnit lToTempUnits;
			double lupperRangeOut;
			lToTempUnits = ActiveTempUnits;
			lupperRangeOut = HighBoundaryTempC;
			TempHelpers.ConvertTemp(ref lupperRangeOut, TemperatureUnit.Celsius, lToTempUnits);
			_rangeMax = lupperRangeOut;
		}
	};

	/// <summary>
	/// Palette scale range: its boundaries are the palette's scale min and max, and it owns the
	/// isotherm and color-alarm ranges that must stay inside them.
	/// </summary>
	internal sealed class PaletteTempRange : TempRangeBase
	{
		private IsothermTempRange		_isothermRange = null;
		private ColorAlarmTempRange		_colorAlarmRange = null;

		public PaletteTempRange(IRPaletteObject palette) :
			base(palette)
		{
			_isothermRange = null;
			_colorAlarmRange = null;

			float temp;
			// The scale values are float Celsius and are converted into the palette default units
			// captured by the base constructor.
			TemperatureUnit units = _rangeUnits;
			temp = _paletteSettings.GetScaleMin();
			TempHelpers.ConvertTemp(ref temp, TemperatureUnit.Celsius, units);
			_rangeMin = temp;

			units = _rangeUnits;
			temp = _paletteSettings.GetScaleMax();
			TempHelpers.ConvertTemp(ref temp, TemperatureUnit.Celsius, units);
			_rangeMax = temp;
			// Created after _rangeMin and _rangeMax are set; the isotherm constructor receives
			// this object and reads its MinSpanC.
			_isothermRange = new IsothermTempRange(_palette, this);
			_defaultUnits = true;
			// Without color-alarm settings no color-alarm range is built, and
			// GetColorAlarmTempRange then returns null.
			if (_colorAlarmSettings != null)
			{
				_colorAlarmRange = new ColorAlarmTempRange(_palette, this);
			}
		}
		/// <summary>
		/// Unconstrained, the high boundary may go anywhere in the display range. Constrained, its
		/// lower limit is scale min + MinSpanC, or display max − MinSpanC when the display max is
		/// not more than MinSpanC above the scale min; the upper limit stays the display max.
		/// Example: scale min 20, display max 120, span 2 gives 22 to 120.
		/// </summary>
		public sealed override void GetAdjustmentIntervalForHighBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit)
		{
			double cLowRange, cHighRange;
			double lowRange, highRange;
			TemperatureUnit toTempUnits;

			cHighRange = _palette.DisplayMaxTempC;
			cLowRange = _palette.DisplayMinTempC;

			if (constrained)
			{
				double paletteMaxMinRange, minThreshold;
				paletteMaxMinRange = _palette.DisplayMaxTempC - _paletteSettings.GetScaleMin();
				if (paletteMaxMinRange > MinSpanC)
				{
					minThreshold = _paletteSettings.GetScaleMin();
					cLowRange = MinSpanC + minThreshold;
				}
				else
				{
					cLowRange = _palette.DisplayMaxTempC - MinSpanC;
				}
			}

			toTempUnits = ActiveTempUnits;
			lowRange = cLowRange;
			TempHelpers.ConvertTemp(ref lowRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryLowerLimit = lowRange;

			toTempUnits = ActiveTempUnits;
			highRange = cHighRange;
			TempHelpers.ConvertTemp(ref highRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryUpperLimit = highRange;
		}
		/// <summary>
		/// Mirror for the low boundary: constrained, the upper limit is scale max − MinSpanC, or
		/// display min + MinSpanC when the scale max is not more than MinSpanC above the display
		/// min; the lower limit stays the display min. Example: display min -20, scale max 40, span
		/// 2 gives -20 to 38.
		/// </summary>
		public sealed override void GetAdjustmentIntervalForLowBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit)
		{
			double cHighRange		= _palette.DisplayMaxTempC;
			double cLowRange		= _palette.DisplayMinTempC;

			if (constrained)
			{
				double paletteMaxMinRange	= _paletteSettings.GetScaleMax() - _palette.DisplayMinTempC;
				if (paletteMaxMinRange > MinSpanC)
				{
					// Prevent it from going beyond MinSpan
					double maxThreshold	= _paletteSettings.GetScaleMax();
					cHighRange = maxThreshold - MinSpanC;
				}
				else
				{
					cHighRange	= _palette.DisplayMinTempC + MinSpanC;
				}
			}

			TemperatureUnit toTempUnits = ActiveTempUnits;
			double lowRange = cLowRange;
			TempHelpers.ConvertTemp(ref lowRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryLowerLimit = lowRange;

			toTempUnits = ActiveTempUnits;
			double highRange = cHighRange;
			TempHelpers.ConvertTemp(ref highRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryUpperLimit = highRange;
		}
		public IsothermTempRange GetIsothermTempRange()
		{
			return _isothermRange;
		}
		public ColorAlarmTempRange GetColorAlarmTempRange()
		{
			return _colorAlarmRange;
		}
		public override double LowBoundaryTempC
		{
			get
			{
				return _paletteSettings.GetScaleMin();
			}
			protected set
			{
				// The value is narrowed to float when stored, so reading it back may differ
				// slightly from what was written.
				_paletteSettings.SetScaleMin((float) value);
			}
		}
		public override double HighBoundaryTempC
		{
			get
			{
				return _paletteSettings.GetScaleMax();
			}
			protected set
			{
				_paletteSettings.SetScaleMax((float) value);
			}
		}
		public override float MinSpanC
		{
			get
			{
				// The minimum span comes from the palette data for manual scale mode, not from a
				// constant as in the other two ranges.
				return _paletteSettings.GetIRPaletteData().ReadMinPaletteSpanCForManualScaleMode();
			}
		}
		/// <summary>
		/// Redraws if the palette scale moved, then pulls the isotherm and color-alarm ranges into
		/// the new scale and redraws again for each one that moved while its feature is enabled, so
		/// one pass can call Invalidate several times.
		/// </summary>
		protected sealed override void Invalidate(double origMin, double origMax)
		{
			if (origMin != LowBoundaryTempC ||
				origMax != HighBoundaryTempC)
			{
				_palette.Invalidate();
			}
			// The constructor always sets _isothermRange, while the color-alarm range may be
			// absent and is checked.
			if (_isothermRange.EnsureContainmentWithinPaletteRange() &&
				_palette.IsIsothermsEnabled)
			{
				_palette.Invalidate();
			}
			if (_colorAlarmRange != null)
			{
				if (_colorAlarmRange.EnsureContainmentWithinPaletteRange() &&
					_palette.IsColorAlarmsEnabled)
				{
					_palette.Invalidate();
				}
			}
		}
	};

	/// <summary>
	/// Isotherm band: its boundaries live in the isotherm settings and are kept inside the palette
	/// scale.
	/// </summary>
	internal sealed class IsothermTempRange : TempRangeBase
	{
		private PaletteTempRange		_paletteTempRange;

		public IsothermTempRange(IRPaletteObject palette, PaletteTempRange paletteTempRange) :
			base(palette)
		{
			_paletteTempRange = paletteTempRange;
			// MinSpanC here is fixed at 0.1, so the check can only fail when the palette's own
			// minimum span is below 0.1 °C.
			float thisMinSpanC = MinSpanC;
			float paletteMinSpanC = _paletteTempRange.MinSpanC;

			if (float.IsNaN(thisMinSpanC) == true ||
				float.IsInfinity(thisMinSpanC) == true ||
				thisMinSpanC < 0.1f ||
				thisMinSpanC > paletteMinSpanC)
			{
				// This should never happen...
				throw new IRAccessLibException();
			}

			// An isotherm band lying outside the palette scale is clamped now, with a redraw only
			// if isotherms are shown.
			if (EnsureContainmentWithinPaletteRange() && _palette.IsIsothermsEnabled)
			{
				_palette.Invalidate();
			}
			// With following mode already on, ActiveTempUnits equals the palette default, so for
			// Celsius, Fahrenheit or Kelvin this returns without change; the next line leaves the
			// range in following mode either way.
			ChangeTempUnitsTo(_palette.GetDefaultTempUnits());
			_defaultUnits = true;
		}
		/// <summary>
		/// Unconstrained, the display range; constrained, the palette scale, with the lower limit
		/// raised by MinSpanC when the scale is wider than that. Example: scale 20 to 40 gives 20.1
		/// to 40.
		/// </summary>
		public sealed override void GetAdjustmentIntervalForHighBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit)
		{
			double cLowRange, cHighRange;
			double lowRange, highRange;
			TemperatureUnit toTempUnits;

			if (!constrained)
			{
				cLowRange = _palette.DisplayMinTempC;
				cHighRange = _palette.DisplayMaxTempC;
			}
			else
			{
				cHighRange = _paletteSettings.GetScaleMax();
				double paletteMaxMinRange, minThreshold;
				paletteMaxMinRange = _paletteSettings.GetScaleMax() - _paletteSettings.GetScaleMin();
				if (paletteMaxMinRange > MinSpanC)
				{
					minThreshold = _paletteSettings.GetScaleMin();
					cLowRange = MinSpanC + minThreshold;
				}
				else
				{
					cLowRange = _paletteSettings.GetScaleMin();
				}
			}

			toTempUnits = ActiveTempUnits;
			lowRange = cLowRange;
			TempHelpers.ConvertTemp(ref lowRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryLowerLimit = lowRange;

			toTempUnits = ActiveTempUnits;
			highRange = cHighRange;
			TempHelpers.ConvertTemp(ref highRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryUpperLimit = highRange;
		}
		/// <summary>
		/// Constrained, from scale min to scale max − MinSpanC, or to the full scale max when the
		/// scale is not wider than MinSpanC. Example: scale 20 to 40 gives 20 to 39.9.
		/// </summary>
		public sealed override void GetAdjustmentIntervalForLowBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit)
		{
			double cLowRange, cHighRange;
			double lowRange, highRange;
			TemperatureUnit toTempUnits;

			if (!constrained)
			{
				cLowRange = _palette.DisplayMinTempC;
				cHighRange = _palette.DisplayMaxTempC;
			}
			else
			{
				cLowRange = _paletteSettings.GetScaleMin();
				double paletteMaxMinRange, maxThreshold;
				paletteMaxMinRange = _paletteSettings.GetScaleMax() - _paletteSettings.GetScaleMin();
				if (paletteMaxMinRange > MinSpanC)
				{
					maxThreshold = _paletteSettings.GetScaleMax();
					cHighRange = maxThreshold - MinSpanC;
				}
				else
				{
					cHighRange = _paletteSettings.GetScaleMax();
				}
			}

			toTempUnits = ActiveTempUnits;
			lowRange = cLowRange;
			TempHelpers.ConvertTemp(ref lowRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryLowerLimit = lowRange;

			toTempUnits = ActiveTempUnits;
			highRange = cHighRange;
			TempHelpers.ConvertTemp(ref highRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryUpperLimit = highRange;
		}
		/// <summary>
		/// Returns true when the isotherm band had to be moved. A low boundary outside the palette
		/// scale is reset to the scale min and a high one to the scale max, even when it lay beyond
		/// the opposite end: palette 20 to 40 and isotherm 45 to 50 become 20 to 40. Without
		/// isotherm settings nothing changes and the cache is left as it was.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public sealed override bool EnsureContainmentWithinPaletteRange()
		{
			bool result = false;
			IIRIsothermScaleSetup isothermSetup = _isothermSettings;

			if (null != isothermSetup)
			{
				// convert to isotherm range to conform to palette range
				if ((isothermSetup.GetScaleMin() > _paletteSettings.GetScaleMax()) || (isothermSetup.GetScaleMin() < _paletteSettings.GetScaleMin()))
				{
					result = true;
					_isothermSettings.SetScaleMin(_paletteSettings.GetScaleMin());
				}
				if ((isothermSetup.GetScaleMax() < _paletteSettings.GetScaleMin()) || (isothermSetup.GetScaleMax() > _paletteSettings.GetScaleMax()))
				{
					result = true;
					_isothermSettings.SetScaleMax(_paletteSettings.GetScaleMax());
				}

				TemperatureUnit toTempUnits;
				float lowerRangeOut;
				toTempUnits = ActiveTempUnits;
				lowerRangeOut = _isothermSettings.GetScaleMin();
				TempHelpers.ConvertTemp(ref lowerRangeOut, TemperatureUnit.Celsius, toTempUnits);
				_rangeMin = lowerRangeOut;

				TemperatureUnit toTempUnits2;
				float upperRangeOut;
				toTempUnits2 = ActiveTempUnits;
				upperRangeOut = _isothermSettings.GetScaleMax();
				TempHelpers.ConvertTemp(ref upperRangeOut, TemperatureUnit.Celsius, toTempUnits2);
				_rangeMax = upperRangeOut;
			}
			return result;
		}
		public override double LowBoundaryTempC
		{
			get
			{
				return _isothermSettings.GetScaleMin();
			}
			protected set
			{
				_isothermSettings.SetScaleMin((float) value);
			}
		}
		public override double HighBoundaryTempC
		{
			get
			{
				return _isothermSettings.GetScaleMax();
			}
			protected set
			{
				_isothermSettings.SetScaleMax((float) value);
			}
		}
		public override float MinSpanC
		{
			get
			{
				return 0.1f;
			}
		}
		/// <summary>
		/// Redraws only when a boundary really moved and isotherms are shown.
		/// </summary>
		protected sealed override void Invalidate(double origMin, double origMax)
		{
			if (origMin != LowBoundaryTempC ||
				origMax != HighBoundaryTempC)
			{
				if (_palette.IsIsothermsEnabled)
				{
					_palette.Invalidate();
				}
			}
		}
	};

	/// <summary>
	/// Color-alarm band, built only when the palette has color-alarm settings and kept inside the
	/// palette scale like the isotherm band.
	/// </summary>
	internal sealed class ColorAlarmTempRange : TempRangeBase
	{
		private PaletteTempRange		_paletteTempRange;

		public ColorAlarmTempRange(IRPaletteObject palette, PaletteTempRange paltteRange) :
			base(palette)
		{
			_paletteTempRange = paltteRange;
			float thisMinSpanC = MinSpanC;
			float paletteMinSpanC = _paletteTempRange.MinSpanC;

			// Same span check as the isotherm range: with MinSpanC fixed at 0.1 it fails only when
			// the palette's minimum span is below 0.1 °C.
			if (float.IsNaN(thisMinSpanC) == true ||
				float.IsInfinity(thisMinSpanC) == true ||
				thisMinSpanC < 0.1f ||
				thisMinSpanC > paletteMinSpanC)
			{
				// This should never happen...
				throw new IRAccessLibException();
			}

			if (EnsureContainmentWithinPaletteRange() && _palette.IsColorAlarmsEnabled)
			{
				_palette.Invalidate();
			}
			// As in the isotherm constructor, this returns early for a Celsius, Fahrenheit or
			// Kelvin default, and the range ends in following mode.
			ChangeTempUnitsTo(_palette.GetDefaultTempUnits());
			_defaultUnits = true;
		}
		/// <summary>
		/// Decoded from the settings flags: disabled alarms report AlarmAboveThreshold; the
		/// inside-range flag wins over the two enable flags; both enabled without it means outside,
		/// one alone means above or below; with neither enabled the result stays
		/// AlarmAboveThreshold.
		/// </summary>
		public sealed override ColorAlarmRangeSelection GetAlarmMode()
		{
			ColorAlarmRangeSelection result = ColorAlarmRangeSelection.AlarmAboveThreshold;

			if (_palette.IsColorAlarmsEnabled)
			{
				if (_colorAlarmSettings.GetInsideRange())
				{
					result = ColorAlarmRangeSelection.AlarmInsideRange;
				}
				else
				{
					bool scaleMaxEnabled, scaleMinEnabled;
					scaleMaxEnabled = _colorAlarmSettings.IsScaleMaxEnabled();
					scaleMinEnabled = _colorAlarmSettings.IsScaleMinEnabled();
					if (scaleMaxEnabled && scaleMinEnabled)
					{
						result = ColorAlarmRangeSelection.AlarmOutsideRange;
					}
					else if (scaleMaxEnabled)
					{
						result = ColorAlarmRangeSelection.AlarmAboveThreshold;
					}
					else if (scaleMinEnabled)
					{
						result = ColorAlarmRangeSelection.AlarmBelowThreshold;
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Each listed mode also turns color alarms on. Any other value changes no setting, but the
		/// palette is still redrawn if alarms are already enabled.
		/// </summary>
		public sealed override void SetAlarmMode(ColorAlarmRangeSelection alarmMode)
		{
			switch (alarmMode)
			{
			case ColorAlarmRangeSelection.AlarmAboveThreshold:
				_palette.EnableColorAlarms(true);
				_colorAlarmSettings.SetInsideRange(false);
				_colorAlarmSettings.EnableScaleMax(true);
				_colorAlarmSettings.EnableScaleMin(false);
				break;
			case ColorAlarmRangeSelection.AlarmBelowThreshold:
			// AlarmDewPoint is stored exactly like Below. GetAlarmMode therefore reports it back as
			// Below.
			case ColorAlarmRangeSelection.AlarmDewPoint:
				_palette.EnableColorAlarms(true);
				_colorAlarmSettings.SetInsideRange(false);
				_colorAlarmSettings.EnableScaleMax(false);
				_colorAlarmSettings.EnableScaleMin(true);
				break;
			case ColorAlarmRangeSelection.AlarmInsideRange:
				_palette.EnableColorAlarms(true);
				_colorAlarmSettings.SetInsideRange(true);
				_colorAlarmSettings.EnableScaleMax(true);
				_colorAlarmSettings.EnableScaleMin(true);
				break;
			case ColorAlarmRangeSelection.AlarmOutsideRange:
				_palette.EnableColorAlarms(true);
				_colorAlarmSettings.SetInsideRange(false);
				_colorAlarmSettings.EnableScaleMax(true);
				_colorAlarmSettings.EnableScaleMin(true);
				break;
			}

			if (_palette.IsColorAlarmsEnabled)
			{
				_palette.Invalidate();
			}
		}
		public sealed override void GetAdjustmentIntervalForHighBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit)
		{
			double cLowRange, cHighRange;
			double lowRange, highRange;
			TemperatureUnit toTempUnits;

			if (!constrained)
			{
				cLowRange = _palette.DisplayMinTempC;
				cHighRange = _palette.DisplayMaxTempC;
			}
			else
			{
				cHighRange = _paletteSettings.GetScaleMax();
				double paletteMaxMinRange, minThreshold;
				paletteMaxMinRange = _paletteSettings.GetScaleMax() - _paletteSettings.GetScaleMin();
				if (paletteMaxMinRange > MinSpanC)
				{
					minThreshold = _paletteSettings.GetScaleMin();
					cLowRange = MinSpanC + minThreshold;
				}
				else
				{
					cLowRange = _paletteSettings.GetScaleMin();
				}
			}

			toTempUnits = ActiveTempUnits;
			lowRange = cLowRange;
			TempHelpers.ConvertTemp(ref lowRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryLowerLimit = lowRange;

			toTempUnits = ActiveTempUnits;
			highRange = cHighRange;
			TempHelpers.ConvertTemp(ref highRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryUpperLimit = highRange;
		}
		public sealed override void GetAdjustmentIntervalForLowBoundary([MarshalAs(UnmanagedType.U1)] bool constrained,
			out double boundaryLowerLimit, out double boundaryUpperLimit)
		{
			double cLowRange, cHighRange;
			double lowRange, highRange;
			TemperatureUnit toTempUnits;

			if (!constrained)
			{
				cLowRange = _palette.DisplayMinTempC;
				cHighRange = _palette.DisplayMaxTempC;
			}
			else
			{
				cLowRange = _paletteSettings.GetScaleMin();
				double paletteMaxMinRange, maxThreshold;
				paletteMaxMinRange = _paletteSettings.GetScaleMax() - _paletteSettings.GetScaleMin();
				if (paletteMaxMinRange > MinSpanC)
				{
					maxThreshold = _paletteSettings.GetScaleMax();
					cHighRange = maxThreshold - MinSpanC;
				}
				else
				{
					cHighRange = _paletteSettings.GetScaleMax();
				}
			}

			toTempUnits = ActiveTempUnits;
			lowRange = cLowRange;
			TempHelpers.ConvertTemp(ref lowRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryLowerLimit = lowRange;

			toTempUnits = ActiveTempUnits;
			highRange = cHighRange;
			TempHelpers.ConvertTemp(ref highRange, TemperatureUnit.Celsius, toTempUnits);
			boundaryUpperLimit = highRange;
		}
		/// <summary>
		/// Moves each alarm boundary that crossed an edge of the palette scale onto that edge and
		/// returns true if any moved; the locals are updated so a low boundary set to the scale max
		/// is not tested again against the scale min. Example: palette 20 to 40 with alarm 45 to 50
		/// becomes 40 to 40, unlike the isotherm clamp, which gives 20 to 40. The cache is
		/// refreshed even when nothing moved.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public sealed override bool EnsureContainmentWithinPaletteRange()
		{
			float paletteMaxTemp, paletteMinTemp;
			bool result = false;

			paletteMaxTemp = _paletteSettings.GetScaleMax();
			paletteMinTemp = _paletteSettings.GetScaleMin();
			float alarmMinTemp = _colorAlarmSettings.GetScaleMin();
			float alarmMaxTemp = _colorAlarmSettings.GetScaleMax();

			if (alarmMinTemp > paletteMaxTemp)
			{
				result = true;
				_colorAlarmSettings.SetScaleMin(paletteMaxTemp);
				alarmMinTemp = paletteMaxTemp;
			}
			if (alarmMinTemp < paletteMinTemp)
			{
				result = true;
				_colorAlarmSettings.SetScaleMin(paletteMinTemp);
			}
			if (alarmMaxTemp < paletteMinTemp)
			{
				result = true;
				_colorAlarmSettings.SetScaleMax(paletteMinTemp);
				alarmMaxTemp = paletteMinTemp;
			}
			if (alarmMaxTemp > paletteMaxTemp)
			{
				result = true;
				_colorAlarmSettings.SetScaleMax(paletteMaxTemp);
			}

			TemperatureUnit toTempUnits;
			float lowerRangeOut;
			toTempUnits = ActiveTempUnits;
			lowerRangeOut = _colorAlarmSettings.GetScaleMin();
			TempHelpers.ConvertTemp(ref lowerRangeOut, TemperatureUnit.Celsius, toTempUnits);
			_rangeMin = lowerRangeOut;

			TemperatureUnit toTempUnits2;
			float upperRangeOut;
			toTempUnits2 = ActiveTempUnits;
			upperRangeOut = _colorAlarmSettings.GetScaleMax();
			TempHelpers.ConvertTemp(ref upperRangeOut, TemperatureUnit.Celsius, toTempUnits2);
			_rangeMax = upperRangeOut;

			return result;
		}
		public override double LowBoundaryTempC
		{
			get
			{
				return _colorAlarmSettings.GetScaleMin();
			}
			protected set
			{
				_colorAlarmSettings.SetScaleMin((float)value);
			}
		}
		public override double HighBoundaryTempC
		{
			get
			{
				return _colorAlarmSettings.GetScaleMax();
			}
			protected set
			{
				_colorAlarmSettings.SetScaleMax((float)value);
			}
		}
		public override float MinSpanC
		{
			get
			{
				return 0.1f;
			}
		}
		protected sealed override void Invalidate(double origMin, double origMax)
		{
			if (origMin != LowBoundaryTempC ||
				origMax != HighBoundaryTempC)
			{
				if (_palette.IsColorAlarmsEnabled)
				{
					_palette.Invalidate();
				}
			}
		}
	};

	// IRColorAlarmSettings class (internal) implements the IRColorAlarmSettings2 interface.
	internal class IRColorAlarmSettingsImpl : IRColorAlarmSettings2
	{
		private IRPaletteObject _palette;
		/// <summary>
		/// Taken from the palette once at construction; each property reads and writes these
		/// settings directly.
		/// </summary>
		private IIRColorAlarmScaleSetup _temperatureAlarmSettings;

		public IRColorAlarmSettingsImpl(IRPaletteObject palette)
		{
			_palette = palette;
			_temperatureAlarmSettings = palette.GetInternalColorAlarmSettings();
		}
		public virtual IRTempRange TempRange
		{
			get
			{
				// Delegates to the palette on each read instead of holding the range itself.
				return _palette.GetColorAlarmTempRange();
			}
		}
		public virtual IRPalette Palette
		{
			get
			{
				return _palette;
			}
		}
		public virtual bool IsothermMode
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _temperatureAlarmSettings.IsIsothermModeEnabled();
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Writes only when the value changes, and redraws only while color alarms are
				// enabled.
				if (_temperatureAlarmSettings.IsIsothermModeEnabled() != value)
				{
					_temperatureAlarmSettings.EnableIsothermMode(value);

					if (_palette.IsColorAlarmsEnabled)
					{
						_palette.Invalidate();
					}
				}
			}
		}
		public virtual System.Drawing.Color IsothermModeColor
		{
			get
			{
				uint color;
				// Passes true to GetIsothermModeColor and reinterprets the uint as a signed ARGB
				// int for Color.FromArgb.
				color = _temperatureAlarmSettings.GetIsothermModeColor(true);
				return System.Drawing.Color.FromArgb((int)color);
			}
			set
			{
				uint mycolor = (uint)value.ToArgb();
				bool isEnabled = _temperatureAlarmSettings.IsIsothermModeEnabled();
				// A color that is not fully opaque turns isotherm mode off if it was on and is
				// stored anyway; otherwise an RGB part equal to what GetIsothermModeColor(false)
				// returns ends the call without writing or redrawing. Example: 0x80FF0000 with
				// isotherm mode on disables the mode and stores 0x80FF0000.
				if ((mycolor & 0xff000000) != 0xff000000 && isEnabled == true)
				{
					_temperatureAlarmSettings.EnableIsothermMode(false);
				}
				else if ((mycolor & 0x00ffffff) == _temperatureAlarmSettings.GetIsothermModeColor(false))
				{
					return;
				}
				_temperatureAlarmSettings.SetIsothermModeColor(mycolor);

				if (_palette.IsColorAlarmsEnabled)
				{
					_palette.Invalidate();
				}
			}
		}
		public virtual ColorAlarmRangeSelection AlarmRange
		{
			get
			{
			    return ColorAlarmRangeSelection.AlarmInsideRange;
			}
			set
			{
			}
		}
	}
}
