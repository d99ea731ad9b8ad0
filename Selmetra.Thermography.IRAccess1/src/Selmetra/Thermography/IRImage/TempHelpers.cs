/*
 * Validates, clamps and converts the inputs of thermographic calculations: transmission correction
 * coefficients, emissivity values, and temperatures in Kelvin, Celsius or Fahrenheit. Most methods
 * come as a float and a double overload with the same limits. Scalar checks return bool.
 * Normalizers and converters change values in place through ref or pointer arguments and return an
 * int code, which is 0 on success and 13 or 87 otherwise. The buffer converters apply an affine
 * transform in one or two SIMDHelpers passes, then can call NormalizeTemperatures to bound the
 * results at the target unit's absolute zero. The scalar ConvertTemp validates first and clamps
 * each result itself with Math.Max.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;

namespace Selmetra.Thermography.IRImage
{
	/// <summary>
	/// Declared abstract with only a private constructor, so it can be neither instantiated nor
	/// derived from outside itself; every member is static.
	/// </summary>
	internal abstract class TempHelpers
	{
		private TempHelpers()
		{
		}

		/// <summary>
		/// Compliant means 0.25 &lt; coeff &lt;= 1. The Valid variant below adds explicit NaN and
		/// infinity tests, but infinities already fail these range comparisons, so NaN, which makes
		/// both comparisons false, is the one input on which the two disagree.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCompliantTransmissionCorrectionCoefficient(float transmissionCoeff)
		{
			bool result;
			if (!((transmissionCoeff <= 0.25f) | (transmissionCoeff > 1f)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCompliantTransmissionCorrectionCoefficient(double transmissionCoeff)
		{
			bool result;
			if (!((transmissionCoeff <= 0.25) | (transmissionCoeff > 1.0)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns true only for a finite value in (0.25, 1], e.g. 0.8 gives true while 0.25 and
		/// NaN give false. The int flag is narrowed to byte and compared with zero, which yields
		/// the same bool.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTransmissionCorrectionCoefficient(float transmissionCoeff)
		{
			checked
			{
				int result;
				if (!(float.IsNaN(transmissionCoeff) | float.IsInfinity(transmissionCoeff) | (transmissionCoeff <= 0.25f) | (transmissionCoeff > 1f)))
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return unchecked((byte)result) != 0;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTransmissionCorrectionCoefficient(double transmissionCoeff)
		{
			checked
			{
				int result;
				if (!(double.IsNaN(transmissionCoeff) | double.IsInfinity(transmissionCoeff) | (transmissionCoeff <= 0.25) | (transmissionCoeff > 1.0)))
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return unchecked((byte)result) != 0;
			}
		}

		/// <summary>
		/// NaN or infinity returns 13 and leaves the value alone. Any other value returns 0. Values
		/// at or below 0.25 are raised to 0.3 and values above 1 are lowered to 1, while in-range
		/// values, including those in (0.25, 0.3), stay as they are. For example, 0.1 becomes 0.3,
		/// 0.27 stays 0.27 and 1.5 becomes 1.
		/// </summary>
		public static int NormalizeTransmissionCorrectionCoefficient(ref float transmissionCoeff)
		{
			checked
			{
				int result;
				if (!(float.IsNaN(transmissionCoeff) | float.IsInfinity(transmissionCoeff)))
				{
					float coeff = transmissionCoeff;
					if ((coeff <= 0.25f) | (coeff > 1f))
					{
						// Only reached for out-of-range input, so coeff < 0.3 here means coeff <=
						// 0.25, and the else-if catches the values above 1.
						if (coeff < 0.3f)
						{
							transmissionCoeff = 0.3f;
						}
						else if (coeff > 1f)
						{
							transmissionCoeff = 1f;
						}
					}
					result = 0;
				}
				else
				{
					result = 13;
				}
				return result;
			}
		}

		/// <summary>
		/// Same rules as the float overload, evaluated in double precision: 13 for NaN or infinity,
		/// otherwise 0 with out-of-range values moved to 0.3 or 1.
		/// </summary>
		public static int NormalizeTransmissionCorrectionCoefficient(ref double transmissionCoeff)
		{
			checked
			{
				int result;
				if (!(double.IsNaN(transmissionCoeff) | double.IsInfinity(transmissionCoeff)))
				{
					double coeff = transmissionCoeff;
					if ((coeff <= 0.25) | (coeff > 1.0))
					{
						if (coeff < 0.3)
						{
							transmissionCoeff = 0.3;
						}
						else if (coeff > 1.0)
						{
							transmissionCoeff = 1.0;
						}
					}
					result = 0;
				}
				else
				{
					result = 13;
				}
				return result;
			}
		}

		/// <summary>
		/// Accepts 0.005 &lt; em &lt;= 1. As with the transmission check, NaN passes these
		/// comparisons and is rejected only by IsValidEmissivity.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCompliantEmissivityValue(float em)
		{
			bool result;
			if (!((em <= 0.005f) | (em > 1f)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCompliantEmissivityValue(double em)
		{
			bool result;
			if (!((em <= 0.005) | (em > 1.0)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Finite and in (0.005, 1], e.g. 0.95 gives true while 0.005 gives false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidEmissivity(float em)
		{
			checked
			{
				int result;
				if (!(float.IsNaN(em) | float.IsInfinity(em) | (em <= 0.005f) | (em > 1f)))
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return unchecked((byte)result) != 0;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidEmissivity(double em)
		{
			checked
			{
				int result;
				if (!(double.IsNaN(em) | double.IsInfinity(em) | (em <= 0.005) | (em > 1.0)))
				{
					result = 1;
				}
				else
				{
					result = 0;
				}
				return unchecked((byte)result) != 0;
			}
		}

		/// <summary>
		/// Unlike transmission normalization, out-of-range input is not clamped: it returns 87 and
		/// leaves em unchanged, as do NaN and infinity. In-range values below 0.01 are raised to
		/// 0.01 and 0 is returned. For example, 0.007 becomes 0.01, 0.5 stays 0.5, and 0.003
		/// returns 87 and stays 0.003.
		/// </summary>
		public static int NormalizeEmissivity(ref float em)
		{
			checked
			{
				// Starts as the failure code, so every path that skips the in-range branch reports
				// 87.
				int result = 87;
				if (!(float.IsNaN(em) | float.IsInfinity(em)))
				{
					float emissivity = em;
					if (!((emissivity <= 0.005f) | (emissivity > 1f)))
					{
						if (emissivity < 0.01f)
						{
							em = 0.01f;
						}
						result = 0;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Double counterpart with the same bounds, the same 0.01 lower limit for accepted values
		/// and the same 87 code.
		/// </summary>
		public static int NormalizeEmissivity(ref double em)
		{
			checked
			{
				int result = 87;
				if (!(double.IsNaN(em) | double.IsInfinity(em)))
				{
					double emissivity = em;
					if (!((emissivity <= 0.005) | (emissivity > 1.0)))
					{
						if (emissivity < 0.01)
						{
							em = 0.01;
						}
						result = 0;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Normalizes a copy, so em itself is never altered. On failure it throws ArgumentException
		/// with "emissivity" as its message when throwOnError is set, and otherwise returns 0.0.
		/// Successful results are at least 0.01, so 0.0 cannot be confused with a normalized value.
		/// </summary>
		public static double GetNormalizedEmissivity([MarshalAs(UnmanagedType.U1)] bool throwOnError, double em)
		{
			checked
			{
				double normalizedEm = em;
				double result;
				if (NormalizeEmissivity(ref normalizedEm) != 0)
				{
					if (throwOnError)
					{
						throw new ArgumentException("emissivity");
					}
					result = 0.0;
				}
				else
				{
					result = normalizedEm;
				}
				return result;
			}
		}

		/// <summary>
		/// Non-throwing shortcut: an out-of-range value or an unknown unit yields false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTemp(float temp, TemperatureUnit tempUnits)
		{
			return IsValidTemp(false, temp, tempUnits);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTemp(double temp, TemperatureUnit tempUnits)
		{
			return IsValidTemp(false, temp, tempUnits);
		}

		/// <summary>
		/// Dispatches on the unit to the matching lower-bound check. With throwIfInvalid set, an
		/// unknown unit throws ArgumentException with message "tempUnits" and an out-of-range value
		/// throws with message "temp". Without it, both cases return false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTemp([MarshalAs(UnmanagedType.U1)] bool throwIfInvalid, float temp, TemperatureUnit tempUnits)
		{
			bool isValid = false;
			switch (tempUnits)
			{
			case TemperatureUnit.Kelvin:
				isValid = IsValidTempK(temp);
				break;
			case TemperatureUnit.Celsius:
				isValid = IsValidTempC(temp);
				break;
			case TemperatureUnit.Fahrenheit:
				isValid = IsValidTempF(temp);
				break;
			default:
				if (throwIfInvalid)
				{
					throw new ArgumentException("tempUnits");
				}
				return false;
			}
			if (!isValid)
			{
				if (throwIfInvalid)
				{
					throw new ArgumentException("temp");
				}
				return isValid;
			}
			return isValid;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTemp([MarshalAs(UnmanagedType.U1)] bool throwIfInvalid, double temp, TemperatureUnit tempUnits)
		{
			bool isValid = false;
			// This overload has no default branch. An unknown unit leaves isValid false, so it is
			// reported, or thrown, as an invalid temp rather than as an invalid tempUnits.
			switch (tempUnits)
			{
			case TemperatureUnit.Celsius:
				isValid = IsValidTempC(temp);
				break;
			case TemperatureUnit.Fahrenheit:
				isValid = IsValidTempF(temp);
				break;
			case TemperatureUnit.Kelvin:
				isValid = IsValidTempK(temp);
				break;
			}
			if (!isValid)
			{
				if (throwIfInvalid)
				{
					throw new ArgumentException("temp");
				}
				return isValid;
			}
			return isValid;
		}

		/// <summary>
		/// Requires a finite value strictly above -273.15, so absolute zero itself is rejected.
		/// There is no upper bound, e.g. 1e30 passes.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTempC(float tempC)
		{
			bool result;
			if (!(float.IsNaN(tempC) | float.IsInfinity(tempC) | (tempC <= -273.15f)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTempC(double tempC)
		{
			bool result;
			if (!(double.IsNaN(tempC) | double.IsInfinity(tempC) | (tempC <= -273.15)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Strictly positive and finite, so 0 K is rejected.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTempK(float tempK)
		{
			bool result;
			if (!(float.IsNaN(tempK) | float.IsInfinity(tempK) | (tempK <= 0f)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTempK(double tempK)
		{
			bool result;
			if (!(double.IsNaN(tempK) | double.IsInfinity(tempK) | (tempK <= 0.0)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Strictly above -459.67 and finite, so the Fahrenheit absolute zero itself fails.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTempF(float tempF)
		{
			bool result;
			if (!(float.IsNaN(tempF) | float.IsInfinity(tempF) | (tempF <= -459.67f)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsValidTempF(double tempF)
		{
			bool result;
			if (!(double.IsNaN(tempF) | double.IsInfinity(tempF) | (tempF <= -459.67)))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Converts temp in place. An invalid source value, including one with an unknown source
		/// unit, returns 13 and leaves temp unchanged. Equal units return 0 with no change. Because
		/// the code is preset to 13, a valid source with an unrecognised desired unit also returns
		/// 13 with temp untouched. Each conversion bounds its result below at the target unit's
		/// absolute zero with Math.Max.
		/// </summary>
		public static int ConvertTemp(ref double temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
		{
			checked
			{
				double sourceTemp = temp;
				int result;
				if (IsValidTemp(false, sourceTemp, srcTU))
				{
					if (srcTU == desiredTU)
					{
						result = 0;
					}
					else
					{
						result = 13;
						switch (srcTU)
						{
						case TemperatureUnit.Kelvin:
							if (desiredTU != TemperatureUnit.Celsius)
							{
								if (desiredTU == TemperatureUnit.Fahrenheit)
								{
									// e.g. 300 K gives 300 × 1.8 − 459.67 = 80.33 °F.
									temp = Math.Max(-459.67, temp * 1.8 - 459.67);
									result = 0;
								}
							}
							else
							{
								// e.g. 300 K gives 26.85 °C.
								temp = Math.Max(-273.15, temp - 273.15);
								result = 0;
							}
							break;
						case TemperatureUnit.Celsius:
							if (desiredTU != TemperatureUnit.Kelvin)
							{
								if (desiredTU == TemperatureUnit.Fahrenheit)
								{
									// e.g. 100 °C gives 212 °F.
									temp = Math.Max(-459.67, temp * 1.8 + 32.0);
									result = 0;
								}
							}
							else
							{
								// Subtracting -273.15 adds 273.15, so 25 °C gives 298.15 K.
								temp = Math.Max(0.0, temp - -273.15);
								result = 0;
							}
							break;
						case TemperatureUnit.Fahrenheit:
							if (desiredTU == TemperatureUnit.Kelvin)
							{
								// The offset is added before scaling: 212 °F gives (212 + 459.67)
								// × 5/9 = 373.15 K.
								temp = Math.Max(0.0, (temp - -459.67) * 5.0 / 9.0);
								result = 0;
							}
							else if (desiredTU == TemperatureUnit.Celsius)
							{
								// 32 is removed before scaling: 212 °F gives 180 × 5/9 = 100 °C.
								temp = Math.Max(-273.15, (temp - 32.0) * 5.0 / 9.0);
								result = 0;
							}
							break;
						default:
							result = 87;
							break;
						}
					}
				}
				else
				{
					result = 13;
				}
				return result;
			}
		}

		/// <summary>
		/// Unlike the double overload, both units are checked before the value. An unknown source
		/// or desired unit returns 87, then an invalid value returns 13, and equal units return 0
		/// unchanged. Scaled conversions are computed in double and narrowed back to float before
		/// the absolute-zero bound is applied.
		/// </summary>
		public static int ConvertTemp(ref float temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
		{
			checked
			{
				int result;
				switch (srcTU)
				{
				case TemperatureUnit.Kelvin:
				case TemperatureUnit.Celsius:
				case TemperatureUnit.Fahrenheit:
					switch (desiredTU)
					{
					case TemperatureUnit.Kelvin:
					case TemperatureUnit.Celsius:
					case TemperatureUnit.Fahrenheit:
					{
						float sourceTemp = temp;
						if (!IsValidTemp(false, sourceTemp, srcTU))
						{
							result = 13;
							break;
						}
						if (srcTU == desiredTU)
						{
							result = 0;
							break;
						}
						// With both units known and different, the desired unit cannot be Celsius
						// here, so the else branch converts to Fahrenheit.
						if (srcTU == TemperatureUnit.Celsius)
						{
							if (desiredTU == TemperatureUnit.Kelvin)
							{
								temp = Math.Max(0f, temp - -273.15f);
							}
							else
							{
								temp = Math.Max(-459.67f, (float)((double)temp * 1.7999999523162842 + 32.0));
							}
							result = 0;
							break;
						}
						// For a Kelvin source, the else branch is the Fahrenheit target.
						if (srcTU == TemperatureUnit.Kelvin)
						{
							if (desiredTU == TemperatureUnit.Celsius)
							{
								temp = Math.Max(-273.15f, temp - 273.15f);
							}
							else
							{
								temp = Math.Max(-459.67f, (float)((double)temp * 1.7999999523162842 - 459.67001342773438));
							}
							result = 0;
							break;
						}
						// Only a Fahrenheit source remains, converting to Celsius or, otherwise,
						// to Kelvin.
						if (desiredTU == TemperatureUnit.Celsius)
						{
							temp = Math.Max(-273.15f, (float)(((double)temp - 32.0) * 5.0 / 9.0));
						}
						else
						{
							temp = Math.Max(0f, (float)(((double)temp - -459.67001342773438) * 5.0 / 9.0));
						}
						result = 0;
						break;
					}
					default:
						result = 87;
						break;
					}
					break;
				default:
					result = 87;
					break;
				}
				return result;
			}
		}

		/// <summary>
		/// Discards ConvertTemp's code. Every failing path leaves the copy untouched, so an invalid
		/// value or unsupported unit pair comes back as the input rather than as an error, and
		/// callers must validate beforehand. For example, (100, Celsius, Fahrenheit) gives 212, but
		/// (-300, Celsius, Kelvin) gives -300.
		/// </summary>
		public static double ConvertValidTemp(double temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
		{
			checked
			{
				double convertedTemp = temp;
				ConvertTemp(ref convertedTemp, srcTU, desiredTU);
				return convertedTemp;
			}
		}

		/// <summary>
		/// Same contract as the double overload, following the float ConvertTemp's rules.
		/// </summary>
		public static float ConvertValidTemp(float temp, TemperatureUnit srcTU, TemperatureUnit desiredTU)
		{
			checked
			{
				float convertedTemp = temp;
				ConvertTemp(ref convertedTemp, srcTU, desiredTU);
				return convertedTemp;
			}
		}

		/// <summary>
		/// Hands the pointer, the count and the unit's absolute-zero value (0, -273.15 or -459.67)
		/// to SIMDHelpers.PackedDoubles_MakeAllValuesMoreOrEqualTo. A null pointer, a count of zero
		/// or less, or an unknown unit returns 87 without touching the buffer. The caller must
		/// ensure the pointer covers numTemps elements.
		/// </summary>
		public unsafe static int NormalizeTemperatures(double* temps, int numTemps, TemperatureUnit tempUnits)
		{
			checked
			{
				int result;
				switch (tempUnits)
				{
				case TemperatureUnit.Kelvin:
					if (temps != null && numTemps > 0)
					{
						SIMDHelpers.PackedDoubles_MakeAllValuesMoreOrEqualTo(temps, numTemps, 0.0);
						result = 0;
					}
					else
					{
						result = 87;
					}
					break;
				case TemperatureUnit.Celsius:
					if (temps != null && numTemps > 0)
					{
						SIMDHelpers.PackedDoubles_MakeAllValuesMoreOrEqualTo(temps, numTemps, -273.15);
						result = 0;
					}
					else
					{
						result = 87;
					}
					break;
				case TemperatureUnit.Fahrenheit:
					if (temps != null && numTemps > 0)
					{
						SIMDHelpers.PackedDoubles_MakeAllValuesMoreOrEqualTo(temps, numTemps, -459.67);
						result = 0;
					}
					else
					{
						result = 87;
					}
					break;
				default:
					result = 87;
					break;
				}
				return result;
			}
		}

		/// <summary>
		/// Float counterpart with the same per-unit limits and the same 87 cases.
		/// </summary>
		public unsafe static int NormalizeTemperatures(float* temps, int numTemps, TemperatureUnit tempUnits)
		{
			checked
			{
				int result;
				switch (tempUnits)
				{
				case TemperatureUnit.Kelvin:
					if (temps != null && numTemps > 0)
					{
						SIMDHelpers.PackedFloats_MakeAllValuesMoreOrEqualTo(temps, numTemps, 0f);
						result = 0;
					}
					else
					{
						result = 87;
					}
					break;
				case TemperatureUnit.Celsius:
					if (temps != null && numTemps > 0)
					{
						SIMDHelpers.PackedFloats_MakeAllValuesMoreOrEqualTo(temps, numTemps, -273.15f);
						result = 0;
					}
					else
					{
						result = 87;
					}
					break;
				case TemperatureUnit.Fahrenheit:
					if (temps != null && numTemps > 0)
					{
						SIMDHelpers.PackedFloats_MakeAllValuesMoreOrEqualTo(temps, numTemps, -459.67f);
						result = 0;
					}
					else
					{
						result = 87;
					}
					break;
				default:
					result = 87;
					break;
				}
				return result;
			}
		}

		/// <summary>
		/// Converts in place with two whole-buffer passes: scale by 1.8, then add 32, e.g. 100 →
		/// 180 → 212. A null pointer or non-positive count returns 87. Without normalize the result
		/// is 0. With it, the Fahrenheit pass of NormalizeTemperatures runs and its code is
		/// returned, which is 0 because the pointer and count were already checked.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromCToF(double* tempsC, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsC != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedDoubles_MultiplyByValue(tempsC, numTemps, 1.8);
					SIMDHelpers.PackedDoubles_IncrementByValue(tempsC, numTemps, 32.0);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsC, numTemps, TemperatureUnit.Fahrenheit);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Float version of the same two passes, scaling by 1.8 before adding 32.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromCToF(float* tempsC, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsC != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedFloats_MultiplyByValue(tempsC, numTemps, 1.8f);
					SIMDHelpers.PackedFloats_IncrementByValue(tempsC, numTemps, 32f);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsC, numTemps, TemperatureUnit.Fahrenheit);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Removes 32 before scaling by 5/9, e.g. 212 → 180 → 100. With normalize, the Celsius
		/// limit of -273.15 is then applied.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromFToC(double* tempsF, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsF != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedDoubles_IncrementByValue(tempsF, numTemps, -32.0);
					SIMDHelpers.PackedDoubles_MultiplyByValue(tempsF, numTemps, 0.5555555555555555);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsF, numTemps, TemperatureUnit.Celsius);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Float version: subtract 32 first, then scale.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromFToC(float* tempsF, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsF != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedFloats_IncrementByValue(tempsF, numTemps, -32f);
					SIMDHelpers.PackedFloats_MultiplyByValue(tempsF, numTemps, 0.5555556f);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsF, numTemps, TemperatureUnit.Celsius);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// A single pass that gives -273.15 to SubtractValue, matching the scalar temp - -273.15,
		/// so 25 becomes 298.15. With normalize, the Kelvin limit of 0 follows.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromCToK(double* tempsC, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsC != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedDoubles_SubtractValue(tempsC, numTemps, -273.15);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsC, numTemps, TemperatureUnit.Kelvin);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		public unsafe static int ConvertTemperaturesFromCToK(float* tempsC, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsC != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedFloats_SubtractValue(tempsC, numTemps, -273.15f);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsC, numTemps, TemperatureUnit.Kelvin);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Adds -273.15 in one pass, e.g. 300 becomes 26.85, with an optional Celsius limit.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromKToC(double* tempsK, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsK != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedDoubles_IncrementByValue(tempsK, numTemps, -273.15);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsK, numTemps, TemperatureUnit.Celsius);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		public unsafe static int ConvertTemperaturesFromKToC(float* tempsK, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsK != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedFloats_IncrementByValue(tempsK, numTemps, -273.15f);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsK, numTemps, TemperatureUnit.Celsius);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Scales first, so the offset added afterwards is 459.67 × 5/9 ≈ 255.372 rather than
		/// 459.67: 212 → 117.778 → 373.15.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromFToK(double* tempsF, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsF != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedDoubles_MultiplyByValue(tempsF, numTemps, 0.5555555555555555);
					SIMDHelpers.PackedDoubles_IncrementByValue(tempsF, numTemps, 255.37222222222223);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsF, numTemps, TemperatureUnit.Kelvin);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Same scale-then-offset order with float constants.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromFToK(float* tempsF, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsF != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedFloats_MultiplyByValue(tempsF, numTemps, 0.5555556f);
					SIMDHelpers.PackedFloats_IncrementByValue(tempsF, numTemps, 255.37222f);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsF, numTemps, TemperatureUnit.Kelvin);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Scale by 1.8, then remove 459.67: 300 → 540 → 80.33.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromKToF(double* tempsK, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsK != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedDoubles_MultiplyByValue(tempsK, numTemps, 1.8);
					SIMDHelpers.PackedDoubles_SubtractValue(tempsK, numTemps, 459.67);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsK, numTemps, TemperatureUnit.Fahrenheit);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		public unsafe static int ConvertTemperaturesFromKToF(float* tempsK, int numTemps, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempsK != null && numTemps > 0)
				{
					int normalizeErr = 0;
					SIMDHelpers.PackedFloats_MultiplyByValue(tempsK, numTemps, 1.8f);
					SIMDHelpers.PackedFloats_SubtractValue(tempsK, numTemps, 459.67f);
					if (normalize)
					{
						normalizeErr = NormalizeTemperatures(tempsK, numTemps, TemperatureUnit.Fahrenheit);
					}
					result = normalizeErr;
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// A Fahrenheit target delegates to ConvertTemperaturesFromCToF, and a Kelvin target
		/// repeats the Celsius-to-Kelvin pass inline. A Celsius target leaves the values alone and
		/// returns 0, ignoring normalize, but still returns 87 for a null pointer or non-positive
		/// count. Any other target returns 87.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromCToSpecified(double* tempsC, int numTemps, TemperatureUnit desiredTU, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (desiredTU == TemperatureUnit.Fahrenheit)
				{
					result = ConvertTemperaturesFromCToF(tempsC, numTemps, normalize);
				}
				else if (desiredTU == TemperatureUnit.Kelvin)
				{
					if (tempsC != null && numTemps > 0)
					{
						int normalizeErr = 0;
						SIMDHelpers.PackedDoubles_SubtractValue(tempsC, numTemps, -273.15);
						if (normalize)
						{
							normalizeErr = NormalizeTemperatures(tempsC, numTemps, TemperatureUnit.Kelvin);
						}
						result = normalizeErr;
					}
					else
					{
						result = 87;
					}
				}
				else if (desiredTU == TemperatureUnit.Celsius)
				{
					if (tempsC != null && numTemps > 0)
					{
						result = 0;
					}
					else
					{
						result = 87;
					}
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Same dispatch for float buffers.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromCToSpecified(float* tempsC, int numTemps, TemperatureUnit desiredTU, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (desiredTU == TemperatureUnit.Fahrenheit)
				{
					result = ConvertTemperaturesFromCToF(tempsC, numTemps, normalize);
				}
				else if (desiredTU == TemperatureUnit.Kelvin)
				{
					if (tempsC != null && numTemps > 0)
					{
						int normalizeErr = 0;
						SIMDHelpers.PackedFloats_SubtractValue(tempsC, numTemps, -273.15f);
						if (normalize)
						{
							normalizeErr = NormalizeTemperatures(tempsC, numTemps, TemperatureUnit.Kelvin);
						}
						result = normalizeErr;
					}
					else
					{
						result = 87;
					}
				}
				else if (desiredTU == TemperatureUnit.Celsius)
				{
					if (tempsC != null && numTemps > 0)
					{
						result = 0;
					}
					else
					{
						result = 87;
					}
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// A Fahrenheit source delegates to ConvertTemperaturesFromFToC, and a Kelvin source
		/// subtracts 273.15 inline with an optional Celsius limit. A Celsius source is a
		/// pointer-and-count check that skips normalization, and an unknown unit returns 87.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromSpecifiedToC(double* temps, int numTemps, TemperatureUnit tempUnits, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempUnits == TemperatureUnit.Fahrenheit)
				{
					result = ConvertTemperaturesFromFToC(temps, numTemps, normalize);
				}
				else if (tempUnits == TemperatureUnit.Kelvin)
				{
					if (temps != null && numTemps > 0)
					{
						int normalizeErr = 0;
						SIMDHelpers.PackedDoubles_IncrementByValue(temps, numTemps, -273.15);
						if (normalize)
						{
							normalizeErr = NormalizeTemperatures(temps, numTemps, TemperatureUnit.Celsius);
						}
						result = normalizeErr;
					}
					else
					{
						result = 87;
					}
				}
				else if (tempUnits == TemperatureUnit.Celsius)
				{
					if (temps != null && numTemps > 0)
					{
						result = 0;
					}
					else
					{
						result = 87;
					}
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Same dispatch for float buffers.
		/// </summary>
		public unsafe static int ConvertTemperaturesFromSpecifiedToC(float* temps, int numTemps, TemperatureUnit tempUnits, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			checked
			{
				int result;
				if (tempUnits == TemperatureUnit.Fahrenheit)
				{
					result = ConvertTemperaturesFromFToC(temps, numTemps, normalize);
				}
				else if (tempUnits == TemperatureUnit.Kelvin)
				{
					if (temps != null && numTemps > 0)
					{
						int normalizeErr = 0;
						SIMDHelpers.PackedFloats_IncrementByValue(temps, numTemps, -273.15f);
						if (normalize)
						{
							normalizeErr = NormalizeTemperatures(temps, numTemps, TemperatureUnit.Celsius);
						}
						result = normalizeErr;
					}
					else
					{
						result = 87;
					}
				}
				else if (tempUnits == TemperatureUnit.Celsius)
				{
					if (temps != null && numTemps > 0)
					{
						result = 0;
					}
					else
					{
						result = 87;
					}
				}
				else
				{
					result = 87;
				}
				return result;
			}
		}

		/// <summary>
		/// Forwards every argument unchanged to Module1.ConvertTemperatures and returns its code;
		/// none of the conversion helpers above is called here.
		/// </summary>
		public unsafe static int ChangeTemperatureUnits(double* temps, int numTemps, TemperatureUnit fromTempUnits, TemperatureUnit toTempUnits, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			return Module1.ConvertTemperatures(temps, numTemps, fromTempUnits, toTempUnits, normalize);
		}

		/// <summary>
		/// Float counterpart, forwarded the same way.
		/// </summary>
		public unsafe static int ChangeTemperatureUnits(float* temps, int numTemps, TemperatureUnit fromTempUnits, TemperatureUnit toTempUnits, [MarshalAs(UnmanagedType.U1)] bool normalize)
		{
			return Module1.ConvertTemperatures(temps, numTemps, fromTempUnits, toTempUnits, normalize);
		}
	}
}
