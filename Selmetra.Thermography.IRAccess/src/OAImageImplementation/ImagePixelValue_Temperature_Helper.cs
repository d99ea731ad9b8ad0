/*
 * Adapts a temperature source and a normalized-power source to the shared pixel-value interface,
 * so callers can read either kind of data the same way. Each adapter keeps one typed source, set
 * through the object-typed DataSource property, and every method forwards its arguments to that
 * source and returns its answer unchanged. DataSource has to be set before any other call, because
 * no method checks the field for null.
 */
using Selmetra.Thermography.IRAccess.OAImageImplementation;

using System.Drawing;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// Adapts a temperature source to the generic pixel-value interface, with all values in
    /// Celsius.
    /// </summary>
    public class ImagePixelValue_Temperature_Helper : ImagePixelValueSource
    {
        /// <summary>
        /// Stays null until DataSource is set, and every forwarding method uses it without a check.
        /// </summary>
        private ImageTemperatureSource _dataSource;
        public object DataSource
        {
            get { return _dataSource; }
            // A value of the wrong type becomes null, and the later calls will then throw.
            set { _dataSource = value as ImageTemperatureSource; }
        }

        public float[,] GetPixelValues(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
        {
            // The values come back in Celsius, and the PIP scaling flag and ebtInfo are passed
            // through as given.
            return this._dataSource.GetTemperatureValuesCelsius(frameIndex, scaledToPIPDimensions, ebtInfo);
        }

        public float[,] GetPixelValues(int frameIndex, Rectangle region, EmissivityBGTempTransmission ebtInfo)
        {
            return this._dataSource.GetTemperatureValuesCelsius(frameIndex, region, ebtInfo);
        }

        public float GetPixelValue(int frameIndex, System.Drawing.Point p, EmissivityBGTempTransmission ebtInfo)
        {
            return this._dataSource.GetTemperatureValueCelsius(frameIndex, p, ebtInfo);
        }

        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            // This overload leaves the EBT choice to the source, while the next overload passes
            // ebtInfo explicitly.
            return this._dataSource.GetMinMax(frameIndex, out minFrameValue, out maxFrameValue);
        }

        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue, Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission ebtInfo)
        {
            return this._dataSource.GetMinMax(frameIndex, out minFrameValue, out maxFrameValue, ebtInfo) ;
        }

        public float[] GetEnergyToPixelValueTable(int calRangeIndex, Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            // Maps to the source's Celsius table, so this adapter's pixel values are temperatures
            // and the energy bounds come from that table.
            return this._dataSource.GetEnergyToCelsiusTemperatureTable(calRangeIndex, ebtInfo, out minEnergy, out maxEnergy);
        }
    }

    /// <summary>
    /// Adapts a normalized-power source to the pixel-value interface. ebtInfo is accepted but not
    /// passed on by the value getters.
    /// </summary>
    public class ImagePixelValue_NormalizedPower_Helper : ImagePixelValueSource
    {
        private ImageNormalizedPowerSource _dataSource;
        public object DataSource
        {
            get { return _dataSource; }
            // Uses the same as-cast as the temperature adapter, so an object of another type
            // leaves the field null.
            set { _dataSource = value as ImageNormalizedPowerSource; }
        }

        public float[,] GetPixelValues(int frameIndex, bool scaledToPIPDimensions, EmissivityBGTempTransmission ebtInfo)
        {
            return this._dataSource.GetNormalizedPowerValues(frameIndex, scaledToPIPDimensions);
        }

        public float[,] GetPixelValues(int frameIndex, Rectangle region, Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission ebtInfo)
        {
            return this._dataSource.GetNormalizedPowerValues(frameIndex, region);
        }

        public float GetPixelValue(int frameIndex, System.Drawing.Point p, Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission ebtInfo)
        {
            return this._dataSource.GetNormalizedPowerValue(frameIndex, p);
        }

        public bool GetMinMax(int frameIndex, out float minFrameValue, out float maxFrameValue)
        {
            // This adapter has only the GetMinMax overload without ebtInfo.
            return this._dataSource.GetMinMax(frameIndex, out minFrameValue, out maxFrameValue);
        }

        public float[] GetEnergyToPixelValueTable(int calRangeIndex, Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission ebtInfo, out int minEnergy, out int maxEnergy)
        {
            // Unlike the value getters above, this method does pass ebtInfo on to the source.
            return _dataSource.GetEnergyToPixelValueTable(calRangeIndex, ebtInfo, out minEnergy, out maxEnergy);
        }
    }
}
