using System;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /**
     * @brief DistanceMeasurement_SingleFrameImplementation holds the distance reading that is relevant to one single frame 
     * within a sequence. A reading is valid when it is a number of zero or more millimeters.
     */
    public class DistanceMeasurement_SingleFrameImplementation : DistanceMeasurementData
    {
        DISTANCE_READING _source;

        public static DistanceMeasurement_SingleFrameImplementation New(DISTANCE_READING source)
        {
            return new DistanceMeasurement_SingleFrameImplementation
            {
                _source = source
            };
        }

        public bool DistanceMeasurementValid
        {
            get
            {
                bool returnValue = false;
                if (_source != null)
                {
                    if (float.IsNaN(_source.distanceInMillimeters))
                    {
                        returnValue = false;
                    }
                    else if (_source.distanceInMillimeters >= 0)
                    {
                        returnValue = true;
                    }
                }

                return returnValue;
            }
        }
        public double DistanceMeasurementInMillimeters
        {
            get
            {
                double returnValue = Double.NaN;
                if (_source != null)
                {
                    returnValue = (double)_source.distanceInMillimeters;
                }
                return returnValue;
            }
        }
    }
}
