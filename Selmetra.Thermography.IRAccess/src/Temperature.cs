using System;
using System.Text;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess
{
	/// <summary>
	/// This class is intended to hold a temperature and ease some of the mess around temperature units.
	/// The thermometer's API is Celsius. This class will always store the temperature in Celsius but
	/// will convert it to Fahrenheit or Kelvin for the caller.
	/// </summary>
	public class Temperature
	{
		#region Fields...
		/// <summary>
		/// Flag to indicate that the temperature has not been assigned.
		/// @see temperatureC
		/// </summary>
		private bool uninitialized = true;

		/// <summary>
		/// The temperature contained in this class.
		/// Measured and stored in Celsius.
		/// </summary>
		private double temperatureC = -274.15f;

		/// <summary>
		/// This is static and shared by every Temperature; values other than 2 format with one
		/// decimal.
		/// </summary>
		private static int displayPrecision = 1;

		/// <summary>
		/// The default temperature range used by this class and its dependents for display.
		/// </summary>
		private const TemperatureRange defaultAccurateRange = null;

		/// <summary>
		/// The default temperature range used by this class and its dependents for display.
		/// </summary>
		private const TemperatureRange defaultApproximateRange = null;

		/// <summary>
		/// The default temperature unit used by this class and its dependents for display.
		/// </summary>
		private const TemperatureUnit defaultTemperatureUnit = TemperatureUnit.Celsius;

		/// <summary>
		/// The default display mode for chosing to show the unit selection or not.
		/// </summary>
		private const bool defaultShowUnits = true;

		/// <summary>
		/// The string to prefix a value below its display range.
		/// </summary>
		private const string clipLowIndicator = "<";

		/// <summary>
		/// The string to prefix a value above its display range.
		/// </summary>
		private const string clipHighIndicator = ">";

		/// <summary>
		/// The string to prefix a value slightly outside of its accurate display range.
		/// </summary>
		private const string approximateIndicator = "~";
		#endregion

		#region Events...
		/// <summary>
		/// Called when one of the temperature units is set.
		/// </summary>
		public event EventHandler TemperatureChanged;
		#endregion

		/// <summary>
		/// Return the flag signifying whether this temperature object has been given a value.
		/// </summary>
		public bool Uninitialized { get { return uninitialized; } }

		/// <summary>
		/// Degrees in Centigrade.
		/// </summary>
		public double Celsius
		{
			get { return temperatureC; }
			set
			{
				// Changes of 0.005 °C or less are ignored with no event, so very small steps can
				// be lost.
				if (Math.Abs(temperatureC - value) > 0.005)
				{
					temperatureC = value;
					// Even setting the default sentinel value counts as initialized, as long as
					// the change passes the threshold.
					uninitialized = false;

					if (TemperatureChanged != null)
						TemperatureChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Degrees in Fahrenheit.
		/// </summary>
		public double Fahrenheit
		{
			get { return CToF(temperatureC); }
			// The value is stored in Celsius, so a Fahrenheit value read back may differ by
			// rounding.
			set { Celsius = FToC(value); }
		}

		/// <summary>
		/// Degrees in Kelvin.
		/// </summary>
		public double Kelvin
		{
			get { return CToK(temperatureC); }
			set { Celsius = KToC(value); }
		}

		public static String DisplayPrecisionFormatString
		{
			get 
			{ 
				switch(displayPrecision)
				{
					default:
					case (1) : return "F1";	                    
					case (2) : return "F2";	                    
				} 
			}
		}

		/// <summary>
		/// The number of digits after the decimal point for the Fahrenheit or Celsius Unit will be displayed.
		/// </summary>
		public static int DisplayPrecision
		{
			get { return displayPrecision; }
			set { displayPrecision = value; }
		}

		/// <summary>
		/// Re-create this object for deep copy efforts.
		/// </summary>
		public Temperature Clone { get { return new Temperature(this); } }

		#region Constructors...
		public Temperature() { }

		/// <summary>
		/// Create a temperature with a specific temperature for the given unit.
		/// </summary>
		public Temperature(TemperatureUnit unit, double temperature) : this() { SetAs(unit, temperature); }

		/// <summary>
		/// Create a temperature with the same temperature as the given temperature.
		/// </summary>
		public Temperature(Temperature t) : this() { CopyFrom(t); }
		#endregion

		#region Utility methods...
		/// <summary>
		/// Return the temperature of this object in the named units.
		/// </summary>
		public double GetAs(TemperatureUnit unit)
		{
			// An unknown unit returns 0.0 rather than throwing.
			double ret = 0.0;
			switch (unit)
			{
				case (TemperatureUnit.Celsius): ret = Celsius; break;
				case (TemperatureUnit.Fahrenheit): ret = Fahrenheit; break;
				case (TemperatureUnit.Kelvin): ret = Kelvin; break;
			}
			return ret;
		}

		/// <summary>
		/// Set the temperature in the given units.
		/// </summary>
		public void SetAs(TemperatureUnit unit, double temperature)
		{
			switch (unit)
			{
				// An unknown unit leaves the temperature unchanged and raises no event.
				default: break;
				case (TemperatureUnit.Celsius): Celsius = temperature; break;
				case (TemperatureUnit.Fahrenheit): Fahrenheit = temperature; break;
				case (TemperatureUnit.Kelvin): Kelvin = temperature; break;
			}
		}

		/// <summary>
		/// Copy the temperature in the given temperature object to this temperature object.
		/// </summary>
		public void CopyFrom(Temperature t)
		{
			// Copying an uninitialized source copies its sentinel value and marks this object
			// initialized.
			SetAs(TemperatureUnit.Celsius, t.Celsius);
		}
		#endregion

		#region Private static Temperature math[Absolute Temp. Units]...
		private static double CToF(double celsiusTemp) { return TemperatureMath.ConvertTemperatureUnits(celsiusTemp, TemperatureUnit.Celsius, TemperatureUnit.Fahrenheit); }

		private static double CToK(double celsiusTemp) { return TemperatureMath.ConvertTemperatureUnits(celsiusTemp, TemperatureUnit.Celsius, TemperatureUnit.Kelvin); }

		private static double FToC(double fahrenheitTemp) { return TemperatureMath.ConvertTemperatureUnits(fahrenheitTemp, TemperatureUnit.Fahrenheit, TemperatureUnit.Celsius); }

		private static double KToC(double kelvinTemp) { return TemperatureMath.ConvertTemperatureUnits(kelvinTemp, TemperatureUnit.Kelvin, TemperatureUnit.Celsius); }
		#endregion

		#region Operator overloads.
		/// <summary>
		/// Create a temperature offset from the given temperature.
		/// </summary>
		/// <param name="t">The base temperature.</param>
		/// <param name="ts">The span away from t</param>
		public static Temperature operator +(Temperature t, TemperatureSpan ts) { return new Temperature { Celsius = t.Celsius + ts.Celsius }; }
		
		public static Temperature operator +(TemperatureSpan ts, Temperature t) { return t + ts; }
		

		public static Temperature operator -(Temperature t, TemperatureSpan ts) { return new Temperature { Celsius = t.Celsius - ts.Celsius }; }
		
		public static TemperatureSpan operator -(Temperature t1, Temperature t2) { return new TemperatureSpan { Celsius = t1.Celsius - t2.Celsius }; }
		
		/// <summary>
		/// A zero span gives NaN, because the double remainder does not throw.
		/// </summary>
		public static TemperatureSpan operator %(Temperature t, TemperatureSpan ts) { return new TemperatureSpan { Celsius = t.Celsius % ts.Celsius }; }


		public static bool operator > (Temperature t1, Temperature t2) { return t1.Celsius > t2.Celsius; }
		
		public static bool operator < (Temperature t1, Temperature t2) { return t1.Celsius < t2.Celsius; }


		public static bool operator >=(Temperature t1, Temperature t2) { return t1.Celsius >= t2.Celsius; }
		
		public static bool operator <=(Temperature t1, Temperature t2) { return t1.Celsius <= t2.Celsius; }
		#endregion

		/// <summary>
		/// Constrain this temperature into the constraint range.
		/// </summary>
		public void Constrain(TemperatureRange constraint)
		{
			if (constraint != null)
			{
				// Unlike Power.Constrain, this clamps through the Celsius setter, so it can raise
				// TemperatureChanged.
				if (this < constraint.Min)
					CopyFrom(constraint.Min);
				else if (this > constraint.Max)
					CopyFrom(constraint.Max);
			}
		}

		/// <summary>
		/// Adds the given span to the temperature.
		/// </summary>
		public void AddTemperatureSpan(TemperatureSpan ts)
		{
			Celsius += ts.Celsius;
		}

		/// <summary>
		/// Subtracts the given span from the temperature.
		/// </summary>
		public void SubtractTemperatureSpan(TemperatureSpan ts)
		{
			Celsius -= ts.Celsius;
		}

		/// <summary>
		/// Hashing the mutable value means an instance changed while held as a key cannot be found
		/// by hash.
		/// </summary>
		public override int GetHashCode() { return temperatureC.GetHashCode(); }

		#region ToString group
		/// <summary>
		/// Return a simple string representation of this temperature with units. 
		/// </summary>
		public override String ToString() { return ToString(TemperatureUnit.Celsius); }

		/// <summary>
		/// Return a simple string representation of this temperature.
		/// </summary>
		public String ToString(TemperatureUnit unit) { return ToString(unit, true, DisplayPrecisionFormatString); }

		/// <summary>
		/// Return a simple string representation of this temperature.
		/// </summary>
		public String ToString(TemperatureUnit unit, bool includeUnits) { return ToString(unit, includeUnits, DisplayPrecisionFormatString); }

		/// <summary>
		/// Return a simple string representation of this temperature.
		/// </summary>
		public String ToString(TemperatureUnit unit, bool includeUnits, String format)
		{
			String temperature = String.Empty;
			if (Uninitialized)
				return String.Empty;

			switch (unit)
			{
				// An unknown unit leaves the number empty, so only the unit text (if any) is
				// returned.
				case (TemperatureUnit.Celsius): temperature = Celsius.ToString(format); break;
				case (TemperatureUnit.Fahrenheit): temperature = Fahrenheit.ToString(format); break;
				case (TemperatureUnit.Kelvin): temperature = Kelvin.ToString(format); break;
			}

			if (includeUnits)
				temperature = temperature + " " + GetUnitAbbreviation(unit);

			return temperature;
		}

		/// <summary>
		/// Return a simple string representation of this temperature.
		/// </summary>
		public String ToString(TemperatureUnit unit, TemperatureRange tmprAccurate, TemperatureRange tmprApproximate)
		{
			if (Uninitialized)
				return String.Empty;
			return ToString(unit, tmprAccurate, tmprApproximate, true, DisplayPrecisionFormatString);
		}

		/// <summary>
		/// Return a simple string representation of this temperature.
		/// </summary>
		public String ToString(TemperatureUnit unit, TemperatureRange tmprAccurate, TemperatureRange tmprApproximate, bool includeUnits)
		{
			if (Uninitialized)
				return String.Empty;
			return ToString(unit, tmprAccurate, tmprApproximate, includeUnits, DisplayPrecisionFormatString);
		}

		/// <summary>
		/// Return a simple string representation of this temperature.
		/// </summary>
		public String ToString(TemperatureUnit unit, TemperatureRange tmprAccurate, TemperatureRange tmprApproximate, bool includeUnits, String format)
		{
			if (Uninitialized)
				return String.Empty;

			String temperature = ToString(unit, includeUnits, format);

			if (tmprAccurate != null)
			{
				// A value outside the accurate range gets "~", e.g. "~52.0 °C".
				if ((this < tmprAccurate.Min) || (this > tmprAccurate.Max))
					temperature = Temperature.approximateIndicator + temperature;
			}

			// A value outside the approximate range replaces the number with the clipped end, e.g.
			// "<-20.0 °C"; this overrides any "~".
			if (tmprApproximate != null && this < tmprApproximate.Min)
				temperature = Temperature.clipLowIndicator + tmprApproximate.Min.ToString(unit, includeUnits, format);
			else if (tmprApproximate != null && this > tmprApproximate.Max)
				temperature = Temperature.clipHighIndicator + tmprApproximate.Max.ToString(unit, includeUnits, format);

			return temperature;
		}
		#endregion

		#region GetUnitName
		/// <summary>
		/// Get the unit name for the given unit.
		/// </summary>
		public static String GetUnitName(TemperatureUnit unit)
		{
			String unitName = String.Empty;
			switch (unit)
			{
				default: unitName = String.Empty; break;
				case (TemperatureUnit.Kelvin): unitName = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("UNIT_SYMBOL_K"); break;
				case (TemperatureUnit.Celsius): unitName = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("UNIT_SYMBOL_C"); break;
				case (TemperatureUnit.Fahrenheit): unitName = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("UNIT_SYMBOL_F"); break;
			}

			return unitName;
		}
		#endregion

		#region GetUnitAbbreviation
		/// <summary>
		/// Get the unit abbreviation for the given unit.
		/// </summary>
		public static String GetUnitAbbreviation(TemperatureUnit unit)
		{
			String unitName = String.Empty;
			switch (unit)
			{
				default: unitName = String.Empty; break;
				case (TemperatureUnit.Kelvin): unitName = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("UNIT_SYMBOL_K"); break;
				case (TemperatureUnit.Celsius): unitName = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("UNIT_SYMBOL_C"); break;
				case (TemperatureUnit.Fahrenheit): unitName = Selmetra.Thermography.IRAccess.Language.LanguageLookup.GetString("UNIT_SYMBOL_F"); break;
			}

			return unitName;
		}
		#endregion
	}
}
