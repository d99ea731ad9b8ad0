/*
 * Treats two sensor points as equal when their Y positions match, whatever their X, readings or
 * colors, for both power and temperature points.
 */
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Compares sensor points by their Y location on the sensor.
    /// </summary>
    public class YCompare : IEqualityComparer<SensorPowerPoint>, IEqualityComparer<SensorTemperaturePoint>
    {
        public bool Equals(SensorPowerPoint pointA, SensorPowerPoint pointB) { return (pointA.Y == pointB.Y); }

        /// <summary>
        /// Hashes only Y so that points Equals calls equal always share a hash code.
        /// </summary>
        public int GetHashCode(SensorPowerPoint point) { return point.Y.GetHashCode(); }

        public bool Equals(SensorTemperaturePoint pointA, SensorTemperaturePoint pointB) { return (pointA.Y == pointB.Y); }

        public int GetHashCode(SensorTemperaturePoint point) { return point.Y.GetHashCode(); }
    }
}
