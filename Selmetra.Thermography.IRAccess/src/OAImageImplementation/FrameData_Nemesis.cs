
/*
 * Wraps a P_DATA_V2 pixel buffer as a single IR frame. New stores the buffer through Load.
 * GetIRDataFrameForSingleFrame later unflattens its pixels into a 2-D array using the buffer's
 * width and height, and caches the resulting IRDataFrame_Nemesis for every later call. The frame
 * reports the PDATA_U16 format and fixed capture parameters, and throws NotSupportedException for
 * jagged data and statistics.
 */
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation {
	public class NemesisSingleFrameData : SingleFrameDataProvider {
		#region Member Variables

		private IRDataFrame_Nemesis _dataFrame;

        /// <summary>
        /// This is the core data buffer; it is all that gets saved to this file.
        /// </summary>
		private P_DATA_V2 _pdata;

		#endregion Member Variables

		#region Public API

		public static NemesisSingleFrameData New(P_DATA_V2 pdata) {
			var retVal = new NemesisSingleFrameData();
			retVal.Load(pdata);
			return retVal;
		}

		#endregion Public API

		#region Private

		private NemesisSingleFrameData() { }

		private bool Load(P_DATA_V2 pdata) {
			// Only stored here. Pixels, width and height are first read when the frame is
			// requested, so a problem with the buffer surfaces at that point rather than in New.
			_pdata = pdata;
			return true;
		}

		/// <summary>
		/// No Emissivity Correction.
		/// </summary>
		public IRDataFrame GetIRDataFrameForSingleFrame(int frameIndex) {
			// frameIndex is ignored and the frame is built once. Later calls return the same
			// object even if the contents of _pdata have changed since.
			if (_dataFrame == null) {
				_dataFrame = new IRDataFrame_Nemesis();
				// The same int casts of width and height feed Unflatten and
				// irDataWidth/irDataHeight, so the reported size agrees with the array.
				_dataFrame._pixelData = PixelUtilities.Unflatten(_pdata.pixels, (int)_pdata.irDataWidth, (int)_pdata.irDataHeight);
				_dataFrame.frameIndex = 0; // no movie
				_dataFrame.irDataWidth = (int)_pdata.irDataWidth;
				_dataFrame.irDataHeight = (int)_pdata.irDataHeight;
				_dataFrame.CalRangeIndex = 0;
				_dataFrame._distanceReading = null;
				_dataFrame._cameraPaletteScaling = null;
			}

			return _dataFrame;
		}

		#endregion Private
	}

	/// <summary>
	/// NemesisSingleFrameData fills this frame through its public fields. Format, scale factor,
	/// emissivity, background temperature and transmission are constants returned by their getters.
	/// </summary>
	public class IRDataFrame_Nemesis : IRDataFrame {
		#region Member Variables

		public int frameIndex;

		public int irDataWidth;

		public int irDataHeight;

		public LegacyIS2.IR_DATA_FORMAT irDataFormat;

		public int irScaleFactor;

		public float capturedEmissivity;

		public float capturedBackgroundTempC;

		public float capturedTransmissionFactor;

		public int[,] _pixelData;

		int _calRangeIndex;

		public ProtocolBuffers.DISTANCE_READING _distanceReading;

		public ProtocolBuffers.FRAME_PALETTESCALE_RANGE _cameraPaletteScaling;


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

		public ProtocolBuffers.IR_DATA_FORMAT IRDataFormat {
			get {
				return ProtocolBuffers.IR_DATA_FORMAT.IR_DATA_FORMAT_TOP_DOWN_PDATA_U16;
			}
		}

		/// <summary>
		/// For Nemesis, IRScaleFactor==1 which means t=(deg C)*1 
		/// Other Ex: For Instaview, IRScaleFactor==10 which means t=(deg C)*10 
		/// </summary>
		public int IRScaleFactor {
			get {
				return 1;
			}
		}

		public float CapturedEmissivity {
			get {
				return 1.0f;
			}
		}

		public float CapturedBackgroundTempC {
			get {
				return -274.15f;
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

		public ProtocolBuffers.DISTANCE_READING DistanceReading {
			get {
				return _distanceReading;
			}
		}

		public ProtocolBuffers.FRAME_PALETTESCALE_RANGE CameraPaletteScaling {
			get {
				return _cameraPaletteScaling;
			}
		}

		/// <summary>
		/// Jagged data, MarkerStats and ComputeStats all throw NotSupportedException, so callers
		/// must read PixelData or GetPixelValue.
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
		/// Indexes [X, Y] to match the [width, height] array from Unflatten. Points outside the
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
