/*
 * Stores emissivity, background temperature and transmissivity as plain fields behind the
 * EmissivityBGTempTransmission interface, and instances are made only through New. The background
 * temperature is always kept in Celsius, and TemperatureMath converts it on every get and set, so
 * callers can pass and receive any TemperatureUnit.
 */
using System.Collections.Concurrent;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using ProtoBuf;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public class EBTShim : EmissivityBGTempTransmission
    {
        /// <summary>
        /// New forwards to the private constructor, which sets all three fields from the arguments.
        /// </summary>
        public static EBTShim New(double emissivity, double backgroundTempInCelsius, double transmissivity)
        {
            return new EBTShim(emissivity, backgroundTempInCelsius, transmissivity);
        }

        private double _emissivity = 1.0;
        private double _backgroundTempInCelsius = -274.15;
        private double _transmissivity = 1.0;

        private EBTShim(double emissivity, double backgroundTempInCelsius, double transmissivity)
        {
            _emissivity = emissivity;
            _backgroundTempInCelsius = backgroundTempInCelsius;
            _transmissivity = transmissivity;
        }

        public double GetEmissivity()
        {
            return _emissivity;
        }
        public double SetEmissivity(double newEmissivity)
        {
            _emissivity = newEmissivity;
            return _emissivity;
        }
        public double GetBackgroundTemp(TemperatureUnit desiredTempUnits)
        {
            // The stored value is Celsius, so conversion runs from Celsius to the requested unit
            // on each read.
            return TemperatureMath.ConvertTemperatureUnits(_backgroundTempInCelsius,
                TemperatureUnit.Celsius,
                desiredTempUnits);
        }
        /// <summary>
        /// Converts the input to Celsius before storing it, but returns newBgTemp unchanged in the
        /// caller's units. For example, passing 32 with Fahrenheit returns 32, while the field
        /// holds the Celsius value from TemperatureMath.
        /// </summary>
        public double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
        {
            _backgroundTempInCelsius = TemperatureMath.ConvertTemperatureUnits(newBgTemp,
                newBgTempUnits,
                TemperatureUnit.Celsius);

            return newBgTemp;
        }

        public float GetTransmissionCorrectionCoefficient()
        {
            // Stored as a double and narrowed to float on read, so values that a float cannot hold
            // exactly are rounded.
            return (float)_transmissivity;
        }
        public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
        {
            // The float is widened to double for storage, so the returned float always equals the
            // argument.
            _transmissivity = transmissionCorrectionCoeff;
            return (float)_transmissivity;
        }
        public double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
        {
            return double.NaN;
        }
        public double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
        {
            return double.NaN;
        }
        public double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
        {
            return double.NaN;
        }
        public int GetHumidityPercent()
        {
            return 0;
        }
        public int SetHumidityPercent(int humidityPercent)
        {
            return 0;
        }
        public int GetDistanceMeters()
        {
            return 0;
        }
        public int SetDistanceMeters(int distanceMeters)
        {
            return 0;
        }
        public float GetHumidityTransmission()
        {
            return 1.0f;
        }
    }
}
