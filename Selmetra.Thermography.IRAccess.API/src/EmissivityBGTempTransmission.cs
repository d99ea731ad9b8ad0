/*
 * Exposes an image's radiometric inputs (emissivity, background temperature, transmission
 * coefficient, humidity percent and distance in meters) and converts between raw sensor values and
 * Celsius. Every setter returns a value of the type it accepts rather than void. The per-frame
 * conversions and the re-evaluation method take emissivity, background temperature and
 * transmission as explicit arguments.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [Guid("62B79536-AF8A-48FD-ABF2-EE20E3863ECB")]
    public interface EmissivityBGTempTransmission
    {
        /// <summary>
        /// The Description attributes attach help text to the emissivity members that can be read
        /// through reflection.
        /// </summary>
        [DispId(20)]
        [Description("Use this method to obtain the emissivity value of the image")]
        Double GetEmissivity();

        [DispId(21)]
        [Description("Use this method to set a new emissivity value for the image")]
        Double SetEmissivity(Double newEmissivity);

        [DispId(22)]
        Double GetBackgroundTemp([In] TemperatureUnit desiredTempUnits);

        /// <summary>
        /// The background temperature is passed with its own TemperatureUnit, whereas the
        /// conversion methods below take bgTempC in Celsius.
        /// </summary>
        [DispId(23)]
        Double SetBackgroundTemp([In] Double newBgTemp, [In] TemperatureUnit newBgTempUnits);

        // Transmission API
        //
        float GetTransmissionCorrectionCoefficient();
        /// <summary>
        /// Transmission travels as float, while humidity and distance below are whole ints, so
        /// fractional percent or meter values cannot be passed.
        /// </summary>
        float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff);

        // Humidity Percent API
        //
        int GetHumidityPercent();
        int SetHumidityPercent(int humidityPercent);

        // Distance API
        //
        int GetDistanceMeters();
        int SetDistanceMeters(int distanceMeters);

        // Transmission API
        //
        float GetHumidityTransmission();

        // Conversion and control APIs
        //
        double GetTemperatureValueUnderDifferentAssumptions(double temperatureC
        , double origEmiss, double origBGTemp, double origTransmission
        , double newEmiss, double newBGTemp, double newTransmission);
        /// <summary>
        /// These two methods go in opposite directions for one frame: sensor value to Celsius, and
        /// Celsius back to a sensor value.
        /// </summary>
        double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff);
        double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff);
    }
}
