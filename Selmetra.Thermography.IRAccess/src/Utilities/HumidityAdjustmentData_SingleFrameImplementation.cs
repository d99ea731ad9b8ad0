namespace Selmetra.Thermography.IRAccess.Utilities
{
    using Selmetra.Thermography.IRAccess.ProtocolBuffers;

    /// <summary>
    /// Relative humidity data backed by a humidity adjustment record in the IR file.
    /// </summary>
    public class HumidityAdjustmentData_SingleFrameImplementation : RelativeHumidityData
    {
        /// <summary>
        /// Null means no backing record; the getter and setter then return NaN and store nothing.
        /// </summary>
        private Selmetra.Thermography.IRAccess.ProtocolBuffers.HUMIDITY_ADJUSTMENT _source;

        public static HumidityAdjustmentData_SingleFrameImplementation New(Selmetra.Thermography.IRAccess.ProtocolBuffers.HUMIDITY_ADJUSTMENT source)
        {
            return new HumidityAdjustmentData_SingleFrameImplementation()
            {
                _source = source
            };
        }

        /// <summary>
        /// Returns the stored fraction, or NaN when there is no source.
        /// </summary>
        public double GetRelativeHumidity()
        {
            double humidityAdjustment = double.NaN;

            if (this._source != null)
            {
                humidityAdjustment = this._source.humidityAdjustment;
            }

            return humidityAdjustment;
        }

        /// <summary>
        /// Clamps the value to 0..1 before storing it and returns what was stored. NaN fails both
        /// comparisons and is stored as-is.
        /// </summary>
        public double SetRelativeHumidity(double value)
        {
            double humidityAdjustment = double.NaN;

            if (this._source != null)
            {
                // The relative humidity must be stored as a fraction in the range 0..1; values outside
                // that range are clamped to the limits. Change with caution.
                if (value < 0 )
                {
                    value = 0;
                }
                if (value > 1)
                {
                    value = 1;
                }
                this._source.humidityAdjustment = value;

                humidityAdjustment = this._source.humidityAdjustment;
            }

            return humidityAdjustment;
        }
    }
}
