using System;
using Selmetra.Thermography.IRData;

namespace Selmetra.Thermography.IRImage
{
    // The radiometric conversions of the FlexCam and Gladiator U-inverse tables and of the
    // Nemesis sensor, whose native formulas did not come with the port (only the coefficients
    // are read). Until they are ported the tables cannot be made: New reports 50 (not
    // supported), so the sensors of these families are not created, and the Nemesis conversion
    // reports 50.
    internal sealed partial class UInverseTableFlexCam
    {
        public static UInverseTableFlexCam New(IIRImageCoefficientsFlexCam coeffs, ref int err)
        {
            err = 50;
            return null;
        }

        public override unsafe int ComputeTempConversionTableForSensorDataRange(Int16 lowSensorValue, Int16 highSensorValue, void* conversionTable,
            float em, float transmissionCoeff, float bgTempC)
        {
            throw new NotSupportedException("The FlexCam U-inverse conversion is not ported.");
        }

        public override int ConvertTempC2SensorValue(float tempC, float em, float transmissionFactor, float bgTempC)
        {
            throw new NotSupportedException("The FlexCam U-inverse conversion is not ported.");
        }
    }

    internal sealed partial class UInverseTableGladiator
    {
        public static UInverseTableGladiator New(IIRImageCoefficientsGladiator coeffs, ref int err)
        {
            err = 50;
            return null;
        }

        public override unsafe int ComputeTempConversionTableForSensorDataRange(Int16 lowSensorValue, Int16 highSensorValue, void* conversionTable,
            float em, float transmissionCoeff, float bgTempC)
        {
            throw new NotSupportedException("The Gladiator U-inverse conversion is not ported.");
        }

        public override int ConvertTempC2SensorValue(float tempC, float em, float transmissionFactor, float bgTempC)
        {
            throw new NotSupportedException("The Gladiator U-inverse conversion is not ported.");
        }
    }

    internal partial class IRSensorNemesis
    {
        protected override unsafe int ComputeTempConversionTableForSensorDataRange(int lowSensorValue, int highSensorValue, void* conversionTable,
            float em, float transmissionCoeff, float bgTempC)
        {
            return 50;
        }
    }
}
