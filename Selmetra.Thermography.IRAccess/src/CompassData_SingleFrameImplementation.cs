using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// This class implements Compass abstraction over <see cref="T_DATA_HEADER_V2"/>
    /// </summary>
    public class CompassData_SingleFrameImplementation : CompassData
    {
        /// <summary>
        /// Exactly one source is set by New. The protobuf reading takes priority, and if neither is
        /// set the getters return false or NaN.
        /// </summary>
        private COMPASS_READING _source;
        private T_DATA_HEADER_V2? _romulusSource;
        public static CompassData_SingleFrameImplementation New(COMPASS_READING source)
        {
            return new CompassData_SingleFrameImplementation() { _source = source };
        }

        public static CompassData_SingleFrameImplementation New(T_DATA_HEADER_V2 romulusSource)
        {
            return new CompassData_SingleFrameImplementation() { _romulusSource = romulusSource };
        }

        /// <summary>
        /// Tells if the right Compass data is present
        /// </summary>
        public bool GetCompassReadingValid(int frameIndex)
        {
            bool valid = false;
            if (_source != null)
            {
                valid = _source.compassValid != 0;
            }
            else if (_romulusSource.HasValue)
            {
                // A compassValid value of 0 means the reading is invalid. Any other value counts
                // as valid.
                valid = _romulusSource.Value.compassValid != 0;
            }
            return valid;
        }

        /// <summary>
        /// Get compass bearing for current frame
        /// </summary>
        /// <returns>Bearing in degrees (0 to 360)</returns>
        public double GetCompassBearing(int frameIndex)
        {
            double bearing = double.NaN;

            if (_source != null)
            {
                bearing = _source.compassBearing;
            }
            else if (_romulusSource.HasValue)
            {
                bearing = _romulusSource.Value.compassBearing;
            }

            return bearing;
        }

        /// <summary>
        /// Get the compass pitch for the current frame.
        /// </summary>
        /// <returns>Pitch in degrees (-90 to 90)</returns>
        public double GetCompassPitch(int frameIndex)
        {
            double pitch = double.NaN;

            if (_source != null)
            {
                pitch = _source.compassPitch;
            }
            else if (_romulusSource.HasValue)
            {
                pitch = _romulusSource.Value.compassPitch;
            }

            return pitch;
        }
    }
}
