namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
	#region Marker_Polygon_General
	
	/// <summary>
	/// Marker_Polygon_General
	/// <para>
	/// Analysis marker Polygon equal or comaptible with IS1
	/// </para>
	/// </summary>
	public class Marker_Polygon_General : Marker_Common_General
	{
		#region Variables
		
		/// <summary>
		/// Points of the polygon in image coordinates
		/// </summary>
		protected System.Drawing.Point [] _points;
		/// <summary>
		/// Minimum inside the polygon
		/// </summary>
		protected float _min;
		/// <summary>
		/// Maximum inside the polygon
		/// </summary>
		protected float _max;
		/// <summary>
		/// Average inside the polygon
		/// </summary>
		protected float _avg;
		#endregion // Variables
		
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public Marker_Polygon_General() : base (SegmentTypes.ST_RADIOMETRICANNOTATION_POLYGON)
		{
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~Marker_Polygon_General()
		{
		}
		#endregion // Constructors
		
		
		/// <summary>
		/// Initialized means cachedData has been set
		/// </summary>
		public override bool Initialized { get { return _cachedData != null; } }

		#region DataSegment overrides
		/// <summary>
		/// Load from the raw bytes
		/// </summary>
		/// <param name="segmentData">data bytes of this marker</param>
		/// <param name="err">Error code if something goes wrong</param>
		/// <returns>Returns number of bytes loaded</returns>
		protected override int Load (byte [] segmentData, ref ErrorCodes err)
		{
			//
			// construct a reader
			//
			Utilities.EndianBinaryReader r = IS2V2FileLoader.GetReaderForData (segmentData, this.CameraFamily);
			//
			// Tarragon, Everglades, Raptor has big endian reading inside IRNumericalAnnotation segments
			// Raptor has mostly big endian, minus the imager temp
			//
			if (this.CameraFamily == TI_FAMILY.FAMILY_RAPTOR)
			{
				// Raptor files are read big endian here no matter what byte order the loader
				// chose.
				r.BigEndian = true;
			}
			//
			// 1 - Visible
			//
			_visible = r.ReadByte () == 0 ? false : true;
			
			//
			// 2 - Emissivity
			//
			_emissivity = r.ReadSingle ();
			
			//
			// 3 - Background temp
			//
			_bgTempC = r.ReadSingle ();
			//
			// 4 - Length and characters
			//
			ushort nstrLen = r.ReadUInt16 ();
			_markerLabel = r.ReadNullTerminatedUnicodeString ();
			// The stored length counts the terminating null, so a label "ABC" must have nstrLen 4.
			// A mismatch fails the load before any points are read.
			if (_markerLabel.Length + 1 != nstrLen)
			{ // mismatch, something wrong, cannot read this properly
				return -1;
			}
			//
			// 5 - Number of vertices and Vertex info
			//
			ushort nPoints = r.ReadUInt16 ();
			// When the count is zero, _points stays null and the next-gen marker gets no vertices.
			if (nPoints != 0)
			{ // Read points
				_points = new System.Drawing.Point [nPoints];
				for (int i = 0 ; i < nPoints ; i++)
				{ // Add all
					short x = r.ReadInt16 ();
					short y = r.ReadInt16 ();
					_points [i] = new System.Drawing.Point (x, y);
				}
			}
			//
			// 6 is never stored
			// Un-read MinMaxAvg pixel temperature
			//
			//
			// 8 - markerTemperatures
			//
			int temperatureSize = 20;
			// Both checks require that 20 bytes of temperature data could fit after the current
			// position. The polygon only checks the room and does not read them, so the reader
			// does not move past them.
			if ((r.BaseStream.Position + temperatureSize) <= 0L)
			{
				return -1;
			}
			if ((r.BaseStream.Position + temperatureSize) > segmentData.Length)
			{
				return -1;
			}
			//
			// we just don't load temperatures
			//
			//
			// read configuration data too
			//
			_configData = new ConfigData ();
			// Any bytes left after this point are treated as config data. If the config does not
			// end exactly at the end of the buffer, the load fails, so trailing garbage is
			// rejected rather than ignored.
			if (r.BaseStream.Position != (long) segmentData.Length)
			{ // Still data to read
				if (r.BaseStream.Position > 0 && r.BaseStream.Position < (long) segmentData.Length)
				{ // Read config data
					_configData.Load (r, this.CameraFamily, this.LittleEndianOverride, ref err);
					if (r.BaseStream.Position != (long) segmentData.Length)
					{ // Data mismatch
						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
			//
			// mark it initialized
			//
			_cachedData = segmentData;
			return segmentData.Length;
		}
		/// <summary>
		/// Implements writing of the DataSegment
		/// </summary>
		/// <param name="writerParam">StreamWriter instance</param>
		/// <param name="err">ErrorCode indicating the problem, if something goes wrong</param>
		/// <returns>return the number of bytes written or &lt; 0 if errors occurred.
		/// If err is set to error than return value is -(ErrorCode)</returns>
		public override int Save (System.IO.BinaryWriter writerParam, ref ErrorCodes err)
		{
			((Utilities.EndianBinaryWriter) writerParam).BigEndian = true;
            // The segment is written back byte for byte from what was loaded. Changes made through
            // NextGenRepresentation are never saved here, and the BigEndian setting has no effect
            // on a raw byte copy.
            System.IO.BinaryWriter writer = (System.IO.BinaryWriter) writerParam;
            // Remember where we are 
            long segmentPos = writer.BaseStream.Position;
            //
            // Save the exact cached data
            writer.Write (_cachedData);
            // This is the number of cached bytes written. Calling Save before a successful Load
            // passes null to Write.
            return (int) (writer.BaseStream.Position - segmentPos);
        }

		/// <summary>
		/// Nextgen representation
		/// </summary>
		public override Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER NextGenRepresentation 
		{ 
			get
			{
				var ngegmentro = new Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_POINT_POLYGON ();
				ngegmentro.characteristics = new Selmetra.Thermography.IRAccess.ProtocolBuffers.MARKER_COMMON_CHARACTERISTICS ();
				ngegmentro.characteristics.annotationsXML = string.Empty;
				// An emissivity outside (0, 1], or a background temperature below absolute zero,
				// makes the marker use the image's own emissivity and background temperature. The
				// raw values are still copied below.
				if (_emissivity <= 0.0 || _emissivity > 1.0 || _bgTempC < -273.15f)
				{
					ngegmentro.characteristics.useImageEBT = true;
				}
				ngegmentro.characteristics.markerEmissivity = _emissivity;
				ngegmentro.characteristics.markerBackgroundTempC = _bgTempC;
				// The legacy format stores no transmission, so full transmission is assumed.
				ngegmentro.characteristics.markerTransmission = 1.0f;
				ngegmentro.characteristics.markerName = _markerLabel;
				ngegmentro.characteristics.markerEnabledFlag = _visible;

				if (_points != null)
				{
					foreach ( System.Drawing.Point p in _points)
					{
						var ps = new Selmetra.Thermography.IRAccess.ProtocolBuffers.PointStructure ();
						ps.X = p.X;
						ps.Y = p.Y;
						ngegmentro.markerPixelXIndices.Add (ps);
					}
				}
				return Selmetra.Thermography.IRAccess.ProtocolBuffers.GProtoHelpers.WrapMarker (ngegmentro);
			}
		}
		#endregion // OverRides
	}
	#endregion // Marker_Polygon_General
	#region Marker_Rectangle_General

	/// <summary>
	/// Marker_Rectangle_General
	/// <para>
	/// Analysis marker rectangle equal or comaptible with IS1
	/// </para>
	/// </summary>
	public class Marker_Rectangle_General : Marker_Common_General
	{
		#region Variables
		/// <summary>
		/// Marker coordinates upper left corner
		/// </summary>
		protected short _irSensorX1;
		protected short _irSensorY1;
		/// <summary>
		/// Marker coordinates lower right corner
		/// </summary>
		protected short _irSensorX2;
		protected short _irSensorY2;
		/// <summary>
		/// Minimum inside the rectangle
		/// </summary>
		protected float _min;
		/// <summary>
		/// Maximum inside the rectangle
		/// </summary>
		protected float _max;
		/// <summary>
		/// Average inside the rectangle
		/// </summary>
		protected float _avg;
		#endregion // Variables
		
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public Marker_Rectangle_General () : base (SegmentTypes.ST_RADIOMETRICANNOTATION_BOX)
		{
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~Marker_Rectangle_General ()
		{
		}
		#endregion // Constructors

		/// <summary>
		/// Initialized means cachedData has been set
		/// </summary>
		public override bool Initialized { get { return _cachedData != null; } }

		#region DataSegment overrides
		/// <summary>
		/// Load from the raw bytes
		/// </summary>
		/// <param name="segmentData">data bytes of this marker</param>
		/// <param name="err">Error code if something goes wrong</param>
		/// <returns>Returns number of bytes loaded</returns>
		protected override int Load (byte [] segmentData, ref ErrorCodes err)
		{
			//
			// construct a reader
			//
			Utilities.EndianBinaryReader r = IS2V2FileLoader.GetReaderForData (segmentData, this.CameraFamily);
			//
			// Tarragon, Everglades, Raptor has big endian reading inside IRNumericalAnnotation segments
			// Raptor has mostly big endian, minus the imager temp
			//
			if (this.CameraFamily == TI_FAMILY.FAMILY_RAPTOR)
			{
				// Raptor files are read big endian here no matter what byte order the loader
				// chose.
				r.BigEndian = true;
			}
			//
			// 1 - Visible
			//
			_visible = r.ReadByte () == 0 ? false : true;
			
			//
			// 2 - Emissivity
			//
			_emissivity = r.ReadSingle ();
			
			//
			// 3 - Background temp
			//
			_bgTempC = r.ReadSingle ();
			//
			// 4 - Length and characters
			//
			ushort nstrLen = r.ReadUInt16 ();
			_markerLabel = r.ReadNullTerminatedUnicodeString ();
			// The stored length counts the terminating null, so a label "ABC" must have nstrLen 4.
			if (_markerLabel.Length + 1 != nstrLen)
			{ // mismatch, something wrong, cannot read this properly
				return -1;
			}
			//
			// 5 - top left and bottom right corners of rectangle
			// 
			_irSensorX1 = r.ReadInt16 ();
			_irSensorY1 = r.ReadInt16 ();

			_irSensorX2 = r.ReadInt16 ();
			_irSensorY2 = r.ReadInt16 ();
			//
			// 8 - markerTemperatures
			//
			int temperatureSize = 20;
			if ((r.BaseStream.Position + temperatureSize) <= 0L)
			{
				return -1;
			}
			if ((r.BaseStream.Position + temperatureSize) > segmentData.Length)
			{
				return -1;
			}
			// Only 12 of the 20 checked bytes are read here as min, max and avg. Any config data
			// parsed afterwards therefore starts 8 bytes before the end of the checked block.
			_min = r.ReadSingle ();
			_max = r.ReadSingle ();
			_avg = r.ReadSingle ();				
			//
			// read configuration data too
			//
			_configData = new ConfigData ();
			if (r.BaseStream.Position != (long) segmentData.Length)
			{ // Still data to read
				// A position of zero or past the end cannot happen after the reads above unless
				// the reader misbehaves; that case is treated as a failed load.
				if (r.BaseStream.Position > 0 && r.BaseStream.Position < (long) segmentData.Length)
				{ // Read config data
					_configData.Load (r, this.CameraFamily, this.LittleEndianOverride, ref err);
					if (r.BaseStream.Position != (long) segmentData.Length)
					{ // Data mismatch
						return -1;
					}
				}
				else
				{
					return -1;
				}
			}
			//
			// mark it initialized
			//
			_cachedData = segmentData;
			return segmentData.Length;
		}
		/// <summary>
		/// Implements writing of the DataSegment
		/// </summary>
		/// <param name="writerParam">StreamWriter instance</param>
		/// <param name="err">ErrorCode indicating the problem, if something goes wrong</param>
		/// <returns>return the number of bytes written or &lt; 0 if errors occurred.
		/// If err is set to error than return value is -(ErrorCode)</returns>
		public override int Save (System.IO.BinaryWriter writerParam, ref ErrorCodes err)
		{
			((Utilities.EndianBinaryWriter) writerParam).BigEndian = true;
            System.IO.BinaryWriter writer = (System.IO.BinaryWriter) writerParam;
            // Remember where we are 
            long segmentPos = writer.BaseStream.Position;
            //
            // Save the exact cached data
            writer.Write (_cachedData);
            // The output is the loaded bytes unchanged; min/max/avg and the corners are not
            // re-encoded.
            return (int) (writer.BaseStream.Position - segmentPos);
        }

		/// <summary>
		/// Nextgen representation
		/// </summary>
		public override ProtocolBuffers.USER_DEFINED_MARKER_WRAPPER NextGenRepresentation
		{
			get
			{
				var mygntg = new Selmetra.Thermography.IRAccess.ProtocolBuffers.USER_DEFINED_MARKER_RECTANGLE ();
				mygntg.characteristics = new Selmetra.Thermography.IRAccess.ProtocolBuffers.MARKER_COMMON_CHARACTERISTICS ();
				mygntg.characteristics.annotationsXML = string.Empty;
				if (_emissivity <= 0.0 || _emissivity > 1.0 || _bgTempC < -273.15f)
				{
					mygntg.characteristics.useImageEBT = true;
				}
				mygntg.characteristics.markerEmissivity = _emissivity;
				mygntg.characteristics.markerBackgroundTempC = _bgTempC;
				mygntg.characteristics.markerTransmission = 1.0f;
				mygntg.characteristics.markerName = _markerLabel;
				mygntg.characteristics.markerEnabledFlag = _visible;
				mygntg.markerPixelIndexUL = new Selmetra.Thermography.IRAccess.ProtocolBuffers.PointStructure ();
				mygntg.markerPixelIndexUL.X = _irSensorX1;
				mygntg.markerPixelIndexUL.Y = _irSensorY1;
				mygntg.markerPixelIndexLR = new Selmetra.Thermography.IRAccess.ProtocolBuffers.PointStructure ();
				mygntg.markerPixelIndexLR.X = _irSensorX2;
				mygntg.markerPixelIndexLR.Y = _irSensorY2;
				return Selmetra.Thermography.IRAccess.ProtocolBuffers.GProtoHelpers.WrapMarker (mygntg);
			}
		}
		#endregion // OverRides
	}
	#endregion // Marker_Rectangle_General
	#region PaletteDataSegment_Nemesis
	/// <summary>
	/// PaletteDataSegment
	/// </summary>
	public class PaletteDataSegment_Nemesis : DataSegment
	{	
		/// <summary>
		/// All the palette data.
		/// </summary>
		object _record;

		/// <summary>
		/// Constructor
		/// </summary>
		public PaletteDataSegment_Nemesis () : base (SegmentTypes.ST_PALETTEDATA)
		{
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~PaletteDataSegment_Nemesis ()
		{
		}
		/// <summary>
		/// Initialized means cachedData has been set
		/// </summary>
		public override bool Initialized { get { return _cachedData != null; } }


		#region DataSegment Overrides
		/// <summary>
		/// Load the PaletteDataSegment from raw bytes given
		/// </summary>
		/// <param name="segmentData">Raw data that contains the palette setting</param>
		/// <param name="err">ErrorCode indicating the problem, if something goes wrong</param>
		/// <returns>Return the number of bytes loaded.  A value of &lt; 0 indicates unsuccessful operation</returns>
		protected override int Load (byte [] segmentData, ref ErrorCodes err)
		{
			//
			// nemesis
			//
			object record = RawDeserialize (segmentData, 0, typeof (IR_PALETTE_DATA_V1));
			_record = record;
            // This makes this initialized. 
            _cachedData = segmentData;
            return segmentData.Length;
        }
        /// <summary>
        /// Implements writing of the DataSegment
        /// </summary>
        /// <param name="writerParam">StreamWriter instance</param>
		/// <param name="err">ErrorCode indicating the problem, if something goes wrong</param>
		/// <returns>return the number of bytes written or &lt; 0 if errors occurred.
		/// If err is set to error than return value is -(ErrorCode)</returns>
        public override int Save (System.IO.BinaryWriter writerParam, ref ErrorCodes err)
		{
			((Utilities.EndianBinaryWriter) writerParam).BigEndian = true;
            System.IO.BinaryWriter writer = (System.IO.BinaryWriter) writerParam;
            // Remember where we are 
            long segmentPos = writer.BaseStream.Position;
			// Unlike the markers, the palette is written out again from _record, so edits made
			// through the NextGenRepresentation setters are saved. The output size is whatever
			// RawSerialize produces for the record type.
			byte [] rawData = RawSerialize (_record);
			writer.Write (rawData);
			return (int) (writer.BaseStream.Position - segmentPos);
        }
		#region NextGenRepresentation Overrides
        /// <summary>
        /// Convert to NextGen representation.
        /// "Generic" wrapper class for use everywhere.
        /// "Cast" to the type you want - e.g. IR_PALETTE_DATA_VGPB
        /// </summary>
        public virtual object NextGenRepresentation
		{
			get
			{
				// Only the V1 record type is recognised; any other record gives null, and the
				// setter ignores the value.
				if (_record is IR_PALETTE_DATA_V1)
				{ // V1 palette
                    return this.NextGenRepresentation_V1;
				}
                else
				{ // No know version
                    return null;
                }
			}
			set
			{
				if (_record is IR_PALETTE_DATA_V1)
				{ // IR_PALETTE_DATAV1
					NextGenRepresentation_V1 = value;
				}
			}
		}
		public virtual object NextGenRepresentation_V1
		{
			get
			{
				var nextGen = new Selmetra.Thermography.IRAccess.ProtocolBuffers.IR_PALETTE_DATA_VGPB ();
                IR_PALETTE_DATA_V1 ipg = (IR_PALETTE_DATA_V1)_record;
                nextGen.paletteSize = (int)ipg.paletteSize;
                nextGen.paletteScheme = (Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSchemes)ipg.paletteScheme;
                nextGen.paletteScaleMode = (Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteScaleMode)ipg.paletteScaleMode;
                nextGen.paletteSaturationColorsChoice = (Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteSaturationColorChoice)ipg.paletteSaturationColorsChoice;
                nextGen.ultraContrastMode = (Selmetra.Thermography.IRAccess.ProtocolBuffers.PaletteModeType)ipg.ultraContrastMode;
                nextGen.paletteRangeMinTempC = ipg.paletteRangeMinTempC;
                nextGen.paletteRangeMaxTempC = ipg.paletteRangeMaxTempC;
                Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE tempAlarmMode = Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_DISABLED;
                // The thresholds are copied only when the alarm is enabled. A disabled alarm
                // leaves them at the protobuf default, so a round trip through this getter and the
                // setter overwrites stored thresholds with those defaults.
                if (ipg.tempAlarmFlags.TempAlarmEnabled == true)
                {
                    nextGen.tempAlarmRangeMinTempC = ipg.tempAlarmRangeMinTempC;
                    nextGen.tempAlarmRangeMaxTempC = ipg.tempAlarmRangeMaxTempC;
                    // "Inside" takes priority over the min/max enable flags. When both are enabled
                    // without it, the mode is "outside". When only one is enabled, the max check
                    // runs last, so max wins if both later branches were to apply.
                    if (ipg.tempAlarmFlags.TempAlarmRangeInside == true)
                    {
                        tempAlarmMode = Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS;
                    }
                    else if ((ipg.tempAlarmFlags.TempAlarmRangeMinEnabled == true) && (ipg.tempAlarmFlags.TempAlarmRangeMaxEnabled == true))
                    {
                        tempAlarmMode = Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS;
                    }
                    else
                    {
                        if (ipg.tempAlarmFlags.TempAlarmRangeMinEnabled == true)
                        {
                            tempAlarmMode = Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD;
                        }
                        if (ipg.tempAlarmFlags.TempAlarmRangeMaxEnabled == true)
                        {
                            tempAlarmMode = Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD;
                        }
                    }
                }
                nextGen.tempAlarmMode = tempAlarmMode;
                nextGen.minManualPaletteSpanTempC = ipg.minManualPaletteSpanTempC;
                nextGen.minAutoPaletteSpanTempC = ipg.minAutoPaletteSpanTempC;
                // This cast from uint to int keeps the bits, so colours with the top byte set come
                // out negative. The setter casts them back to uint without loss.
                nextGen.paletteMinSaturationColorRGB32 = (int)ipg.customPaletteMinSaturationColorRGB32;
                nextGen.paletteMaxSaturationColorRGB32 = (int)ipg.customPaletteMaxSaturationColorRGB32;
                // The V1 record has no ultracontrast detail block, so the field is left empty.
                nextGen.ultracontrastRomulus = null;
                return nextGen;
			}
			set
			{
                // The value must be an IR_PALETTE_DATA_VGPB, otherwise the cast throws.
                Selmetra.Thermography.IRAccess.ProtocolBuffers.IR_PALETTE_DATA_VGPB ipg = (Selmetra.Thermography.IRAccess.ProtocolBuffers.IR_PALETTE_DATA_VGPB)value;

                IR_PALETTE_DATA_V1 ir = (IR_PALETTE_DATA_V1)_record;
                ir.paletteSize = (uint)ipg.paletteSize;
                ir.paletteScheme = (int)ipg.paletteScheme;
                ir.paletteScaleMode = (int)ipg.paletteScaleMode;
                ir.paletteSaturationColorsChoice = (int)ipg.paletteSaturationColorsChoice;
                ir.ultraContrastMode = (uint)ipg.ultraContrastMode;
                ir.paletteRangeMinTempC = ipg.paletteRangeMinTempC;
                ir.paletteRangeMaxTempC = ipg.paletteRangeMaxTempC;
				float rangeMin = ipg.tempAlarmRangeMinTempC;
				float rangeMax = ipg.tempAlarmRangeMaxTempC;
                // Only TempAlarmEnabled is reset up front. Each enabled mode below sets the min/max
                // enabled and inverted flags; a disabled alarm keeps the old ones.
                ir.tempAlarmFlags.TempAlarmEnabled = false;
                // A mode value not listed here leaves the alarm disabled and keeps the old
                // thresholds.
                switch (ipg.tempAlarmMode)
                {
                    case Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_DISABLED:
                        ir.tempAlarmFlags.TempAlarmEnabled = false;
                        break;
                    case Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_ABOVE_MAX_THRESHOLD:
                        ir.tempAlarmFlags.TempAlarmEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeMinEnabled = false;
                        ir.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeInverted = true;
                        ir.tempAlarmRangeMinTempC = rangeMin;
                        ir.tempAlarmRangeMaxTempC = rangeMax;
                        break;
                    case Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BELOW_MIN_THRESHOLD:
                        ir.tempAlarmFlags.TempAlarmEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeMaxEnabled = false;
                        ir.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeInverted = true;
                        ir.tempAlarmRangeMinTempC = rangeMin;
                        ir.tempAlarmRangeMaxTempC = rangeMax;
                        break;
                    case Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_BETWEEN_MIN_MAX_THRESHOLDS:
                        ir.tempAlarmFlags.TempAlarmEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeInverted = false;
                        ir.tempAlarmRangeMinTempC = rangeMin;
                        ir.tempAlarmRangeMaxTempC = rangeMax;
                        break;
                    case Selmetra.Thermography.IRAccess.ProtocolBuffers.TEMP_ALARM_MODE.TEMP_ALARM_ENABLED_OUTSIDE_MIN_MAX_THRESHOLDS:
                        ir.tempAlarmFlags.TempAlarmEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeMinEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeMaxEnabled = true;
                        ir.tempAlarmFlags.TempAlarmRangeInverted = true;
                        ir.tempAlarmRangeMinTempC = rangeMin;
                        ir.tempAlarmRangeMaxTempC = rangeMax;
                        break;
                }
                ir.minManualPaletteSpanTempC = ipg.minManualPaletteSpanTempC;
                ir.minAutoPaletteSpanTempC = ipg.minAutoPaletteSpanTempC;
                ir.customPaletteMinSaturationColorRGB32 = (uint)ipg.paletteMinSaturationColorRGB32;
                ir.customPaletteMaxSaturationColorRGB32 = (uint)ipg.paletteMaxSaturationColorRGB32;
                _record = ir;
            }
        }
        #endregion // NextGenRepresentation Overrides
        #endregion // DataSegment Overrides
    }
	#endregion // PaletteDataSegment_Nemesis
}
