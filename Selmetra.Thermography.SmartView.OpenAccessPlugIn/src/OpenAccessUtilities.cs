using System;
using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    /// <summary>
    /// This class provides static utilities to be used in various places needed for work
    /// with open access
    /// </summary>
    public class OpenAccessUtilities
    {
        /// <summary>
        /// SubsampleForChangedSize()
        /// 
        /// Given a list of sensor temperature points which make sense for one sensor size, we need
        /// to convert these so that they make sense for a different sensor size.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="originalSensorSize"></param>
        /// <param name="desiredSensorSize"></param>
        /// <returns></returns>
        static public List<SensorTemperaturePoint> SubsampleForChangedSize(
            List<SensorTemperaturePoint> src,
            Size originalSensorSize,
            Size desiredSensorSize)
        {
            // When sizes match the same list instance is returned, not a copy.
            List<SensorTemperaturePoint> retVal = null;

            if (!originalSensorSize.Equals(desiredSensorSize))
            {
            }
            else
            {
                retVal = src;
            }
            
            return retVal;
        }

    }
}
