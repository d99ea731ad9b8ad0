/*
 * Holds the emissivity, background temperature, transmission factor, humidity and distance of one
 * thermal image, and lets callers read and change them. New looks in the loaded source dictionary
 * under Images, then Main, for an encoded image-info buffer or a JSON image-info entry, and
 * LoadFrom copies the chosen buffer into the instance. Every getter and setter then works on that
 * one held buffer. Humidity and distance share a single packed integer, so each of their setters
 * reads the other field back before repacking.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;


using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class EBT_Implementation : EmissivityBGTempTransmission
    {

        /// <summary>
        /// The whole loaded source dictionary, kept as passed to New.
        /// </summary>
        Dictionary<string, object> _sourceData;
        /// <summary>
        /// The image-info record that all getters and setters read and write.
        /// </summary>
        THERMAL_IMAGE_INFO_DATA_VGPB _ebtDataBuffer;

        /// <summary>
        /// Records whether a double-resolution IR data entry was present under Main when New ran.
        /// </summary>
        bool _doubleResIRDataExists;

        /// <summary>
        /// Extinction coefficients with 101 entries, indexed directly by humidity percent 0 to 100.
        /// GetHumidityPercent keeps the index in that range by mapping anything above 100 to 0.
        /// </summary>
        static readonly float[] RH_ExtCoeff_LUT = new float[]
        {
            0f, 0.009f, 0.009f, 0.009f, 0.009f, 0.009f, 0.009f, 0.0091f, 0.0091f, 0.0091f,
            0.0091f, 0.0092f, 0.0092f, 0.0092f, 0.0093f, 0.0093f, 0.0093f, 0.0094f, 0.0094f, 0.0095f,
            0.0095f, 0.0096f, 0.0097f, 0.0097f, 0.0098f, 0.0099f, 0.0099f, 0.01f, 0.0101f, 0.0102f,
            0.0103f, 0.0104f, 0.0105f, 0.0106f, 0.0107f, 0.0108f, 0.0109f, 0.011f, 0.0111f, 0.0112f,
            0.0114f, 0.0115f, 0.0116f, 0.0118f, 0.0119f, 0.012f, 0.0122f, 0.0123f, 0.0125f, 0.0127f,
            0.0128f, 0.013f, 0.0132f, 0.0134f, 0.0135f, 0.0137f, 0.0139f, 0.0141f, 0.0143f, 0.0145f,
            0.0147f, 0.015f, 0.0152f, 0.0154f, 0.0156f, 0.0159f, 0.0161f, 0.0164f, 0.0166f, 0.0169f,
            0.0171f, 0.0174f, 0.0177f, 0.0179f, 0.0182f, 0.0185f, 0.0188f, 0.0191f, 0.0194f, 0.0197f,
            0.02f, 0.0204f, 0.0209f, 0.0215f, 0.0223f, 0.0233f, 0.0244f, 0.0258f, 0.0273f, 0.0291f,
            0.0311f, 0.0333f, 0.0358f, 0.0386f, 0.0416f, 0.045f, 0.0525f, 0.0661f, 0.0829f, 0.1f,
            0.1145f
        };

        #region housekeeping methods

        /// <summary>
        /// Returns null unless one of the two image-info sources yields a buffer. When both the
        /// encoded buffer and the JSON entry are present, the JSON-derived instance replaces the
        /// first one.
        /// </summary>
        public static EBT_Implementation New(ref Dictionary<string, object> sourceData)
        {
            EBT_Implementation ret = null;

            object irImageInfo = null;
            object irImageInfoJSON = null;
            bool doubleResIRDataExists = false;

            // Get the EBT data
            object images = null;
            // Each missing level (no Images entry, a non-dictionary value, no Main) leaves both
            // info objects null, so New returns null.
            sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Images"), out images);
            if (images != null)
            {
                Dictionary<string, object> imagesDict = images as Dictionary<string, object>;
                if (imagesDict != null)
                {
                    object irData = null;
                    if (imagesDict.TryGetValue("Main", out irData))
                    {
                        Dictionary<string, object> main = irData as Dictionary<string, object>;
                        if (main != null)
                        {
                            object irx2 = null;
                            main.TryGetValue(ZipFileLoader.GetKeyFor("IRImageInfo.gpbenc"), out irImageInfo);
                            main.TryGetValue("IRImageInfo.json", out irImageInfoJSON);
                            // Only the presence of the double-resolution data matters here. Its
                            // value is never read.
                            doubleResIRDataExists = main.TryGetValue(ZipFileLoader.GetKeyFor("IRx2.data"), out irx2);
                        }
                    }
                }
            }

            // The encoded entry counts only if it already is a deserialized buffer object; any
            // other type is ignored.
            if (irImageInfo != null)
            {
                THERMAL_IMAGE_INFO_DATA_VGPB irImageInfoBuffer = irImageInfo as THERMAL_IMAGE_INFO_DATA_VGPB;
                if (irImageInfoBuffer != null)
                {
                    ret = new EBT_Implementation();

                    ret._sourceData = sourceData;
                    ret._doubleResIRDataExists = doubleResIRDataExists;

                    ret.LoadFrom(ref irImageInfoBuffer);
                }
            }

            if (irImageInfoJSON != null)
            {
                // The JSON path reads image info for index 0 through the helper, using the full
                // source dictionary rather than the Main entry found above.
                THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(0, sourceData);
                if (imageInfo != null)
                {
                    ret = new EBT_Implementation();

                    ret._sourceData = sourceData;
                    ret._doubleResIRDataExists = doubleResIRDataExists;

                    ret.LoadFrom(ref imageInfo);
                }
            }
            return ret;
        }

        /// <summary>
        /// Normalises an emissivity given as a percent, for example 95 becomes 0.95. Values of 1.0
        /// or below, and of 100 or above, are stored unchanged.
        /// </summary>
        bool LoadFrom(ref THERMAL_IMAGE_INFO_DATA_VGPB ebtDataBuffer)
        {
            _ebtDataBuffer = ebtDataBuffer;
            if (_ebtDataBuffer.capturedEmissivity > 1.0f &&
                _ebtDataBuffer.capturedEmissivity < 100.0f)
            {
                _ebtDataBuffer.capturedEmissivity /= 100.0f;
            }

            return true;
        }

        #endregion housekeeping methods

        #region Base interface implmentation methods

        public double GetEmissivity()
        {
            return _ebtDataBuffer.capturedEmissivity;
        }

        public double SetEmissivity(double newEmissivity)
        {
            _ebtDataBuffer.capturedEmissivity = (float)newEmissivity;
            return _ebtDataBuffer.capturedEmissivity;
        }

        public double GetBackgroundTemp([In] TemperatureUnit desiredTempUnits)
        {
            // The background temperature is stored in Celsius and converted to the requested unit
            // on every read.
            return TemperatureMath.ConvertTemperatureUnits(_ebtDataBuffer.capturedBackgroundTempC, TemperatureUnit.Celsius, desiredTempUnits);
        }

        public double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
        {
            // The value is converted to Celsius for storage, but the method returns the argument
            // in the caller's own unit.
            _ebtDataBuffer.capturedBackgroundTempC = (float)TemperatureMath.ConvertTemperatureUnits(newBgTemp, newBgTempUnits, TemperatureUnit.Celsius);
            return newBgTemp;
        }

        public float GetTransmissionCorrectionCoefficient()
        {
            // A NaN stored factor is reported as 1.0, meaning no transmission correction.
            if (Double.IsNaN(_ebtDataBuffer.capturedTransmissionFactor))
            {
                return 1.0f;
            }
            else
            {
                return _ebtDataBuffer.capturedTransmissionFactor;
            }
        }

        public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
        {
            _ebtDataBuffer.capturedTransmissionFactor = transmissionCorrectionCoeff;
            return _ebtDataBuffer.capturedTransmissionFactor;
        }

        public int GetHumidityPercent()
        {
            // Humidity sits in the top 8 bits of the packed value and distance in the low 24 bits.
            int fRet = (_ebtDataBuffer.encoded_humidity_coeffs >> 24) & 0xFF;

            if (fRet > 100) // out of range value
                fRet = 0;

            return fRet;
        }

        public int SetHumidityPercent(int humidityPercent)
        {
            // Out-of-range input returns 0 and leaves the stored humidity unchanged.
            if ((humidityPercent < 0) || (humidityPercent > 100)) // out of range value
                return 0;

            int dist = this.GetDistanceMeters();

            // For example, humidity 45 with distance 1200 packs to 45 × 16777216 + 1200 =
            // 754975920. 100 << 24 still fits in a positive int.
            int distance_and_humidity = (humidityPercent << 24) + dist;
            _ebtDataBuffer.encoded_humidity_coeffs = distance_and_humidity;

            return this.GetHumidityPercent();
        }

        public int GetDistanceMeters()
        {
            int fRet = (_ebtDataBuffer.encoded_humidity_coeffs >> 0) & 0x00FFFFFF;  // lower 24 bits are distance

            return fRet;
        }


        public int SetDistanceMeters(int distanceMeters)
        {
            // A rejected distance returns 0 and leaves the packed value unchanged.
            if ((distanceMeters < 0) || (distanceMeters > 0x00FFFFFF))  // out of range value - only 24 bits available for distance
                return 0;

            int hum = this.GetHumidityPercent();

            // The humidity read back has already been clamped by GetHumidityPercent, so a stored
            // value above 100 is rewritten as 0 here.
            int distance_and_humidity = (hum << 24) + distanceMeters;
            _ebtDataBuffer.encoded_humidity_coeffs = distance_and_humidity;

            return this.GetDistanceMeters();
        }

        public float GetHumidityTransmission()
        {
            // The stored distance is divided by 1000 before it is used in the exponent.
            float distMeters = (float)this.GetDistanceMeters() / 1000U;
            int hum = this.GetHumidityPercent();

            float humidCoeff = RH_ExtCoeff_LUT[hum];

            // Tr = e^(−d × k). For example, distance 2000 and humidity 50 give d = 2 and k =
            // 0.0128, so the exponent is −0.0256 and Tr ≈ 0.9747.
            double exponent = -1.0f * (float)distMeters * humidCoeff;
            float Tr = (float)Math.Pow(Math.E, exponent);

            // A zero distance or a humidity of 0 (table entry 0) makes the exponent zero, so the
            // result is exactly 1.0.
            if ((Tr == 1.0f) || (exponent == 0))
                Tr = 1.0f;

            return Tr;
        }

        #endregion Base driver interface implementation methods

        #region IR temperature calculatins methods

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

        #endregion IR temperature calculatins methods
    }
}
