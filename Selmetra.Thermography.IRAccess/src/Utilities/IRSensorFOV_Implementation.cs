using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

// Two implementation class instances to provide ISensorFOV and GPSData
// expected by our thermal image parsing modules to work on single-frame images.

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Thermal image parsing uses an ISensorFOV pointer when producing a parsed single-frame image.
    /// ISensorFOV interface declares the minimum interface needed for the IRSensorFOV_Implementation
    /// to be usable by thermal image parsers to hold, among other things, the height and width of
    /// the thermal pixel data for a given thermal image.
    /// </summary>
    public class IRSensorFOV_Implementation : ISensorFOV
    { 
        /// <summary>
        /// Always starts at the origin and is sized to the IR data, so the sensor view is the whole
        /// thermal image.
        /// </summary>
        private System.Drawing.Rectangle _irSensorRectangle;

        /// <summary>
        /// Default virtual constructor for the IRSensorFOV class hierarchy.
        /// </summary>
        /// <param name="imageInfo">ProtocolBuffers object holding size information need to create this instance.</param>
        public IRSensorFOV_Implementation(THERMAL_IMAGE_INFO_DATA_VGPB imageInfo)
        {
            // Width and height come straight from the image info record; their values are not
            // checked.
            _irSensorRectangle = new System.Drawing.Rectangle(0, 0, imageInfo.irDataWidth, imageInfo.irDataHeight);
        }

        /// <summary>
        /// Implementation for IsAdjustable virtual interface from ISensorFOV.
        /// </summary>
        /// <returns>Always false from this implementation.</returns>
        public virtual bool IsAdjustable
        {
            get 
            { 
                return false; 
            }
        }

        /// <summary>
        /// Get-accessor returns the _irSensorRectangle private field.
        /// </summary>
        public System.Drawing.Rectangle SensorLocation
        {
            get
            {
                return _irSensorRectangle;
            }
        }

        /// <summary>
        /// Implementation for GetXTravelLimit virtual interface from ISensorFOV.
        /// </summary>
        /// <param name="direction">Horizontal scan travel direction.</param>
        /// <returns>Always zero from this implementation.</returns>
        public virtual int GetXTravelLimit(int direction) 
        {
            return 0;
        }

        /// <summary>
        /// Implementation for GetYTravelLimit virtual interface from ISensorFOV.
        /// </summary>
        /// <param name="direction">Vertical scan travel direction.</param>
        /// <returns>Always zero from this implementation.</returns>
        public virtual int GetYTravelLimit(int direction) 
        {
            return 0;
        }

        /// <summary>
        /// Implementation for ZeroAdjustment virtual interface from ISensorFOV.
        /// </summary>
        /// <param name="zeroPoint">Adjustment zero postion in IR data panning boundaries.</param>
        /// <returns>Always return successful indicator value of 1 from this implementation.</returns>
        public int ZeroAdjustment(System.Drawing.Point zeroPoint)
        {
            // Reports success without changing any state.
            const int method_success = 1;

            return method_success;
        }

        /// <summary>
        /// Implementation for CurrentOffset virtual property-interface-accessor from ISensorFOV.
        /// </summary>
        public System.Drawing.Point CurrentOffset 
        {
            get
            {
                // The offset is always the origin; the setter ignores the value, so a single-frame
                // image cannot be panned.
                return new System.Drawing.Point(0, 0);
            }

            set
            {
            }
        }

        /// <summary>
        /// Implementation for GetImageOffsetDelta virtual interface from ISensorFOV.
        /// </summary>
        /// <param name="direction">Adjustment direction.</param>
        /// <returns>Always return origin point from this implementation.</returns>
        public System.Drawing.Point GetImageOffsetDelta(FusionAdjustmentDirection direction) 
        {
            return new System.Drawing.Point(0, 0);
        }

        /// <summary>
        /// Implementation for MoveX virtual interface from ISensorFOV.
        /// </summary>
        /// <param name="direction">Horizontal scan travel direction.</param>
        /// <param name="numPixels">Number of pixels of pan travel to be accomplished.</param>
        /// <returns>Always return zero pixel travel from this implementation.</returns>
        public int MoveX(int direction, int numPixels) 
        {
            const int zero_pixels_moved = 0;

            return zero_pixels_moved;
        }

        /// <summary>
        /// Implementation for MoveY virtual interface from ISensorFOV.
        /// </summary>
        /// <param name="direction">Vertical scan travel direction.</param>
        /// <param name="numPixels">Number of pixels of pan travel to be accomplished.</param>
        /// <returns>Always return zero pixel travel from this implementation.</returns>
        public int MoveY(int direction, int numPixels) 
        {
            const int zero_pixels_moved = 0;

            return zero_pixels_moved;
        }
    }

    /// <summary>
    /// Thermal image parsing uses a GPSData pointer when producing a parsed single-frame image.
    /// GPSData declares the minimum interface needed
    /// to be usable by thermal image parsers to make a GPS data record.
    /// </summary>
    public class GPSData_SingleFrameImplementation : GPSData
    {
        /// <summary>
        /// Null until New assigns it; the getters below return empty defaults when it is null.
        /// </summary>
        private GPS_READING _source;

        /// <summary>
        /// Factory method wrapping an existing GPS_READING object.
        /// </summary>
        /// <param name="source">Existing GPS_READING ProtocolBuffer object to be wrapped.</param>
        /// <returns>New instance holding the given source.</returns>
        public static GPSData_SingleFrameImplementation New(GPS_READING source)
        {
            // New is the only place _source is set, so an instance made any other way reports an
            // invalid reading.
            GPSData_SingleFrameImplementation retVal = new GPSData_SingleFrameImplementation();

            retVal._source = source;

            return retVal;
        }

        /// <summary>
        /// Implementation for GetGPSReadingValid virtual interface from GPSData.
        /// </summary>
        /// <param name="frameIndex">Frame index; not used by this single-frame implementation.</param>
        /// <returns>Validity indicator of the wrapped GPS reading.</returns>
        public bool GetGPSReadingValid(int frameIndex)
        {
            bool gpsIsValid = false;

            if (null != _source)
            {
                // Any non-zero readingValid counts as valid.
                gpsIsValid = (0 != _source.readingValid);
            }

            return gpsIsValid;
        }

        /// <summary>
        /// Implementation for GetGPSReading virtual interface from GPSData.
        /// </summary>
        /// <param name="frameIndex">Frame index; not used by this single-frame implementation.</param>
        /// <returns>GPS coordinate string of the wrapped GPS reading.</returns>
        public string GetGPSReading(int frameIndex)
        {
            string retVal = string.Empty;

            if (null != _source)
            {
                // Returns the stored string as is, which may itself be null even though the
                // default is an empty string.
                retVal = _source.gpsReading;
            }

            return retVal;
        }
    }
}
