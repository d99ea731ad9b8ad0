using Selmetra.Thermography.IRData;
using ClrMarshal;

#pragma warning disable 1591

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// derived class for storing the uinverse tables as generated in the camware.
    /// On the top level, one table exists, that refers to different temperature ranges.
    /// </summary>
    internal sealed partial class UInverseTableGladiator : UInverseTableBase
    {
        #region constants

        //
        // up to 1022 table entries...
        //
        private const int MAX_UINVERSE_TABLE_ENTRIES_GLADIATOR            = 1022;
        /// <summary>
        /// Step 8 matches a shift of 3 (2^3 = 8). The two constants must be changed together.
        /// </summary>
        private const int PRECISE_COMPUTATION_STEP                        = 8;
        private const int PRECISE_COMPUTATION_STEP_SHIFT                  = 3;
        /// <summary>
        /// Gladiator sensor values are non-negative and fit in a signed short, from 0 to 32767.
        /// </summary>
        private const short MIN_SENSOR_VALUE                              = 0;
        private const short MAX_SENSOR_VALUE                              = 32767;
        #endregion

        /// <summary>
        /// Both fields start at 0 until a derived initializer sets them.
        /// </summary>
        private float _lowestTemp;
        private float _highestTemp;

        #region constructors

        protected UInverseTableGladiator()
        {
            _lowestTemp                                       = 0f;
            _highestTemp                                      = 0f;
        }
        #endregion

        /// <summary>
        /// Static, so callers can get the bounds without a table instance.
        /// </summary>
        public static int GetMinPossibleSensorValue()
        {
            // short
            return MIN_SENSOR_VALUE;
        }

        public static int GetMaxPossibleSensorValue()
        {
            // short
            return MAX_SENSOR_VALUE;
        }
    }
}

#pragma warning restore 1591
