/*
 * Treats two sensor points as equal when their X positions match, whatever their Y, readings or
 * colors, for both power and temperature points.
 */
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Compares sensor points by their X location on the sensor.
    /// </summary>
    public class XCompare : IEqualityComparer<SensorPowerPoint>, IEqualityComparer<SensorTemperaturePoint>
    {
        public bool Equals(SensorPowerPoint pointA, SensorPowerPoint pointB) { return (pointA.X == pointB.X); }

        /// <summary>
        /// Hashes only X so that points Equals calls equal always share a hash code.
        /// </summary>
        public int GetHashCode(SensorPowerPoint point) { return point.X.GetHashCode(); }

        public bool Equals(SensorTemperaturePoint pointA, SensorTemperaturePoint pointB) { return (pointA.X == pointB.X); }

        public int GetHashCode(SensorTemperaturePoint point) { return point.X.GetHashCode(); }
    }
}
