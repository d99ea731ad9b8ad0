using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// This class implements access to per-frame Air Temperature
    /// </summary>
    public class AirTemperatureAdjustmentData_SingleFrameImplementation : AirTemperatureData
    {
        private AIR_TEMPERATURE_ADJUSTMENT _source;
        /// <summary>
        /// A null source is allowed. The getter then returns NaN and the setter becomes a no-op.
        /// </summary>
        public static AirTemperatureAdjustmentData_SingleFrameImplementation New(AIR_TEMPERATURE_ADJUSTMENT source)
        {
            return new AirTemperatureAdjustmentData_SingleFrameImplementation() { _source = source };
        }

        /// <summary>
        /// Get the Air Temperature for the frame.
        /// </summary>
        public double GetAirTemperature()
        {
            double airTemp = double.NaN;

            if (_source != null)
            {
                airTemp = _source.airTemperatureAdjustment;
            }
            return airTemp;
        }

        /// <summary>
        /// Set the Air Temperature for the frame.
        /// </summary>
        public double SetAirTemperature(double value)
        {
            double airTemp = double.NaN;

            if (_source != null)
            {
                // Values are clamped to -45..60, so 70 is stored as 60. The return value is what
                // was actually stored, or NaN when there is no source.
                if(value < -45.0) // (Min limit) APO-5207
                {
                    value = -45.0;
                }

                if(value > 60.0) // (Max limit) APO-5320
                {
                    value = 60.0;
                }
                _source.airTemperatureAdjustment = value;
                airTemp = _source.airTemperatureAdjustment;
            }
            return airTemp;
        }
    }
}
