/*
 * Keeps the image's marker child images in step with the marker records held in
 * Attributes.Markers. GetMarkers rebuilds the children from the file, standard markers first and
 * then user-defined ones, with IncorporateMarker turning each record into a radiometric marker and
 * handing it to AddMarker. Adding, removing and editing all pass through OnMarkerAdded,
 * OnMarkerRemoved and OnMarkerModified, which update the file records, set Dirty and raise the
 * matching event. A marker's IndexInFile is its position in the user-defined record list, and -1
 * sends lookups to the standard markers by type.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Interfaces.CameraTypes;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Utilities;

namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
	public partial class OANemesisImage : IsiImage, IIsiImageFile, IAnnotationsContainer,
		IEmissivity, IFusion2, IFusion, IHistogram, IImageInfo, IInfraredImage,
		IMarkers, IRadiometricPalette, ISimplePalette, IRadiometric, IReferenceImagesContainer,
		IAudioAnnotationContainer, ICapabilities, IRSensorBulkData, CameraType_Interface,
		CompassData, GPSData, AirTemperatureData, RelativeHumidityData, FusionImageDrawingAttributes
	{
		/// <summary>
		/// Gets the asset flag from the image's asset information
		/// </summary>
		public string GetAssetFlagString(int frameIndex)
		{
			// When AssetInformation is null or empty the result is the empty string. frameIndex
			// plays no part in the result.
			string value = string.Empty;
			string jsonString = Attributes.ImageInfo.AssetInformation;
			if (!string.IsNullOrEmpty(jsonString))
			{
				// Reads the assetFlag value nested under the assetInfo object of the JSON text.
				value = StringUtilities.GetJsonStringValue(jsonString, "assetInfo", "assetFlag");
			}

			return value;
		}


		System.Drawing.Image IInfraredImage.Image { get { return MainImage; } }

		public MarkersCollection GetMarkersCollection()
		{
			// The result is null when _loadableObject holds something other than a
			// MarkersCollection.
			return this._loadableObject as MarkersCollection;
		}

		/// <summary>
		/// MarkerAdded, MarkerModified and MarkerRemoved are raised with the marker as sender.
		/// ShowMarkersChanged is raised with this image as sender.
		/// </summary>
		public event EventHandler MarkerAdded;
		public event EventHandler MarkerModified;
		public event EventHandler MarkerRemoved;
		public event EventHandler ShowMarkersChanged;

		public MarkerTypes SupportedMarkerTypes
		{
			get
			{
				MarkerTypes types = MarkerTypes.None;

				// Camera type 7 gets point and line markers and type 11 gets point markers only.
				// Every other camera type gets line, shape and point markers.
				switch (this.CameraType)
				{
					case (CameraType_enum)7:
						types = MarkerTypes.PointMarker | MarkerTypes.LineMarker;
						break;

					// Cam11 only supports point markers
					case (CameraType_enum)11:
						types = MarkerTypes.PointMarker;
						break;

					default:
						types = MarkerTypes.LineMarker | MarkerTypes.ShapeMarker | MarkerTypes.PointMarker;
						break;
				}

				return types;
			}
		}

		public bool ShowMarkers
		{
			get
			{
				return Attributes.Markers.MarkersVisible;
			}
			set
			{
				// Children are hidden or unhidden on every set, even when the value is unchanged.
				// Only the stored flag, Dirty and the event depend on an actual change.
				if (value)
				{
					UnhideChildrenOfType(typeof(Marker));
				}
				else
				{
					HideChildrenOfType(typeof(Marker));
				}

				if (this.ShowMarkers != value)
				{
					Attributes.Markers.MarkersVisible = value;
					Dirty = true;

					if (ShowMarkersChanged != null)
						ShowMarkersChanged(this, new EventArgs());
				}
			}
		}

		public Marker SelectedMarker
		{
			get
			{
				return this.selectedMarker;
			}
			set
			{
				// The old marker is deselected before the new one is selected. Assigning the
				// current marker does nothing, and assigning null clears the selection.
				if (this.selectedMarker != value)
				{
					if (this.selectedMarker != null)
						this.selectedMarker.Selected = false;
					this.selectedMarker = value;
					if (this.selectedMarker != null)
						this.selectedMarker.Selected = true;
				}
			}
		}

		public Marker DeltaTRefMarker
		{
			get
			{
				// The stored index counts only point markers that are neither hot nor cold, in
				// ChildImages order. Example: for children [Hot, PointA, Cold, PointB], index 1
				// gives PointB.
				int index = Attributes.DeltaTRefPoint;
				if (index < 0)
				{
					return null;
				}
				List<IPointMarker> markers = new List<IPointMarker>();

				foreach (IsiImage child in ChildImages)
				{
					IPointMarker m = child as IPointMarker;
					if (m != null)
					{
						if ((!(m is MarkerHot)) && (!(m is MarkerCold)))
						{
							markers.Add(m);
						}
					}
				}
				// An index past the end of the filtered list gives null rather than throwing.
				if (index < markers.Count)
				{
					return (markers[index] as Marker);
				}

				return null;
			}
			set
			{
                // Counts over the same filtered list as the getter, so an index written here reads
                // back as the same marker.
                int searchIndex = 0;
                foreach (IsiImage child in ChildImages)
				{
					IPointMarker m = child as IPointMarker;
					if (m != null)
					{
						if ((!(m is MarkerHot)) && (!(m is MarkerCold)))
						{
							Marker m2 = m as Marker;
							if (m2 == value)
							{
                                Attributes.DeltaTRefPoint = searchIndex;
								if(ShowMarkersChanged != null)
									ShowMarkersChanged(this, new EventArgs());
								return;
							}
                            searchIndex++;
                        }
					}
				}
				// didn't find the match, so we need to tell the camera there is no reference point
				// this can happen if we are setting the class' deltaT reference point to "None"
				Attributes.DeltaTRefPoint = -1;
				if(ShowMarkersChanged != null)
					ShowMarkersChanged(this, new EventArgs());
			}
		}

		public List<Marker> Markers
		{
			get
			{
				// Builds a new list on every call, so callers can change ChildImages while they
				// enumerate the result.
				List<Marker> markers = new List<Marker>();
				foreach (IsiImage child in ChildImages)
				{
					Marker m = child as Marker;
					if (m != null)
					{
						markers.Add(m);
					}
				}
				return markers;
			}
		}

		public List<IPointMarker> PointMarkersForReport
		{
			get
			{
				// The list is empty while markers are hidden, and it holds only visible point
				// markers. For camera type 7, hot and cold markers are also left out.
				List<IPointMarker> markers = new List<IPointMarker>();
				if (this.ShowMarkers)
				{
					foreach (IsiImage child in ChildImages)
					{
						IPointMarker m = child as IPointMarker;
						if (m != null)
						{
							if (child.Visible)
							{
								bool okToAdd = true;
								if (CameraType == (CameraType_enum)7)
								{
									if (m is MarkerHot || m is MarkerCold)
										okToAdd = false;
								}
								if (okToAdd)
									markers.Add(m);
							}
						}
					}
				}
				return markers;
			}
		}

		public List<IShapeMarker> ShapeMarkersForReport
		{
			get
			{
				// The list is empty while markers are hidden; otherwise it holds every visible
				// shape marker.
				List<IShapeMarker> markers = new List<IShapeMarker>();
				if (this.ShowMarkers)
				{
					foreach (IsiImage child in ChildImages)
					{
						IShapeMarker m = child as IShapeMarker;
						if (m != null)
						{
							if (child.Visible)
								markers.Add(m);
						}
					}
				}
				return markers;
			}
		}

		public void AddMarker(Marker marker)
		{
			// A null marker is ignored. OnMarkerAdded runs after the child is in ChildImages.
			if (marker != null)
			{
				ChildImages.Add(marker);
				OnMarkerAdded(marker);
			}
		}

		public void AddCenterPointMarker()
		{
		}

		public void AddCenterBoxMarker()
		{
		}

		public void AddHotMarker()
		{
		}

		public void AddColdMarker()
		{
		}

		public void RemoveMarker(Marker marker)
		{
			// A marker whose Deleteable is false is left in place without any signal.
			if ((marker != null) && marker.Deleteable)
			{
				ChildImages.Remove(marker);
				OnMarkerRemoved(marker);
			}
		}

		public void RemoveAllMarkers()
		{
			// The loop runs over the copy returned by Markers, so removing from ChildImages inside
			// it does not disturb the enumeration.
			foreach (Marker m in Markers)
			{
				if (m.Deleteable)
				{
					ChildImages.Remove(m);
					OnMarkerRemoved(m);
				}
			}
		}

		protected void marker_IsiImageChanged(object sender, EventArgs e)
		{
			// While ignoreMarkerChanges is set, marker edits are neither written back to the file
			// records nor reported.
			if (!ignoreMarkerChanges)
				OnMarkerModified(sender as Marker);
		}

		void OnMarkerAdded(Marker marker)
		{
			if (marker != null)
			{
				marker.ParentImage = this;

				// temperatures of each marker must get initialized to the image's current emissivity and background temp values
				MarkerRadiometric rMarker = marker as MarkerRadiometric;
				if (rMarker != null)
				{
					// The image's Clone values are taken only where the marker has no value of its
					// own, so values already set on the marker are kept.
					if (rMarker.Emissivity == null)
					{
						rMarker.Emissivity = this.emissivity.Clone;
					}
					if (rMarker.BackgroundTemp == null)
					{
						rMarker.BackgroundTemp = this.backgroundTemp.Clone;
					}
				}

				// An IndexInFile of -1 means no user-defined record yet. A new record is created
				// and its index stored. A marker loaded with a matching record index skips this
				// step.
				if (marker.IndexInFile == -1)
				{
					int index = CreateAnnotationFromMarker(marker);
					marker.IndexInFile = index;
					Dirty = true;
					// rMarker is null here when the marker is not a MarkerRadiometric.
					GetMarkerStats(rMarker, this.MovieFrameIndex);
				}

				// Subscribing here routes later edits to OnMarkerModified. OnMarkerRemoved
				// unsubscribes with a new delegate for the same method and target, which delegate
				// equality matches.
				marker.IsiImageChanged += new EventHandler(marker_IsiImageChanged);

				if (MarkerAdded != null)
					MarkerAdded(marker, new EventArgs());
			}
		}

		void OnMarkerRemoved(Marker marker)
		{
			if (marker != null)
			{
				marker.IsiImageChanged -= new EventHandler(marker_IsiImageChanged);

				// The record is looked up before any indexes are shifted, because the lookup uses
				// marker.IndexInFile.
				IRMarker2 fileMarker = this.GetMatchingFileMarker(marker);
				if (fileMarker != null)
				{
					// Keeps the indexes aligned with the file list once the record is deleted.
					// Example: removing the marker at index 2 from records 0 to 4 turns indexes 3
					// and 4 into 2 and 3. The removed marker is already out of ChildImages, so
					// Markers does not include it.
					foreach (Marker m in Markers)
					{
						if (m.IndexInFile > marker.IndexInFile)
						{
							m.IndexInFile--;
						}
					}
					Attributes.Markers.DeleteMarker(fileMarker);
					Dirty = true;
					fileMarker = null;
				}

				if (MarkerRemoved != null)
					MarkerRemoved(marker, new EventArgs());
			}
		}

		int GetMatchingFileMarkerIndex(IRMarker2 fileMarkerParam)
		{
			// Standard marker types yield -1. int.MinValue means no user-defined record matched,
			// or the type was none of the listed ones.
			int matchingIndex = int.MinValue; // if this value is returned, no match was found
			int i;
			switch (fileMarkerParam.Type)
			{
				case IR_MARKER_TYPE.STD_CENTER_POINT: matchingIndex = -1; break;
				case IR_MARKER_TYPE.STD_CENTER_BOX: matchingIndex = -1; break;
				case IR_MARKER_TYPE.STD_HOTTEST_POINT: matchingIndex = -1; break;
				case IR_MARKER_TYPE.STD_COLDEST_POINT: matchingIndex = -1; break;
				case IR_MARKER_TYPE.POINT:
				case IR_MARKER_TYPE.RECTANGLE:
				case IR_MARKER_TYPE.ELLIPSE:
				case IR_MARKER_TYPE.LINE:
				case IR_MARKER_TYPE.POLYGON:
					// Linear search that compares each user-defined record with IRMarker2.Equals.
					for (i = 0; i < (int)Attributes.Markers.GetUserDefinedMarkerCount(); i++)
					{
						if((Attributes.Markers.GetUserDefinedMarkerByIndex(i) as IRMarker2).Equals(fileMarkerParam))
						{
							matchingIndex = i;
							break;
						}
					}
					break;
			}

			return matchingIndex;
		}

		IRMarker2 GetMatchingFileMarker(Marker marker)
		{
			IRMarker2 fileMarker = null;
			// A user-defined index takes priority. Otherwise the marker's type selects a standard
			// record, and any other marker with -1 yields null.
			if (-1 != marker.IndexInFile)
			{
				fileMarker = Attributes.Markers.GetUserDefinedMarkerByIndex(marker.IndexInFile) as IRMarker2;
			}
			else if (marker is MarkerCenterPoint)
			{
				fileMarker = Attributes.Markers.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_POINT) as IRMarker2;
			}
			else if (marker is MarkerCenterBox)
			{
				fileMarker = Attributes.Markers.GetStdMarker(IR_MARKER_TYPE.STD_CENTER_BOX) as IRMarker2;
			}
			else if (marker is MarkerCold)
			{
				fileMarker = Attributes.Markers.GetStdMarker(IR_MARKER_TYPE.STD_COLDEST_POINT) as IRMarker2;
			}
			else if (marker is MarkerHot)
			{
				fileMarker = Attributes.Markers.GetStdMarker(IR_MARKER_TYPE.STD_HOTTEST_POINT) as IRMarker2;
			}
			return fileMarker;
		}

		void OnMarkerModified(Marker marker)
		{
			// Any exception ends the update and is discarded, so MarkerModified is not raised for
			// that change.
			try
			{
				IRMarker2 fileMarker = this.GetMatchingFileMarker(marker);
				Dirty = true;

				MarkerRadiometric rMarker = marker as MarkerRadiometric;
				MarkerPoint pointMarker = marker as MarkerPoint;
				MarkerLine lineMarker = marker as MarkerLine;
				MarkerRectangle boxMarker = marker as MarkerRectangle;
				MarkerEllipse ellipseMarker = marker as MarkerEllipse;
				MarkerPolygon polyMarker = marker as MarkerPolygon;

				// The first matching type wins. MarkerCenterBox is created as a MarkerRectangle,
				// so it takes the box path.
				if (pointMarker != null)
				{
					this.UpdateAnnotationPoint(fileMarker, pointMarker);
				}
				else if (lineMarker != null)
				{
					this.UpdateAnnotationLine(fileMarker, lineMarker);
				}
				else if (boxMarker != null)
				{
					this.UpdateAnnotationBox(fileMarker, boxMarker);
				}
				else if (ellipseMarker != null)
				{
					this.UpdateAnnotationEllipse(fileMarker, ellipseMarker);
				}
				else if (polyMarker != null)
				{
					this.UpdateAnnotationPolygon(fileMarker, polyMarker);
				}



				// Common properties are written only when a file record was found. The
				// shape-specific updates above receive fileMarker even when it is null.
				if (fileMarker != null)
				{
					UpdateAnnotationBase(fileMarker, marker);
				}

				Dirty = true;
				GetMarkerStats(rMarker, this.MovieFrameIndex);

				if (MarkerModified != null)
				{
					MarkerModified(marker, new EventArgs());
				}
			}
			catch
			{
			}
		}

		void IMarkers.SetTemperatureUnit(TemperatureUnit unit)
		{
			// Only radiometric markers carry a temperature unit; others are skipped.
			foreach (Marker m in Markers)
			{
				MarkerRadiometric rM = m as MarkerRadiometric;
				if (rM != null)
				{
					rM.TemperatureUnit = unit;
				}
			}
		}
		void IncorporateMarker(IR_MARKER_TYPE fileMarkerType, IRMarker2 srcMarker, TemperatureUnit displayUnits)
		{
			// Standard markers get the localized names set below. User markers take their name
			// from the file record in AddCommonMarkerProperties.
			bool doNameAssignment = true;
			MarkerRadiometric marker = null;

			// Record types not listed leave marker null, and then nothing is added.
			switch (srcMarker.Type)
			{
				case IR_MARKER_TYPE.STD_CENTER_POINT:
					marker = CreateMarkerCenterPoint(srcMarker, displayUnits);
					marker.Name = IsiImage.LocalizedCenterPoint;
					doNameAssignment = false;
					break;
				case IR_MARKER_TYPE.STD_HOTTEST_POINT:
					marker = CreateMarkerHot(srcMarker, displayUnits);
					marker.Name = IsiImage.LocalizedHot;
					doNameAssignment = false;
					break;
				case IR_MARKER_TYPE.STD_COLDEST_POINT:
					marker = CreateMarkerCold(srcMarker, displayUnits);
					marker.Name = IsiImage.LocalizedCold;
					doNameAssignment = false;
					break;
				case IR_MARKER_TYPE.STD_CENTER_BOX:
					marker = CreateMarkerCenterBox(srcMarker, displayUnits);
					marker.Name = IsiImage.LocalizedCenterBox;
					doNameAssignment = false;
					break;
				case IR_MARKER_TYPE.RECTANGLE:
					marker = CreateMarkerBox(srcMarker, displayUnits);
					break;
				case IR_MARKER_TYPE.ELLIPSE:
					marker = CreateMarkerEllipse(srcMarker, displayUnits);
					break;
				case IR_MARKER_TYPE.LINE:
					marker = CreateMarkerLine(srcMarker, displayUnits);
					break;
				case IR_MARKER_TYPE.POINT:
					marker = CreateMarkerPoint(srcMarker, displayUnits);
					break;
				case IR_MARKER_TYPE.POLYGON:
					marker = CreateMarkerPolygon(srcMarker, displayUnits);
					break;
			}

			if (marker != null)
			{
				AddCommonMarkerProperties(srcMarker, marker, doNameAssignment, displayUnits);
				// The index is set before AddMarker, so OnMarkerAdded can tell that a file record
				// already exists.
				int indexInFile = GetMatchingFileMarkerIndex(srcMarker);
				marker.IndexInFile = indexInFile;

				GetMarkerStats(marker, this.MovieFrameIndex);
				AddMarker(marker);
			}
		}


		public void GetMarkers(TemperatureUnit displayUnits)
		{
			IRMarker2 mkr = null;

			// Clearing directly, rather than through RemoveMarker, deletes no file records and
			// raises no MarkerRemoved events.
			ChildImages.Clear();

			// Steps through the enum values from STD_CENTER_POINT to STD_COLDEST_POINT in numeric
			// order. Types with no record return null and are skipped.
			for (IR_MARKER_TYPE type = IR_MARKER_TYPE.STD_CENTER_POINT; type <= IR_MARKER_TYPE.STD_COLDEST_POINT; ++type)
			{
				mkr = Attributes.Markers.GetStdMarker(type) as IRMarker2;
				if (mkr != null)
				{
					this.IncorporateMarker(mkr.Type, mkr, displayUnits);
				}
			}

			for (int i = 0; i < Attributes.Markers.GetUserDefinedMarkerCount(); i++)
			{
				mkr = Attributes.Markers.GetUserDefinedMarkerByIndex(i) as IRMarker2;
				if (mkr != null)
				{
					this.IncorporateMarker(mkr.Type, mkr, displayUnits);
				}
			}
		}


		void AddCommonMarkerProperties(IRMarker srcMarker, MarkerRadiometric marker, bool doNameAssignment, TemperatureUnit displayUnits)
		{
			// ParentImage is set first so that the Location assignment below runs with the parent
			// in place.
			marker.ParentImage = this;

			try
			{
				// Assigns Location to itself to run its setter again with the parent set.
				// Exceptions from it are ignored.
				marker.Location = marker.Location;
			}
			catch (Exception)
			{
				// do nothing; avoid crash
			}
			marker.TemperatureUnit = displayUnits;
			if (doNameAssignment)
			{
				if (srcMarker.Name != null)
				{
					// Strips nul characters from both ends of the stored name.
					marker.Name = srcMarker.Name.Trim('\0');
				}
				else
				{
					marker.Name = "unknown";
				}
			}
			marker.Visible = srcMarker.Visible;

			marker.Emissivity = new Emissivity((decimal)srcMarker.GetEmissivity());
			marker.BackgroundTemp = new Temperature(TemperatureUnit.Celsius, srcMarker.GetBackgroundTemp(TemperatureUnit.Celsius));
			// An emissivity below 0.005 is treated as unset, and both emissivity and background
			// temperature are then taken from the image. Example: a stored 0.0 becomes the image's
			// emissivity.
			if (marker.Emissivity.Value < 0.005m)
			{
				marker.Emissivity.Value = this.emissivity.Value;
				marker.BackgroundTemp.Celsius = this.backgroundTemp.Celsius;
			}

			IConfigDataContainer cont = srcMarker.ConfigData;
			// Defaults are passed for the case where the config data lacks a key: no name on the
			// label, and MiddleCenter alignment.
			marker.DisplayNameOnLabel = this.GetMarkerConfigBool(cont, displayNameOnLabelMarkerConfigKey, false);
			marker.LabelAlignment = (ContentAlignment)this.GetMarkerConfigEnum(cont, labelAlignmentMarkerConfigKey, typeof(ContentAlignment), ContentAlignment.MiddleCenter);
			marker.AnnotationText = this.GetMarkerConfigData(cont, userAnnotationsMarkerConfigKey);
			System.Drawing.ColorConverter cvt = new System.Drawing.ColorConverter();
			string color = this.GetMarkerConfigData(cont, markerColorMakerConfigKey);
			// An empty or missing colour string leaves the marker's colour unchanged. Otherwise
			// the string is parsed with the invariant culture.
			if (!string.IsNullOrEmpty(color))
			{
				marker.Color = (System.Drawing.Color)cvt.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, color);
			}
		}


		MarkerRectangle CreateMarkerBox(IRMarker2 srcMarker, TemperatureUnit displayUnits)
		{
			// The min, max and average label flags are read with true passed as the default.
			MarkerRectangle marker = new MarkerRectangle(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationArea(true, srcMarker), GetAnnotationArea(false, srcMarker));
			IConfigDataContainer cont = srcMarker.ConfigData;
			marker.DisplayMinOnLabel = this.GetMarkerConfigBool(cont, displayMinOnLabelMarkerConfigKey, true);
			marker.DisplayMaxOnLabel = this.GetMarkerConfigBool(cont, displayMaxOnLabelMarkerConfigKey, true);
			marker.DisplayAverageOnLabel = this.GetMarkerConfigBool(cont, displayAvgOnLabelMarkerConfigKey, true);
			return marker;
		}

		MarkerRectangle CreateMarkerCenterBox(IRMarker2 srcMarker, TemperatureUnit displayUnits)
		{
			IConfigDataContainer cont = srcMarker.ConfigData;
			// Built as a MarkerCenterBox but handled through the MarkerRectangle type, sharing the
			// box label settings.
			MarkerRectangle marker = new MarkerCenterBox(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationArea(true, srcMarker), GetAnnotationArea(false, srcMarker));
			marker.DisplayMinOnLabel = this.GetMarkerConfigBool(cont, displayMinOnLabelMarkerConfigKey, true);
			marker.DisplayMaxOnLabel = this.GetMarkerConfigBool(cont, displayMaxOnLabelMarkerConfigKey, true);
			marker.DisplayAverageOnLabel = this.GetMarkerConfigBool(cont, displayAvgOnLabelMarkerConfigKey, true);
			return marker;
		}

		MarkerEllipse CreateMarkerEllipse(IRMarker2 srcMarker, TemperatureUnit displayUnits)
		{
			MarkerEllipse marker = new MarkerEllipse(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationArea(true, srcMarker), GetAnnotationArea(false, srcMarker));
			IConfigDataContainer cont = srcMarker.ConfigData;
			marker.DisplayMinOnLabel = this.GetMarkerConfigBool(cont, displayMinOnLabelMarkerConfigKey, true);
			marker.DisplayMaxOnLabel = this.GetMarkerConfigBool(cont, displayMaxOnLabelMarkerConfigKey, true);
			marker.DisplayAverageOnLabel = this.GetMarkerConfigBool(cont, displayAvgOnLabelMarkerConfigKey, true);
			return marker;
		}

		MarkerLine CreateMarkerLine(IRMarker2 srcMarker, TemperatureUnit displayUnits)
		{
			MarkerLine marker = new MarkerLine(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationArea(true, srcMarker), GetAnnotationArea(false, srcMarker));
			IConfigDataContainer cont = srcMarker.ConfigData;
			marker.DisplayMinOnLabel = this.GetMarkerConfigBool(cont, displayMinOnLabelMarkerConfigKey, true);
			marker.DisplayMaxOnLabel = this.GetMarkerConfigBool(cont, displayMaxOnLabelMarkerConfigKey, true);
			marker.DisplayAverageOnLabel = this.GetMarkerConfigBool(cont, displayAvgOnLabelMarkerConfigKey, true);
			return marker;
		}

		MarkerPoint CreateMarkerPoint(IRMarker2 srcMarker, TemperatureUnit displayUnits)
		{
			// Point markers are built from GetAnnotationLocation rather than GetAnnotationArea.
			// Only the temperature label flag is read, with true as its default.
			MarkerPoint marker = new MarkerPoint(calibrationRange, displayRange, calibrationTableRange, displayUnits, GetAnnotationLocation(true, srcMarker), GetAnnotationLocation(false, srcMarker));
			IConfigDataContainer cont = srcMarker.ConfigData;
			marker.DisplayTemperatureOnLabel = this.GetMarkerConfigBool(cont, displayTempOnLabelMarkerConfigKey, true);
			return marker;
		}

	}
}
