/*
 * Implements a thermal still image, movie or sequence on top of a shared state dictionary of named
 * segments from a zip container, and serves it through many interfaces, either by returning itself
 * or by delegating to helper objects. LoadFrom wires the helpers in a fixed order: emissivity and
 * background settings, the movie object, the energy, temperature and colour sources, the palette,
 * markers, reference images and private properties. Rendering colours the energy grid into an IR
 * bitmap and lays it over the visible-light control image, optionally sharpened with edges taken
 * from that image. Points are mapped between sensor and bitmap coordinates through a lazily built
 * mapper. Reading State writes private properties, markers, annotations, a properties JSON and
 * fresh thumbnails back into the dictionary before returning it, and ExportIS2 saves new state
 * data holding one chosen frame.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Selmetra.Thermography.IRAccess.OpenAccessImplementation;
using System.Collections.Generic;

using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.Utilities.Annotations;
using Selmetra.Thermography.IRAccess.Utilities.Mathematics;
using Selmetra.Thermography.IRAccess.Utilities.ImageProcessing;
using static Selmetra.Thermography.IRAccess.Utilities.PixelUtilities;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using Selmetra.Thermography.AudioLib;
using Selmetra.Thermography.LibSupport;

using Selmetra.Thermography.IRAccess.ProtocolBuffers;

using Newtonsoft.Json;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
	/// <summary>
	/// Subclass of OAImage that contains the actual implementation of the OAImage methods/properties
	/// </summary>
	public class IRImage_Implementation : IRImg, IRLoadable, System.IDisposable, IRImageCommonAttributes, IRImageRenderingInfo, EmissivityBGTempTransmission, MarkersCollection, ISimpleMarkerCollection, CalibrationInfo, IRImageInfo, SensorTemperatureAccess, IRFileEx, IRFile_Base, StateSerialization, IRMovie, IRMovieObject, IPrivatePropertiesContainer, IPrivatePropertiesContainer2
	{
		/// <summary>
		/// Names of private properties. PropertyNameStringToGuid gives each of these eight names a
		/// fixed GUID, and the GUID's string form is the preferred dictionary key. The plain name
		/// is still used as a key when an entry was stored under it.
		/// </summary>
		protected const string _pp_annotationSegKeyName = "UserAnnotations";
		protected const string _pp_annotationOldSegKeyName = "UserAnnotations_Converted";
		protected const string _pp_referenceImagesSegKeyName = "ReferenceImages";
		protected const string _pp_commentsSegKeyName = "Comments";
		protected const string _pp_imageLabelSegKeyName = "ImageHeader";
		protected const string _pp_graphConfigSegKeyName = "GraphConfiguration";
		protected const string _pp_presentationSettings = "PresentationSettings";
		protected const string _pp_extendedImageInfoKeyName = "ExtendedImageInfo";

		/// <summary>
		/// Set by LoadFrom; decides which frame-data callbacks are built and how the control-image,
		/// still and movie queries answer.
		/// </summary>
		private ImageTypes _imageType;
		private ImageSourceDescriptor _sourceDescriptor;
		private IRFileEx _fileObject;
		/// <summary>
		/// The loaded state: a tree of dictionaries keyed by segment names, holding decoded
		/// segments, bitmaps and byte arrays. Helpers created in LoadFrom receive it by ref, and
		/// the getters and setters here read and write it in place, so their changes are part of
		/// what State later returns.
		/// </summary>
		private Dictionary<string, object> _sourceData;
		private ImageEnergySource _imageEnergySource;
		private ImageTemperatureSource _imageTemperatureSource;
		private ImageNormalizedPowerSource _imageNormalizedPowerSource;
		/// <summary>
		/// Created only for ImageTypes.IRMovie. The IRMovie members return null, 0 or a default
		/// value when it is absent.
		/// </summary>
		private Movie_Implementation _movie;
		private ColorEngine_Implementation _colorEngine;
		private EBT_Implementation _ebtInfo;
		private ReferenceImages_Implementation _referenceImages;
		private int currentFrameIndex;
		/// <summary>
		/// Null until LoadFrom finds a stored property document or a setter runs; the setters then
		/// create it and also register it in _sourceData. Keys are either plain property names or
		/// GUID strings.
		/// </summary>
		private Dictionary<string, string> _privateProperties;
		/// <summary>
		/// Frame used wherever a single-frame value is needed. As a static field with no
		/// initializer it starts at 0, and its value is shared by all instances.
		/// </summary>
		public static int DEFAULT_SINGLE_FRAME_INDEX;
		/// <summary>
		/// Tri-state cache: null until ModelIRSensorSize first reaches its raw-sensor fallback and
		/// checks for a super-resolution dataset.
		/// </summary>
		private bool? _superResFrameExists;
		private CalibrationInfo _calInfo;
		private IRCameraInfo_Implementation _cameraInfo;
		private IRPalette _palette;
		/// <summary>
		/// Cached answer of HasEmbeddedControlImage; null means it has not been computed yet.
		/// </summary>
		private bool? _knownValue_HasEmbeddedControlImage;
		private IRSensorFOV_Implementation _irSensorFOV;
		private VLSensorFOV_Implementation _vlSensorFOV;
		private AudioDataStream _audioAnnotation;
		private AnnotationsBlock_Impl _annotations;
		/// <summary>
		/// Built lazily by GetCoordinatesMapper and dropped by ResetCoordinatesMapper when the PIP
		/// flag changes, because the mapper is constructed with the PIP mode of that moment.
		/// </summary>
		private CoordinatesMapper _mapper;
		private SelmetraWirelessMeterData_Implementation _meterData;
		/// <summary>
		/// Edge detector kept between SharpenImage calls. _offsetMark and _sharpeningSettings hold
		/// the inputs it was built for, so it is rebuilt only when those or the matched area size
		/// change.
		/// </summary>
		private EdgeSharpEdgeDetector _ed;

		/// <summary>
		/// Five standard-marker slots filled by LoadMarkersCollection: 0 centre point, 1 centre
		/// box, 2 hottest point, 3 coldest point, 4 whole sensor. Slots 1 to 3 stay null for the
		/// KATANA family, and a slot whose creation throws also stays null.
		/// </summary>
		private IRMarker_Implementation[] _standardMarkers = new IRMarker_Implementation[5];
		/// <summary>
		/// User-defined markers in load or creation order. SaveMarkersCollection rebuilds the
		/// stored user-defined dictionary from this list, so it is the source of truth when saving.
		/// </summary>
		private List<IRMarker_Implementation> _userDefinedMarkers = new List<IRMarker_Implementation>();
		private string _imageSharpeningModeSettings = string.Empty;
		private Point _offsetMark = new Point(0, 0);
		private string _sharpeningSettings = string.Empty;

		/// <summary>
		/// Maps a known property name to its fixed GUID with culture-sensitive CompareTo, so only
		/// an exact name matches. Every other name gives Guid.Empty, which callers treat as
		/// unknown. A null name throws, since CompareTo is called on it.
		/// </summary>
		public static System.Guid PropertyNameStringToGuid(string name)
		{
			System.Guid rval = System.Guid.Empty;
			if (name.CompareTo(_pp_annotationSegKeyName) == 0)
				rval = new Guid("{1B020FBC-437C-42C2-A1A7-33D0FBA9BFB2}");
			else if (name.CompareTo(_pp_referenceImagesSegKeyName) == 0)
				rval = new Guid("{C3847FA3-8A36-4E24-BF4F-AC4F70A0F1AC}");
			else if (name.CompareTo(_pp_commentsSegKeyName) == 0)
				rval = new Guid("{A1A8F6E9-7F79-4463-85E7-E957A19662F8}");
			else if (name.CompareTo(_pp_imageLabelSegKeyName) == 0)
				rval = new Guid("{4F0A615D-D113-460F-8F0F-15E86AD808B9}");
			else if (name.CompareTo(_pp_graphConfigSegKeyName) == 0)
                rval = new Guid("{0A7A7980-2B57-4d91-82D2-584EB2A8BD0F}");
            else if (name.CompareTo(_pp_presentationSettings) == 0)
                rval = new Guid("{FA74C14D-1763-41d7-B0F8-F38B015CF398}");
            else if (name.CompareTo(_pp_annotationOldSegKeyName) == 0)
                rval = new Guid("{937D797C-95D5-4D03-AB41-0057B6E54C29}");
            else if (name.CompareTo(_pp_extendedImageInfoKeyName) == 0)
                rval = new Guid("{E48A84D2-C163-4C33-91CC-1D0A1E20DE33}");
            return rval;
		}

		/// <summary>
		/// For a known name, looks up the GUID string key first and falls back to the plain name;
		/// an unknown name, GUID strings included, is looked up as given. Example: Comments tries
		/// its GUID key; when that key is absent, TryGetValue resets the value to null, so the
		/// lookup under the name decides. Returns string.Empty when no dictionary exists, but null
		/// when the dictionary has neither key.
		/// </summary>
		public string GetPrivateProperty(string propertyIdentifier)
		{
            string propertyValue = string.Empty;
            if (null != _privateProperties)
            {
                string key = propertyIdentifier;
                System.Guid guidKnownProp = IRImage_Implementation.PropertyNameStringToGuid(propertyIdentifier);
                if (guidKnownProp != System.Guid.Empty)
                {
                    key = guidKnownProp.ToString();
                    if (false == _privateProperties.TryGetValue(key, out propertyValue))
                    {
                        key = propertyIdentifier;
                    }

                }

                // Also runs when the GUID lookup succeeded with an empty value; key is then still
                // the GUID string, so the same entry is read again.
                if (string.IsNullOrEmpty(propertyValue))
                {
                    _privateProperties.TryGetValue(key, out propertyValue);
                }

            }

			return propertyValue;
		}

		/// <summary>
		/// Delegates with the GUID's string form. That string never equals a known name, so the
		/// string overload reads exactly that key. Guid.ToString gives the lowercase hyphenated
		/// form without braces, the same form the setters write.
		/// </summary>
		public string GetPrivateProperty(System.Guid propertyGuid)
		{
			string propertyValue = string.Empty;

			if (null != _privateProperties)
			{
				string key = propertyGuid.ToString();
				propertyValue = GetPrivateProperty(key);
			}
			return propertyValue;
		}

		/// <summary>
		/// An existing entry under the plain name is overwritten in place. Otherwise a known name
		/// is written under its GUID string, whether or not that key exists yet, and an unknown
		/// name is written under itself. Example: setting Title on a state without an ImageHeader
		/// key stores it under the image-header GUID string, which is where GetPrivateProperty
		/// looks first.
		/// </summary>
		public void SetPrivateProperty(string propertyName, string propertyValue)
		{
			if (null == _privateProperties)
			{
				_privateProperties = new Dictionary<string, string>();
                // Registering the new dictionary in the state lets anyone holding _sourceData see
                // later writes; PrepareForSaving also writes the XML form under
                // PrivateProperties.xml.
                _sourceData[ZipFileLoader.GetKeyFor("PrivateProperties")] = _privateProperties;
			}
			string key = propertyName;
			string oldpropertyValue = string.Empty;
			if (false == _privateProperties.TryGetValue(key, out oldpropertyValue))
			{
				// Only reached when the plain-name key is missing. key stays the GUID string even
				// if this lookup also fails, so the write below creates the GUID entry.
				System.Guid guidKnownProp = IRImage_Implementation.PropertyNameStringToGuid(propertyName);
				if (guidKnownProp != System.Guid.Empty)
				{
					key = guidKnownProp.ToString();
					_privateProperties.TryGetValue(key, out oldpropertyValue);
				}
			}

			if (null != _privateProperties)
			{
				_privateProperties[key] = propertyValue;
			}

			return;
		}

		/// <summary>
		/// Always writes under the GUID string, creating and registering the dictionary on first
		/// use in the same way as the string overload.
		/// </summary>
		public void SetPrivateProperty(System.Guid propertyGuid, string propertyValue)
		{
			if (null == _privateProperties)
			{
				_privateProperties = new Dictionary<string, string>();
                _sourceData[ZipFileLoader.GetKeyFor("PrivateProperties")] = _privateProperties;
			}

			if (null != _privateProperties)
			{
				string key = propertyGuid.ToString();

				_privateProperties[key] = propertyValue;
			}

			return;
		}

		/// <summary>
		/// Removes the entry under the given key or, if that key is missing, the entry under the
		/// name's known GUID. Only one entry is removed, so a property stored under both its name
		/// and its GUID keeps the GUID copy after deleting by name, and GetPrivateProperty still
		/// finds it.
		/// </summary>
		public void DeletePrivateProperty(string propertyIdentifier)
		{
            if (null != _privateProperties)
			{
				string key = propertyIdentifier;
				string propertyValue = string.Empty;
				bool foundKey = _privateProperties.TryGetValue(propertyIdentifier, out propertyValue);
				if (false == foundKey)
				{
					key = IRImage_Implementation.PropertyNameStringToGuid(propertyIdentifier).ToString();
					foundKey = _privateProperties.TryGetValue(key, out propertyValue);
				}

				if (foundKey)
				{
					_privateProperties.Remove(key);
				}
			}

			return;
		}

		/// <summary>
		/// Deletes by the GUID string; the string overload finds that key directly.
		/// </summary>
		public void DeletePrivateProperty(System.Guid propertyGuid)
		{
			if (null != _privateProperties)
			{
				string key = propertyGuid.ToString();
				this.DeletePrivateProperty(key);
			}

			return;
		}

        /// <summary>
        /// Element names of the XML written by GetPrivatePropertiesState and read back by
        /// LoadPrivatePropertiesState; both sides rely on the same names.
        /// </summary>
        string privatePropertiesRootNodeName = "PrivateProperties";
        string privatePropertiesNodeName = "PropertyNode";
        string privatePropertiesKeyNodeName = "PropertyKeyNode";
        string privatePropertiesValueNodeName = "PropertyValueNode";

        /// <summary>
        /// Reads one entry of the JSON presentation settings and returns null when the key is
        /// absent. The read may first store an empty settings segment, through
        /// GetPresentationSettings.
        /// </summary>
        public string GetPresentationSetting(string key)
        {
            Dictionary<string, string> presentationSettings = GetPresentationSettings();
            if (presentationSettings != null && presentationSettings.ContainsKey(key))
                return presentationSettings[key];
            return null;
        }

        /// <summary>
        /// Read-modify-write of the whole settings object: the stored JSON is parsed, one entry
        /// changed and everything serialized back as a single private property.
        /// </summary>
        public void SetPresentationSetting(string key, string value)
        {
            Dictionary<string, string> presentationSettings = GetPresentationSettings();
            presentationSettings[key] = value;
            SaveFileProperties_PresentationSettings(presentationSettings);
        }

        /// <summary>
        /// When no settings are stored, creates an empty dictionary and stores its serialized form
        /// at once, so merely reading settings of an image without them adds the segment to its
        /// private properties.
        /// </summary>
        Dictionary<string, string> GetPresentationSettings()
        {
            Dictionary<string, string> fileProperties = null;
            string serializedString = GetNamedTextSegment(_pp_presentationSettings);
            if (string.IsNullOrEmpty(serializedString) == true)
            {
                fileProperties = new Dictionary<string, string>();
                serializedString = JSONSerialization.Serialize(fileProperties);
                SetNamedTextSegment(_pp_presentationSettings, serializedString);
            }
            else
            {
                fileProperties = JSONSerialization.Deserialize(serializedString);
            }
            return fileProperties;
        }

        /// <summary>
        /// Named text segments are private properties, so the GUID-first lookup of
        /// GetPrivateProperty applies.
        /// </summary>
        protected string GetNamedTextSegment(string name)
		{
			string segmentText = string.Empty;
			return GetPrivateProperty(name);
		}

		/// <summary>
		/// Writes only under the GUID of the name and returns the value, so it serves the names
		/// PropertyNameStringToGuid knows. A plain-name copy of the same property is left as it
		/// was; reads still see the new value, because the GUID key is tried first.
		/// </summary>
		protected string SetNamedTextSegment(string name, string value)
		{
			string segmentText = string.Empty;
            System.Guid nameGuid = IRImage_Implementation.PropertyNameStringToGuid(name);
            SetPrivateProperty(nameGuid, value);
            segmentText = value;
			return segmentText;
		}

        void SaveFileProperties_PresentationSettings(Dictionary<string, string> presentationSettings)
        {
            // Serialize to JSON for save
            string serializedString = JSONSerialization.Serialize(presentationSettings);
            SetNamedTextSegment(_pp_presentationSettings, serializedString);
        }

        /// <summary>
        /// Builds PrivateProperties, then one PropertyNode per entry holding PropertyKeyNode and
        /// PropertyValueNode, in dictionary order. Keys are assigned through InnerXml, so they are
        /// parsed as markup; values through InnerText, so any markup in them is escaped. A null
        /// dictionary gives an empty document without a root.
        /// </summary>
        protected XmlDocument GetPrivatePropertiesState()
        {
            XmlDocument doc = new XmlDocument();
            if (null != _privateProperties)
            {
                System.Xml.XmlNode propertiesRoot = doc.CreateNode(System.Xml.XmlNodeType.Element, privatePropertiesRootNodeName, string.Empty);
                doc.AppendChild(propertiesRoot);
 
                foreach (string key in _privateProperties.Keys)
                {
                    System.Xml.XmlNode propertyNode = doc.CreateNode(System.Xml.XmlNodeType.Element, privatePropertiesNodeName, string.Empty);
                    propertiesRoot.AppendChild(propertyNode);
                    XmlNode keyNode = doc.CreateNode(System.Xml.XmlNodeType.Element, privatePropertiesKeyNodeName, string.Empty);
                    keyNode.InnerXml = key;
                    propertyNode.AppendChild(keyNode);
                    XmlNode valueNode = doc.CreateNode(System.Xml.XmlNodeType.Element, privatePropertiesValueNodeName, string.Empty);
                    valueNode.InnerText = _privateProperties[key];
                    propertyNode.AppendChild(valueNode);
                }
            }
            return doc;
        }

        /// <summary>
        /// Replaces the dictionary with the document's entries, selected by the absolute path
        /// /PrivateProperties/PropertyNode. Nodes without a key element are skipped, and a repeated
        /// key keeps its last value. Always returns true, also for a document without matching
        /// nodes.
        /// </summary>
        protected bool LoadPrivatePropertiesState(XmlDocument doc)
        {
            bool worked = true;

            _privateProperties = new Dictionary<string, string>();

            string PathToken = @"/" + privatePropertiesRootNodeName + @"/" + privatePropertiesNodeName;
            XmlNodeList nodeList = doc.SelectNodes(PathToken);
            if (null != nodeList && nodeList.Count > 0)
            {

                foreach (XmlNode node in nodeList)
                {
                    string key = string.Empty;
                    string value = string.Empty;
                    XmlNode keyNode = node.SelectSingleNode(privatePropertiesKeyNodeName);
                    if (null != keyNode)
                    {
                        key = keyNode.InnerText;
                        System.Xml.XmlNode valueNode = node.SelectSingleNode(privatePropertiesValueNodeName);
                        // The reference-image list may be stored escaped as text or as raw child
                        // markup. Inner XML that starts with an escaped '<' is unescaped through
                        // InnerText; any other value is taken as its inner markup string. Every
                        // other key is read as text.
                        if (key == _pp_referenceImagesSegKeyName)
                        {
                            if (valueNode.InnerXml.StartsWith("&lt;"))
                                value = valueNode.InnerText;
                            else
                                value = valueNode.InnerXml;
                        }
                        else
                            value = valueNode.InnerText;
                        _privateProperties[key] = value;
                    }
                }
            }

            return worked;
        }

		#region IRMovie_Implementation members

		/// <summary>
		/// The IRMovie members in this region forward to the movie object built in LoadFrom for
		/// movie images. Without it they return null, 0, FILE_TYPE.IRVIDEO or an empty string.
		/// </summary>
		public byte[] GetMovieBlob (ref System.Drawing.Size nativeMovieDimensions)
		{
			if (null != _movie)
			{
				return _movie.GetMovieBlob (ref nativeMovieDimensions);
			}
			return null;
		}

		public IImageFrame[] GetOverlays (int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, TemperatureUnit units)
		{
			if (null != _movie)
			{
				// Passes this image as the EBT source, so overlays use its current emissivity,
				// background and transmission settings.
				return _movie.GetOverlays (frameIndex, frameChoice, displayRect, EBT, units);
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="frameChoice">either legacy constants or values of the OverlayFrameChoice enum type</param>
		public bool GetOverlays (int frameIndex, OverlayFrameChoice frameChoice, Rectangle displayRect, ref IImageFrame[] frameArray, TemperatureUnit units)
		{
			// Without a movie the array is left untouched and false is returned.
			return (null != _movie) && (_movie.GetOverlays(frameIndex, frameChoice, displayRect, ref frameArray, EBT, units));
		}

		public FrameMapEntry[] GetFrameMap()
		{
			if (null != _movie)
			{
				return _movie.GetFrameMap ();
			}
			return null;
		}

        public int GetFramesPerSecond()
        {
            if (null != _movie)
            {
                return _movie.GetFramesPerSecond();
            }
            return 0;
        }

        public FILE_TYPE GetFileType()
        {
			if (null != _movie)
			{
				return _movie.GetFileType ();
			}
			return FILE_TYPE.IRVIDEO;
        }

        public string GetMovieFileName()
        {
			if (null != _movie)
			{
				return _movie.GetMovieFileName ();
			}
			return string.Empty;
        }

		#endregion // IRMovieObject_Implementation members


		#region IRImg implemenation methods

        /// <summary>
        /// Property accessor to the zoom factor. Returns 0 == retains current setting.
        /// </summary>
        /// <value></value>
        public int Zoom
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }


		#region IRImageAccessNG API methods
		#region IRSensor temperature readout access methods

		public string GetIRSensorTempString(
			[In] int frameIndex,
			[In] int sensorCol,
			[In] int sensorRow,
			[In] TemperatureUnit desiredTempUnits)
		{
			return string.Empty;
		}

        public double GetIRSensorTempEx(
			[In] int frameIndex,
			[In] int sensorCol,
			[In] int sensorRow,
			[In] double emissivity,
			[In] double backgroundTempCelsius,
			[In] double transmissionCorrection,
			[In] TemperatureUnit desiredTempUnits)
        {
			return 0f;
        }

		#endregion // IRSensor temperature readout access methods

		
		#region IRImage bitmap generator/readout methods

		public Bitmap GetFusedBitmap(
			[In] int frameIndex,
			[In] int requiredWidth,
			[In] int requiredHeight,
			[In] int requiredBlendingLevel,
			[In] bool requiredPIP,
			[In] PixelFormat requiredPixelFormat, 
			[In] InterpolationMode requiredIRInterpolation, 
			[In] InterpolationMode requiredVLInterpolation)
		{
			return null;
		}


		public Bitmap GetFusedBitmap(
			[In] int frameIndex,
			[In] int requiredWidth,
			[In] int requiredHeight,
			[In] int requiredBlendingLevel,
			[In] bool requiredPIP,
			[In] PixelFormat requiredPixelFormat, 
			[In] InterpolationMode requiredIRInterpolation, 
			[In] InterpolationMode requiredVLInterpolation,
			[In] float rotationAngle)
		{
			return null;
		}


		public Bitmap GetControlImageBitmap([In] int frameIndex, [In] int requiredWidth, [In] int requiredHeight, [In] PixelFormat requiredPixelFormat, [In] InterpolationMode requiredInterpolation)
		{
            return null;
        }

		#endregion // IRImage bitmap generator/readout methods
		#endregion // IRImageAccessNG API methods
		#endregion // IRImg implemenation methods

		#region IRIS2

        /// <summary>
        /// Writes one frame of this image to a new container: new state data from
        /// MatroskaFileLoader.CopyStateInfo has its movie frame data replaced by that frame's IR
        /// data, gets the visible frame and a current timestamp, and is saved with ZipFileLoader.
        /// Without an IRFileExObject that has a loader nothing is written and false is returned;
        /// otherwise the result is that of SaveToZip.
        /// </summary>
        public bool ExportIS2(
            [In] int frameIndex,
            [In] Bitmap visibleFrame,
            [In] string filename,
			bool showProgressBar)
        {
			bool success = false;

            Dictionary<string, object> newStateData = null;
            byte[] irData = null;
			MatroskaFileLoader msLoader = null;
			IRFileExObject localFileObject = this._fileObject as IRFileExObject;
			if (null != localFileObject)
				msLoader = localFileObject.MatroskaFileLoader;
			if (null != msLoader)
            {
                newStateData = msLoader.CopyStateInfo(this._sourceData);



				TemporaryFileProxy proxyTempIR = null;
				// Key under which the frame's IR payload goes into Images/Main; the PHANTOM branch
				// switches it to SourceIRBFileName and supplies a temporary file instead of bytes.
				string keyForIrData = "IR.data";
				bool removeMovieFrameDataNeeded = false;


                // Only state holding MovieFrameData is reduced to one frame. The energy source's
                // concrete type decides how that frame's IR data is obtained, and MovieFrameData
                // is removed from the new state afterwards in every case.
                if (newStateData.ContainsKey("MovieFrameData") == true)
                {
                    ImageEnergySource_Gemini_IS3 localEnergySource = this._imageEnergySource as ImageEnergySource_Gemini_IS3;
                    if (null != localEnergySource)
                    {
                        irData = localEnergySource.GetIRData(frameIndex);
                    }

					ImageEnergySource_Streaming_IS3 streamingEnegySource = this._imageEnergySource as ImageEnergySource_Streaming_IS3;
					if (null != streamingEnegySource)
					{
						// A streaming frame starts with a header whose total length is the
						// little-endian 16-bit value in its first two bytes, and only the bytes
						// after it are kept. Example: bytes 0x40 and 0x01 give 0x0140 = 320, so a
						// 77,120-byte frame yields 76,800 pixel bytes. Frames of two bytes or
						// fewer, or no longer than their header, leave irData null, and exceptions
						// are swallowed.
						byte[] dataFrame = streamingEnegySource.GetIRData(frameIndex, 3);

						// Set even when extraction fails, so the streaming header of the frame is
						// still added to Images/Main below.
						removeMovieFrameDataNeeded = true;
						if (null != dataFrame && dataFrame.Length > 2)
						{
							try
							{
								int entireHeaderLength = ((int)dataFrame[1] << 8) + (int)dataFrame[0];
								if (dataFrame.Length > entireHeaderLength)
								{
									int pixelLength = dataFrame.Length - entireHeaderLength;
									if (pixelLength > 0)
									{
										irData = new byte[pixelLength];
										System.Buffer.BlockCopy(dataFrame, entireHeaderLength, irData, 0, pixelLength);
										success = true;
									}
								}
							}
							catch
							{
							}
						}
					}

                    ImageEnergySource_Phantom_IS3 phantomEnergySource = this._imageEnergySource as ImageEnergySource_Phantom_IS3;
                    if (null != phantomEnergySource)
                    {
						// Wraps the frame's raw data to get its 16-bit pixels and IRB header, then
						// writes both with the native writer into a temporary IRB file. The
						// visible part of that file is a zero-filled 640x480 buffer of three bytes
						// per pixel, 921,600 bytes, matching the header fields set here.
						PhantomSingleFrameDataProvider phantomFrameData = PhantomSingleFrameDataProvider.New(phantomEnergySource.GetIRData(frameIndex), null);
						IRDataFrame_Phantom iRDataFrame = phantomFrameData.GetIRDataFrameForSingleFrame(0) as IRDataFrame_Phantom;
						UInt16[] pixels = iRDataFrame.PixelData16;
						TemporaryFileProxy tempIrbFile = TemporaryFileProxy.New();
						string tempIrbFilePath = tempIrbFile.Filename;
						PhantomWrapper.VC_IRB_VIS_HEADER hdrTemp = new PhantomWrapper.VC_IRB_VIS_HEADER();
						hdrTemp.length = (UInt32)(Marshal.SizeOf(hdrTemp));
						hdrTemp.version = 1;
						hdrTemp.pixelFmt = 1;
						hdrTemp.visWidth = 640;
						hdrTemp.visHeight = 480;
						Byte[] bogusDavPixels = new byte[(int)hdrTemp.visWidth * (int)hdrTemp.visHeight * 3];
						PhantomWrapper.vc_irbonline_write_irb_file(tempIrbFilePath, iRDataFrame.IrbIRHeader, pixels, ((uint)pixels.Length), hdrTemp, bogusDavPixels, ((uint)bogusDavPixels.Length));


						// The temporary file proxy, not bytes, is stored under SourceIRBFileName.
						// irData stays null on this path, which the step that adds the payload
						// relies on to pick the proxy.
						keyForIrData = "SourceIRBFileName";
						proxyTempIR = tempIrbFile;
                    }
					newStateData.Remove("MovieFrameData");
                }

				// Extract the measure temperatures that ran during the measure time,
				// to write them into the XML file (rountrip with other devices)
				ImageEnergySource_Daytona_IS3 localDaytonaEnergySource = this._imageEnergySource as ImageEnergySource_Daytona_IS3;
				// The MeasureTempSet.gpbenc attachment is read from _sourceData, not from
				// newStateData, and stored at the top level of the new state as
				// CalTempDataRex.gpbenc. The whole AttachmentsList is dropped from the new state
				// whether or not that attachment was found.
				if (null != localDaytonaEnergySource)
				{
					object attachmentsList = null;
					if (this._sourceData.TryGetValue("AttachmentsList", out attachmentsList) == true)
					{
						Dictionary<string, object> dictAttachemntsList = attachmentsList as Dictionary<string, object>;
						if (null != dictAttachemntsList && dictAttachemntsList.TryGetValue("MeasureTempSet.gpbenc", out attachmentsList) == true)
						{
							newStateData["CalTempDataRex.gpbenc"] = attachmentsList;
						}
					}
					newStateData.Remove("AttachmentsList");
				}

                // The visible frame, timestamp and IR payload are added only when the new state
                // has Images/Main; otherwise the state is saved without them.
                if (newStateData.ContainsKey("Images") == true)    
                {
                    Dictionary<string, object> images = newStateData["Images"] as Dictionary<string, object>;
                    if (images.ContainsKey("Main") == true)
                    {
                        Dictionary<string, object> mainImages = images["Main"] as Dictionary<string, object>;

						// Stamp the exported frame with the current date and time
                        if (mainImages.ContainsKey("IRImageInfo.gpbenc")== true)                        
                        {
                            // Overwrites the date fields with the local clock at export time,
                            // creating the date structure if it is missing. Example: 14:30:05.250
                            // gives millisecondsSinceStartOfTheDay 52,205,250. Only year, month,
                            // day and milliseconds are set.
                            THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = mainImages["IRImageInfo.gpbenc"] as THERMAL_IMAGE_INFO_DATA_VGPB;

							if (null == imageInfo.imageDateTime)
								imageInfo.imageDateTime = new THERMAL_IMAGE_DATE_TIME();
                            DateTime dt = System.DateTime.Now;
                            imageInfo.imageDateTime.year4Digits = dt.Year;
                            imageInfo.imageDateTime.month = dt.Month;
                            imageInfo.imageDateTime.day = dt.Day;
                            imageInfo.imageDateTime.millisecondsSinceStartOfTheDay = (int)dt.TimeOfDay.TotalMilliseconds;
						}

						// The control-image segment name encodes the metadata's VL data size when
						// metadata exists, otherwise the visible frame's own size. For the KESSEL
						// family the frame is resampled to 320x240 while the name keeps the
						// metadata size.
						Size szVLImage = new Size(visibleFrame.Width, visibleFrame.Height);
						mainImages.TryGetValue("VLImageInfo.gpbenc", out object vlImageInfo);
						VL_IMAGE_METADATA_VGPB segVLImageInfo = vlImageInfo as VL_IMAGE_METADATA_VGPB;
						if (null != segVLImageInfo)
						{
							szVLImage = new Size(segVLImageInfo.vlDataWidth, segVLImageInfo.vlDataHeight);

							if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == IRCameraFamily)
							{
								// We convert these to 320x240, which is what the camera does
								// when it exports image files, so that measurement tools will
								// produce the same sets of data
								Bitmap convertControlImage = new Bitmap(320, 240, visibleFrame.PixelFormat);
								using (Graphics gr = Graphics.FromImage(convertControlImage))
								{
									gr.DrawImage(visibleFrame, new Rectangle(0, 0, 320, 240));
								}
								visibleFrame = convertControlImage;

								// Without PIP, the PIP fields are set to -1 and the full-screen
								// window to the whole 320x240 frame at the origin, describing the
								// resampled image.
								if (!PIPMode)
								{
									segVLImageInfo.pipModeAreaHeight = -1;
									segVLImageInfo.pipModeAreaWidth = -1;
									segVLImageInfo.pipModeFOVWindowHeight = -1;
									segVLImageInfo.pipModeFOVWindowWidth = -1;
									segVLImageInfo.fsModeFOVWindowWidth = 320;
									segVLImageInfo.fsModeFOVWindowHeight = 240;
									segVLImageInfo.fsModeFOVWindowX = 0;
									segVLImageInfo.fsModeFOVWindowY = 0;
								}
							}
						}

						string segNameControlImage = StringUtilities.EncodingSizeIntoFilename(szVLImage, ".jpg");
                        // Dictionary.Add throws ArgumentException when the new state already holds
                        // a segment of that name, and the exception is not caught here.
                        mainImages.Add(segNameControlImage, visibleFrame);

                        // With neither IR bytes nor a temporary file, the copied state's own IR
                        // data is kept.
                        if (irData != null)
                            mainImages.Add(keyForIrData, irData);
                        else if (proxyTempIR != null)
							mainImages.Add(keyForIrData, proxyTempIR);

						// Streaming exports also carry the header of the chosen frame under
						// Streaming.Header.
						if (removeMovieFrameDataNeeded == true)
						{
							ImageEnergySource_Streaming_IS3 streamingEnegySource = this._imageEnergySource as ImageEnergySource_Streaming_IS3;
							if (null != streamingEnegySource)
							{
								StreamingHeaderHandler.StreamingHeader header = streamingEnegySource.GetIRHeader(frameIndex);
								mainImages.Add("Streaming.Header", header);
							}
						}
					}
				}
				// Replaces any success value set during extraction, so the return value reflects
				// only the save.
				success = ZipFileLoader.SaveToZip(filename, newStateData, null, showProgressBar);
			}
			return success;
        }

		#endregion // IRIS2

		/// <summary>
		/// Regenerates the stored thumbnails with the routine for the camera family; families not
		/// listed leave them as they are. Only the ROMULUS and NEMESIS routes pass their result on,
		/// and every other family returns false.
		/// </summary>
		protected bool UpdateThumbnails(bool persistingToDisk)
		{
			bool worked = false;

			switch (IRCameraFamily)
			{
			case IR_CAMERA_FAMILY.TI_GEMINI:
			case IR_CAMERA_FAMILY.TI_STREAMING:
			case IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL:
			case IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA:
				UpdateThumbnails_Gemini(persistingToDisk);
				break;
			case IR_CAMERA_FAMILY.TI_ROMULUS:
				worked = UpdateThumbnails_Romulus(persistingToDisk);
				break;
			case IR_CAMERA_FAMILY.TI_NEMESIS:
				worked = UpdateThumbnails_Nemesis(persistingToDisk);
				break;
			}

			return worked;
		}


		/// <summary>
		/// Does nothing unless persisting. Each thumbnail key is parsed for an encoded size and
		/// replaced by a fresh rendering at that size, under a key re-encoded from the parsed size
		/// and the original extension; the rebuilt dictionary replaces the old one, so no old entry
		/// survives. Without a thumbnail set, a one-byte placeholder keyed for 80x60 seeds the loop
		/// so one thumbnail of that size is produced.
		/// </summary>
		protected bool UpdateThumbnails_Nemesis(bool persistingToDisk)
		{
			if (persistingToDisk == false)
				return false;

			object thumbs = null;
			this._sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Thumbnails"), out thumbs);

			Dictionary<string, object> thumbSet = null;

			if (thumbs == null)
			{
				thumbSet = new Dictionary<string, object>();
				this._sourceData[ZipFileLoader.GetKeyFor("Thumbnails")] = thumbSet;
				string emptySingleSizeToken = StringUtilities.EncodingSizeIntoFilename(new Size(80,60), ".jpg");
				thumbSet[emptySingleSizeToken] = new byte[1];
			}
			else
				thumbSet = thumbs as Dictionary<string, object>;

			if (null != thumbSet)
			{
				Dictionary<string, object> newThumbs = new Dictionary<string, object>();

				foreach (string thumbOriginalFilename in thumbSet.Keys)
				{
					Size thumbSize;
					string thumbInnerName = System.IO.Path.GetFileNameWithoutExtension(thumbOriginalFilename);
					string ext = System.IO.Path.GetExtension(thumbOriginalFilename);
					StringUtilities.ParseSizeEncodingFilename(thumbInnerName, out thumbSize);
					string newThumbName = StringUtilities.EncodingSizeIntoFilename(thumbSize, ext);
					Bitmap newThumb = GetThumbnail_Nemesis(thumbSize);
					newThumbs[newThumbName] = newThumb;
				}

				thumbSet = newThumbs;
			}

            this._sourceData[ZipFileLoader.GetKeyFor("Thumbnails")] = thumbSet;
			return true;
		}

		/// <summary>
		/// Renders the fused image at its natural size (-1 by -1) with nearest-neighbour
		/// interpolation, then fits it onto a white canvas of the requested size when size or pixel
		/// format differ. It is drawn at the top-left into a rectangle of min(requested, rendered)
		/// per axis: 640x480 into 320x240 is scaled by half, while 160x120 into 320x240 keeps its
		/// size with white to the right and below.
		/// </summary>
		protected Bitmap GetThumbnail_Nemesis(Size sz)
		{
			int origThumbWidth = 0;
			int origThumbHeight = 0;
			// The thumbnail segments store RGB565 and pack it themselves; the bitmap is 32bpp
			// ARGB, as 16-bit bitmaps cannot be drawn on or locked under libgdiplus.
			PixelFormat origFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
			origThumbWidth = sz.Width;
			origThumbHeight = sz.Height;

			// We only generate the image.
			Bitmap thumb = GetFusedBitmap (-1, -1, this.BlendingLevel, this.PIPMode,
				0, "", origFormat, 
				InterpolationMode.NearestNeighbor, InterpolationMode.NearestNeighbor, 0);

			int trueThumbWidth = thumb.Width;
			int trueThumbHeight = thumb.Height;
			if (origThumbWidth != trueThumbWidth || origThumbHeight != trueThumbHeight ||
				thumb.PixelFormat != origFormat)
			{
				Bitmap bitmapResize = new Bitmap(origThumbWidth, origThumbHeight, origFormat);

				using (Graphics gr = Graphics.FromImage(bitmapResize))
				{
					double trueThumbAspectRatio = (double)origThumbWidth / (double)origThumbHeight;
					int oor = System.Math.Min(origThumbWidth, trueThumbWidth);
					int ooc = System.Math.Min(origThumbHeight, trueThumbHeight);
					int ow = 0;
					int oh = 0;
					int oir = oh; int oic = ow;
					Rectangle outerRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(0, 0, origThumbWidth, origThumbHeight);
					Rectangle sourceRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(0, 0, trueThumbWidth, trueThumbHeight);
					Rectangle innerRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(oic, oir, oor, ooc);

					using (System.Drawing.Brush fillerBrush = new System.Drawing.SolidBrush(Color.White))
					{
						gr.FillRectangle(fillerBrush, outerRect);
					}
					gr.DrawImage(thumb, innerRect, sourceRect, GraphicsUnit.Pixel);

				}

				thumb = bitmapResize;
				bitmapResize = null;
			}
			trueThumbWidth = thumb.Width;
			trueThumbHeight = thumb.Height;

			return thumb;
		}


		/// <summary>
		/// Same regeneration as UpdateThumbnails_Nemesis, with 240x320 as the placeholder size and
		/// GetThumbnail_Romulus as the renderer.
		/// </summary>
		protected bool UpdateThumbnails_Romulus(bool persistingToDisk)
		{
			if (persistingToDisk == false)
				return false;

			object thumbs = null;
			this._sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Thumbnails"), out thumbs);
			
			Dictionary<string, object> thumbSet = null;

			if (thumbs == null)
			{
				thumbSet = new Dictionary<string, object>();
				this._sourceData[ZipFileLoader.GetKeyFor("Thumbnails")] = thumbSet;
				string emptySingleSizeToken = StringUtilities.EncodingSizeIntoFilename(new Size(240,320), ".jpg");
				thumbSet[emptySingleSizeToken] = new byte[1];
			}
			else
				thumbSet = thumbs as Dictionary<string, object>;

			if (null != thumbSet)
			{
				Dictionary<string, object> newThumbs = new Dictionary<string, object>();

				foreach (string thumbOriginalFilename in thumbSet.Keys)
				{
					Size thumbSize;
					string thumbInnerName = System.IO.Path.GetFileNameWithoutExtension(thumbOriginalFilename);
					string ext = System.IO.Path.GetExtension(thumbOriginalFilename);
					StringUtilities.ParseSizeEncodingFilename(thumbInnerName, out thumbSize);
					string newThumbName = StringUtilities.EncodingSizeIntoFilename(thumbSize, ext);
					Bitmap newThumb = GetThumbnail_Romulus(thumbSize);
					newThumbs[newThumbName] = newThumb;
				}

				thumbSet = newThumbs;
			}

			this._sourceData[ZipFileLoader.GetKeyFor("Thumbnails")] = thumbSet;
			return true;
		}


		/// <summary>
		/// Renders and fits like GetThumbnail_Nemesis, then locks the result as 32bpp ARGB and
		/// replaces near-black pixels in place before returning it.
		/// </summary>
		unsafe protected Bitmap GetThumbnail_Romulus(Size sz)
		{
			int origThumbWidth = 0;
			int origThumbHeight = 0;
			BitmapData thumbBits = null;
			// 32bpp ARGB for the same reason as in GetThumbnail_Nemesis.
			PixelFormat f = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
			origThumbWidth = sz.Width;
			origThumbHeight = sz.Height;

			// We only generate the image.
			Bitmap thumb = GetFusedBitmap (-1, -1, this.BlendingLevel, this.PIPMode,
				0, "", f, 
				InterpolationMode.NearestNeighbor, InterpolationMode.NearestNeighbor, 0);

			int trueThumbWidth = thumb.Width;
			int trueThumbHeight = thumb.Height;
			if (origThumbWidth != trueThumbWidth || origThumbHeight != trueThumbHeight ||
				thumb.PixelFormat != f)
			{
				Bitmap bitmapResize = new Bitmap(origThumbWidth, origThumbHeight, f);

				using (Graphics gr = Graphics.FromImage(bitmapResize))
				{
					double trueThumbAspectRatio = (double)origThumbWidth / (double)origThumbHeight;
					// Mixed cases distort: a 320x240 rendering on a 240x320 canvas lands in a
					// 240x240 rectangle, squeezed horizontally, with white below it.
					int oor = System.Math.Min(origThumbWidth, trueThumbWidth);
					int ooc = System.Math.Min(origThumbHeight, trueThumbHeight);
					int ow = 0;
					int oh = 0;
					int oir = oh; int oic = ow;
					Rectangle outerRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(0, 0, origThumbWidth, origThumbHeight);
					Rectangle sourceRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(0, 0, trueThumbWidth, trueThumbHeight);
					Rectangle innerRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(oic, oir, oor, ooc);

					using (System.Drawing.Brush fillerBrush = new System.Drawing.SolidBrush(Color.White))
					{
						gr.FillRectangle(fillerBrush, outerRect);
					}
					gr.DrawImage(thumb, innerRect, sourceRect, GraphicsUnit.Pixel);

				}

				thumb = bitmapResize;
				bitmapResize = null;
			}
			trueThumbWidth = thumb.Width;
			trueThumbHeight = thumb.Height;
			thumbBits = thumb.LockBits(new Rectangle(0, 0, trueThumbWidth, trueThumbHeight),
				ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);


			// Walks each row from Scan0 using Stride. A pixel that packs to RGB565 0x0000 (pure
			// black) never stays in the thumbnail; it becomes what 0x0080 widens to, a very dark
			// green (green field 4 of 63).
			for (int iRow = 0; iRow < thumbBits.Height; iRow++) 
			{
				uint* row = (uint*)((byte*)thumbBits.Scan0.ToPointer() + (iRow * thumbBits.Stride));
				for (int iCol = 0; iCol < thumbBits.Width; iCol++) 
				{
					// The mask keeps the top 5 red, top 6 green and top 5 blue bits, exactly those
					// that survive RGB565 packing, and ignores alpha. Example: 0xFF070307 masks to
					// 0 and is replaced, while 0xFF080000 keeps a red bit and stays.
					if (((*row) & 0x00F8FCF8u) == 0) 
					{
						(*row) = 0xFF001000u;
					}

					row++;
				}
			}


			thumb.UnlockBits (thumbBits);

			return thumb;
		}


		/// <summary>
		/// Same regeneration as the other two with 320x240 as the placeholder size, except that
		/// empty keys are dropped and a key without an encoded size keeps its name and gets a
		/// 320x240 thumbnail.
		/// </summary>
		protected bool UpdateThumbnails_Gemini (bool persistingToDisk)
		{
			if (persistingToDisk == false)
				return false;

			object thumbs = null;
			this._sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Thumbnails"), out thumbs);
			
			Dictionary<string, object> thumbSet = null;

			if (thumbs == null)
			{
				thumbSet = new Dictionary<string, object>();
				this._sourceData[ZipFileLoader.GetKeyFor("Thumbnails")] = thumbSet;
				// Default size of the thumbnail
				string emptySingleSizeToken = StringUtilities.EncodingSizeIntoFilename(new Size(320,240), ".jpg");
				thumbSet[emptySingleSizeToken] = new byte[1];
			}
			else
				thumbSet = thumbs as Dictionary<string, object>;

			if (null != thumbSet)
			{
				Dictionary<string, object> newThumbs = new Dictionary<string, object>();

				foreach (string thumbOriginalFilename in thumbSet.Keys)
				{
                    if (thumbOriginalFilename.Length > 0)
                    {
                        Size thumbSize;
                        string thumbInnerName = System.IO.Path.GetFileNameWithoutExtension(thumbOriginalFilename);
                        string ext = System.IO.Path.GetExtension(thumbOriginalFilename);
                        bool openedByGivenSize = StringUtilities.ParseSizeEncodingFilename(thumbInnerName, out thumbSize);
                        Bitmap newThumb = null;
                        string newThumbName = string.Empty;
                        if (openedByGivenSize)
                        {
                            newThumbName = StringUtilities.EncodingSizeIntoFilename(thumbSize, ext);
                            newThumb = GetThumbnail_Gemini(thumbSize);
                        }
                        else
                        {
                            // Default size of the thumbnail
                            thumbSize = new Size(320, 240);
                            newThumb = GetThumbnail_Gemini(thumbSize);
                            newThumbName = thumbOriginalFilename;

                        }
                        newThumbs[newThumbName] = newThumb;
                    }
					
				}

				thumbSet = newThumbs;
			}

			this._sourceData[ZipFileLoader.GetKeyFor("Thumbnails")] = thumbSet;
			return true;
		}


		/// <summary>
		/// Uses 32bpp RGB rather than ARGB. Negative requested sizes take the rendered size, so in
		/// that case only a pixel-format mismatch forces the canvas step.
		/// </summary>
		protected Bitmap GetThumbnail_Gemini(Size sz)
		{
			int origThumbWidth = 0;
			int origThumbHeight = 0;

			PixelFormat f = System.Drawing.Imaging.PixelFormat.Format32bppRgb; // libgdiplus draws into no 16-bit bitmap
			origThumbWidth = sz.Width;
			origThumbHeight = sz.Height;

			// We only generate the image.
			Bitmap thumb = GetFusedBitmap (-1, -1,
				this.BlendingLevel, this.PIPMode, 0, "", f,
				InterpolationMode.NearestNeighbor, InterpolationMode.NearestNeighbor, 0f);

			int trueThumbWidth = thumb.Width;
			int trueThumbHeight = thumb.Height;

			if (origThumbWidth < 0)
				origThumbWidth = trueThumbWidth;
			if (origThumbHeight < 0)
				origThumbHeight = trueThumbHeight;

			if (origThumbWidth != trueThumbWidth || origThumbHeight != trueThumbHeight ||
				thumb.PixelFormat != f)
			{
				Bitmap bitmapResize = new Bitmap(origThumbWidth, origThumbHeight, f);

				using (Graphics gr = Graphics.FromImage(bitmapResize))
				{
					double trueThumbAspectRatio = (double)origThumbWidth / (double)origThumbHeight;
					int oor = System.Math.Min(origThumbWidth, trueThumbWidth);
					int ooc = System.Math.Min(origThumbHeight, trueThumbHeight);
					int ow = 0;
					int oh = 0;
					int oir = oh; int oic = ow;
					Rectangle outerRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(0, 0, origThumbWidth, origThumbHeight);
					Rectangle sourceRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(0, 0, trueThumbWidth, trueThumbHeight);
					Rectangle innerRect = GeometryHelpers.RECT_INIT_WIDTH_HEIGHT(oic, oir, oor, ooc);

					using (System.Drawing.Brush fillerBrush = new System.Drawing.SolidBrush(Color.White))
					{
						gr.FillRectangle(fillerBrush, outerRect);
					}
					gr.DrawImage(thumb, innerRect, sourceRect, GraphicsUnit.Pixel);
				}

				thumb = bitmapResize;
				bitmapResize = null;

			}
			trueThumbWidth = thumb.Width;
			trueThumbHeight = thumb.Height;

			return thumb;
		}

        /// <summary>
        /// Thin accessors over DictionaryBufferHelpers that read the current state on every call;
        /// the CalInfo, CameraInfo and MeterData properties cache objects built from their results.
        /// </summary>
        CalibrationInfo GetCalibrationData()
        {
            return DictionaryBufferHelpers.GetCalibrationData(this._sourceData);
        }

        THERMAL_IMAGER_INFO_DATA_GPB GetCameraInfo()
        {
            return DictionaryBufferHelpers.GetCameraInfo(this._sourceData);
        }

		WIRELESS_FWCS_HEADER_VGPB GetMeterData()
        {
            return DictionaryBufferHelpers.GetMeterData(this._sourceData);
        }

        Dictionary<string, object> GetDatasetForSingleFrame(int frameIndex)
        {
            return DictionaryBufferHelpers.GetDatasetForSingleFrame(frameIndex, this._sourceData);
        }
  
		THERMAL_IMAGE_INFO_DATA_VGPB GetImageInfo(int frameIndex)
        {
            return DictionaryBufferHelpers.GetImageInfo(frameIndex, this._sourceData);
        }

		VL_IMAGE_METADATA_VGPB GetControlImageMetaDataForSingleFrame(int frameIndex)
		{
            return DictionaryBufferHelpers.GetControlImageMetaDataForSingleFrame(frameIndex, this.IRCameraFamily, this._sourceData);
        }

        /// <summary>
        /// The PIP option defaults to false.
        /// </summary>
        /// <returns></returns>
        Image GetControlImageForSingleFrame(int frameIndex)
        {
            return GetControlImageForSingleFrame(frameIndex, true, false);
        }

        /// <summary>
        /// Loads the control image and applies the VisualLightBrightnessLevel presentation setting,
        /// 1.0 when absent. The setting is parsed with the current culture, so "1.5" fails where
        /// the decimal separator is a comma. A parse failure, a non-Bitmap image or a failing
        /// adjustment is swallowed and the image comes back unadjusted.
        /// GetOriginalControlImageBitmap reads without this step.
        /// </summary>
        Image GetControlImageForSingleFrame(int frameIndex, bool fullFrame, bool requiredPIPMode)
        {
            Image visibleimage = DictionaryBufferHelpers.GetControlImageForSingleFrame(frameIndex, IRCameraFamily, fullFrame, requiredPIPMode, this._sourceData);

            double brightness = 1.0;
            try
            {
                string brightnessstring = GetPresentationSetting("VisualLightBrightnessLevel");
                if (!string.IsNullOrEmpty(brightnessstring))
                {
                    brightness = Double.Parse(brightnessstring);
                }
                visibleimage = ImageBrightnessAdjuster.AdjustBrightness((Bitmap)visibleimage, brightness);

                string sharpnessString = GetPresentationSetting("VisualLightSharpnessLevel");
                if (!string.IsNullOrEmpty(sharpnessString))
                {
                    Double.Parse(sharpnessString);
                }
            }
            catch { }
            return visibleimage;
        }

		#region Calibration ranges

		/// <summary>
		/// These read _calInfo directly and rely on the CalInfo property having filled it, which
		/// LoadFrom does when it creates the palette.
		/// </summary>
		public double GetCalibrationRangeMinTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetCalibrationRangeMinTemp(desiredTempUnits);
		}

		public double GetCalibrationRangeMaxTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetCalibrationRangeMaxTemp(desiredTempUnits);
		}

		public double GetDisplayRangeMinTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetDisplayRangeMinTemp(desiredTempUnits);
		}

		public double GetDisplayRangeMaxTemp(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetDisplayRangeMaxTemp(desiredTempUnits);
		}

		public double GetBackgroundTemp_Min(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetCalibrationRangeMinTemp(desiredTempUnits);
		}

		public double GetBackgroundTemp_Max(TemperatureUnit desiredTempUnits)
		{
			return _calInfo.GetCalibrationRangeMaxTemp(desiredTempUnits);
		}

		#endregion // Calibration ranges

		internal ImageTemperatureSource ImageTemperatureSource
		{
			get
			{
				return _imageTemperatureSource;
			}
		}

		/// <summary>
		/// Instances come from the static Load method, which calls LoadFrom right after
		/// construction.
		/// </summary>
		protected IRImage_Implementation()
		{
		}

		/// <summary>
		/// Releases the movie, then the file object, clearing each field before disposing so a
		/// second call finds nothing to release. Then it closes or releases the energy source by
		/// concrete type and clears it; the first matching type ends the method, and a source of an
		/// unmatched type is kept.
		/// </summary>
		public void Dispose()
		{
			IDisposable disposable = _movie;
			if (null != disposable)
			{
				_movie = null;
				disposable.Dispose();
			}

			disposable = _fileObject;
			if (null != disposable)
			{
				_fileObject = null;
				disposable.Dispose();
			}

			if (null != this.ImageEnergySource)
			{
				ImageEnergySource_Gemini_IS3 geminiSource = this.ImageEnergySource as ImageEnergySource_Gemini_IS3;
				if (null != geminiSource)
				{
					// The GEMINI source is also disposed after its reader closes; the other types
					// only close their reader or release a temporary file.
					geminiSource.CloseIS3Reader();
					((IDisposable)geminiSource).Dispose();
					this.ImageEnergySource = null;
					return;
				}

				ImageEnergySource_Phantom_IS3 phantomSource = this.ImageEnergySource as ImageEnergySource_Phantom_IS3;
				if (null != phantomSource)
				{
					phantomSource.CloseIS3Reader();
					this.ImageEnergySource = null;
					return;
				}

				ImageEnergySource_Streaming_IS3 streamingSource = this.ImageEnergySource as ImageEnergySource_Streaming_IS3;
				if (null != streamingSource)
				{
					streamingSource.CloseIS3Reader();
					this.ImageEnergySource = null;
					return;
				}

				ImageEnergySource_Rex rexSource = this.ImageEnergySource as ImageEnergySource_Rex;
				if (null != rexSource)
				{
					rexSource.ReleaseTemporaryFile();
					this.ImageEnergySource = null;
				}
			}
		}

		public ImageEnergySource ImageEnergySource
		{
			get
			{
				return _imageEnergySource;
			}
			set
			{
				_imageEnergySource = value;
			}
		}

		/// <summary>
		/// Returns null when no source data is given, otherwise a new image loaded from it. The
		/// file name and open flags only feed the source descriptor, whose path the movie and the
		/// energy source use.
		/// </summary>
		public static IRImage_Implementation Load(ImageTypes imageType, string filename, int openFlags, Dictionary<string, object> sourceData, IDebuggingLogger log, bool showProgressBar)
		{
			IRImage_Implementation image = null;

			if (null != log && 2 == ((int)log.LoggingArea & 2) && 2 == ((int)log.LoggingLevel & 1))
			{
				log.LogData.AppendLine("OAImageImplementation.IRImage_Implementation.Load('" + imageType.ToString() + "',...) entered");
			}

			if (null != sourceData)
			{
				ImageSourceDescriptor sourceDescriptor = new ImageSourceDescriptor(filename, openFlags);
				if (null != sourceDescriptor)
				{
					image = new IRImage_Implementation();
					image.LoadFrom(imageType, sourceDescriptor, sourceData, log, showProgressBar);
				}
			}

			if (null != log && 2 == ((int)log.LoggingArea & 2) && 2 == ((int)log.LoggingLevel & 1))
			{
				log.LogData.AppendLine("OAImageImplementation.IRImage_Implementation.Load('" + imageType.ToString() + "',...) exiting");
			}

			return image;
		}

		/// <summary>
		/// Chooses the per-frame IR and visible-light metadata callbacks for the image type: IR
		/// images use this image's metadata reader, movies the movie's, sequences none. An IR
		/// callback exists only once an energy source is set. Returns true for IR images and
		/// sequences; movies return false, and other types get no callbacks and false.
		/// </summary>
		protected bool GetFrameDataCallbacks(out GetIRDataFrame irFrameDataCallback, out GetControlImageMetaData vlFrameDataCallback)
		{
			bool worked = false;
			irFrameDataCallback = null;
			vlFrameDataCallback = null;

			switch (_imageType)
			{
			case ImageTypes.IRImage:
				if (null != this.ImageEnergySource)
				{
					irFrameDataCallback = new GetIRDataFrame(this.ImageEnergySource.GetIRDataFrameForSingleFrame);
				}
				vlFrameDataCallback = new GetControlImageMetaData(GetControlImageMetaDataForSingleFrame);
				worked = true;
				break;
			case ImageTypes.IRMovie:
				if (null != this.ImageEnergySource)
				{
					irFrameDataCallback = new GetIRDataFrame(this.ImageEnergySource.GetIRDataFrameForSingleFrame);
				}
				// Dereferences _movie, which LoadFrom creates for movie images before calling this
				// method.
				vlFrameDataCallback = new GetControlImageMetaData(_movie.GetControlImageMetaDataForSingleFrame);
				break;
			case ImageTypes.Sequence:
				if (null != this.ImageEnergySource)
				{
					irFrameDataCallback = new GetIRDataFrame(this.ImageEnergySource.GetIRDataFrameForSingleFrame);
				}
				vlFrameDataCallback = null;
				worked = true;
				break;
			}

			return worked;
		}

		/// <summary>
		/// Stores type, descriptor and state, then builds the helpers in dependency order: EBT,
		/// movie, callbacks, palette from CalInfo, energy source, temperature source, colour
		/// engine, markers, reference images and private properties. The palette is created before
		/// the colour engine, which needs it, and gets the engine afterwards through
		/// OperatingColorEngine. Always returns true.
		/// </summary>
		protected bool LoadFrom(ImageTypes imageType, ImageSourceDescriptor sourceDescriptor, Dictionary<string, object> sourceData, IDebuggingLogger log, bool showProgressBar)
		{
			if (null != log && 2 == ((int)log.LoggingArea & 2) && 2 == ((int)log.LoggingLevel & 1))
			{
				log.LogData.AppendLine("OAImageImplementation.IRImage_Implementation.LoadFrom('" + imageType.ToString() + "',...) entered");
			}

			_imageType = imageType;
			_sourceDescriptor = sourceDescriptor;
			_sourceData = sourceData;
			_ebtInfo = EBT_Implementation.New(ref _sourceData);

			if (ImageTypes.IRMovie == imageType && null == _movie)
			{
				_movie = Movie_Implementation.New(sourceDescriptor.FullPath, ref _sourceData, this, showProgressBar);
			}

			GetIRDataFrame irFrameDataCallback = null;
			GetControlImageMetaData vlFrameDataCallback = null;
			// Runs before ImageEnergySource is assigned below, so on a first load
			// irFrameDataCallback stays null and only the visible-light callback reaches the
			// energy source factory.
			GetFrameDataCallbacks(out irFrameDataCallback, out vlFrameDataCallback);

			// Reading CalInfo here loads and caches the calibration data that the
			// calibration-range methods read directly.
			IRPalette_Implementation palette = IRPalette_Implementation.New(ref _sourceData, CalInfo);
			_palette = palette;

			this.ImageEnergySource = ImageEnergySource_Factory.New(sourceDescriptor.FullPath, _imageType, ref _sourceData, vlFrameDataCallback, this);
			_imageTemperatureSource = ImageTemperatureSource_Factory.New(imageType, this.ImageEnergySource, ref _sourceData);
			_colorEngine = ColorEngine_Implementation.New(this.ImageEnergySource, _imageTemperatureSource, Palette, ref _sourceData);
			palette.OperatingColorEngine = _colorEngine;

			if (null != log && 2 == ((int)log.LoggingArea & 2) && 2 == ((int)log.LoggingLevel & 1))
			{
				log.LogData.AppendLine("OAImageImplementation.IRImage_Implementation.LoadFrom loading markers");
			}

			// Markers are built with ImageTemperatureSource, so this must follow its creation
			// above.
			LoadMarkersCollection();

			if (null != log && 2 == ((int)log.LoggingArea & 2) && 2 == ((int)log.LoggingLevel & 1))
			{
				log.LogData.AppendLine("OAImageImplementation.IRImage_Implementation.LoadFrom loaded markers");
			}

			// Autoscale widens the measured range of the default frame by 1% of its span on each
			// side. Example: 20.0 to 30.0 has a span of 10 and becomes 19.9 to 30.1.
			if (_palette.Settings.AutoscaleMode)
			{
				float minTemp, maxTemp;
				_imageTemperatureSource.GetMinMax(DEFAULT_SINGLE_FRAME_INDEX, out minTemp, out maxTemp, EBT);
				double span = maxTemp - minTemp;
				minTemp -= (float)(span / 100d);
				maxTemp += (float)(span / 100d);
				_palette.Settings.TempRange.SetLowBoundaryTemp((double)minTemp);
				_palette.Settings.TempRange.SetHighBoundaryTemp((double)maxTemp);
			}

			_referenceImages = ReferenceImages_Implementation.New(_sourceData);

			XmlDocument privatePropertiesDoc = null;
			object privatePropertiesObject = null;
			_sourceData.TryGetValue("PrivateProperties.xml", out privatePropertiesObject);
			privatePropertiesDoc = privatePropertiesObject as XmlDocument;
			if (null != privatePropertiesDoc)
			{
				// Replaces any properties set earlier, so the presentation-settings check below
				// sees exactly what was stored.
				LoadPrivatePropertiesState(privatePropertiesDoc);
			}

			// Seeds presentation settings only when none are stored and a VL field of view exists,
			// recording its current offset as JSON text. Example: offset (12, -5) gives
			// {"OriginalFusionOffset":"12@-5"}, stored through SetPrivateProperty under the GUID
			// key unless a plain-name entry exists.
			if (string.IsNullOrEmpty(GetPrivateProperty(_pp_presentationSettings)) && null != VLSensorFOV)
			{
				Point currentOffset = VLSensorFOV.CurrentOffset;
				StringBuilder settingsBuilder = new StringBuilder();
				settingsBuilder.Append("{\"OriginalFusionOffset\":\"");
				settingsBuilder.Append(currentOffset.X.ToString());
				settingsBuilder.Append("@");
				settingsBuilder.Append(currentOffset.Y.ToString());
				settingsBuilder.Append("\"}");
				string settings = settingsBuilder.ToString();
				SetPrivateProperty(_pp_presentationSettings, settings);
			}

			if (null != log && 2 == ((int)log.LoggingArea & 2) && 2 == ((int)log.LoggingLevel & 1))
			{
				log.LogData.AppendLine("OAImageImplementation.IRImage_Implementation.LoadFrom('" + imageType.ToString() + "',...) exiting");
			}

			return true;
		}

		/// <summary>
		/// Closes the reader of the energy source for the first concrete type that matches and
		/// keeps the source itself; unlike Dispose it also covers the GEMINI power and DAYTONA
		/// types.
		/// </summary>
		public void CloseIS3Reader()
		{
			if (null != this.ImageEnergySource)
			{
				ImageEnergySource_Gemini_IS3 geminiSource = this.ImageEnergySource as ImageEnergySource_Gemini_IS3;
				if (null != geminiSource)
				{
					geminiSource.CloseIS3Reader();
					return;
				}

				ImageEnergySource_Gemini_Power_IS3 geminiPowerSource = this.ImageEnergySource as ImageEnergySource_Gemini_Power_IS3;
				if (null != geminiPowerSource)
				{
					geminiPowerSource.CloseIS3Reader();
					return;
				}

				ImageEnergySource_Phantom_IS3 phantomSource = this.ImageEnergySource as ImageEnergySource_Phantom_IS3;
				if (null != phantomSource)
				{
					phantomSource.CloseIS3Reader();
					return;
				}

				ImageEnergySource_Streaming_IS3 streamingSource = this.ImageEnergySource as ImageEnergySource_Streaming_IS3;
				if (null != streamingSource)
				{
					streamingSource.CloseIS3Reader();
					return;
				}

				ImageEnergySource_Daytona_IS3 daytonaSource = this.ImageEnergySource as ImageEnergySource_Daytona_IS3;
				if (null != daytonaSource)
				{
					daytonaSource.CloseIS3Reader();
				}
			}
		}

		/// <summary>
		/// Stores the file object that ExportIS2 takes its loader from and that Dispose disposes.
		/// </summary>
		public bool SetFileObject(IRFileEx fileObject)
		{
			_fileObject = fileObject;
			return true;
		}

		/// <summary>
		/// Reading this is not free: PrepareForSaving writes private properties, markers,
		/// annotations and the properties JSON into the state, regenerates thumbnails and closes
		/// the IS3 reader, and then the field itself is returned.
		/// </summary>
		public Dictionary<string, object> State
		{
			get
			{
				PrepareForSaving();
				return _sourceData;
			}
		}

		public ImageTypes ImageType
		{
			get
			{
				return _imageType;
			}
		}

		/// <summary>
		/// The properties JSON is built inside a try, so a failure leaves the previous value in
		/// place. Thumbnails are regenerated before the IS3 reader is closed, because the thumbnail
		/// renderings read frame data through the energy source.
		/// </summary>
		protected void PrepareForSaving()
		{
			if (null != _privateProperties)
			{
				XmlDocument privatePropertiesDoc = GetPrivatePropertiesState();
				// Replaces the stored property document with one built from the current
				// dictionary; without a dictionary the previous document stays.
				_sourceData["PrivateProperties.xml"] = privatePropertiesDoc;
			}

			SaveMarkersCollection();
			SaveTextAnnotations();

			try
			{
				string imageProperties = GetImagePropertiesForPersistence();
				_sourceData["ImageProperties.json"] = imageProperties;
			}
			catch
			{
			}

			UpdateThumbnails(true);
			CloseIS3Reader();
		}

		/// <summary>
		/// Writes back only annotations that were loaded or created through the Annotations
		/// property; otherwise the stored annotation XML stays untouched. Returns true in that
		/// case, else the helper's result.
		/// </summary>
		private bool SaveTextAnnotations()
		{
			bool worked = true;
			if (null != _annotations)
			{
				XmlDocument annotationsDoc = _annotations.ToOriginalXml();
				worked = DictionaryBufferHelpers.PutAnnotationsXmlDoc(_sourceData, annotationsDoc);
			}
			return worked;
		}

		/// <summary>
		/// Builds a flat name-to-string map of camera, sensor and image facts and serializes it
		/// with Newtonsoft JsonConvert. Text values pass through JsonEnquote first; numbers and
		/// booleans are stored as their ToString forms. Each value whose getter throws is left out
		/// on its own, so one missing marker or date does not stop the rest.
		/// </summary>
		protected string GetImagePropertiesForPersistence()
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();
			properties["IRPROP_THERMAL_IMAGER_MAKE"] = ((int)IRCameraFamily).ToString();
			properties["IRPROP_THERMAL_IMAGER_MODEL"] = StringUtilities.JsonEnquote(CameraInfo.ModelName);
			properties["IRPROP_THERMAL_IMAGER_SN"] = StringUtilities.JsonEnquote(CameraInfo.SerialNumber);
			properties["IRPROP_THERMAL_IMAGER_IR_LENSES"] = StringUtilities.JsonEnquote(CameraInfo.AddOnIRLensDescription);
			properties["IRPROP_THERMAL_IMAGER_IR_LENSES_SN"] = StringUtilities.JsonEnquote(CameraInfo.AddOnIRLensSerialNumber);
			try
			{
				properties["IRPROP_THERMAL_IMAGER_CALIBRATION_DATE"] = StringUtilities.JsonEnquote(CameraInfo.CalibrationDate.ToShortDateString());
			}
			catch
			{
			}
			properties["IRPROP_IR_SENSOR_WIDTH"] = CameraInfo.IRSensorSize.Width.ToString();
			properties["IRPROP_IR_SENSOR_HEIGHT"] = CameraInfo.IRSensorSize.Height.ToString();
			properties["IRPROP_VL_SENSOR_WIDTH"] = CameraInfo.VLSensorSize.Width.ToString();
			properties["IRPROP_VL_SENSOR_HEIGHT"] = CameraInfo.VLSensorSize.Height.ToString();

			// The capture time comes from frame DEFAULT_SINGLE_FRAME_INDEX and is added only when
			// formatting yields text.
			string captureDateTime = DateTimeUtilities.FormatDateTime(GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX).imageDateTime);
			if (!string.IsNullOrEmpty(captureDateTime))
			{
				properties["IRPROP_THERMAL_IMAGE_CAPTURE_DATE_TIME"] = captureDateTime;
			}

			try
			{
				// Temperatures and emissivity use the custom format ".0": rounded to one decimal,
				// with the current culture's separator and no digit before it for magnitudes below
				// one. Example: 23.46 gives "23.5" and 0.42 gives ".4".
				properties["IRPROP_THERMAL_IMAGE_MIN_TEMP_C"] = Markers.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT).GetAvgTemp(TemperatureUnit.Celsius).ToString(".0");
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_MAX_TEMP_C"] = Markers.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT).GetAvgTemp(TemperatureUnit.Celsius).ToString(".0");
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_CENTER_POINT_TEMP_C"] = Markers.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT).GetAvgTemp(TemperatureUnit.Celsius).ToString(".0");
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_AVG_TEMP_C"] = Markers.GetStdMarker(IR_MARKER_TYPE.STD_FULL_IR_SENSOR).GetAvgTemp(TemperatureUnit.Celsius).ToString(".0");
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_BG_TEMP_C"] = GetBackgroundTemp(TemperatureUnit.Celsius).ToString(".0");
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_EMISSIVITY"] = GetEmissivity().ToString(".0");
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_TITLE"] = StringUtilities.JsonEnquote(Title);
			}
			catch
			{
			}
			try
			{
				properties["IRPROP_THERMAL_IMAGE_COMMENTS"] = StringUtilities.JsonEnquote(Comments);
			}
			catch
			{
			}
			// IsAnnotated goes through the Annotations property, which builds the annotation block
			// on first access.
			properties["IRPROP_THERMAL_IMAGE_CONTAINS_ANNOTATIONS"] = IsAnnotated.ToString();
			properties["IRPROP_THERMAL_IMAGE_CONTAINS_AUDIO"] = (null != AudioAnnotation).ToString();
			properties["IRPROP_THERMAL_IMAGE_CONTAINS_CNX_READINGS"] = (null != MeterData && MeterData.MeasurementCount > 0).ToString();

			return JsonConvert.SerializeObject(properties);
		}

		#region EmissivityBGTempTransmission

		/// <summary>
		/// Defaults without an EBT object: emissivity 1, background at absolute zero (-273.15 °C
		/// converted to the requested unit), transmission 1, humidity and distance 0.
		/// </summary>
		public double GetEmissivity()
		{
			if (null != _ebtInfo)
			{
				return _ebtInfo.GetEmissivity();
			}
			return 1d;
		}

		/// <summary>
		/// Compares the old value with what the EBT object returns, which may differ from the
		/// request; only a real change notifies the energy source and clears the standard markers'
		/// cached statistics for the default frame. User-defined markers' caches are not cleared.
		/// </summary>
		public double SetEmissivity(double newEmissivity)
		{
			if (null != _ebtInfo)
			{
				double oldEmissivity = GetEmissivity();
				double result = _ebtInfo.SetEmissivity(newEmissivity);
				if (oldEmissivity != result)
				{
					_imageEnergySource.NotifyEBTChanged("Emissivity");
					ClearStandardMarkerStatisticsCache(DEFAULT_SINGLE_FRAME_INDEX);
				}
				return result;
			}
			return 1d;
		}

		public double GetBackgroundTemp([In] TemperatureUnit desiredTempUnits)
		{
			if (null != _ebtInfo)
			{
				return _ebtInfo.GetBackgroundTemp(desiredTempUnits);
			}
			return TemperatureMath.ConvertTemperatureUnits(-273.15, TemperatureUnit.Celsius, desiredTempUnits);
		}

		/// <summary>
		/// Compares in the unit of the new value; a change is reported to the energy source as
		/// BackgroundTemperature.
		/// </summary>
		public double SetBackgroundTemp(double newBgTemp, TemperatureUnit newBgTempUnits)
		{
			if (null != _ebtInfo)
			{
				double oldBgTemp = GetBackgroundTemp(newBgTempUnits);
				double result = _ebtInfo.SetBackgroundTemp(newBgTemp, newBgTempUnits);
				if (oldBgTemp != result)
				{
					_imageEnergySource.NotifyEBTChanged("BackgroundTemperature");
					ClearStandardMarkerStatisticsCache(DEFAULT_SINGLE_FRAME_INDEX);
				}
				return result;
			}
			return TemperatureMath.ConvertTemperatureUnits(-273.15, TemperatureUnit.Celsius, newBgTempUnits);
		}

		public float GetTransmissionCorrectionCoefficient()
		{
			if (null != _ebtInfo)
			{
				return _ebtInfo.GetTransmissionCorrectionCoefficient();
			}
			return 1f;
		}

		public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
		{
			if (null != _ebtInfo)
			{
				float oldCoefficient = _ebtInfo.GetTransmissionCorrectionCoefficient();
				float result = _ebtInfo.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoeff);
				if (oldCoefficient != result)
				{
					_imageEnergySource.NotifyEBTChanged("Transmissivity");
					ClearStandardMarkerStatisticsCache(DEFAULT_SINGLE_FRAME_INDEX);
				}
				return result;
			}
			return 1f;
		}

		public int GetHumidityPercent()
		{
			if (null != _ebtInfo)
			{
				return _ebtInfo.GetHumidityPercent();
			}
			return 0;
		}

		/// <summary>
		/// Humidity and distance changes are both reported to the energy source as Transmissivity.
		/// </summary>
		public int SetHumidityPercent(int humidityPercent)
		{
			if (null != _ebtInfo)
			{
				int oldHumidity = _ebtInfo.GetHumidityPercent();
				int result = _ebtInfo.SetHumidityPercent(humidityPercent);
				if (oldHumidity != result)
				{
					_imageEnergySource.NotifyEBTChanged("Transmissivity");
					ClearStandardMarkerStatisticsCache(DEFAULT_SINGLE_FRAME_INDEX);
				}
				return result;
			}
			return 0;
		}

		public int GetDistanceMeters()
		{
			if (null != _ebtInfo)
			{
				return _ebtInfo.GetDistanceMeters();
			}
			return 0;
		}

		public int SetDistanceMeters(int distanceMeters)
		{
			if (null != _ebtInfo)
			{
				int oldDistance = _ebtInfo.GetDistanceMeters();
				int result = _ebtInfo.SetDistanceMeters(distanceMeters);
				if (oldDistance != result)
				{
					_imageEnergySource.NotifyEBTChanged("Transmissivity");
					ClearStandardMarkerStatisticsCache(DEFAULT_SINGLE_FRAME_INDEX);
				}
				return result;
			}
			return 0;
		}

		public float GetHumidityTransmission()
		{
			if (null != _ebtInfo)
			{
				return _ebtInfo.GetHumidityTransmission();
			}
			return 0f;
		}

		public double GetTemperatureValueUnderDifferentAssumptions(double temperatureC, double origEmiss, double origBGTemp, double origTransmission, double newEmiss, double newBGTemp, double newTransmission)
		{
			return -273.15;
		}

		public double ConvertSensorValue2TempC(int frameIndex, float sensorValue, float em, float bgTempC, float transmissionCoeff)
		{
			return -273.15;
		}

		public double ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff)
		{
			return -273.15;
		}

		#endregion // EmissivityBGTempTransmission

		#region IRFile members

		/// <summary>
		/// Any exception while reading the descriptor, a missing descriptor included, yields an
		/// empty name.
		/// </summary>
		public string Name
		{
			get
			{
				string name = string.Empty;
				try
				{
					name = _sourceDescriptor.Name;
				}
				catch
				{
					name = string.Empty;
				}
				return name;
			}
		}

		public string NameWithoutExtension
		{
			get
			{
				string name = string.Empty;
				try
				{
					name = _sourceDescriptor.NameWithoutExtension;
				}
				catch
				{
					name = string.Empty;
				}
				return name;
			}
		}

		/// <summary>
		/// Unlike Name, these descriptor properties do not guard against a missing descriptor.
		/// </summary>
		public string FullPath
		{
			get
			{
				return _sourceDescriptor.FullPath;
			}
		}

		public void Save(IDebuggingLogger log, bool showProgressBar)
		{
		}

		public void SaveAs(string fileName, IDebuggingLogger log, bool showProgressBar)
		{
		}

		public bool IsReadOnly
		{
			get
			{
				return _sourceDescriptor.IsReadOnly;
			}
		}

		public bool IsOnReadOnlyMedia
		{
			get
			{
				return _sourceDescriptor.IsOnReadOnlyMedia;
			}
		}

		public int OpenFlags
		{
			get
			{
				return _sourceDescriptor.OpenFlags;
			}
		}

		/// <summary>
		/// Null when the file object does not implement IRLoadable.
		/// </summary>
		public IRLoadable LoadedObject
		{
			get
			{
				return _fileObject as IRLoadable;
			}
		}

		public IRLoadable Load([In] string fileName, IDebuggingLogger log, bool showProgressBar)
		{
			return null;
		}

		public IRLoadable Load(string fileName, int openFlags, IIRBitmapGenerationSettings bmpGenerationSettings, IDebuggingLogger log, bool showProgressBar)
		{
			return null;
		}

		public bool ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar)
		{
			return false;
		}

		#endregion // IRFile members

		#region IRImg properties

		/// <summary>
		/// EBT, Markers, ImageInfo and Movie return this instance through another interface, so no
		/// separate objects exist behind them.
		/// </summary>
		public EmissivityBGTempTransmission EBT
		{
			get
			{
				return this;
			}
		}

		public MarkersCollection Markers
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Loaded from the state on first access and cached; a null result is fetched again on the
		/// next access.
		/// </summary>
		public CalibrationInfo CalInfo
		{
			get
			{
				if (null == _calInfo)
				{
					_calInfo = GetCalibrationData();
				}
				return _calInfo;
			}
		}

		public IRImageInfo ImageInfo
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Built once from the camera-info segment and kept for the lifetime of the image.
		/// </summary>
		public IRCameraInfo CameraInfo
		{
			get
			{
				if (null == _cameraInfo)
				{
					_cameraInfo = IRCameraInfo_Implementation.New(GetCameraInfo(), this);
				}
				return _cameraInfo;
			}
		}

		public IRMovie Movie
		{
			get
			{
				return this;
			}
		}

		public IRPalette Palette
		{
			get
			{
				return _palette;
			}
		}

		/// <summary>
		/// Converts the stored date structure of the default frame with DateTimeUtilities.
		/// </summary>
		public DateTime Timestamp
		{
			get
			{
				return DateTimeUtilities.Convert(GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX).imageDateTime);
			}
		}

		public TemperatureUnit TempUnits
		{
			get
			{
				return TemperatureUnit.Celsius;
			}
			set
			{
			}
		}

		/// <summary>
		/// Computed once and cached. Still and power images check the frame dataset for a control
		/// image; movies, sequences and streams only need visible-light metadata for the default
		/// frame. Every other type answers false.
		/// </summary>
		public bool HasEmbeddedControlImage
		{
			get
			{
				if (!_knownValue_HasEmbeddedControlImage.HasValue)
				{
					_knownValue_HasEmbeddedControlImage = false;
					switch (ImageType)
					{
					case ImageTypes.IRImage:
					case ImageTypes.PowerImage:
						_knownValue_HasEmbeddedControlImage = DictionaryBufferHelpers.HasControlImageForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX, IRCameraFamily, _sourceData);
						break;
					case ImageTypes.IRMovie:
					case ImageTypes.Sequence:
					case ImageTypes.Streaming:
						VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
						if (null != vlMetaData)
						{
							_knownValue_HasEmbeddedControlImage = true;
						}
						break;
					}
				}
				return _knownValue_HasEmbeddedControlImage.Value;
			}
		}

		public bool HasEmbeddedControlMovie
		{
			get
			{
				if (ImageType == ImageTypes.IRMovie)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Reads the CurrentControlImage entry of the default frame's dataset after fetching its
		/// metadata; null when the dataset or entry is missing or the entry is not a Bitmap.
		/// </summary>
		public Bitmap ThumbnailSourceControlImage
		{
			get
			{
				Bitmap controlImage = null;
				Dictionary<string, object> frameDataset = DictionaryBufferHelpers.GetDatasetForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX, _sourceData);
				if (null != frameDataset)
				{
					GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
					string key = "CurrentControlImage";
					object controlImageObject;
					frameDataset.TryGetValue(key, out controlImageObject);
					controlImage = controlImageObject as Bitmap;
				}
				return controlImage;
			}
			set
			{
				Dictionary<string, object> frameDataset = DictionaryBufferHelpers.GetDatasetForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX, _sourceData);
				if (null != frameDataset)
				{
					GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
					string key = "CurrentControlImage";
					// Stores a clone, so the caller keeps ownership of the bitmap passed in; a
					// null value throws.
					frameDataset[key] = value.Clone();
				}
			}
		}

		/// <summary>
		/// KATANA images are always in PIP mode, as are movies whose camera info reports TI_GEMINI;
		/// otherwise the stored pipMode flag decides, and missing image info means false.
		/// </summary>
		public bool PIPMode
		{
			get
			{
				if (IRCameraFamily == IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA)
				{
					return true;
				}
				bool isTyphoon = CameraInfo.IRCameraFamily == IR_CAMERA_FAMILY.TI_GEMINI;
				bool isMovie = null != MovieObject;
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX);
				if (isTyphoon & isMovie)
				{
					return true;
				}
				return null != imageInfo && imageInfo.basicPresentationFlags.pipMode > 0;
			}
			// Writes only when the stored flag is non-negative, so a negative flag is never
			// replaced. A real change discards the coordinates mapper, which was built for the old
			// mode.
			set
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != imageInfo)
				{
					bool changed = false;
					if (imageInfo.basicPresentationFlags.pipMode >= 0)
					{
						int oldPipMode = imageInfo.basicPresentationFlags.pipMode;
						imageInfo.basicPresentationFlags.pipMode = value ? 1 : 0;
						if (oldPipMode != imageInfo.basicPresentationFlags.pipMode)
						{
							changed = true;
						}
					}
					if (changed)
					{
						ResetCoordinatesMapper();
					}
				}
			}
		}

		/// <summary>
		/// Reads and writes the stored reference point id directly, without checking that image
		/// info exists.
		/// </summary>
		public int DeltaTRefPoint
		{
			get
			{
				return GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX).basicPresentationFlags.delta_T_Reference_Point_Id;
			}
			set
			{
				GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX).basicPresentationFlags.delta_T_Reference_Point_Id = value;
			}
		}

		/// <summary>
		/// The IR overlay alpha; GetIRBitmap uses its low byte as pixel alpha. Missing image info
		/// reads as 0 and ignores writes.
		/// </summary>
		public int BlendingLevel
		{
			get
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != imageInfo)
				{
					return imageInfo.basicPresentationFlags.irAlphaLevel;
				}
				return 0;
			}
			set
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != imageInfo)
				{
					imageInfo.basicPresentationFlags.irAlphaLevel = value;
				}
			}
		}

		/// <summary>
		/// Needs visible-light metadata with a non-negative PIP area and a PIP window width that
		/// differs from the full-screen window width; equal widths make PIP unsupported.
		/// </summary>
		public bool IsPIPModeSupported
		{
			get
			{
				VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != vlMetaData)
				{
					if (vlMetaData.pipModeAreaWidth < 0 || vlMetaData.pipModeAreaHeight < 0)
					{
						return false;
					}
					if (vlMetaData.pipModeFOVWindowWidth == vlMetaData.fsModeFOVWindowWidth)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
				return true;
			}
		}

		public Size FSModeFOVWindowSize
		{
			get
			{
				Size windowSize = default(Size);
				VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != vlMetaData)
				{
					windowSize = new Size(vlMetaData.fsModeFOVWindowWidth, vlMetaData.fsModeFOVWindowHeight);
				}
				return windowSize;
			}
		}

		/// <summary>
		/// True only for KATANA images that actually hold a control image for the default frame.
		/// </summary>
		public bool IsPIPModeRequired
		{
			get
			{
				if (IRCameraFamily == IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA)
				{
					Image controlImage = GetControlImageForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
					if (null != controlImage)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// When the PIP and full-screen windows share a height, full screen is required exactly
		/// when that height equals the VL data height. Otherwise, missing metadata included, it is
		/// required whenever PIP is not supported.
		/// </summary>
		public bool IsFSModeRequired
		{
			get
			{
				VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != vlMetaData && vlMetaData.pipModeFOVWindowHeight == vlMetaData.fsModeFOVWindowHeight)
				{
					if (vlMetaData.fsModeFOVWindowHeight == vlMetaData.vlDataHeight)
					{
						return true;
					}
					return false;
				}
				return !IsPIPModeSupported;
			}
		}

		/// <summary>
		/// Created on first access from the default frame's image info; while that info is missing
		/// this returns null and tries again next time. VLSensorFOV follows the same rule with the
		/// VL metadata.
		/// </summary>
		public ISensorFOV IRSensorFOV
		{
			get
			{
				if (null == _irSensorFOV)
				{
					THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX);
					if (null != imageInfo)
					{
						_irSensorFOV = new IRSensorFOV_Implementation(imageInfo);
					}
				}
				return _irSensorFOV;
			}
		}

		public ISensorFOV VLSensorFOV
		{
			get
			{
				if (null == _vlSensorFOV)
				{
					VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
					if (null != vlMetaData)
					{
						_vlSensorFOV = new VLSensorFOV_Implementation(this, IRCameraFamily, vlMetaData);
					}
				}
				return _vlSensorFOV;
			}
		}

		/// <summary>
		/// Display bitmap size per camera family. PHANTOM is fixed at 640x480 and TI_STREAMING uses
		/// the sensor size. ROMULUS triples an 80-wide sensor (80x60 to 240x180), quadruples a
		/// 60-wide one and doubles the rest. GEMINI and YUKON double sensors narrower than 640
		/// (320x240 to 640x480) and keep wider ones; every other family doubles.
		/// </summary>
		public Size IRBitmapSize
		{
			get
			{
				switch (IRCameraFamily)
				{
				case IR_CAMERA_FAMILY.TI_PHANTOM:
					return new Size(640, 480);
				case IR_CAMERA_FAMILY.TI_ROMULUS:
					{
						Size sensorSize = CameraInfo.IRSensorSize;
						if (sensorSize.Width == 80)
						{
							return new Size(sensorSize.Width * 3, sensorSize.Height * 3);
						}
						if (sensorSize.Width == 60)
						{
							return new Size(sensorSize.Width * 4, sensorSize.Height * 4);
						}
						return new Size(sensorSize.Width * 2, sensorSize.Height * 2);
					}
				case IR_CAMERA_FAMILY.TI_STREAMING:
					return CameraInfo.IRSensorSize;
				case IR_CAMERA_FAMILY.TI_GEMINI:
					{
						Size bitmapSize = CameraInfo.IRSensorSize;
						if (bitmapSize.Width < 640)
						{
							bitmapSize = new Size(CameraInfo.IRSensorSize.Width * 2, CameraInfo.IRSensorSize.Height * 2);
						}
						return bitmapSize;
					}
				case IR_CAMERA_FAMILY.CAMERA_FAMILY_YUKON:
					{
						Size bitmapSize = CameraInfo.IRSensorSize;
						if (bitmapSize.Width < 640)
						{
							bitmapSize = new Size(CameraInfo.IRSensorSize.Width * 2, CameraInfo.IRSensorSize.Height * 2);
						}
						return bitmapSize;
					}
				default:
					{
						Size sensorSize = CameraInfo.IRSensorSize;
						return new Size(sensorSize.Width * 2, sensorSize.Height * 2);
					}
				}
			}
		}

		public IIRBitmapGenerationSettings BitmapGenerationSettings
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		#endregion // IRImg properties

		#region Audio

		/// <summary>
		/// A wave segment in Images/Main takes precedence and is wrapped anew on every read; only
		/// without one does the value last given to the setter come back. The setter does not touch
		/// the stored segment.
		/// </summary>
		public AudioDataStream AudioAnnotation
		{
			get
			{
				byte[] waveData = null;
				if (_sourceData.ContainsKey("Images"))
				{
					// Direct casts: an Images or Main entry that is not a dictionary, or an
					// Audio.wav entry that is not a byte array, throws InvalidCastException.
					Dictionary<string, object> images = (Dictionary<string, object>)_sourceData["Images"];
					if (images.ContainsKey("Main"))
					{
						Dictionary<string, object> mainImages = (Dictionary<string, object>)images["Main"];
						if (mainImages.ContainsKey("Audio.wav"))
						{
							waveData = (byte[])mainImages["Audio.wav"];
						}
					}
				}
				if (null != waveData)
				{
					return AudioAnnotation_Implementation.New(this, waveData);
				}
				return _audioAnnotation;
			}
			set
			{
				_audioAnnotation = value;
			}
		}

		/// <summary>
		/// Accepts null, which is stored as a null segment, or wave data whose header passes
		/// getAudioDataFormat; any other data is ignored. The segment is replaced or added only
		/// when Images/Main exists.
		/// </summary>
		public void setAudioAnnotation(byte[] waveFileData)
		{
			int audioDataFormat = 0;
			if (null != waveFileData)
			{
				uint samplingFreq = 0u;
				uint numChannels = 0u;
				uint bitsPerSample = 0u;
				// Data shorter than the header leaves all three values 0, which getAudioDataFormat
				// rejects with 0.
				getWaveFileProperties(waveFileData, ref samplingFreq, ref numChannels, ref bitsPerSample);
				audioDataFormat = getAudioDataFormat(1, (ushort)numChannels, (ushort)bitsPerSample, samplingFreq);
			}

			if (audioDataFormat != 0 || null == waveFileData)
			{
				if (_sourceData.ContainsKey("Images"))
				{
					Dictionary<string, object> images = (Dictionary<string, object>)_sourceData["Images"];
					if (images.ContainsKey("Main"))
					{
						Dictionary<string, object> mainImages = (Dictionary<string, object>)images["Main"];
						if (mainImages.ContainsKey("Audio.wav"))
						{
							mainImages["Audio.wav"] = waveFileData;
							return;
						}
						mainImages.Add("Audio.wav", waveFileData);
					}
				}
			}
		}

		/// <summary>
		/// Reads the header fields from the start of the data; short data leaves the ref arguments
		/// unchanged.
		/// </summary>
		public void getWaveFileProperties(byte[] waveFileData, ref uint samplingFreq, ref uint numChannels, ref uint bitsPerSample)
		{
			object headerObject = RawDeserialize(waveFileData, 0, typeof(IRImage_Implementation.WaveFileHeader));
			if (null != headerObject)
			{
				IRImage_Implementation.WaveFileHeader header = (IRImage_Implementation.WaveFileHeader)headerObject;
				samplingFreq = header.SampleRate;
				numChannels = header.NumChannels;
				bitsPerSample = header.BitsPerSample;
			}
		}

		/// <summary>
		/// Copies as many bytes as the structure's unmanaged size from position into unmanaged
		/// memory, reads the struct back with PtrToStructure and frees the buffer. Returns null
		/// when the whole array is shorter than the structure, which for WaveFileHeader is 44
		/// bytes.
		/// </summary>
		public static object RawDeserialize(byte[] rawData, int position, Type anyType)
		{
			int rawSize = Marshal.SizeOf(anyType);
			if (rawSize > rawData.Length)
			{
				return null;
			}
			IntPtr buffer = Marshal.AllocHGlobal(rawSize);
			Marshal.Copy(rawData, position, buffer, rawSize);
			object result = Marshal.PtrToStructure(buffer, anyType);
			Marshal.FreeHGlobal(buffer);
			return result;
		}

		/// <summary>
		/// Returns 1 to 4 for PCM mono at 16-bit 8 kHz, 8-bit 8 kHz, 16-bit 16 kHz and 8-bit 16
		/// kHz, in that order, and 0 for anything else. Example: a 16 kHz, 16-bit mono header gives
		/// 3.
		/// </summary>
		private int getAudioDataFormat(ushort audioFormat, ushort numChannels, ushort bitsPerSample, uint sampleRate)
		{
			int format = 0;
			if (audioFormat == 1 && numChannels == 1 && bitsPerSample == 16 && sampleRate == 8000u)
			{
				format = 1;
			}
			else if (audioFormat == 1 && numChannels == 1 && bitsPerSample == 8 && sampleRate == 8000u)
			{
				format = 2;
			}
			else if (audioFormat == 1 && numChannels == 1 && bitsPerSample == 16 && sampleRate == 16000u)
			{
				format = 3;
			}
			else if (audioFormat == 1 && numChannels == 1 && bitsPerSample == 8 && sampleRate == 16000u)
			{
				format = 4;
			}
			return format;
		}

		#endregion // Audio

		public ReferenceImages ReferenceImagesList
		{
			get
			{
				return _referenceImages;
			}
		}

		/// <summary>
		/// Reads the metadata of the current frame index; KESSEL movies report the stored PIP area
		/// doubled, and missing metadata gives (-1, -1).
		/// </summary>
		public Size GetPIPAreaSize()
		{
			VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(currentFrameIndex);
			if (null != vlMetaData)
			{
				if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == CameraInfo.IRCameraFamily && ImageType == ImageTypes.IRMovie)
				{
					return new Size(vlMetaData.pipModeAreaWidth * 2, vlMetaData.pipModeAreaHeight * 2);
				}
				return new Size(vlMetaData.pipModeAreaWidth, vlMetaData.pipModeAreaHeight);
			}
			return new Size(-1, -1);
		}

		public bool IsAnnotated
		{
			get
			{
				return null != Annotations;
			}
		}

		/// <summary>
		/// Created from the stored annotation XML on first access and then kept;
		/// SaveTextAnnotations writes it back when saving.
		/// </summary>
		public IRAnnotationsBlock Annotations
		{
			get
			{
				if (null == _annotations)
				{
					XmlDocument annotationsDoc = DictionaryBufferHelpers.GetAnnotationsXmlDoc(_sourceData);
					_annotations = new AnnotationsBlock_Impl(this, IR_OBJECT_TYPE.IR_IMAGE, annotationsDoc);
				}
				return _annotations;
			}
		}

		/// <summary>
		/// Comments and Title are private properties, so they follow the GUID-first storage rules
		/// of GetPrivateProperty and SetPrivateProperty.
		/// </summary>
		public string Comments
		{
			get
			{
				return GetPrivateProperty(_pp_commentsSegKeyName);
			}
			set
			{
				SetPrivateProperty(_pp_commentsSegKeyName, value);
			}
		}

		/// <summary>
		/// Maps through the mapper in its current mode. On failure the output equals the input
		/// point, unlike the reverse mapping, which reports (-1, -1).
		/// </summary>
		public bool MapIRBitmapPoint2IRSensorPoint(ref Point ptOnIRBitmap, out Point ptOnIRSensor)
		{
			Point[] points = new Point[1];
			points[0] = ptOnIRBitmap;
			if (GetCoordinatesMapper().MapIRImageBitmapPointsIntoIRSensorPoints(points) != 0L)
			{
				ptOnIRSensor = points[0];
				return true;
			}
			ptOnIRSensor = ptOnIRBitmap;
			return false;
		}

		public bool MapIRSensorPoint2IRBitmapPoint(ref Point ptOnIRSensor, out Point ptOnIRBitmap)
		{
			Point[] points = new Point[1];
			points[0] = ptOnIRSensor;
			// Uses FractionalZoom and the current PIPMode, so the mapper is switched only when
			// these differ from its mode.
			if (MapIRSensorPoints2IRBitmapPoints(ref points, FractionalZoom, PIPMode) != 0ul)
			{
				ptOnIRBitmap = points[0];
				return true;
			}
			ptOnIRBitmap = new Point(-1, -1);
			return false;
		}

		private void ResetCoordinatesMapper()
		{
			_mapper = null;
		}

		/// <summary>
		/// Built from the sensor size, the standard target and PIP sizes, the PIP flag and the
		/// VL-to-IR area ratio, which is 1 for images without a control image.
		/// </summary>
		private CoordinatesMapper GetCoordinatesMapper()
		{
			if (null == _mapper)
			{
				Size targetSize = GetStandardTargetImageSize();
				Size pipSize = GetStandardPIPImageSize();
				_mapper = new CoordinatesMapper(CameraInfo.IRSensorSize, targetSize, PIPMode, pipSize, !HasEmbeddedControlImage ? 1f : GetVLAreaSizeToIRAreaSizeRatioInPIPMode());
			}
			return _mapper;
		}

		public ISelmetraWirelessMeterData MeterData
		{
			get
			{
				if (null == _meterData)
				{
					_meterData = SelmetraWirelessMeterData_Implementation.New(GetMeterData());
				}
				return _meterData;
			}
		}

		/// <summary>
		/// Read from the camera segment on every access; an image without one is treated as
		/// TI_GEMINI, which steers the many family checks in this class.
		/// </summary>
		public IR_CAMERA_FAMILY IRCameraFamily
		{
			get
			{
				THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = GetCameraInfo();
				if (null != cameraInfo)
				{
					return (IR_CAMERA_FAMILY)cameraInfo.cameraFamily;
				}
				return IR_CAMERA_FAMILY.TI_GEMINI;
			}
		}

		public bool IsSupportedIRCameraBehaviorMode
		{
			get
			{
				return false;
			}
		}

		public Guid ImageDataGuid
		{
			get
			{
				return default(Guid);
			}
		}

		public string Title
		{
			get
			{
				return GetPrivateProperty(_pp_imageLabelSegKeyName);
			}
			set
			{
				SetPrivateProperty(_pp_imageLabelSegKeyName, value);
			}
		}

		public string AssetInformation
		{
			get
			{
				return DictionaryBufferHelpers.GetAssetInfo_Json(_sourceData);
			}
			set
			{
				DictionaryBufferHelpers.SetAssetInfo_Json(_sourceData, value);
			}
		}

		/// <summary>
		/// Answers only when the showCompass flag is set. The stored compass reading is preferred,
		/// and the legacy IRData.Romulus header of the current frame is the fallback.
		/// </summary>
		public CompassData CompassInfo
		{
			get
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(currentFrameIndex);
				if (imageInfo.basicPresentationFlags.showCompass)
				{
					COMPASS_READING compassReading = imageInfo.compassReading;
					if (null != compassReading)
					{
						return CompassData_SingleFrameImplementation.New(compassReading);
					}
					T_DATA_HEADER_V2? legacyHeader = DictionaryBufferHelpers.GetDatasetForSingleFrame_Romulus(currentFrameIndex, "IRData.Romulus", _sourceData);
					if (legacyHeader.HasValue)
					{
						return CompassData_SingleFrameImplementation.New(legacyHeader.Value);
					}
				}
				return null;
			}
		}

		public GPSData GPSInfo
		{
			get
			{
				GPS_READING gpsReading = GetImageInfo(currentFrameIndex).gpsReading;
				if (null != gpsReading)
				{
					return GPSData_SingleFrameImplementation.New(gpsReading);
				}
				return null;
			}
		}

		/// <summary>
		/// Assigns a 20.0 air temperature adjustment to the returned image info when it has none,
		/// then wraps it.
		/// </summary>
		public AirTemperatureData AirTemperatureInfo
		{
			get
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(currentFrameIndex);
				if (null == imageInfo.airTemperatureAdjustment)
				{
					imageInfo.airTemperatureAdjustment = new AIR_TEMPERATURE_ADJUSTMENT();
					imageInfo.airTemperatureAdjustment.airTemperatureAdjustment = 20d;
				}
				AIR_TEMPERATURE_ADJUSTMENT adjustment = imageInfo.airTemperatureAdjustment;
				if (null != adjustment)
				{
					return AirTemperatureAdjustmentData_SingleFrameImplementation.New(adjustment);
				}
				return null;
			}
		}

		/// <summary>
		/// Assigns a 0.2 humidity adjustment to the returned image info when it has none, then
		/// wraps it.
		/// </summary>
		public RelativeHumidityData RelativeHumidityInfo
		{
			get
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = GetImageInfo(currentFrameIndex);
				if (null == imageInfo.humidityAdjustment)
				{
					imageInfo.humidityAdjustment = new HUMIDITY_ADJUSTMENT();
					imageInfo.humidityAdjustment.humidityAdjustment = 0.2f;
				}
				HUMIDITY_ADJUSTMENT adjustment = imageInfo.humidityAdjustment;
				if (null != adjustment)
				{
					return HumidityAdjustmentData_SingleFrameImplementation.New(adjustment);
				}
				return null;
			}
		}

		/// <summary>
		/// Magnus formula with b = 17.62 and c = 243.12: gamma = ln(RH) + b·T/(c + T), dew point =
		/// c·gamma/(b − gamma). RH enters the logarithm as returned, so it must be a fraction.
		/// Example: T = 20 and RH = 0.5 give gamma ≈ 0.646 and a dew point of about 9.3.
		/// </summary>
		public double GetDewpointValue()
		{
			double dewpoint = double.NaN;
			if (null != AirTemperatureInfo && null != RelativeHumidityInfo)
			{
				double airTemperature = AirTemperatureInfo.GetAirTemperature();
				double relativeHumidity = RelativeHumidityInfo.GetRelativeHumidity();
				double b = 17.62;
				double c = 243.12;
				double gamma = Math.Log(relativeHumidity) + b * airTemperature / (c + airTemperature);
				dewpoint = c * gamma / (b - gamma);
			}
			return dewpoint;
		}

		/// <summary>
		/// Prefers the reading attached to the frame's IR data and falls back to the one in the
		/// frame's image info; null when neither exists.
		/// </summary>
		public DistanceMeasurementData GetDistanceMeasurement(int frameIndex)
		{
			DistanceMeasurementData distanceData = null;
			IRDataFrame dataFrame = _imageEnergySource.GetIRDataFrameForSingleFrame(frameIndex);
			if (null != dataFrame)
			{
				DISTANCE_READING frameReading = dataFrame.DistanceReading;
				if (null != frameReading)
				{
					distanceData = DistanceMeasurement_SingleFrameImplementation.New(frameReading);
				}
			}
			if (null == distanceData)
			{
				DISTANCE_READING imageReading = GetImageInfo(frameIndex).distanceReading;
				if (null != imageReading)
				{
					distanceData = DistanceMeasurement_SingleFrameImplementation.New(imageReading);
				}
			}
			return distanceData;
		}

		public void GetAutoscaleTemperatureRange(TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
		{
		}

		public void GetAutoscaleTemperatureRange(int frameIndex, TemperatureUnit desiredTempUnits, ref float rangeMin, ref float rangeMax)
		{
		}

		public float RotationAngle
		{
			get
			{
				return 0f;
			}
			set
			{
			}
		}

		/// <summary>
		/// Resolution order: the effective resolution when both stored values are set (not -1),
		/// then the model table matched against the serial number, then the raw sensor size,
		/// doubled when a super-resolution dataset exists.
		/// </summary>
		public Size ModelIRSensorSize
		{
			get
			{
				THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = GetCameraInfo();
				if (cameraInfo.effectiveIRResolutionHeight != -1 && cameraInfo.effectiveIRResolutionWidth != -1)
				{
					return new Size(cameraInfo.effectiveIRResolutionWidth, cameraInfo.effectiveIRResolutionHeight);
				}

				// Keys are regular expressions compared in lower case: '.' matches any character
				// and '\\+' a literal plus. The loop returns the size of the first key that
				// matches in enumeration order.
				Dictionary<string, Size> modelSensorSizes = new Dictionary<string, Size>()
				{
					{ "T.200P", new Size(200, 150) },
					{ "T.200", new Size(200, 150) },
					{ "T.300\\+", new Size(320, 240) },
					{ "T.300P", new Size(240, 180) },
					{ "T.300", new Size(240, 180) },
					{ "T.400\\+", new Size(320, 240) },
					{ "t.s20\\+", new Size(120, 90) },
					{ "t.s55\\+", new Size(256, 192) },
					{ "t.s60\\+", new Size(320, 240) },
					{ "t.s75\\+", new Size(384, 288) },
					{ "t.s10", new Size(80, 60) },
					{ "t.s20", new Size(120, 90) },
					{ "t.s40", new Size(160, 120) },
					{ "t.s45", new Size(160, 120) },
					{ "t.s50", new Size(220, 165) },
					{ "t.s55", new Size(220, 165) },
					{ "t.s60", new Size(260, 195) },
					{ "t.s65", new Size(260, 195) },
					{ "t.s75", new Size(320, 240) }
				};

				// Only a serial with exactly one hyphen is looked up; its part before the hyphen,
				// lower-cased, is the token matched against the table.
				string[] serialParts = cameraInfo.cameraSerialNumber32Chars.Split(new char[] { '-' });
				if (2 == serialParts.Length)
				{
					string modelToken = serialParts[0].ToLowerInvariant();
					foreach (string pattern in modelSensorSizes.Keys)
					{
						if (StringUtilities.StringMatchesRegularExpression(modelToken, pattern.ToLowerInvariant()))
						{
							return modelSensorSizes[pattern];
						}
					}
				}

				Size sensorSize = new Size(cameraInfo.irSensorWidth, cameraInfo.irSensorHeight);
				if (!_superResFrameExists.HasValue)
				{
					// Cached after the first check; with the dataset, a 160x120 sensor reports
					// 320x240.
					_superResFrameExists = DictionaryBufferHelpers.SuperResDatasetForSingleFrameExists_Gemini(-1, _sourceData);
				}
				try
				{
					if (_superResFrameExists.Value)
					{
						sensorSize.Width *= 2;
						sensorSize.Height *= 2;
					}
				}
				catch
				{
				}
				return sensorSize;
			}
		}

		/// <summary>
		/// Stored in the extended image-info XML private property through the two helpers below.
		/// </summary>
		public string Severity
		{
			get
			{
				return GetExtendedImageInfoProperty("Severity");
			}
			set
			{
				SetExtendedImageInfoProperty("Severity", value);
			}
		}

		public double VLAlphaMultiplier
		{
			get
			{
				return GetImageInfo(0).basicPresentationFlags.vlAlphaMultiplier;
			}
		}

		/// <summary>
		/// With no stored XML, creates a document whose root element is the property and stores it.
		/// With stored XML, the absolute path /name matches only when the root element has that
		/// name, so a document rooted at another name is left unchanged, as is one that fails to
		/// parse. Always returns true.
		/// </summary>
		private bool SetExtendedImageInfoProperty(string propertyName, string propertyValue)
		{
			string extendedInfo = GetPrivateProperty(_pp_extendedImageInfoKeyName);
			XmlDocument doc = new XmlDocument();
			XmlNode propertyNode = null;
			if (!string.IsNullOrEmpty(extendedInfo))
			{
				try
				{
					doc.LoadXml(extendedInfo);
					string pathToken = "/" + propertyName;
					XmlNodeList nodeList = doc.SelectNodes(pathToken);
					if (null != nodeList && nodeList.Count > 0)
					{
						propertyNode = nodeList[0];
					}
				}
				catch
				{
				}
			}
			else
			{
				propertyNode = doc.CreateNode(XmlNodeType.Element, propertyName, string.Empty);
				doc.AppendChild(propertyNode);
			}

			if (null != propertyNode)
			{
				propertyNode.InnerText = propertyValue;
				string newExtendedInfo = doc.InnerXml;
				SetPrivateProperty(_pp_extendedImageInfoKeyName, newExtendedInfo);
			}
			return true;
		}

		/// <summary>
		/// Same absolute-path lookup as the setter: returns the root element's text when its name
		/// matches, otherwise string.Empty.
		/// </summary>
		private string GetExtendedImageInfoProperty(string propertyName)
		{
			string extendedInfo = GetPrivateProperty(_pp_extendedImageInfoKeyName);
			XmlDocument doc = new XmlDocument();
			XmlNode propertyNode = null;
			if (!string.IsNullOrEmpty(extendedInfo))
			{
				try
				{
					doc.LoadXml(extendedInfo);
					string pathToken = "/" + propertyName;
					XmlNodeList nodeList = doc.SelectNodes(pathToken);
					if (null != nodeList && nodeList.Count > 0)
					{
						propertyNode = nodeList[0];
					}
				}
				catch
				{
				}
			}

			if (null != propertyNode)
			{
				return propertyNode.InnerText;
			}
			return string.Empty;
		}

		#region IRImageRenderingInfo

		public object IRBitmap
		{
			get
			{
				return null;
			}
		}

		public bool IRCameraBehaviorMode
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public int MinSupportedZoomFactor
		{
			get
			{
				return 0;
			}
		}

		public int MaxSupportedZoomFactor
		{
			get
			{
				return 0;
			}
		}

		public int ZoomFactor
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public Rectangle IRAreaLocationOnIRBitmap
		{
			get
			{
				Rectangle location = new Rectangle(-1, -1, 0, 0);
				CoordinatesMapper mapper = GetCoordinatesMapper();
				if (null != mapper)
				{
					location = mapper.GetIRAreaLocationOnBitmap();
				}
				return location;
			}
		}

		/// <summary>
		/// Ignores the bitmap type and renders the fused image at full IR opacity (255) without
		/// PIP.
		/// </summary>
		public object GetIRBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			return GetFusedBitmap(requiredWidth, requiredHeight, 255, false, PixelFormat.Format32bppArgb, InterpolationMode.Default, InterpolationMode.Default);
		}

		public object GetControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			return this.GetControlImageBitmap(true, false, bmpType, requiredWidth, requiredHeight);
		}

		public object GetControlImageBitmap(bool fullFrame, bool requiredPIPMode, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			Image controlImage = GetControlImageForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX, fullFrame, requiredPIPMode);
			if (null != controlImage)
			{
				return controlImage;
			}
			return null;
		}

		public object GetOriginalControlImageBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			return GetOriginalControlImageBitmap(true, false, bmpType, requiredWidth, requiredHeight);
		}

		/// <summary>
		/// Takes frame 0 straight from the state, without the brightness adjustment
		/// GetControlImageForSingleFrame applies; the type and size arguments are not used.
		/// </summary>
		public object GetOriginalControlImageBitmap(bool fullFrame, bool requiredPIPMode, BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight)
		{
			Image controlImage = DictionaryBufferHelpers.GetControlImageForSingleFrame(0, IRCameraFamily, fullFrame, requiredPIPMode, _sourceData);
			if (null != controlImage)
			{
				return controlImage;
			}
			return null;
		}

		public object GetFusedBitmap(BITMAP_OBJECT_TYPE bmpType, int requiredWidth, int requiredHeight, int requiredBlendingLevel)
		{
			return GetFusedBitmap(requiredWidth, requiredHeight, requiredBlendingLevel, false, PixelFormat.Format32bppArgb, InterpolationMode.Default, InterpolationMode.Default);
		}

		#endregion // IRImageRenderingInfo

		#region SensorTemperatureAccess

		public double GetIRSensorTemp(int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
		{
			return GetIRSensorTemp(0, sensorCol, sensorRow, desiredTempUnits);
		}

		/// <summary>
		/// Passes this image as EBT source, so the current emissivity and background apply. Without
		/// a temperature source, -274 is returned unconverted, whatever unit was asked for.
		/// </summary>
		public double GetIRSensorTemp(int frameIndex, int sensorCol, int sensorRow, TemperatureUnit desiredTempUnits)
		{
			double temperature = -274d;
			if (null != _imageTemperatureSource)
			{
				temperature = _imageTemperatureSource.GetTemperatureValueCelsius(frameIndex, new Point(sensorCol, sensorRow), this);
				temperature = TemperatureMath.ConvertTemperatureUnits(temperature, TemperatureUnit.Celsius, desiredTempUnits);
			}
			return temperature;
		}

		public double GetIRSensorTempEx(int sensorCol, int sensorRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
		{
			return GetIRSensorTempEx(0, sensorCol, sensorRow, emissivity, backgroundTempCelsius, desiredTempUnits);
		}

		public double GetIRSensorTempEx(int frameIndex, int sensorCol, int sensorRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
		{
			double temperature = -274d;
			if (null != _imageTemperatureSource)
			{
				temperature = _imageTemperatureSource.GetTemperatureValueCelsius(frameIndex, new Point(sensorCol, sensorRow), null);
				temperature = TemperatureMath.ConvertTemperatureUnits(temperature, TemperatureUnit.Celsius, desiredTempUnits);
			}
			return temperature;
		}

		public double GetIRImageBitmapTemp(int bitmapCol, int bitmapRow, TemperatureUnit desiredTempUnits)
		{
			return GetIRSensorTemp(DEFAULT_SINGLE_FRAME_INDEX, bitmapCol, bitmapRow, desiredTempUnits);
		}

		public double GetIRImageBitmapTempEx(int bitmapCol, int bitmapRow, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits)
		{
			return -274d;
		}

		public double[] GetTempMapOfIRSensor(Rectangle rectOnSensor, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, TemperatureUnit desiredTempUnits)
		{
			average = -274d;
			minTempArrayIndex = maxTempArrayIndex = -1;
			return null;
		}

		public double[] GetTempMapOfIRSensorEx(Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, out double average, out int minTempArrayIndex, out int maxTempArrayIndex, TemperatureUnit desiredTempUnits)
		{
			average = -274d;
			minTempArrayIndex = maxTempArrayIndex = -1;
			return null;
		}

		#endregion // SensorTemperatureAccess

		#region Coordinates mapping

		public float FractionalZoom
		{
			get
			{
				return 1f;
			}
			set
			{
			}
		}

		/// <summary>
		/// Switches the shared mapper to the requested PIP mode and zoom, maps the points and
		/// switches it back, so later calls see the mapper's previous mode. PIP is requested only
		/// when the image supports it. Returns the mapped count, or 0 when the zoom is invalid for
		/// the base bitmap size.
		/// </summary>
		[CLSCompliant(false)]
		public ulong MapIRBitmapPoints2IRSensorPoints(ref Point[] pointsOnIRBitmap, float floatZoom, bool pipMode)
		{
			CoordinatesMapper mapper = GetCoordinatesMapper();
			if (!mapper.IsValidBitmapSizeAndZoomCombination(mapper.GetBaseBitmapSize(), floatZoom, true))
			{
				return 0ul;
			}
			bool requestedPipMode = IsPIPModeSupported ? pipMode : false;
			float oldZoom = mapper.GetFractionalZoom();
			bool oldPipMode = mapper.GetPIPMode();
			bool modeChanged = false;
			if (requestedPipMode != oldPipMode || floatZoom != oldZoom)
			{
				mapper.ChangeMode(requestedPipMode, floatZoom);
				modeChanged = true;
			}
			long mappedCount = mapper.MapIRImageBitmapPointsIntoIRSensorPoints(pointsOnIRBitmap);
			if (modeChanged)
			{
				mapper.ChangeMode(oldPipMode, oldZoom);
			}
			return (ulong)mappedCount;
		}

		/// <summary>
		/// Same switch, map and restore sequence as the bitmap-to-sensor direction.
		/// </summary>
		[CLSCompliant(false)]
		public ulong MapIRSensorPoints2IRBitmapPoints(ref Point[] pointsOnIRSensor, float floatZoom, bool pipMode)
		{
			CoordinatesMapper mapper = GetCoordinatesMapper();
			if (!mapper.IsValidBitmapSizeAndZoomCombination(mapper.GetBaseBitmapSize(), floatZoom, true))
			{
				return 0ul;
			}
			bool requestedPipMode = IsPIPModeSupported ? pipMode : false;
			float oldZoom = mapper.GetFractionalZoom();
			bool oldPipMode = mapper.GetPIPMode();
			bool modeChanged = false;
			if (requestedPipMode != oldPipMode || floatZoom != oldZoom)
			{
				mapper.ChangeMode(requestedPipMode, floatZoom);
				modeChanged = true;
			}
			long mappedCount = mapper.MapIRSensorPointsIntoIRImageBitmapPoints(pointsOnIRSensor);
			if (modeChanged)
			{
				mapper.ChangeMode(oldPipMode, oldZoom);
			}
			return (ulong)mappedCount;
		}

		[CLSCompliant(false)]
		public ulong MapIRBitmapRects2IRSensorRects(ref Rectangle[] rectsOnIRBitmap, float floatZoom, bool pipMode)
		{
			return 0ul;
		}

		[CLSCompliant(false)]
		public ulong MapIRSensorRects2IRBitmapRects(ref Rectangle[] rectsOnIRSensor, float floatZoom, bool pipMode)
		{
			return MapIRSensorRectsIntoIRImageBitmapRects(rectsOnIRSensor, floatZoom, pipMode);
		}

		/// <summary>
		/// Rectangle form of the same switch, map and restore sequence.
		/// </summary>
		private ulong MapIRSensorRectsIntoIRImageBitmapRects(Rectangle[] rectsOnIRSensor, float floatZoom, bool pipMode)
		{
			CoordinatesMapper mapper = GetCoordinatesMapper();
			if (!mapper.IsValidBitmapSizeAndZoomCombination(mapper.GetBaseBitmapSize(), floatZoom, true))
			{
				return 0ul;
			}
			bool requestedPipMode = IsPIPModeSupported ? pipMode : false;
			float oldZoom = mapper.GetFractionalZoom();
			bool oldPipMode = mapper.GetPIPMode();
			bool modeChanged = false;
			if (requestedPipMode != oldPipMode || floatZoom != oldZoom)
			{
				mapper.ChangeMode(requestedPipMode, floatZoom);
				modeChanged = true;
			}
			long mappedCount = mapper.MapIRSensorRectsIntoIRImageBitmapRects(rectsOnIRSensor);
			if (modeChanged)
			{
				mapper.ChangeMode(oldPipMode, oldZoom);
			}
			return (ulong)mappedCount;
		}

		#endregion // Coordinates mapping

		#region Bitmap generation

		public Bitmap GetIRBitmap(int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return GetIRBitmap(DEFAULT_SINGLE_FRAME_INDEX, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation);
		}

		public Bitmap GetIRBitmap(int frameIndex, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return GetIRBitmap(frameIndex, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation, BlendingLevel);
		}

		/// <summary>
		/// Colours the frame's energy grid through the colour map, writes the colours row by row
		/// into a 32bpp ARGB bitmap with the blending level as alpha, and scales it when the
		/// requested size differs; -1 for a side keeps the grid's size. The colour grid is indexed
		/// [column, row]. Without energies, colour map or colours, a light yellow placeholder is
		/// returned.
		/// </summary>
		public unsafe Bitmap GetIRBitmap(int frameIndex, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation, int blendingLevel)
		{
			Bitmap irBitmap = null;
			bool rendered = false;
			// Only the low byte of the blending level counts: 128 gives alpha 0x80, and 300 gives
			// 44 (0x2C).
			uint alphaBits = (uint)(byte)blendingLevel << 24;
			int energyWidth;
			int energyHeight = 0;

			int[,] energyValues = _imageEnergySource.GetEnergyValues(frameIndex, PIPMode, out energyWidth, out energyHeight);
			if (null != energyValues)
			{
				ColorMapper colorMap = _colorEngine.GetColorMap(frameIndex);
				if (null != colorMap)
				{
					int[,] colors = colorMap.MapEnergyGridInPlace(ref energyValues);
					int transparentArgb = Color.FromArgb(0, 0, 0, 0).ToArgb();
					if (null != colors)
					{
						Rectangle gridRect = new Rectangle(0, 0, colors.GetLength(0), colors.GetLength(1));
						Bitmap gridBitmap = new Bitmap(gridRect.Width, gridRect.Height, PixelFormat.Format32bppArgb);
						BitmapData gridBits = gridBitmap.LockBits(gridRect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
						for (int iRow = 0; iRow < gridRect.Height; iRow++)
						{
							uint* row = (uint*)((byte*)(void*)gridBits.Scan0 + gridBits.Stride * iRow);
							for (int iCol = 0; iCol < gridRect.Width; iCol++)
							{
								uint pixel = (uint)colors[iCol, iRow];
								uint alpha = alphaBits;
								// A colour equal to 0, fully transparent black, keeps alpha 0;
								// every other colour gets the blending alpha. Example: 0xFF3366CC
								// at blending 128 becomes 0x803366CC.
								if (transparentArgb == pixel)
								{
									alpha = pixel & 0xFF000000u;
								}
								pixel &= 0x00FFFFFFu;
								pixel |= alpha;
								*row = pixel;
								row++;
							}
						}
						gridBitmap.UnlockBits(gridBits);

						if (gridRect.Width != requiredWidth || gridRect.Height != requiredHeight)
						{
							if (-1 == requiredWidth)
							{
								requiredWidth = gridRect.Width;
							}
							if (-1 == requiredHeight)
							{
								requiredHeight = gridRect.Height;
							}
							irBitmap = new Bitmap(requiredWidth, requiredHeight, PixelFormat.Format32bppArgb);
							using (Graphics gr = Graphics.FromImage(irBitmap))
							{
								gr.DrawImage(gridBitmap, new Rectangle(0, 0, requiredWidth, requiredHeight));
							}
						}
						else
						{
							irBitmap = gridBitmap;
							gridBitmap = null;
						}
						rendered = true;
					}
				}
			}

			if (!rendered)
			{
				irBitmap = new Bitmap(requiredWidth, requiredHeight, PixelFormat.Format32bppArgb);
				using (Graphics gr = Graphics.FromImage(irBitmap))
				{
					gr.FillRectangle(Brushes.LightYellow, new Rectangle(requiredWidth / 10, requiredHeight / 10, requiredWidth * 10 / 9, requiredHeight * 10 / 9));
				}
			}

			return irBitmap;
		}

		/// <summary>
		/// Passes fullFrame false, unlike the object-returning overload, which asks for the full
		/// frame.
		/// </summary>
		public Bitmap GetControlImageBitmap(int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			return this.GetControlImageBitmap(false, false, requiredWidth, requiredHeight, requiredPixelFormat, requiredInterpolation);
		}

		/// <summary>
		/// Scales the control image to one required side and keeps its aspect ratio: portrait
		/// images take the required height, others the required width, and the other side is
		/// ignored. Example: 640x480 with width 320 gives 320x240; 240x320 with height 400 gives
		/// 300x400. Null without a control image.
		/// </summary>
		public Bitmap GetControlImageBitmap(bool fullFrame, bool requiredPIPMode, int requiredWidth, int requiredHeight, PixelFormat requiredPixelFormat, InterpolationMode requiredInterpolation)
		{
			Bitmap controlBitmap = null;
			Image controlImage = GetControlImageForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX, fullFrame, requiredPIPMode);
			if (null != controlImage)
			{
				int width = 0;
				int height = 0;
				if (controlImage.Height > controlImage.Width)
				{
					height = requiredHeight;
					width = (int)((double)height * (double)controlImage.Width / controlImage.Height);
				}
				else
				{
					width = requiredWidth;
					height = (int)((double)width * (double)controlImage.Height / controlImage.Width);
				}
				controlBitmap = new Bitmap(width, height, BitmapUtilities.DrawablePixelFormat(requiredPixelFormat));
				using (Graphics gr = Graphics.FromImage(controlBitmap))
				{
					gr.DrawImage(controlImage, new Rectangle(0, 0, width, height));
				}
			}
			return controlBitmap;
		}

		public Bitmap GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, bool requiredPIP, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation)
		{
			return GetFusedBitmap(requiredWidth, requiredHeight, requiredBlendingLevel, requiredPIP, 0, string.Empty, requiredPixelFormat, requiredIRInterpolation, requiredVLInterpolation, 0f);
		}

		/// <summary>
		/// Draws the control image, then the IR bitmap at the requested blending level over it,
		/// either into a centred PIP rectangle or across the whole bitmap, and finally rotates by
		/// exactly 90, 180 or 270 degrees; any other angle leaves it unrotated. A sharpened IR
		/// image replaces the plain one when sharpening returns a result.
		/// </summary>
		public Bitmap GetFusedBitmap(int requiredWidth, int requiredHeight, int requiredBlendingLevel, bool requiredPIP, int useImageSharpening, string imageSharpeningModeSettings, PixelFormat requiredPixelFormat, InterpolationMode requiredIRInterpolation, InterpolationMode requiredVLInterpolation, float rotationAngle)
		{
			VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(currentFrameIndex);
			// The natural size is the VL field-of-view image size from the metadata, or 640x480
			// without metadata.
			if (-1 == requiredWidth || -1 == requiredHeight)
			{
				if (null != vlMetaData)
				{
					requiredWidth = vlMetaData.fovImageWidth;
					requiredHeight = vlMetaData.fovImageHeight;
				}
				else
				{
					requiredWidth = 640;
					requiredHeight = 480;
				}
			}

			Bitmap controlBitmap = this.GetControlImageBitmap(false, requiredPIP, requiredWidth, requiredHeight, requiredPixelFormat, requiredVLInterpolation);
			// The control bitmap keeps its aspect ratio, so its size, not the requested one,
			// becomes the output size.
			if (null != controlBitmap)
			{
				requiredWidth = controlBitmap.Width;
				requiredHeight = controlBitmap.Height;
			}

			Bitmap fusedBitmap = new Bitmap(requiredWidth, requiredHeight, BitmapUtilities.DrawablePixelFormat(requiredPixelFormat));
			using (Graphics gr = Graphics.FromImage(fusedBitmap))
			{
				if (null != controlBitmap)
				{
					gr.DrawImage(controlBitmap, new Point(0, 0));
				}

				// Rendered at the full output size even in PIP mode; drawing it into the PIP
				// rectangle then scales it down.
				Bitmap irBitmap = GetIRBitmap(currentFrameIndex, requiredWidth, requiredHeight, requiredPixelFormat, requiredIRInterpolation, requiredBlendingLevel);

				if (requiredPIP && null != controlBitmap)
				{
					Rectangle pipRect;
					if (null != vlMetaData)
					{
						Size pipSize = GetStandardPIPImageSize();
						pipRect = new Rectangle(0, 0, pipSize.Width, pipSize.Height);
						// Centres the standard PIP size: a 320x240 PIP in a 640x480 image is
						// offset to (160, 120).
						pipRect.Offset(requiredWidth / 2 - pipRect.Width / 2, requiredHeight / 2 - pipRect.Height / 2);
					}
					else
					{
						pipRect = new Rectangle(0, 0, requiredWidth, requiredHeight);
					}

					bool sharpenedDrawn = false;
					if (null != controlBitmap && null != vlMetaData)
					{
						Bitmap sharpened = SharpenImage((IMAGE_SHARPENING_MODE)useImageSharpening, imageSharpeningModeSettings, irBitmap, controlBitmap, new Point(vlMetaData.fsModeFOVWindowX, vlMetaData.fsModeFOVWindowY), pipRect);
						if (null != sharpened)
						{
							gr.DrawImage(sharpened, pipRect, new Rectangle(0, 0, sharpened.Width, sharpened.Height), GraphicsUnit.Pixel);
							sharpenedDrawn = true;
						}
					}
					if (!sharpenedDrawn)
					{
						gr.DrawImage(irBitmap, pipRect, new Rectangle(0, 0, irBitmap.Width, irBitmap.Height), GraphicsUnit.Pixel);
					}
				}
				else
				{
					bool sharpenedDrawn = false;
					if (null != controlBitmap && null != vlMetaData)
					{
						Bitmap sharpened = SharpenImage((IMAGE_SHARPENING_MODE)useImageSharpening, imageSharpeningModeSettings, irBitmap, controlBitmap, new Point(vlMetaData.fsModeFOVWindowX, vlMetaData.fsModeFOVWindowHeight), new Rectangle(0, 0, controlBitmap.Width, controlBitmap.Height));
						if (null != sharpened)
						{
							gr.DrawImage(sharpened, new Rectangle(0, 0, sharpened.Width, sharpened.Height), new Rectangle(0, 0, irBitmap.Width, irBitmap.Height), GraphicsUnit.Pixel);
							sharpenedDrawn = true;
						}
					}
					if (!sharpenedDrawn)
					{
						gr.DrawImage(irBitmap, new Rectangle(0, 0, fusedBitmap.Width, fusedBitmap.Height), new Rectangle(0, 0, irBitmap.Width, irBitmap.Height), GraphicsUnit.Pixel);
					}
				}
			}

			if (null != fusedBitmap)
			{
				if (rotationAngle == 90f)
				{
					fusedBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
				}
				else if (rotationAngle == 180f)
				{
					fusedBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
				}
				else if (rotationAngle == 270f)
				{
					fusedBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
				}
			}
			return fusedBitmap;
		}

		public IDisposableDataBlock GetColorMapOfIRSensor3Ex(bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius)
		{
			return null;
		}

		/// <summary>
		/// KESSEL and PHANTOM give 640x480 and KATANA 320x240; other families go by sensor width.
		/// Widths 60 and 80 give 240x320 and 240x240, 120 gives 320x240 for a 90-row sensor and
		/// 240x320 otherwise, 320 gives 640x480, and the listed larger widths keep the sensor size.
		/// Any other width gives 0x0.
		/// </summary>
		public Size GetStandardTargetImageSize()
		{
			if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == CameraInfo.IRCameraFamily)
			{
				return new Size(640, 480);
			}
			if (IR_CAMERA_FAMILY.TI_PHANTOM == CameraInfo.IRCameraFamily)
			{
				return new Size(640, 480);
			}
			if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA == CameraInfo.IRCameraFamily)
			{
				return new Size(320, 240);
			}

			switch (CameraInfo.IRSensorSize.Width)
			{
			case 60:
				return new Size(240, 320);
			case 80:
				return new Size(240, 240);
			case 120:
				if (90 == CameraInfo.IRSensorSize.Height)
				{
					return new Size(320, 240);
				}
				return new Size(240, 320);
			case 320:
				return new Size(640, 480);
			case 384:
			case 640:
			case 1024:
			case 1280:
			case 2048:
				return CameraInfo.IRSensorSize;
			default:
				if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == CameraInfo.IRCameraFamily)
				{
					return CameraInfo.IRSensorSize;
				}
				return new Size(0, 0);
			}
		}

		/// <summary>
		/// (-1, -1) without a control image. With VL metadata the stored PIP area is used: doubled
		/// for KESSEL movies and for KESSEL stills with 320-wide VL data, kept at (-1, -1) for
		/// PHANTOM with a negative area, otherwise doubled for 1280-wide sensors; an 80-wide sensor
		/// then always gets 160x160. Without metadata the size goes by sensor width, and a 120x90
		/// sensor or an unlisted width stays (-1, -1).
		/// </summary>
		public Size GetStandardPIPImageSize()
		{
			Size pipSize = new Size(-1, -1);
			if (HasEmbeddedControlImage)
			{
				VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(DEFAULT_SINGLE_FRAME_INDEX);
				if (null != vlMetaData)
				{
					if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == CameraInfo.IRCameraFamily && ImageTypes.IRMovie == ImageType)
					{
						pipSize = new Size(vlMetaData.pipModeAreaWidth * 2, vlMetaData.pipModeAreaHeight * 2);
					}
					else if (IR_CAMERA_FAMILY.TI_PHANTOM == CameraInfo.IRCameraFamily)
					{
						if (vlMetaData.pipModeAreaWidth < 0)
						{
							pipSize = new Size(-1, -1);
						}
						else
						{
							pipSize = new Size(vlMetaData.pipModeAreaWidth, vlMetaData.pipModeAreaHeight);
						}
					}
					else if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == CameraInfo.IRCameraFamily && ImageTypes.IRImage == ImageType && 320 == vlMetaData.vlDataWidth)
					{
						pipSize = new Size(vlMetaData.pipModeAreaWidth * 2, vlMetaData.pipModeAreaHeight * 2);
					}
					else
					{
						pipSize = new Size(vlMetaData.pipModeAreaWidth, vlMetaData.pipModeAreaHeight);
						if (CameraInfo.IRSensorSize.Width == 1280)
						{
							pipSize = new Size(pipSize.Width * 2, pipSize.Height * 2);
						}
					}

					if (CameraInfo.IRSensorSize.Width == 80)
					{
						pipSize = new Size(160, 160);
					}
				}
				else
				{
					switch (CameraInfo.IRSensorSize.Width)
					{
					case 60:
						pipSize = new Size(120, 120);
						break;
					case 80:
						pipSize = new Size(160, 160);
						break;
					case 120:
						if (90 != CameraInfo.IRSensorSize.Height)
						{
							pipSize = new Size(120, 160);
						}
						break;
					case 320:
						pipSize = new Size(320, 240);
						break;
					case 640:
					case 1280:
						pipSize = new Size(320, 240);
						break;
					case 1024:
					case 2048:
						pipSize = new Size(512, 384);
						break;
					}
				}
			}
			return pipSize;
		}

		/// <summary>
		/// VL sensor width divided by the PIP FOV window width, or by the PIP area width for KESSEL
		/// movies; 2 without metadata. Example: a 640-wide VL sensor with a 320-wide window gives
		/// 2.
		/// </summary>
		private float GetVLAreaSizeToIRAreaSizeRatioInPIPMode()
		{
			float ratio = 2f;
			VL_IMAGE_METADATA_VGPB vlMetaData = GetControlImageMetaDataForSingleFrame(currentFrameIndex);
			if (null != vlMetaData)
			{
				if (IR_CAMERA_FAMILY.CAMERA_FAMILY_KESSEL == CameraInfo.IRCameraFamily && ImageType == ImageTypes.IRMovie)
				{
					ratio = (float)CameraInfo.VLSensorSize.Width / (float)vlMetaData.pipModeAreaWidth;
				}
				else
				{
					ratio = (float)CameraInfo.VLSensorSize.Width / (float)vlMetaData.pipModeFOVWindowWidth;
				}
			}
			return ratio;
		}

		#endregion // Bitmap generation

		#region Image sharpening

		/// <summary>
		/// Any positive stored edge-sharp intensity reads as ES_EDGESHARP. Setting any mode other
		/// than ES_NONE stores intensity 4, and ES_NONE stores 0.
		/// </summary>
		public IMAGE_SHARPENING_MODE ImageSharpeningMode
		{
			get
			{
				if (DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData).basicPresentationFlags.edgeSharpIntensity > 0)
				{
					return IMAGE_SHARPENING_MODE.ES_EDGESHARP;
				}
				return IMAGE_SHARPENING_MODE.ES_NONE;
			}
			set
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData);
				if (value == IMAGE_SHARPENING_MODE.ES_NONE)
				{
					imageInfo.basicPresentationFlags.edgeSharpIntensity = 0;
					return;
				}
				imageInfo.basicPresentationFlags.edgeSharpIntensity = 4;
			}
		}

		public bool IsImageSharpeningModeSupported
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The getter refreshes the cached string from the stored intensity, so it returns a number
		/// such as "4" whatever string was set. The setter takes the first comma-separated field as
		/// the new intensity: "7,foo" stores 7, while an unparsable field keeps the old intensity.
		/// </summary>
		public string ImageSharpeningModeSettings
		{
			get
			{
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData);
				_imageSharpeningModeSettings = imageInfo.basicPresentationFlags.edgeSharpIntensity.ToString();
				return _imageSharpeningModeSettings;
			}
			set
			{
				_imageSharpeningModeSettings = value;
				THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX, _sourceData);
				int intensity = imageInfo.basicPresentationFlags.edgeSharpIntensity;
				if (!string.IsNullOrEmpty(_imageSharpeningModeSettings))
				{
					string[] settings = _imageSharpeningModeSettings.Split(new char[] { ',' });
					if (null != settings && settings.Length != 0)
					{
						try
						{
							intensity = int.Parse(settings[0]);
						}
						catch
						{
						}
					}
					if (imageInfo.basicPresentationFlags.edgeSharpIntensity != intensity)
					{
						imageInfo.basicPresentationFlags.edgeSharpIntensity = intensity;
					}
				}
			}
		}

		/// <summary>
		/// Adds an edge map taken from the visible-light image to the B, G and R channels of a copy
		/// of the IR image, clamping each to 0..255 and keeping alpha. For ES_NONE it clears the
		/// cached detector and returns null.
		/// </summary>
		public unsafe Bitmap SharpenImage(IMAGE_SHARPENING_MODE sharpenMode, string imageSharpeningModeSettings, Bitmap irImage, Bitmap visLightImage, Point offsetMark, Rectangle visLightMatchedArea)
		{
			Bitmap sharpened = null;

			if (sharpenMode == IMAGE_SHARPENING_MODE.ES_NONE)
			{
				_ed = null;
				return sharpened;
			}

			// The detector is reused while the matched area size, the offset mark and the settings
			// string stay the same; any difference discards it and the edges are computed again.
			if (null != _ed)
			{
				if (visLightMatchedArea.Width != _ed.SourceImageWindow.Width || visLightMatchedArea.Height != _ed.SourceImageWindow.Height || !_offsetMark.Equals(offsetMark))
				{
					_ed = null;
				}
				if (string.Compare(_sharpeningSettings, imageSharpeningModeSettings) != 0)
				{
					_ed = null;
				}
			}

			if (null == _ed)
			{
				if (sharpenMode == IMAGE_SHARPENING_MODE.ES_EDGESHARP)
				{
					// Only ES_EDGESHARP builds a detector, configured from the settings string,
					// which is remembered for the next comparison.
					_ed = new EdgeSharpEdgeDetector(imageSharpeningModeSettings);
					_sharpeningSettings = imageSharpeningModeSettings;
				}
				_offsetMark = offsetMark;

				Bitmap sourceImage = visLightImage;
				Rectangle sourceWindow = visLightMatchedArea;
				// When the matched area is not the whole visible image, that area is cut out and
				// scaled to the IR image size, so the edge map has one value per IR pixel.
				if (visLightMatchedArea.Width != visLightImage.Width || visLightMatchedArea.Height != visLightImage.Height)
				{
					sourceWindow = new Rectangle(0, 0, irImage.Width, irImage.Height);
					sourceImage = new Bitmap(sourceWindow.Width, sourceWindow.Height, visLightImage.PixelFormat);
					using (Graphics gr = Graphics.FromImage(sourceImage))
					{
						gr.DrawImage(visLightImage, sourceWindow, visLightMatchedArea, GraphicsUnit.Pixel);
					}
				}
				_ed.SourceImage = sourceImage;
				_ed.SourceImageWindow = sourceWindow;
				_ed.Process();
			}

			// The copy is redrawn from irImage, so its pixels equal the IR rendering before edges
			// are added.
			sharpened = new Bitmap(irImage);
			int[,] edges = _ed.WreckedImage;
			using (Graphics gr = Graphics.FromImage(sharpened))
			{
				gr.DrawImage(irImage, new Point(0, 0));
			}

			BitmapData sharpenedBits = sharpened.LockBits(new Rectangle(0, 0, sharpened.Width, sharpened.Height), ImageLockMode.ReadWrite, sharpened.PixelFormat);
			try
			{
				// Steps four bytes per pixel in B, G, R, A order, as for a 32-bit format, and
				// reads the edge map as [column, row], so the map must cover the whole image.
				// Example: (B, G, R) = (250, 100, 10) with edge +20 becomes (255, 120, 30), with
				// edge -30 it becomes (220, 70, 0). An exception ends the loop silently; the
				// bitmap is still unlocked and returned.
				for (int iRow = 0; iRow < sharpened.Height; iRow++)
				{
					byte* pixel = (byte*)(void*)sharpenedBits.Scan0;
					pixel += iRow * sharpenedBits.Stride;
					for (int iCol = 0; iCol < sharpened.Width; iCol++)
					{
						int edge = edges[iCol, iRow];
						byte blue = *pixel;
						byte green = pixel[1];
						byte red = pixel[2];
						byte alpha = pixel[3];
						int newBlue = blue + edge;
						int newGreen = green + edge;
						int newRed = red + edge;
						newBlue = Math.Max(newBlue, 0);
						newBlue = Math.Min(newBlue, 255);
						newGreen = Math.Max(newGreen, 0);
						newGreen = Math.Min(newGreen, 255);
						newRed = Math.Max(newRed, 0);
						newRed = Math.Min(newRed, 255);
						*pixel = (byte)newBlue;
						pixel[1] = (byte)newGreen;
						pixel[2] = (byte)newRed;
						pixel[3] = alpha;
						pixel += 4;
					}
				}
			}
			catch
			{
			}
			finally
			{
				sharpened.UnlockBits(sharpenedBits);
			}
			return sharpened;
		}

		#endregion // Image sharpening

		public IRFile_Base File
		{
			get
			{
				return _fileObject;
			}
		}

		/// <summary>
		/// StillImage and MovieObject return this instance only for the matching image type;
		/// PIPMode uses MovieObject to detect movies.
		/// </summary>
		public object StillImage
		{
			get
			{
				if (ImageTypes.IRImage == ImageType)
				{
					return this;
				}
				return null;
			}
		}

		public object MultiframeImage
		{
			get
			{
				return null;
			}
		}

		public object MovieObject
		{
			get
			{
				if (ImageTypes.IRMovie == ImageType)
				{
					return this;
				}
				return null;
			}
		}

		#region Markers

		/// <summary>
		/// Turns the Markers segment of the state into marker objects: the five standard slots and
		/// the user-defined list. Missing parts are created in the state along the way: standard
		/// markers, an empty user-defined set, a Lines group and, when the line-graph flag is set,
		/// a LiveLine. Each standard slot is built in its own try, so one bad entry leaves only its
		/// slot null.
		/// </summary>
		protected bool LoadMarkersCollection()
		{
			bool worked = false;
			object markersObject = null;
			Dictionary<string, object> markers = null;
			THERMAL_IMAGER_INFO_DATA_GPB cameraInfo = DictionaryBufferHelpers.GetCameraInfo(_sourceData);
			THERMAL_IMAGE_INFO_DATA_VGPB imageInfo = DictionaryBufferHelpers.GetImageInfo(0, _sourceData);

			// An image without a Markers segment gets one only if its JSON image info carries a
			// centre-point temperature under either key spelling; then a Standard group with an
			// enabled centre point at the sensor centre is created, for example (160, 120) on a
			// 320x240 sensor. Without that value no markers are loaded at all.
			if (!_sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out markersObject))
			{
				Dictionary<string, string> imageInfoJson = DictionaryBufferHelpers.GetImageInfo_Json(0, _sourceData);
				if (null != imageInfoJson)
				{
					string centerpointTemp = string.Empty;
					if (!imageInfoJson.TryGetValue("CenterpointTempC", out centerpointTemp))
					{
						imageInfoJson.TryGetValue("CenterPointTempC", out centerpointTemp);
					}
					if (!string.IsNullOrEmpty(centerpointTemp))
					{
						double centerpointTempValue = 0d;
						double.TryParse(centerpointTemp, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out centerpointTempValue);
						string centerpointKey = ZipFileLoader.GetKeyFor("Centerpoint");
						object centerpointData = null;
						USER_DEFINED_MARKER_WRAPPER centerpointWrapper = CreateMarkerPoint();
						centerpointWrapper.markerPoint.characteristics.markerName = "Centerpoint";
						centerpointWrapper.markerPoint.characteristics.useImageEBT = true;
						centerpointWrapper.markerPoint.characteristics.markerEnabledFlag = true;
						centerpointWrapper.markerPoint.markerPixelIndex = new PointStructure();
						centerpointWrapper.markerPoint.markerPixelIndex.X = cameraInfo.irSensorWidth / 2;
						centerpointWrapper.markerPoint.markerPixelIndex.Y = cameraInfo.irSensorHeight / 2;
						centerpointData = centerpointWrapper.markerPoint;
						Dictionary<string, object> newMarkers = new Dictionary<string, object>();
						Dictionary<string, object> newStandardMarkers = new Dictionary<string, object>();
						newStandardMarkers.Add(centerpointKey, centerpointData);
						newMarkers.Add(ZipFileLoader.GetKeyFor("Standard"), newStandardMarkers);
						_sourceData.Add(ZipFileLoader.GetKeyFor("Markers"), newMarkers);
						markersObject = newMarkers;
					}
				}
			}

			markers = markersObject as Dictionary<string, object>;
			if (null != markers)
			{
				Dictionary<string, object> standardMarkers = null;
				if (markers.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out markersObject))
				{
					standardMarkers = markersObject as Dictionary<string, object>;
				}
				else
				{
					THERMAL_IMAGER_INFO_DATA_GPB localCameraInfo = GetCameraInfo();
					standardMarkers = DictionaryBufferHelpers.CreateMarkerDataset_Standard(localCameraInfo.irSensorWidth, localCameraInfo.irSensorHeight);
					markers[ZipFileLoader.GetKeyFor("Standard")] = standardMarkers;
				}

				Dictionary<string, object> userDefinedMarkers = null;
				markers.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out markersObject);
				userDefinedMarkers = markersObject as Dictionary<string, object>;
				int userDefinedCount = 0;
				if (null != userDefinedMarkers)
				{
					userDefinedCount = userDefinedMarkers.Count;
				}

				string linesGroupName = "Lines";
				// An empty user-defined set is replaced by a new empty dictionary, and a Lines
				// group is ensured, so the code below can rely on both.
				if (null == userDefinedMarkers || userDefinedCount == 0)
				{
					userDefinedMarkers = new Dictionary<string, object>();
					markers[ZipFileLoader.GetKeyFor("UserDefined")] = userDefinedMarkers;
				}
				if (null != userDefinedMarkers && !userDefinedMarkers.ContainsKey(linesGroupName))
				{
					Dictionary<string, object> linesGroup = new Dictionary<string, object>();
					userDefinedMarkers[linesGroupName] = linesGroup;
				}

				if (null != standardMarkers)
				{
					try
					{
						string centerpointKey = ZipFileLoader.GetKeyFor("Centerpoint");
						object centerpointData = null;
						// A missing centre point is built for slot 0 but not added to the Standard
						// dictionary; SaveMarkersCollection writes it there later.
						if (!standardMarkers.TryGetValue(centerpointKey, out centerpointData))
						{
							USER_DEFINED_MARKER_WRAPPER centerpointWrapper = CreateMarkerPoint();
							centerpointWrapper.markerPoint.characteristics.markerName = "Centerpoint";
							centerpointWrapper.markerPoint.characteristics.useImageEBT = true;
							centerpointWrapper.markerPoint.markerPixelIndex = new PointStructure();
							centerpointWrapper.markerPoint.markerPixelIndex.X = cameraInfo.irSensorWidth / 2;
							centerpointWrapper.markerPoint.markerPixelIndex.Y = cameraInfo.irSensorHeight / 2;
							centerpointData = centerpointWrapper.markerPoint;
						}
						_standardMarkers[0] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_CENTER_POINT, centerpointData, this.ImageTemperatureSource, null);
					}
					catch
					{
					}

					try
					{
						if (IRCameraFamily != IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA)
						{
							string centerboxKey = ZipFileLoader.GetKeyFor("Centerbox");
							object centerboxData = null;
							// The default centre box spans the middle half of the sensor: on
							// 320x240 that is (80, 60) to (240, 180).
							Size modelSensorSize = ImageInfo.ModelIRSensorSize;
							Rectangle modelSensorRect = new Rectangle(new Point(0, 0), modelSensorSize);
							Point defaultUpperLeft = new Point(cameraInfo.irSensorWidth / 4, cameraInfo.irSensorHeight / 4);
							Point defaultLowerRight = new Point(cameraInfo.irSensorWidth * 3 / 4, cameraInfo.irSensorHeight * 3 / 4);
							if (!standardMarkers.TryGetValue(centerboxKey, out centerboxData))
							{
								centerboxData = CreateCenterBoxData(cameraInfo.irSensorWidth, cameraInfo.irSensorHeight).markerRectangle;
							}
							USER_DEFINED_MARKER_RECTANGLE centerbox = (USER_DEFINED_MARKER_RECTANGLE)centerboxData;
							Point upperLeft = new Point(centerbox.markerPixelIndexUL.X, centerbox.markerPixelIndexUL.Y);
							Point lowerRight = new Point(centerbox.markerPixelIndexLR.X, centerbox.markerPixelIndexLR.Y);
							bool upperLeftInside = modelSensorRect.Contains(upperLeft);
							bool lowerRightInside = modelSensorRect.Contains(lowerRight);
							// When the model size differs from the sensor size, a box with a
							// corner outside the model rectangle is reset to the sensor default;
							// the change goes to the same object slot 1 is built from.
							// Rectangle.Contains excludes the right and bottom edges, so a corner
							// lying exactly on them counts as outside.
							if (CameraInfo.IRSensorSize != ImageInfo.ModelIRSensorSize)
							{
								if (!upperLeftInside || !lowerRightInside)
								{
									centerbox.markerPixelIndexUL.X = defaultUpperLeft.X;
									centerbox.markerPixelIndexUL.Y = defaultUpperLeft.Y;
									centerbox.markerPixelIndexLR.X = defaultLowerRight.X;
									centerbox.markerPixelIndexLR.Y = defaultLowerRight.Y;
								}
							}
							_standardMarkers[1] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_CENTER_BOX, centerboxData, this.ImageTemperatureSource, null);

							// Extra rectangles stored in the centre box become temporary
							// user-defined markers with OptionalID __tmp_Camera_CB_A1, A2 and so
							// on, skipped when a marker with that name and location is already in
							// the list; the box's list is then emptied, and SaveMarkersCollection
							// moves them back. User-defined markers from the state are added only
							// further down, so they are not part of this check.
							int additionalIndex = 1;
							foreach (USER_DEFINED_MARKER_RECTANGLE additionalRect in centerbox.additional_rect_markers)
							{
								string additionalName = "Camera_CB_A" + additionalIndex.ToString();
								Rectangle additionalLocation = GeometryHelpers.RECT_INIT_LTRB(additionalRect.markerPixelIndexUL.X, additionalRect.markerPixelIndexUL.Y, additionalRect.markerPixelIndexLR.X, additionalRect.markerPixelIndexLR.Y);
								bool alreadyPresent = false;
								foreach (IRMarker_Implementation existingMarker in _userDefinedMarkers)
								{
									if (existingMarker.Name.CompareTo(additionalName) == 0)
									{
										Rectangle existingLocation = existingMarker.GetPointRectEllipseCoordinates(0, true);
										if (existingLocation.Equals(additionalLocation))
										{
											alreadyPresent = true;
										}
									}
								}
								if (!alreadyPresent)
								{
									additionalRect.characteristics.markerEnabledFlag = true;
									additionalRect.characteristics.useImageEBT = true;
									IRMarker_Implementation additionalMarker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.RECTANGLE, additionalRect, this.ImageTemperatureSource, "__tmp_" + additionalName);
									_userDefinedMarkers.Add(additionalMarker);
								}
								additionalIndex++;
							}
							centerbox.additional_rect_markers.Clear();
						}
					}
					catch
					{
					}

					try
					{
						if (IRCameraFamily != IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA)
						{
							string hotpointKey = ZipFileLoader.GetKeyFor("Hotpoint");
							object hotpointData = null;
							if (!standardMarkers.TryGetValue(hotpointKey, out hotpointData))
							{
								USER_DEFINED_MARKER_WRAPPER hotpointWrapper = CreateMarkerPoint();
								hotpointWrapper.markerPoint.characteristics.markerName = "Hotpoint";
								hotpointWrapper.markerPoint.characteristics.useImageEBT = true;
								hotpointWrapper.markerPoint.markerPixelIndex = new PointStructure();
								// Hot and cold points start at (-1, -1) when they are missing from
								// the state.
								hotpointWrapper.markerPoint.markerPixelIndex.X = -1;
								hotpointWrapper.markerPoint.markerPixelIndex.Y = -1;
								hotpointData = hotpointWrapper.markerPoint;
							}
							_standardMarkers[2] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_HOTTEST_POINT, hotpointData, this.ImageTemperatureSource, null);
						}
					}
					catch
					{
					}

					try
					{
						if (IRCameraFamily != IR_CAMERA_FAMILY.CAMERA_FAMILY_KATANA)
						{
							string coldpointKey = ZipFileLoader.GetKeyFor("Coldpoint");
							object coldpointData = null;
							if (!standardMarkers.TryGetValue(coldpointKey, out coldpointData))
							{
								USER_DEFINED_MARKER_WRAPPER coldpointWrapper = CreateMarkerPoint();
								coldpointWrapper.markerPoint.characteristics.markerName = "Coldpoint";
								coldpointWrapper.markerPoint.characteristics.useImageEBT = true;
								coldpointWrapper.markerPoint.markerPixelIndex = new PointStructure();
								coldpointWrapper.markerPoint.markerPixelIndex.X = -1;
								coldpointWrapper.markerPoint.markerPixelIndex.Y = -1;
								coldpointData = coldpointWrapper.markerPoint;
							}
							_standardMarkers[3] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_COLDEST_POINT, coldpointData, this.ImageTemperatureSource, null);
						}
					}
					catch
					{
					}

					// Slot 4 covers the whole sensor from (0, 0) to its width and height. It is
					// disabled, exists only in memory and is never saved.
					USER_DEFINED_MARKER_RECTANGLE wholeImageRect = new USER_DEFINED_MARKER_RECTANGLE();
					wholeImageRect.characteristics = new MARKER_COMMON_CHARACTERISTICS();
					wholeImageRect.characteristics.markerEnabledFlag = false;
					wholeImageRect.characteristics.markerEmissivity = 0f;
					wholeImageRect.characteristics.useImageEBT = true;
					wholeImageRect.characteristics.markerTransmission = 1f;
					wholeImageRect.markerPixelIndexUL = new PointStructure();
					wholeImageRect.markerPixelIndexLR = new PointStructure();
					wholeImageRect.markerPixelIndexUL.X = wholeImageRect.markerPixelIndexUL.Y = 0;
					wholeImageRect.markerPixelIndexLR.X = CameraInfo.IRSensorSize.Width;
					wholeImageRect.markerPixelIndexLR.Y = CameraInfo.IRSensorSize.Height;
					_standardMarkers[4] = IRMarker_Implementation.New(this, true, IR_MARKER_TYPE.STD_FULL_IR_SENSOR, wholeImageRect, this.ImageTemperatureSource, null);
				}

				bool lineGraphFeature = false;
				if (null != imageInfo)
				{
					lineGraphFeature = imageInfo.basicPresentationFlags.lineGraphFeature != 0;
				}

				if (null != userDefinedMarkers)
				{
					if (lineGraphFeature)
					{
						// The LiveLine is added only if the Lines group has neither a LiveLine key
						// nor a line named LiveLine; it runs across the middle row, for example
						// (0, 120) to (320, 120) on a 320x240 sensor.
						string liveLineName = "LiveLine";
						if (userDefinedMarkers.ContainsKey(linesGroupName))
						{
							Dictionary<string, object> linesGroup = userDefinedMarkers[linesGroupName] as Dictionary<string, object>;
							if (!linesGroup.ContainsKey(liveLineName))
							{
								bool liveLineFound = false;
								foreach (string lineKey in linesGroup.Keys)
								{
									USER_DEFINED_MARKER_POINT_LINE line = linesGroup[lineKey] as USER_DEFINED_MARKER_POINT_LINE;
									if (null != line && line.characteristics.markerName.CompareTo(liveLineName) == 0)
									{
										liveLineFound = true;
										break;
									}
								}
								if (!liveLineFound & lineGraphFeature)
								{
									USER_DEFINED_MARKER_POINT_LINE liveLine = new USER_DEFINED_MARKER_POINT_LINE();
									liveLine.characteristics = new MARKER_COMMON_CHARACTERISTICS();
									liveLine.characteristics.markerName = liveLineName;
									liveLine.characteristics.markerEnabledFlag = true;
									liveLine.characteristics.markerEmissivity = 0f;
									liveLine.characteristics.useImageEBT = true;
									liveLine.characteristics.markerTransmission = 1f;
									liveLine.markerPixelIndexStart = new PointStructure();
									liveLine.markerPixelIndexFinish = new PointStructure();
									liveLine.markerPixelIndexStart.X = 0;
									liveLine.markerPixelIndexStart.Y = CameraInfo.IRSensorSize.Height / 2;
									liveLine.markerPixelIndexFinish.X = CameraInfo.IRSensorSize.Width;
									liveLine.markerPixelIndexFinish.Y = liveLine.markerPixelIndexStart.Y;
									USER_DEFINED_MARKER_WRAPPER liveLineWrapper = new USER_DEFINED_MARKER_WRAPPER();
									liveLineWrapper.markerLine = liveLine;
									linesGroup[liveLineName] = liveLineWrapper;
								}
							}
						}
					}

					// Every group's entries become marker objects; an unnamed marker takes its
					// dictionary key as name.
					foreach (string groupName in userDefinedMarkers.Keys)
					{
						Dictionary<string, object> markerGroup = userDefinedMarkers[groupName] as Dictionary<string, object>;
						foreach (string markerKey in markerGroup.Keys)
						{
							if (null != markerKey)
							{
								IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, markerGroup[markerKey], this.ImageTemperatureSource, null);
								if (null != marker)
								{
									if (string.IsNullOrEmpty(marker.Name))
									{
										marker.Name = markerKey;
									}
									_userDefinedMarkers.Add(marker);
								}
							}
						}
					}
				}
			}
			return worked;
		}

		/// <summary>
		/// Middle half of the given size with integer division: 160x120 gives (40, 30) to (120,
		/// 90).
		/// </summary>
		private USER_DEFINED_MARKER_WRAPPER CreateCenterBoxData(int width, int height)
		{
			USER_DEFINED_MARKER_WRAPPER centerboxWrapper = CreateMarkerRectangle();
			centerboxWrapper.markerRectangle.characteristics.markerName = "Centerbox";
			centerboxWrapper.markerRectangle.characteristics.useImageEBT = true;
			centerboxWrapper.markerRectangle.markerPixelIndexUL = new PointStructure();
			centerboxWrapper.markerRectangle.markerPixelIndexLR = new PointStructure();
			centerboxWrapper.markerRectangle.markerPixelIndexUL.X = width / 4;
			centerboxWrapper.markerRectangle.markerPixelIndexUL.Y = height / 4;
			centerboxWrapper.markerRectangle.markerPixelIndexLR.X = width * 3 / 4;
			centerboxWrapper.markerRectangle.markerPixelIndexLR.Y = height * 3 / 4;
			return centerboxWrapper;
		}

		/// <summary>
		/// Writes the marker objects back into the state; nothing happens without a Markers
		/// segment. Slot 0 is always written, slots 1 to 3 only when present, and slot 4 never. The
		/// user-defined dictionary is rebuilt from the list, grouped by
		/// GProtoHelpers.GetMarkerGroupName and keyed by GetMarkerIDKey, so deleted markers
		/// disappear. Temporary centre-box rectangles are folded back into the centre box.
		/// </summary>
		protected bool SaveMarkersCollection()
		{
			bool worked = true;
			object markersObject = null;
			Dictionary<string, object> markers = null;
			_sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out markersObject);
			markers = markersObject as Dictionary<string, object>;
			if (null != markers)
			{
				Dictionary<string, object> standardMarkers = null;
				markers.TryGetValue(ZipFileLoader.GetKeyFor("Standard"), out markersObject);
				standardMarkers = markersObject as Dictionary<string, object>;
				if (null != standardMarkers)
				{
					foreach (IRMarker_Implementation standardMarker in _standardMarkers)
					{
						if (null != standardMarker)
						{
							standardMarker.PrepareForSerialization();
						}
					}
					standardMarkers[ZipFileLoader.GetKeyFor("Centerpoint")] = _standardMarkers[0].State;
					if (null != _standardMarkers[1])
					{
						standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] = _standardMarkers[1].State;
					}
					if (null != _standardMarkers[2])
					{
						standardMarkers[ZipFileLoader.GetKeyFor("Hotpoint")] = _standardMarkers[2].State;
					}
					if (null != _standardMarkers[3])
					{
						standardMarkers[ZipFileLoader.GetKeyFor("Coldpoint")] = _standardMarkers[3].State;
					}
				}

				Dictionary<string, object> userDefinedMarkers = new Dictionary<string, object>();
				List<USER_DEFINED_MARKER_RECTANGLE> additionalRects = new List<USER_DEFINED_MARKER_RECTANGLE>();
				foreach (IRMarker_Implementation userMarker in _userDefinedMarkers)
				{
					userMarker.PrepareForSerialization();
					USER_DEFINED_MARKER_WRAPPER wrapper = userMarker.State as USER_DEFINED_MARKER_WRAPPER;
					if (null != wrapper)
					{
						string additionalRectPrefix = "__tmp_Camera_CB_A";
						if (null != userMarker.OptionalID && userMarker.OptionalID.StartsWith(additionalRectPrefix))
						{
							additionalRects.Add(wrapper.markerRectangle);
						}
						else
						{
							string groupName = GProtoHelpers.GetMarkerGroupName(wrapper);
							Dictionary<string, object> markerGroup = null;
							object markerGroupObject = null;
							userDefinedMarkers.TryGetValue(groupName, out markerGroupObject);
							if (null == markerGroupObject)
							{
								markerGroup = new Dictionary<string, object>();
								userDefinedMarkers[groupName] = markerGroup;
							}
							else
							{
								markerGroup = markerGroupObject as Dictionary<string, object>;
							}
							string markerKey = GProtoHelpers.GetMarkerIDKey(GProtoHelpers.GetMarkerCharacteristics(wrapper));
							markerGroup[markerKey] = GProtoHelpers.UnwrapMarker(wrapper);
						}
					}
				}

				// Reads the Centerbox entry written above from slot 1, so the extra rectangles
				// land in the box that is saved.
				if (additionalRects.Count > 0)
				{
					USER_DEFINED_MARKER_RECTANGLE centerbox = standardMarkers[ZipFileLoader.GetKeyFor("Centerbox")] as USER_DEFINED_MARKER_RECTANGLE;
					if (null != centerbox)
					{
						centerbox.additional_rect_markers.AddRange(additionalRects);
						centerbox.additional_rect_markers.TrimExcess();
					}
				}
				markers["UserDefined"] = userDefinedMarkers;
			}
			return worked;
		}

		/// <summary>
		/// Uses the marker type's integer value as slot index; a value past the five slots gives
		/// null.
		/// </summary>
		public IRMarker GetStdMarker(IR_MARKER_TYPE stdMarkerType)
		{
			IRMarker marker = null;
			if (_standardMarkers.Length > (int)stdMarkerType)
			{
				marker = _standardMarkers[(int)stdMarkerType];
			}
			return marker;
		}

		public int GetMarkerCount(IR_MARKER_TYPE userDefinedMarkerType)
		{
			return _userDefinedMarkers.Count;
		}

		public IRMarker GetPointMarkerByIndex(int pointMarkerIndex)
		{
			return null;
		}

		public int GetUserDefinedMarkerCount()
		{
			if (null != _userDefinedMarkers)
			{
				return _userDefinedMarkers.Count;
			}
			return 0;
		}

		/// <summary>
		/// Null for an index outside the list.
		/// </summary>
		public IRMarker GetUserDefinedMarkerByIndex(int markerIndex)
		{
			IRMarker marker = null;
			if (null != _userDefinedMarkers && _userDefinedMarkers.Count > 0 && markerIndex >= 0 && _userDefinedMarkers.Count > markerIndex)
			{
				marker = _userDefinedMarkers[markerIndex];
			}
			return marker;
		}

		public IRMarker GetRectangleMarkerByIndex(int markerIndex)
		{
			return null;
		}

		public IRMarker CreateMarker(IR_MARKER_TYPE userDefinedMarkerType, ref Rectangle markerLocation, string markerName, bool visible, bool sensorLocation)
		{
			return null;
		}

		/// <summary>
		/// Removes only from the in-memory list; the state loses the marker at the next
		/// SaveMarkersCollection, which rebuilds the user-defined dictionary from the list.
		/// </summary>
		public void DeleteMarker(IRMarker markerParam)
		{
			try
			{
				IRMarker_Implementation marker = markerParam as IRMarker_Implementation;
				_userDefinedMarkers.Remove(marker);
			}
			catch
			{
			}
		}

		public int DeleteSpecifiedMarkers(IR_MARKER_TYPE typeOfMarkersToDelete)
		{
			return -1;
		}

		public bool MarkersVisible
		{
			get
			{
				return GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX).basicPresentationFlags.showRadiometricAnnotations;
			}
			set
			{
				GetImageInfo(DEFAULT_SINGLE_FRAME_INDEX).basicPresentationFlags.showRadiometricAnnotations = value;
			}
		}

		public IRMarker2 GetMarkerByIndex(IR_MARKER_TYPE markerType, int markerIndex)
		{
			if (markerIndex >= 0 && markerIndex < _userDefinedMarkers.Count)
			{
				return _userDefinedMarkers[markerIndex];
			}
			return null;
		}

		/// <summary>
		/// Builds the protobuf marker, stores it in the state and adds a marker object to the list;
		/// both happen only when the state has a Markers segment, otherwise null is returned.
		/// Points sit at the rectangle's centre with integer halves: (10, 20, 6, 4) gives (13, 22).
		/// Rectangles and ellipses keep its edges, (10, 20) to (16, 24).
		/// </summary>
		public IRMarker2 CreatePointRectEllipseMarker(IR_MARKER_TYPE markerType, Rectangle markerLocation, string markerName, bool visible, bool sensorLocation)
		{
			IRMarker2 newMarker = null;
			USER_DEFINED_MARKER_WRAPPER wrapper = null;
			MARKER_COMMON_CHARACTERISTICS characteristics = null;

			switch (markerType)
			{
			case IR_MARKER_TYPE.POINT:
				wrapper = CreateMarkerPoint();
				wrapper.markerPoint.markerPixelIndex.X = markerLocation.X + markerLocation.Width / 2;
				wrapper.markerPoint.markerPixelIndex.Y = markerLocation.Y + markerLocation.Height / 2;
				characteristics = wrapper.markerPoint.characteristics;
				break;
			case IR_MARKER_TYPE.RECTANGLE:
				wrapper = CreateMarkerRectangle();
				wrapper.markerRectangle.markerPixelIndexUL.X = markerLocation.Left;
				wrapper.markerRectangle.markerPixelIndexUL.Y = markerLocation.Top;
				wrapper.markerRectangle.markerPixelIndexLR.X = markerLocation.Right;
				wrapper.markerRectangle.markerPixelIndexLR.Y = markerLocation.Bottom;
				characteristics = wrapper.markerRectangle.characteristics;
				break;
			case IR_MARKER_TYPE.ELLIPSE:
				wrapper = CreateMarkerEllipse();
				wrapper.markerEllipse.markerPixelIndexUL.X = markerLocation.Left;
				wrapper.markerEllipse.markerPixelIndexUL.Y = markerLocation.Top;
				wrapper.markerEllipse.markerPixelIndexLR.X = markerLocation.Right;
				wrapper.markerEllipse.markerPixelIndexLR.Y = markerLocation.Bottom;
				characteristics = wrapper.markerEllipse.characteristics;
				break;
			}

			if (null != characteristics)
			{
				characteristics.markerName = markerName;
				characteristics.markerEnabledFlag = visible;
			}

			// The id key comes from the new characteristics; an entry with the same key in the
			// group would be overwritten.
			if (AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(characteristics), wrapper))
			{
				IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, wrapper, this.ImageTemperatureSource, null);
				_userDefinedMarkers.Add(marker);
				newMarker = marker;
			}
			return newMarker;
		}

		/// <summary>
		/// Same store-then-wrap sequence for a line from the start point to the end point.
		/// </summary>
		public IRMarker2 CreateLineMarker(Point lineStart, Point lineEnd, string markerName, bool visible, bool sensorLocation)
		{
			IRMarker2 newMarker = null;
			USER_DEFINED_MARKER_WRAPPER wrapper = CreateMarkerLine();
			wrapper.markerLine.characteristics.markerName = markerName;
			wrapper.markerLine.characteristics.markerEnabledFlag = visible;
			wrapper.markerLine.markerPixelIndexStart.X = lineStart.X;
			wrapper.markerLine.markerPixelIndexStart.Y = lineStart.Y;
			wrapper.markerLine.markerPixelIndexFinish.X = lineEnd.X;
			wrapper.markerLine.markerPixelIndexFinish.Y = lineEnd.Y;
			if (AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(wrapper.markerLine.characteristics), wrapper))
			{
				IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, wrapper, this.ImageTemperatureSource, null);
				_userDefinedMarkers.Add(marker);
				newMarker = marker;
			}
			return newMarker;
		}

		/// <summary>
		/// Polygon vertices are copied in the given order; the store-then-wrap sequence is the same
		/// as for the other creators.
		/// </summary>
		public IRMarker2 CreatePolygonMarker(Point[] polygonPoints, string markerName, bool visible, bool sensorLocation)
		{
			IRMarker2 newMarker = null;
			USER_DEFINED_MARKER_WRAPPER wrapper = CreateMarkerPolygon();
			wrapper.markerPolygon.characteristics.markerName = markerName;
			wrapper.markerPolygon.characteristics.markerEnabledFlag = visible;
			for (int i = 0; i < polygonPoints.Length; i++)
			{
				PointStructure polygonPoint = new PointStructure();
				polygonPoint.X = polygonPoints[i].X;
				polygonPoint.Y = polygonPoints[i].Y;
				wrapper.markerPolygon.markerPixelXIndices.Add(polygonPoint);
			}
			if (AddUserDefinedMarkerToImageState(GProtoHelpers.GetMarkerIDKey(wrapper.markerPolygon.characteristics), wrapper))
			{
				IRMarker_Implementation marker = IRMarker_Implementation.New(this, false, IR_MARKER_TYPE.INVALID, wrapper, this.ImageTemperatureSource, null);
				_userDefinedMarkers.Add(marker);
				newMarker = marker;
			}
			return newMarker;
		}

		/// <summary>
		/// Files the marker under its group and ID in the state. Without a "Markers" entry nothing
		/// is stored and false is returned.
		/// </summary>
		private bool AddUserDefinedMarkerToImageState(string idString, object marker)
		{
			bool added = false;
			// Only protobuf-generated message objects are stored; anything else returns false
			// before the state is read.
			ProtoBuf.IExtensible extensibleMarker = marker as ProtoBuf.IExtensible;
			if (null != extensibleMarker)
			{
				object markersObject;
				_sourceData.TryGetValue(ZipFileLoader.GetKeyFor("Markers"), out markersObject);
				Dictionary<string, object> markers = markersObject as Dictionary<string, object>;
				if (null != markers)
				{
					markers.TryGetValue(ZipFileLoader.GetKeyFor("UserDefined"), out markersObject);
					if (null == markersObject)
					{
						markersObject = new Dictionary<string, object>();
						markers[ZipFileLoader.GetKeyFor("UserDefined")] = markersObject;
					}
					Dictionary<string, object> userDefinedMarkers = markersObject as Dictionary<string, object>;
					if (null != userDefinedMarkers)
					{
						string groupName = GProtoHelpers.GetMarkerGroupName(marker as USER_DEFINED_MARKER_WRAPPER);
						Dictionary<string, object> markerGroup = null;
						object markerGroupObject = null;
						userDefinedMarkers.TryGetValue(groupName, out markerGroupObject);
						if (null == markerGroupObject)
						{
							markerGroup = new Dictionary<string, object>();
							userDefinedMarkers[groupName] = markerGroup;
						}
						else
						{
							markerGroup = markerGroupObject as Dictionary<string, object>;
						}
						markerGroup[idString] = marker;
						added = true;
					}
				}
			}
			return added;
		}

		public IRMarker GetEllipseMarkerByIndex(int markerIndex)
		{
			return null;
		}

		public IRMarker GetPolygonMarkerByIndex(int markerIndex)
		{
			return null;
		}

		public IRMarker GetLineMarkerByIndex(int markerIndex)
		{
			return null;
		}

		public int GetMarkerStatistics(IRMarker[] markerList, MarkerStatisticType[] statsTypes, int frameSkipCount, [In][Out] float[][] resultsArray)
		{
			return -1;
		}

		/// <summary>
		/// Clears only the standard markers' caches; user-defined markers keep theirs.
		/// </summary>
		private bool ClearStandardMarkerStatisticsCache(int frameIndex)
		{
			foreach (IRMarker_Implementation standardMarker in _standardMarkers)
			{
				if (null != standardMarker)
				{
					standardMarker.ClearMarkerStatisticsCache(frameIndex);
				}
			}
			return true;
		}

		/// <summary>
		/// Each new marker gets a fresh GUID as uniqueIDString and starts enabled, using the
		/// image's EBT, with an empty name.
		/// </summary>
		private static MARKER_COMMON_CHARACTERISTICS CreateMarkerCharacteristics()
		{
			return new MARKER_COMMON_CHARACTERISTICS()
			{
				uniqueIDString = Guid.NewGuid().ToString(),
				useImageEBT = true,
				markerEnabledFlag = true,
				markerName = ""
			};
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerPoint()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerPoint = new USER_DEFINED_MARKER_POINT();
			wrapper.markerPoint.markerPixelIndex = new PointStructure();
			wrapper.markerPoint.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerRectangle()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerRectangle = new USER_DEFINED_MARKER_RECTANGLE();
			wrapper.markerRectangle.markerPixelIndexUL = new PointStructure();
			wrapper.markerRectangle.markerPixelIndexLR = new PointStructure();
			wrapper.markerRectangle.characteristics = CreateMarkerCharacteristics();
			wrapper.markerRectangle.additional_rect_markers.Clear();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerEllipse()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerEllipse = new USER_DEFINED_MARKER_POINT_ELLIPSE();
			wrapper.markerEllipse.markerPixelIndexUL = new PointStructure();
			wrapper.markerEllipse.markerPixelIndexLR = new PointStructure();
			wrapper.markerEllipse.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerLine()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerLine = new USER_DEFINED_MARKER_POINT_LINE();
			wrapper.markerLine.markerPixelIndexStart = new PointStructure();
			wrapper.markerLine.markerPixelIndexFinish = new PointStructure();
			wrapper.markerLine.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		private static USER_DEFINED_MARKER_WRAPPER CreateMarkerPolygon()
		{
			USER_DEFINED_MARKER_WRAPPER wrapper = new USER_DEFINED_MARKER_WRAPPER();
			wrapper.markerPolygon = new USER_DEFINED_MARKER_POINT_POLYGON();
			wrapper.markerPolygon.characteristics = CreateMarkerCharacteristics();
			return wrapper;
		}

		#endregion // Markers

		#region Temperature maps

		/// <summary>
		/// The Sensor2 overloads fill in the image's own emissivity and background where these are
		/// not given, read frame 0 unless one is passed, and all end in GetTempMapOfIRSensor3Ex
		/// without PIP scaling.
		/// </summary>
		public IDisposableDataBlock GetTempMapOfIRSensor2(bool tempsInDoubles, Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			return GetTempMapOfIRSensor2Ex(tempsInDoubles, rectOnSensor, GetEmissivity(), GetBackgroundTemp(TemperatureUnit.Celsius), desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
		}

		public IDisposableDataBlock GetTempMapOfIRSensor2Ex(bool tempsInDoubles, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			return GetTempMapOfIRSensor3Ex(0, tempsInDoubles, false, rectOnSensor, emissivity, backgroundTempCelsius, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
		}

		public IDisposableDataBlock GetTempMapOfIRSensor2(int frameIndex, bool tempsInDoubles, Rectangle rectOnSensor, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			return GetTempMapOfIRSensor3Ex(frameIndex, tempsInDoubles, false, rectOnSensor, GetEmissivity(), GetBackgroundTemp(TemperatureUnit.Celsius), desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
		}

		public IDisposableDataBlock GetTempMapOfIRSensor2Ex(int frameIndex, bool tempsInDoubles, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			return GetTempMapOfIRSensor3Ex(frameIndex, tempsInDoubles, false, rectOnSensor, emissivity, backgroundTempCelsius, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
		}

		public IDisposableDataBlock GetTempMapOfIRSensor3Ex(bool tempsInDoubles, bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			return GetTempMapOfIRSensor3Ex(0, tempsInDoubles, getPIPScaledData, rectOnSensor, emissivity, backgroundTempCelsius, desiredTempUnits, out average, out stdDev, out minTempArrayIndex, out maxTempArrayIndex);
		}

		/// <summary>
		/// Reads a Celsius temperature grid with the given emissivity and background and a
		/// transmission of 1, converts it to the requested unit, and collects average, standard
		/// deviation and the first indexes of the minimum and maximum. Indexes count row by row: in
		/// a 3-wide grid, column 2 of row 1 is index 5. With an empty grid both indexes stay -1.
		/// </summary>
		public IDisposableDataBlock GetTempMapOfIRSensor3Ex(int frameIndex, bool tempsInDoubles, bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius, TemperatureUnit desiredTempUnits, out double average, out double stdDev, out int minTempArrayIndex, out int maxTempArrayIndex)
		{
			average = stdDev = -274d;
			minTempArrayIndex = maxTempArrayIndex = -1;

			Rectangle sensorRect = rectOnSensor;
			// Only a rectangle exactly the model sensor size is read as given; any other
			// rectangle, an empty one included, is replaced by the whole physical sensor.
			if (sensorRect.Width == 0 || sensorRect.Height == 0 || rectOnSensor.Width != ModelIRSensorSize.Width || rectOnSensor.Height != ModelIRSensorSize.Height)
			{
				sensorRect = new Rectangle(new Point(0, 0), CameraInfo.IRSensorSize);
			}

			EBTShim ebt = EBTShim.New(emissivity, backgroundTempCelsius, 1d);
			float[,] temperatures = _imageTemperatureSource.GetTemperatureValuesCelsius(frameIndex, sensorRect, ebt);

			if (desiredTempUnits != TemperatureUnit.Celsius)
			{
				for (int iCol = 0; iCol < temperatures.GetLength(0); iCol++)
				{
					for (int iRow = 0; iRow < temperatures.GetLength(1); iRow++)
					{
						temperatures[iCol, iRow] = (float)TemperatureMath.ConvertTemperatureUnits((double)temperatures[iCol, iRow], TemperatureUnit.Celsius, desiredTempUnits);
					}
				}
			}

			StatisticsAccumulator statistics = new StatisticsAccumulator();
			double minTemp = double.MaxValue;
			double maxTemp = double.MinValue;
			int arrayIndex = 0;
			int width = temperatures.GetLength(0);
			int height = temperatures.GetLength(1);
			for (int iRow = 0; iRow < height; iRow++)
			{
				for (int iCol = 0; iCol < width; iCol++)
				{
					double temperature = temperatures[iCol, iRow];
					if (minTemp > temperature)
					{
						minTemp = temperature;
						minTempArrayIndex = arrayIndex;
					}
					if (maxTemp < temperature)
					{
						maxTemp = temperature;
						maxTempArrayIndex = arrayIndex;
					}
					statistics.AppendValue(temperature);
					arrayIndex++;
				}
			}
			average = statistics.Average;
			stdDev = statistics.StdDeviation;

			// The statistics describe the grid as read; only the returned map is then resized by
			// nearest neighbour to the requested rectangle size, unless both of its sides are 0.
			if (rectOnSensor.Width != 0 || rectOnSensor.Height != 0)
			{
				if (rectOnSensor.Width != width || rectOnSensor.Height != height)
				{
					temperatures = Selmetra.Thermography.IRAccess.Utilities.PixelUtilities.RescaleUsingNearestNeighbor<float>(temperatures, rectOnSensor.Width, rectOnSensor.Height);
				}
			}
			return DisposableDataBlock.New(tempsInDoubles, temperatures);
		}

		/// <summary>
		/// An empty rectangle means the whole model sensor size; the colour map turns the energy
		/// grid of that rectangle into colours.
		/// </summary>
		public IDisposableDataBlock GetColorMapOfIRSensor3Ex(int frameIndex, bool getPIPScaledData, Rectangle rectOnSensor, double emissivity, double backgroundTempCelsius)
		{
			Rectangle sensorRect = rectOnSensor;
			if (sensorRect.Width == 0 || sensorRect.Height == 0)
			{
				sensorRect = new Rectangle(new Point(0, 0), ModelIRSensorSize);
			}
			ColorMapper colorMap = _colorEngine.GetColorMap(frameIndex);
			EBTShim ebt = EBTShim.New(emissivity, backgroundTempCelsius, 1d);
			int energyWidth = 1;
			int energyHeight = 0;
			int[,] energyValues = _imageEnergySource.GetEnergyValues(frameIndex, sensorRect, ebt, out energyWidth, out energyHeight);
			return DisposableDataBlock.New(colorMap.MapEnergyGrid(energyValues));
		}

		#endregion // Temperature maps

		/// <summary>
		/// Packed 44-byte layout of the canonical RIFF/WAVE header, read from the start of the data
		/// by RawDeserialize; the fixed four-byte arrays hold the chunk tags. Fields are read by
		/// position, so they are meaningful only when the fmt chunk directly follows the RIFF
		/// header.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct WaveFileHeader
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] ChunkID;
			public uint Chunksize;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Format;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] SubchunkID;
			public uint Subchunk1Size;
			public ushort AudioFormat;
			public ushort NumChannels;
			public uint SampleRate;
			public uint ByteRate;
			public ushort BlockAllign;
			public ushort BitsPerSample;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] Subchunk2ID;
			public uint Subchunk2Size;
		}
	}
}
