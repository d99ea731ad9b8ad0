using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation {
    /// <summary>
    /// Fixed-point temperature frame. The format, scale and capture parameters are constants, and
    /// the matching public fields are not read by these properties.
    /// </summary>
    public class IRDataFrame_Daytona_IS3 : IRDataFrame {
        #region Member Variables

        public int frameIndex;
        public int irDataWidth;
        public int irDataHeight;
        public ProtocolBuffers.IR_DATA_FORMAT irDataFormat;
        public int irScaleFactor;
        public float capturedEmissivity;
        public float capturedBackgroundTempC;
        public float capturedTransmissionFactor;
        public int[,] _pixelData;
        int _calRangeIndex;
        public DISTANCE_READING _distanceReading;
        public FRAME_PALETTESCALE_RANGE _cameraPaletteScaling;


        #endregion Member Variables

        #region IRDataFrame interface

        /// <summary>
        /// returns the index of this image in the base image's attached movie frame sequence
        /// </summary>
        public int FrameIndex {
            get {
                return frameIndex;
            }
        }

        public int IRDataWidth {
            get {
                return irDataWidth;
            }
        }

        public int IRDataHeight {
            get {
                return irDataHeight;
            }
        }

        /// <summary>
        /// Returns the IR data format
        /// For Falcon and Earlier: IR_DATA_FORMAT_CAMERA_NATIVE
        /// For Instaview  and later: IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE
        /// </summary>
        public IR_DATA_FORMAT IRDataFormat {
            get {
                return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_FIXEDPOINTTEMPERATURE;
            }
        }

        /// <summary>
        /// ScaleFactor==X which means t=(deg C)*X 
        /// For Instaview and Kudu, a value of 10 which means t = (degC*10).<br/>
        /// 10 means a value of (100*10)+100 = Temperature 110 degC
        /// 
        /// Yet another different property (See IRPalette) is also set in the IR_DATA Frame in the sensor. 
        /// </summary>
        public int IRScaleFactor {
            get {
                // Pixel values are degrees C times 10, so a stored value of 235 means 23.5 degC.
                return 10;
            }
        }

        public float CapturedEmissivity {
            get {
                // Capture parameters are fixed at emissivity 0.95, background 20 degC and
                // transmission 1.0, not read from the frame.
                return 0.95f;
            }
        }

        public float CapturedBackgroundTempC {
            get {
                return 20.0f;
            }
        }

        public float CapturedTransmissionFactor {
            get {
                return 1.0f;
            }
        }

        public int[,] PixelData {
            get {
                return _pixelData;
            }
            // Unlike the other frame types, the pixel data can be replaced after the frame is
            // built.
            set {
                _pixelData = value;
            }
        }

        public int CalRangeIndex {
            get {
                return _calRangeIndex;
            }
            set {
                _calRangeIndex = value;
            }
        }

        public DISTANCE_READING DistanceReading {
            get {
                return _distanceReading;
            }
        }

        public FRAME_PALETTESCALE_RANGE CameraPaletteScaling {
            get {
                return _cameraPaletteScaling;
            }
        }

        public int[][] PixelData_Jagged {
            get {
                throw new System.NotSupportedException();
            }
        }

        public MarkerStatistics MarkerStats {
            get {
                throw new System.NotSupportedException();
            }
        }

        public int GetPixelValue(System.Drawing.Point index) {
            return PixelData[index.X, index.Y];
        }

        public MarkerStatistics ComputeStats(System.Drawing.Rectangle region) {
            throw new System.NotSupportedException();
        }

        #endregion IRDataFrame interface
    }

}
