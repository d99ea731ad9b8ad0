/*
 * Builds a single IR frame from a raw byte buffer that holds one byte per pixel, row by row. New
 * creates the provider and calls Load, which fills a 102-by-77 ushort array indexed [x, y] and may
 * rotate it through PixelUtilities.RotateImg. GetIRDataFrameForSingleFrame then wraps those pixels
 * once, as ints, in an IRDataFrame_ComboTool and caches that frame for later calls.
 */
using System;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation {
	public class FrameData_ComboTool : SingleFrameDataProvider {
        #region Member Variables

        private IRDataFrame_ComboTool _dataFrame;
        private ushort[,] _pixels;
        private ushort[,] _pixels_Enhanced;
        private byte[] _frameHeader;
        private ProtocolBuffers.ATTACHMENT_DATA_VGPB _headerAsAttachment;

        #endregion Member Variables

        #region Public API

        /// <summary>
        /// The bool from Load is dropped, so a null buffer still yields a provider, and its frame
        /// getter then returns null.
        /// </summary>
        public static FrameData_ComboTool New(byte[] rawData_baseFrame, int rotateAngleOnLoad) {
			var retVal =  new FrameData_ComboTool();
			retVal.Load(rawData_baseFrame, rotateAngleOnLoad);
			return retVal;
		}


		#endregion Public API

		#region Private

        private FrameData_ComboTool() { }

		private bool Load(byte[] rawData, int rotateAngleOnLoad) {
			bool retVal = false;
			if (rawData != null) {
				// Width 102 and height 77 need at least 7854 bytes; a shorter buffer throws
				// IndexOutOfRangeException from the copy loop.
				retVal = Load(102, 77, rawData, rotateAngleOnLoad);
            }

			return retVal;
		}

		private bool Load(int width, int height, byte[] rawData, int rotateAngleOnLoad) {
			bool retVal = false;
			if (rawData != null) {
				int currOffset = 0;
				_pixels = new UInt16[width, height];
				// y is the outer loop, so bytes fill one row at a time: byte 0 goes to [0,0], byte
				// 1 to [1,0] and byte 102 to [0,1]. Each byte widens unchanged, giving values 0 to
				// 255.
				for (int y = 0; y < height; y++) {
					for (int x = 0; x < width; x++) {
						_pixels[x, y] = rawData[currOffset];
						currOffset ++;
					}
				}
				retVal = true;
				//
				// rotate pixels for instantview in Daytona. 
                //
                if (rotateAngleOnLoad != 0) {
                    ushort[,] rotated = PixelUtilities.RotateImg(_pixels, rotateAngleOnLoad);
                    _pixels = rotated;
                }
			}

			return retVal;
		}

        /// <summary>
        /// frameIndex is ignored. The first call builds the frame, and every later call returns
        /// that same object, so changes made to it persist.
        /// </summary>
        public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex) {
			if (_dataFrame == null && _pixels != null) {
				_dataFrame = new IRDataFrame_ComboTool();
				_dataFrame._pixelData = PixelUtilities.ConvertToInt32Array(_pixels);			
				_dataFrame.frameIndex = 0;
				// Dimensions are read from the array after any rotation, so they match what is
				// stored in _pixelData.
				_dataFrame.irDataWidth = _pixels.GetLength(0);
				_dataFrame.irDataHeight = _pixels.GetLength(1);			
                _dataFrame.CalRangeIndex = 0;
				_dataFrame._distanceReading = null; 
				_dataFrame._cameraPaletteScaling = null;
			}

			return _dataFrame;
		}

		#endregion Private
	}

	/// <summary>
	/// FrameData_ComboTool fills this frame through its public fields. Format, scale factor,
	/// emissivity, background temperature and transmission are constants in their getters.
	/// </summary>
	public class IRDataFrame_ComboTool : IRDataFrame {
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
				return IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_SCALAR_INTENSITY;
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
				// Returns 1, so pixel values are used as stored, with no divisor.
				return 1;
			}
		}

		public float CapturedEmissivity {
			get {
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

		/// <summary>
		/// Jagged data, MarkerStats and ComputeStats all throw NotSupportedException, so callers
		/// must use PixelData or GetPixelValue.
		/// </summary>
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

		/// <summary>
		/// Indexes [X, Y] to match the [width, height] layout built on load. Points outside the
		/// frame throw IndexOutOfRangeException.
		/// </summary>
		public int GetPixelValue(System.Drawing.Point index) {
			return PixelData[index.X, index.Y];
		}

		public MarkerStatistics ComputeStats(System.Drawing.Rectangle region) {
			throw new System.NotSupportedException();
		}

		#endregion IRDataFrame interface
	}
}
