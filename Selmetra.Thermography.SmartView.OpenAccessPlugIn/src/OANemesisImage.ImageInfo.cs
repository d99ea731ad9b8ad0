/*
 * Keeps this thermal image's descriptive data in sync with the camera-data object behind it,
 * `Attributes`, and with named text segments stored in the file. Comments, image header, graph
 * configuration and presentation settings are kept in named text segments. Each setter writes its
 * segment, marks the image `Dirty` and raises `ImageInfoChanged` with a flag naming what changed.
 * `GetImageInfo` and `GetEmissivity` copy camera, lens and EBT values from `Attributes` into local
 * fields. `OnEmissivityChanged` does the reverse: it pushes edited EBT values back into
 * `Attributes.EBT`, then invalidates radiometry and the image and updates the markers. The
 * remaining members read optional sensor data (compass, GPS, air temperature, humidity, laser
 * distance, asset tag), returning sentinel or empty values when it is absent, and serve histogram
 * values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
	/// <summary>
	/// OA implementation of IIsiImageFile, serves as source of eXa image data can satisfy OA, OA3 and/or eXa client requesting data
	/// </summary>
	public partial class OANemesisImage : IsiImage, IIsiImageFile, IAnnotationsContainer, IEmissivity, IFusion2, IFusion, IHistogram, IImageInfo,
										IInfraredImage, IMarkers, IRadiometricPalette, ISimplePalette, IRadiometric, IReferenceImagesContainer,
										IAudioAnnotationContainer, ICapabilities, IRSensorBulkData,
										CameraType_Interface, IRAccess.CompassData, IRAccess.GPSData, IRAccess.AirTemperatureData, IRAccess.RelativeHumidityData, FusionImageDrawingAttributes
	{
		#region IIsiImageFile Implementation

		#region IIsiImageFile Properties

		#region AnnotationsContainer related code
		/// <summary>
		/// Comments
		/// </summary>
		public string Comments
		{
			// Returns the cached field, which `GetImageInfo` loads from the comments segment.
			get
			{
				return comments;
			}
			// Every assignment is persisted at once, even when the value is unchanged, so setting
			// the same text still marks the image dirty and raises the event.
			set
			{
				comments = value;
				OnNewComments();
			}
		}

		/// <summary>
		/// Creates the "Comments" named segment on first use, then stores the text, flags the image
		/// dirty and notifies `ImageInfoChanged` listeners with `ImageInfoTypes.Comments`.
		/// </summary>
		private void OnNewComments()
		{
			if (CommentsSeg == null)
			{
				AddNamedTextDataSegment("Comments");
			}
			CommentsSeg = comments;
			Dirty = true;
			InvalidateImageInfo(ImageInfoTypes.Comments);
		}

		/// <summary>
		/// Severity string
		/// </summary>
		public string Severity
		{
			get
			{

				// Lazy load: an empty or null cache triggers a read from the loadable object each
				// time, so an empty severity is never cached.
				if (string.IsNullOrEmpty(severity))
				{
					IRAccess.IRImageInfo info = _loadableObject as IRAccess.IRImageInfo;
					if (info != null)
					{
						severity = info.Severity;
					}
					else
					{
						// With no `IRImageInfo` behind the image, the getter returns empty without
						// caching anything.
						return string.Empty;
					}
				}
				return severity;
			}
			set
			{

				severity = value;
				OnNewSeverity();

			}
		}
		/// <summary>
		/// Severity lives on the loadable `IRImageInfo` rather than in a named segment. If there is
		/// none, only the local field changes, but the image is still marked dirty and listeners
		/// are notified.
		/// </summary>
		private void OnNewSeverity()
		{   
			IRAccess.IRImageInfo info = _loadableObject as IRAccess.IRImageInfo;
			if (info != null)
			{
				info.Severity = severity;
			}
			Dirty = true;
			InvalidateImageInfo( ImageInfoTypes.Severity );
		}

		#endregion

		#region ImageInfo related code


		/// <summary>
		/// Same pattern as `OnNewComments`, but it uses the "ImageHeader" segment and the
		/// `ImageHeader` flag.
		/// </summary>
		private void OnNewImageLabel()
		{
			if (ImageLabelSeg == null)
			{
				AddNamedTextDataSegment("ImageHeader");
			}
			ImageLabelSeg = imageLabel;
			Dirty = true;
			InvalidateImageInfo(ImageInfoTypes.ImageHeader);
		}

		/// <summary>
		/// Raised only through `InvalidateImageInfo`; the event args carry the `ImageInfoTypes`
		/// flags naming which groups of information changed.
		/// </summary>
		public event ImageInfoChangedEventHandler ImageInfoChanged;

		#endregion

		public string ImageHeader
		{
			get
			{
				return imageLabel;
			}
			set
			{
				imageLabel = value;
				OnNewImageLabel();
			}
		}

		#region IIsiImagePresentation Implementation

		#region IIsiImagePresentation Properties

		/// <summary>
		/// Graph Configuration XML fragment as stored in OA
		/// </summary>
		public string GraphConfiguration
		{
			get
			{
				// Both null and empty segment contents come back as `string.Empty`, so callers
				// never see null.
				if (!string.IsNullOrEmpty(GraphConfigurationSeg))
				{
					return GraphConfigurationSeg;
				}

				return string.Empty;
			}
			set
			{
				// Reading `GraphConfigurationSeg` here looks the segment up first; the segment is
				// added only when that lookup also yields null.
				if (GraphConfigurationSeg == null)
				{
					AddNamedTextDataSegment("GraphConfiguration");
				}
				GraphConfigurationSeg = value;
				Dirty = true;
				InvalidateImageInfo(ImageInfoTypes.GraphConfiguration);

			}
		}

		private string GraphConfigurationSeg
		{
			get
			{
				// The cache is refilled from the file whenever it is null or empty, so an empty
				// configuration is re-read on every access.
				if (string.IsNullOrEmpty(graphConfigSeg))
				{
					graphConfigSeg = GetNamedTextSegment("GraphConfiguration");
				}
				return graphConfigSeg;
			}
			set
			{
				// Updates the cache and the stored segment together so later reads don't go back
				// to stale file contents.
				graphConfigSeg = value;
				SetNamedTextSegment("GraphConfiguration", value);
			}
		}

		#endregion

		#region IIsiImagePresentation Methods

		/// <summary>
		/// Missing keys, like an absent settings segment, yield `string.Empty` rather than null or
		/// an exception.
		/// </summary>
		public string GetPresentationSetting(string key)
		{
			Dictionary<string, string> temporaryPresentationSetings = GetPresentationSettings();
			if (temporaryPresentationSetings != null
				&& temporaryPresentationSetings.ContainsKey(key))
			{
				return temporaryPresentationSetings[key];
			}
			else
			{
				return string.Empty;
			}
		}

		public void SetPresentationSetting(string key, string value)
		{
			// Read-modify-write of the whole dictionary: the stored JSON is deserialized, one key
			// is added or overwritten, and the full set is serialized back.
			Dictionary<string, string> temporaryPresentationSetings = GetPresentationSettings();

			temporaryPresentationSetings[key] = value;
			SaveFileProperties_PresentationSettings(temporaryPresentationSetings);
			Dirty = true;
			InvalidateImageInfo(ImageInfoTypes.PresentationSettings);
			// The image is invalidated as well as the info, since presentation settings can affect
			// how the image is drawn.
			InvalidateImage();
		}

		/// <summary>
		/// Deseralizes the presentation settings from the NamedTextSegments
		/// </summary>
		/// <returns> </returns>
		private Dictionary<string, string> GetPresentationSettings()
		{
			Dictionary<string, string> temporaryPresentationSettings = null;
			// Settings are kept as one JSON-serialized string-to-string dictionary in the
			// "PresentationSettings" named segment.
			string serializedPresentaionSettings = GetNamedTextSegment("PresentationSettings");
			// The text segment did not exist, we need to create it.
			if (string.IsNullOrEmpty(serializedPresentaionSettings))
			{
				// When no segment exists, an empty dictionary is written at once, so the segment
				// exists before `SetPresentationSetting` saves into it.
				temporaryPresentationSettings = new Dictionary<string, string>();
				serializedPresentaionSettings = JSONSerialization.Serialize(temporaryPresentationSettings);
				SetNamedTextSegment("PresentationSettings", serializedPresentaionSettings);
			}
			else
			{
				temporaryPresentationSettings = JSONSerialization.Deserialize(serializedPresentaionSettings);
			}
			return temporaryPresentationSettings;
		}

		#endregion

		#region IIsiImageFile Methods

		/// <summary>
		/// Called my Save, where we will serialize all of our data and store it into our file properties, and other locations.
		/// </summary>
		private void SaveFileProperties()
		{
			// OA Save will be called later
		}

		/// <summary>
		/// Serializes and saves the presentation settings in the NamedTextSegments
		/// </summary>
		/// <param name="presentationSettings"></param>
		private void SaveFileProperties_PresentationSettings(Dictionary<string, string> presentationSettings)
		{
			string serializedPresentationSettings;
			// Overwrites the whole segment; keys absent from the dictionary passed in are lost.
			serializedPresentationSettings = JSONSerialization.Serialize(presentationSettings);
			SetNamedTextSegment("PresentationSettings", serializedPresentationSettings);
		}

		#endregion

		#endregion
		#endregion
		#endregion

		#region IInfraredImage

		public string GetFormattedEmissivity()
		{
			return emissivity.ToString();
		}

		public string GetFormattedBackgroundTemp(TemperatureUnit unit)
		{
			return backgroundTemp.ToString(unit);
		}
		public string GetFormattedTempRange(TemperatureUnit unit)
		{
			// The range strings are formatted with both the calibration and display ranges passed
			// along as context.
			return TempRange.ToString(unit, calibrationRange, displayRange);
		}
		public string GetFormattedAverageTemp(TemperatureUnit unit)
		{
			return AverageTemp.ToString(unit, calibrationRange, displayRange);
		}
		public Selmetra.Thermography.IRAccess.TemperatureRange CalRange
		{
			get { return calibrationRange; }
		}
		public string GetFormattedCalRange(TemperatureUnit unit)
		{
			return calibrationRange.ToString(unit, calibrationRange, displayRange);
		}
		public Selmetra.Thermography.IRAccess.TemperatureRange DisplayRange
		{
			get { return displayRange; }
		}
		public string GetFormattedDisplayRange(TemperatureUnit unit)
		{
			return displayRange.ToString(unit, calibrationRange, displayRange);
		}

		/// <summary>
		/// Image time 
		/// </summary>
		public DateTime ImageTime
		{
			get { return imageTime; }

		}

		/// <summary>
		/// video camera model
		/// </summary>
		public string Model
		{
			get { return model; }

		}

		/// <summary>
		/// size of IR active area, filtered by camera model
		/// </summary>
		public Size DisplayableIRSize
		{
			// Comes from the camera's image info rather than from a field filled by
			// `GetImageInfo`.
			get { return Attributes.ImageInfo.ModelIRSensorSize; }
		}

		/// <summary>
		/// camera manufacturer
		/// </summary>
		public string Manufacturer
		{
			get { return manufacturer; }
		}
		/// <summary>
		/// camera serial number
		/// </summary>
		public string CameraSerialNum
		{
			get { return cameraSerialNum; }

		}
		/// <summary>
		/// lens description
		/// </summary>
		public string LensDescription
		{
			get { return lensDescription; }
		}
		/// <summary>
		/// lens serial number
		/// </summary>
		public string LensSerialNum
		{
			get { return lensSerialNum; }
		}
		public Selmetra.Thermography.SmartView.Components.IRLens_Type LensType
		{
			get { return lensType; }
		}
		public Version DspVersion
		{
			get { return dspVersion; }
		}
		public string DspVersionLabel
		{
			get { return dspVersionLabel; }
		}

		public Version OcaVersion
		{
			get { return ocaVersion; }
		}

		/// <summary>
		/// Retrieves basic image acquisition information from the camera
		/// </summary>
		private void GetImageInfo()
		{
			// Request Label Information and store references to the strings in the image
			// These strings are stored "as-is" for round tripping speed
			// Note that we will generally hyjack the label text segment for comments and labels later!!

			if (CommentsSeg != null)
			{
				// Comments and header fall back to `string.Empty` when their segments are missing,
				// so the fields are never null after this point.
				comments = CommentsSeg;
			}
			else
			{
				comments = string.Empty;
			}
			if (ImageLabelSeg != null)
			{
				imageLabel = ImageLabelSeg;
			}
			else
			{
				imageLabel = string.Empty;
			}

			// Camera details are loaded only while at least one of these five cached strings is
			// still null; once all are set, later calls skip this block, including the `imageTime`
			// update at its end.
			if (model == null || manufacturer == null || lensDescription == null || lensSerialNum == null || cameraSerialNum == null)
			{
				// Pull out model type

				model = Attributes.CameraInfo.ModelName.Trim();
				if (model == null) model = string.Empty;
				manufacturer = Attributes.CameraInfo.CompanyName.Trim();
				if (manufacturer == null) manufacturer = string.Empty;

				cameraSerialNum = Attributes.CameraInfo.SerialNumber.Trim();

				// Description and serial number are taken only for these five lens types. For
				// example, a D45 lens still gets `LensType` `LensD45` below, but an empty
				// description and serial number.
				if (Attributes.CameraInfo.IRLensType == IR_LENS_TYPE.UNKNOWN ||
					Attributes.CameraInfo.IRLensType == IR_LENS_TYPE.TELEPHOTO_IR_LENS ||
					Attributes.CameraInfo.IRLensType == IR_LENS_TYPE.WIDE_ANGLE_IR_LENS ||
					Attributes.CameraInfo.IRLensType == IR_LENS_TYPE.STANDARD_IR_LENS ||
					Attributes.CameraInfo.IRLensType == IR_LENS_TYPE.IR_LENS_LENS_TYPE_24_DEGREE_T)
				{
					lensDescription = Attributes.CameraInfo.IRLensDescription.Trim();
					lensSerialNum = Attributes.CameraInfo.IRLensSerialNumber.Trim();
				}
				else
				{
					lensDescription = string.Empty;
					lensSerialNum = string.Empty;
				}

				// For the NEMESIS_SC family the lens description is always blanked, whatever the
				// lens type.
				if (Attributes.CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_NEMESIS_SC)
				{
					lensDescription = string.Empty;
				}


				lensDescription = lensDescription.Trim();
				lensSerialNum = lensSerialNum.Trim();

				// Maps the camera's lens enum onto the component enum. `UNKNOWN` maps to `None`,
				// while any value not listed here maps to `Unknown`.
				switch (Attributes.CameraInfo.IRLensType)
				{
					case IR_LENS_TYPE.UNKNOWN:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.None;
							break;
						}
					case IR_LENS_TYPE.TELEPHOTO_IR_LENS:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.Lens20Degree;
							break;
						}
					case IR_LENS_TYPE.WIDE_ANGLE_IR_LENS:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.Lens45Degree;
							break;
						}
					case IR_LENS_TYPE.STANDARD_IR_LENS:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.Lens24Degree;
							break;
						}
					case IR_LENS_TYPE.IR_LENS_LENS_TYPE_24_DEGREE_T:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.Lens24DegreeT;
							break;
						}
					case IR_LENS_TYPE.IR_LENS_LENS_TYPE_D45:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.LensD45;
							break;
						}
					default:
						{
							lensType = Selmetra.Thermography.SmartView.Components.IRLens_Type.Unknown;
							break;
						}
				}
				// Both version strings are parsed with `Version`'s string constructor, so a
				// malformed string throws here.
				ocaVersion = new Version(Attributes.CameraInfo.OCASoftwareVersion);
				dspVersion = new Version(Attributes.CameraInfo.DSPSoftwareVersion);
				switch (Attributes.CameraInfo.IRCameraFamily)
				{
					// For these Nemesis B families, the value read as the OCA version is reported
					// as the DSP version under a "CAMERA_FIRMWARE" label, and `ocaVersion` is
					// cleared to `default(Version)`, which is null.
					case Selmetra.Thermography.IRAccess.IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_NEMESIS_B:
					case Selmetra.Thermography.IRAccess.IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_NEMESIS_B_20HZ:
						{
							dspVersionLabel = LanguageLookup.GetString("CAMERA_FIRMWARE");
							dspVersion = ocaVersion;
							ocaVersion = default(Version);
							break;
					}
					case Selmetra.Thermography.IRAccess.IR_CAMERA_FAMILY.IR_CAMERA_FAMILY_NEMESIS_11UM:
						{
							// The 11UM family swaps the versions the same way but labels the value
							// "SOC_VERSION".
							dspVersionLabel = LanguageLookup.GetString("SOC_VERSION");
							dspVersion = ocaVersion;
							ocaVersion = default(Version);
							break;
						}
					default:
						{
							dspVersionLabel = LanguageLookup.GetString("DSP_VERSION");
							break;
						}
				}
				imageTime = Attributes.Timestamp;
			}
		}

		#endregion

		#region IsiImage Overrides

		public bool EBTEditable
		{
			get
			{
				bool result = false;
				// EBT values are read-only for P615Media cameras and for palettes that require
				// ultra contrast; every other case is editable.
				if (CameraType == CameraType_enum.P615Media)
				{
					result = false;
				}
				else if (this.Palette.UltraContrastRequired)
				{
					result = false;
				}
				else
				{
					result = true;
				}
				return result;
			}
		}

		public Emissivity Emissivity
		{
			get
			{
				return emissivity;
			}
		}

		public Temperature BackgroundTemp
		{
			get
			{
				return backgroundTemp;
			}
		}

		public Transmission Transmission
		{
			get
			{

				return transmission;
			}
		}

		public HumidityCompensation HumidityCompensation
		{
			get
			{
				return humidityCompensation;
			}
		}


		public Selmetra.Thermography.IRAccess.TemperatureRange BackgroundTempLimits
		{
			get
			{
				// Takes a copy of the calibration table range and widens it so it also covers the
				// background-temperature limits from the calibration info.
				System.Diagnostics.Debug.Assert(null != calibrationTableRange);
				Selmetra.Thermography.IRAccess.TemperatureRange limits = calibrationTableRange.Clone;
				double bgTempMin = Attributes.CalInfo.GetBackgroundTemp_Min(TemperatureUnit.Celsius);
				// Only widens, never narrows. For example, a table range of -20..120 °C with a
				// background minimum of -40 becomes -40..120.
				if (limits.Min.Celsius > bgTempMin)
				{
					limits.Min.Celsius = bgTempMin;
				}

				double bgTempMax = Attributes.CalInfo.GetBackgroundTemp_Max(TemperatureUnit.Celsius);
				if (limits.Max.Celsius < bgTempMax)
				{
					limits.Max.Celsius = bgTempMax;
				}
				return limits;
			}

		}
		/// <summary>
		/// The four change handlers all funnel into `OnEmissivityChanged`, so any edit to
		/// emissivity, background temperature, transmission or humidity compensation re-syncs the
		/// whole EBT set.
		/// </summary>
		private void backgroundTemp_TemperatureChanged(object sender, EventArgs e)
		{
			OnEmissivityChanged();
		}

		private void emissivity_EmissivityChanged(object sender, EventArgs e)
		{
			OnEmissivityChanged();
		}

		private void transmission_TransmissionChanged(object sender, EventArgs e)
		{
			OnEmissivityChanged();
		}

		private void humidityCompensation_HumidityCompensationChanged(object sender, EventArgs e)
		{
			OnEmissivityChanged();
		}
		protected virtual void OnEmissivityChanged()
		{
			// Nothing is pushed while `initializing` is set, so loading values via `GetEmissivity`
			// does not write them back or mark the image dirty.
			if (!initializing)
			{
				// The previous EBT values must be read before any `Set` call below, because the
				// fixed-image palette recalculation needs both old and new values.
				double previousEmissivity = Attributes.EBT.GetEmissivity();
				double previousBackgroundTemp = Attributes.EBT.GetBackgroundTemp(TemperatureUnit.Celsius);
				double previousTransmission = Attributes.EBT.GetTransmissionCorrectionCoefficient();
				double previousHumidityPct = Attributes.EBT.GetHumidityPercent();
				double previousHumidityDistance = Attributes.EBT.GetDistanceMeters();

				// Each `Set` call's return value is written back into the local object, so the
				// local emissivity, temperature, transmission and humidity objects hold whatever
				// value the setter returned.
				humidityCompensation.DistanceInMeters = Attributes.EBT.SetDistanceMeters(humidityCompensation.DistanceInMeters);
				humidityCompensation.RelativeHumidityPercent = Attributes.EBT.SetHumidityPercent(humidityCompensation.RelativeHumidityPercent);

				emissivity.Value = (decimal)Attributes.EBT.SetEmissivity((double)emissivity.Value);
				backgroundTemp.Celsius = Attributes.EBT.SetBackgroundTemp((double)backgroundTemp.Celsius, TemperatureUnit.Celsius);
				transmission.Value = (decimal)Attributes.EBT.SetTransmissionCorrectionCoefficient((float)transmission.Value);

				Dirty = true;

				// Fixed images get a new palette computed from the old and new emissivity,
				// background temperature and transmission.
				if (this.IsFixedImage)
				{
					this.CalculateNewPaletteForFixedImage(previousEmissivity,
						previousBackgroundTemp,
						previousTransmission,
						Attributes.EBT.GetEmissivity(),
						Attributes.EBT.GetBackgroundTemp(TemperatureUnit.Celsius),
						Attributes.EBT.GetTransmissionCorrectionCoefficient());
				}

				InvalidateRadiometry();
				InvalidateImage();
				this.InvalidateImageInfo( ImageInfoTypes.EBTSettings | ImageInfoTypes.PaletteSettings | ImageInfoTypes.TempSettings );

				// Hot, cold, center-point and center-box markers take the image's emissivity and
				// background temperature. Every radiometric marker is given the image's own
				// `Transmission` and `HumidityCompensation` objects.
				foreach (Marker nextMarker in Markers)
				{
					try
					{
						MarkerRadiometric tmpMarkerRadiometric = nextMarker as MarkerRadiometric;
						if (null != tmpMarkerRadiometric)
						{
							if (nextMarker is MarkerHot ||
								nextMarker is MarkerCold ||
								nextMarker is MarkerCenterPoint ||
								nextMarker is MarkerCenterBox
								)
							{
								tmpMarkerRadiometric.Emissivity.Value = this.Emissivity.Value;
								tmpMarkerRadiometric.BackgroundTemp.CopyFrom(this.BackgroundTemp);
							}

							tmpMarkerRadiometric.Transmission = this.Transmission;
							tmpMarkerRadiometric.HumidityCompensation = this.HumidityCompensation;
						}
					}
					catch
					{
					}
				}
			}
		}

		private void GetEmissivity()
		{
			// Loads the EBT values from the camera data into the local objects; `GetImageInfo`
			// plays the same role for camera and lens details.
			Selmetra.Thermography.IRAccess.EmissivityBGTempTransmission eBT = Attributes.EBT;
			emissivity.Value = (decimal)eBT.GetEmissivity();
			backgroundTemp.Celsius = eBT.GetBackgroundTemp(TemperatureUnit.Celsius);
			humidityCompensation.DistanceInMeters = eBT.GetDistanceMeters();
			humidityCompensation.RelativeHumidityPercent = eBT.GetHumidityPercent();
			bool transmissionSupported = false;
			// Transmission is unsupported for P615Media and whenever the stored coefficient is
			// zero or negative.
			if (CameraType_enum.P615Media == CameraType)
			{
				transmissionSupported = false;
			}
			else if (0 < eBT.GetTransmissionCorrectionCoefficient())
			{
				transmissionSupported = true;
			}
			// A new `Transmission` object is built on each call, and its change handler is
			// attached here.
			transmission = new Transmission(transmissionSupported);
			transmission.TransmissionChanged += new EventHandler(transmission_TransmissionChanged);
			if (CameraType_enum.ThunderMediaIR == CameraType
				|| CameraType_enum.NemesisSC == CameraType)
			{
				// The decimal constructor with scale 2 gives a minimum of 0.01 for ThunderMediaIR
				// and NemesisSC, and 0.30 (30 with scale 2) for other cameras.
				transmission.MinimumValue = new Decimal(1, /*mid*/0,  /*hi*/0, false, 2/*scale*/);
			}
			else
			{
				transmission.MinimumValue = new Decimal(30, /*mid*/0,  /*hi*/0,  false, /*scale*/2);
			}

			transmission.Value = (decimal)eBT.GetTransmissionCorrectionCoefficient();

		}

		#endregion

		#region Compass

		public bool GetCompassReadingValid(int frameIndex)
		{
			// False when the image carries no compass info at all.
			return Attributes.ImageInfo.CompassInfo != null && Attributes.ImageInfo.CompassInfo.GetCompassReadingValid(frameIndex);
		}
		
		public double GetCompassBearing(int frameIndex)
		{
			// -1 is the sentinel for "no compass info"; the string methods below treat -1 as
			// missing.
			if (Attributes.ImageInfo.CompassInfo != null)
			return Attributes.ImageInfo.CompassInfo.GetCompassBearing(frameIndex);
			return -1;
		}
		
		public double GetCompassPitch(int frameIndex)
		{
			if (Attributes.ImageInfo.CompassInfo != null)
				return Attributes.ImageInfo.CompassInfo.GetCompassPitch(frameIndex);
			return -1;
		}

		public string GetCompassBearingString(int frameIndex)
		{
			string result = null;
			double value = GetCompassBearing(frameIndex);
			string compassSymbol = null;
			if (-1 != value)
			{
				double minValue;
				double maxValue;
				
				// Normalizes the bearing into 0..360 by repeated subtraction or addition. For
				// example, 400 becomes 40 and -30 becomes 330; exactly 360 stays 360 and is
				// classed as north.
				for (; (360.0 < value); value -= 360.0)
				{}
				for (; (0 > value); value += 360.0)
				{}
				
				// North covers bearings above 337.5 or at most 22.5. Each later step slides the
				// window by 45 degrees: NE (22.5, 67.5), E (67.5, 112.5), and so on up to NW
				// (292.5, 337.5).
				minValue = 337.5;
				maxValue = 22.5;
				if (value > minValue ||
					value <= maxValue)
				{
					compassSymbol = "COMPASS_DIRECTION_NORTH";
				}
				else // NNE
				{
					// Subtracting 315 from 337.5 gives 22.5 as the lower bound of the first open
					// interval after north.
					minValue += -(45.0 * 7.0);
					maxValue += (45.0 * 1.0);
					// These bounds are exclusive, so a bearing exactly on a boundary such as 67.5
					// or 112.5 matches no sector, and the method returns null.
					if ((value > minValue && value < maxValue))
					{
						compassSymbol = "COMPASS_DIRECTION_NORTH_EAST";
					}
					else // ENE
					{
						minValue += (45.0 * 1.0);
						maxValue += (45.0 * 1.0);
						if ((value > minValue && value < maxValue))
						{
							compassSymbol = "COMPASS_DIRECTION_EAST";
						}
						else // ESE
						{
							minValue += (45.0 * 1.0);
							maxValue += (45.0 * 1.0);
							if ((value > minValue && value < maxValue))
							{
								compassSymbol = "COMPASS_DIRECTION_SOUTH_EAST";
							}
							else // SSE
							{
								minValue += (45.0 * 1.0);
								maxValue += (45.0 * 1.0);
								if ((value > minValue && value < maxValue))
								{
									compassSymbol = "COMPASS_DIRECTION_SOUTH";
								}
								else // SSW
								{
									minValue += (45.0 * 1.0);
									maxValue += (45.0 * 1.0);
									if ((value > minValue && value < maxValue))
									{
										compassSymbol = "COMPASS_DIRECTION_SOUTH_WEST";
									}
									else // WSW
									{
										minValue += (45.0 * 1.0);
										maxValue += (45.0 * 1.0);
										if ((value > minValue && value < maxValue))
										{
											compassSymbol = "COMPASS_DIRECTION_WEST";
										}
										else // WNW
										{
											minValue += (45.0 * 1.0);
											maxValue += (45.0 * 1.0);
											if ((value > minValue && value < maxValue))
											{
												compassSymbol = "COMPASS_DIRECTION_NORTH_WEST";
											}
										}
									}
								}
							}
						}
					}
				}
				if (null != compassSymbol)
				{
					// The sector key is turned into display text through `LanguageLookup`.
					result = LanguageLookup.GetString(compassSymbol);
				}
			}
			return result;
		}
		
		public string GetCompassPitchString(int frameIndex)
		{
			string result = null;
			double value = GetCompassPitch(frameIndex);
			if (-1 != value)
			{
				// A pitch of -1 counts as "no reading" and yields null; any other value uses
				// default `double` formatting.
				result = value.ToString();
			}
			return result;
		}

		#endregion
		
		#region GPS
		
		public bool GetGPSReadingValid(int frameIndex)
		{
			return Attributes.ImageInfo.GPSInfo != null && Attributes.ImageInfo.GPSInfo.GetGPSReadingValid(frameIndex);
		}
		
		public string GetGPSReading(int frameIndex)
		{
			// Returns an empty string when the image has no GPS info; the display-string helper
			// receives that empty string in that case.
			string result = string.Empty;
			if (Attributes.ImageInfo.GPSInfo != null)
				return Attributes.ImageInfo.GPSInfo.GetGPSReading(frameIndex);
			return result;
		}
		
		public string GetGPSReadingString(int frameIndex)
		{
			string result = string.Empty;
			result = GPSUtilities.GetGPSReadingDisplayString(GetGPSReading(frameIndex));
			return result;
		}

		#endregion
		
		#region Air Temperature
		
		public double GetAirTemperature()
		{
			if (Attributes.ImageInfo.AirTemperatureInfo != null)
				return Attributes.ImageInfo.AirTemperatureInfo.GetAirTemperature();
			// Returns this fixed sentinel when no air-temperature info exists;
			// `GetAirTemperatureString` turns it into null.
			return -273.15;
		}

		public double SetAirTemperature(double value)
		{
			if (Attributes.ImageInfo.AirTemperatureInfo != null)
				return Attributes.ImageInfo.AirTemperatureInfo.SetAirTemperature(value);
			// When there is no air-temperature info, the value is not stored, and the same
			// sentinel comes back.
			return -273.15;
		}

		public string GetAirTemperatureString()
		{
			string result = null;
			double value = GetAirTemperature();
			if (-273.15 != value)
			{
				result = value.ToString();
			}
			return result;
		}

		#endregion

		#region Humidity
		
		public double GetRelativeHumidity()
		{
			if (Attributes.ImageInfo.RelativeHumidityInfo != null)
				return Attributes.ImageInfo.RelativeHumidityInfo.GetRelativeHumidity();
			// 0 is returned when the image has no humidity info.
			return 0;
		}

		public double SetRelativeHumidity(double value)
		{
			if (Attributes.ImageInfo.RelativeHumidityInfo != null)
				return Attributes.ImageInfo.RelativeHumidityInfo.SetRelativeHumidity(value);
			return 0;
		}

		public string GetRelativeHumidityString()
		{
			string result = null;
			double value = GetRelativeHumidity();
			// Null is returned only for a value of exactly -1; every other value, including the 0
			// returned when info is missing, is formatted.
			if (-1 != value)
			{
				result = value.ToString();
			}
			return result;
		}
		
		public double GetDewpoint()
		{
			return Attributes.ImageInfo.GetDewpointValue();
		}

		#endregion
		
		#region Laser Distance

		public bool GetDistanceMeasurementValid(int frameIndex)
		{
			DistanceMeasurementData measurement = Attributes.ImageInfo.GetDistanceMeasurement(frameIndex);
			// Needs both a measurement object and its own validity flag.
			return (measurement != null && measurement.DistanceMeasurementValid);
		}
		
		/// <summary>Laser distance value in millimeters, double.NaN if there is no value</summary>
		public double GetDistanceMeasurementInMillimeters(int frameIndex)
		{
			DistanceMeasurementData measurement = Attributes.ImageInfo.GetDistanceMeasurement(frameIndex);
			if (null != measurement)
			{
				return measurement.DistanceMeasurementInMillimeters;
			}
			// NaN signals "no measurement" so callers can't confuse it with a real distance of 0.
			return System.Double.NaN;
		}
		
		public string GetDistanceMeasurementInMillimetersString(int frameIndex, MeasurementUnitSystem? unitsParam)
		{
			string result;
			DistanceMeasurementData measurement = Attributes.ImageInfo.GetDistanceMeasurement(frameIndex);
			if (null == measurement)
			{
				result = string.Empty;
			}
			else
			{
				// A null units parameter falls back to SI.
				MeasurementUnitSystem units = MeasurementUnitSystem.SI;
				if (unitsParam.HasValue)
				{
					units = unitsParam.Value;
				}
							
				double millimeters = measurement.DistanceMeasurementInMillimeters;
				// A measurement that exists but holds NaN also yields an empty string.
				if (System.Double.IsNaN(millimeters))
				{
					result = string.Empty;
				}
				else
				{
					double meters = millimeters / 1000.0f;
					double feet = millimeters / (25.4000006f);
					System.Text.StringBuilder sb = new System.Text.StringBuilder();

					switch (units)
					{
						case MeasurementUnitSystem.SI:
							{
								// SI output has two decimals plus "m"; for example, 1234 mm gives
								// "1.23m".
								sb.Append(meters.ToString("0.00"));
								sb.Append("m");
								break;
							}
						case MeasurementUnitSystem.Imperial:
							{
								// Worked example: 1000 mm / 25.4 ≈ 39.37, and 39.37 / 12 truncates
								// to 3, leaving 39.37 - 36 = 3.37, which truncates to 3. The
								// output is therefore 3'3".
								int numFeet = (int)(feet / 12.0f);
								int numInches = (int)(feet - (numFeet * 12.0f));
								sb.Append(numFeet.ToString());
								sb.Append("'");
								sb.Append(numInches.ToString());
								sb.Append("\"");
								break;
							}
					}
					// A unit system with no case above leaves the builder empty, so the result is
					// an empty string.
					result = sb.ToString();
				}
			}
							
			return result;
		}

		#endregion

		#region Asset Tag
		
		public string GetAssetTagString(int frameIndex)
		{
			string result = string.Empty;
			string assetinfo = Attributes.ImageInfo.AssetInformation;
			if (string.IsNullOrEmpty(assetinfo) == false)
			{
				// The asset ID is read from the JSON asset information at the "assetInfo" then
				// "assetID" path; with no asset information, the result is empty.
				result = StringUtilities.GetJsonStringValue(assetinfo, "assetInfo", "assetID");
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Central point for raising `ImageInfoChanged`; with no subscribers, nothing happens.
		/// </summary>
		private void InvalidateImageInfo(ImageInfoTypes imageInfoTypes)
		{
			if (ImageInfoChanged != null)
			{
				ImageInfoChanged(this, new ImageInfoChangedEventArgs(imageInfoTypes));
			}
		}

		#region Histogram related code

		/// <summary>
		/// The histogram colors are fixed system colors; assignments to these properties are
		/// ignored.
		/// </summary>
		System.Drawing.Color IHistogram.BarColor
		{
			get
			{
				return SystemColors.ControlDark;
			}
			set { }
		}
		System.Drawing.Color IHistogram.BarBorderColor
		{
			get
			{
				return SystemColors.WindowFrame;
			}
			set { }
		}
		System.Drawing.Color IHistogram.BackColor
		{
			get
			{
				return SystemColors.Control;
			}
			set { }
		}
		IRAccess.TemperatureRange IHistogram.CalRange
		{
			get
			{
				return calibrationRange.Clone;
			}
		}
		IRAccess.TemperatureRange IHistogram.DisplayRange
		{
			get
			{
				return displayRange.Clone;
			}
		}
		IRAccess.TemperatureRange IHistogram.TempRange
		{
			get
			{
				return this.TempRange.Clone;
			}
		}
		/// <summary>
		/// The image itself acts as the histogram's palette, since it implements
		/// `IRadiometricPalette`.
		/// </summary>
		IRadiometricPalette IHistogram.Palette
		{
			get
			{
				return this;
			}
		}
		double[] IHistogram.GetValues(int frameIndex, TemperatureUnit unit)
		{
			double[] ptevalues = null;
			// Sensor temperatures are treated as Celsius, so conversion runs only for other units.
			bool convertValues = !(TemperatureUnit.Celsius == unit);

			// Get the original sensor pixel values
			IRSensorBulkData bulk = tct as IRSensorBulkData;
			// Filled by reference by the sensor-data call; the size is not used afterwards here.
			Size size = new System.Drawing.Size();
			// When `tct` isn't an `IRSensorBulkData`, the image's own
			// `GetOriginalSensorPixelTemperatures` supplies the values.
			if (null == bulk)
			{
				IRadiometric radiometric = (this as IRadiometric);
				if (null != radiometric)
				{
					// use the ircamera object.
					ptevalues = GetOriginalSensorPixelTemperatures(frameIndex, ref size);
				}
				else
				{
					throw new ApplicationException("Don't know where to get temperature data!!");
				}
			}
			else
			{
				// I'm an regular dotnet IRSensorBulkData until I'm sent to Leadtools
				ptevalues = bulk.GetOriginalSensorPixelTemperatures(frameIndex, ref size);
			}

			// Convert to preferred unit if required
			if (convertValues)
			{
				// Converts in place, reusing one `Temperature` instance: each value is set as
				// Celsius and read back in the requested unit.
				int length = ptevalues.Length;
				Temperature tmpTemperature = new IRAccess.Temperature();
				for (int i = 0; i < length; i++)
				{
					tmpTemperature.Celsius = ptevalues[i];
					ptevalues[i] = tmpTemperature.GetAs((unit));
				}
			}
			return ptevalues;
		}
		System.Drawing.Image IHistogram.GetHistogramImage(int frameIndex, TemperatureUnit unit)
		{
			throw new Exception("NemesisImage.GetHistogramImage(unit) not implemented");
		}

		System.Drawing.Image IHistogram.GetHistogramImage(int frameIndex, TemperatureUnit unit, System.Drawing.Size size)
		{
			throw new Exception("NemesisImage.GetHistogramImage(unit, size) not implemented");
		}

		/// <summary>
		/// Raises `HistogramValuesChanged` with empty args when there are listeners.
		/// </summary>
		private void InvalidateHistogram()
		{
			if (HistogramValuesChanged != null)
			{
				HistogramValuesChanged(this, new EventArgs());
			}
		}
		#endregion
	}
}
