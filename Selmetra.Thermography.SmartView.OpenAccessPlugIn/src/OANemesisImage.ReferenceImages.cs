using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.IO;
using Selmetra.Thermography.SmartView.Components;

using Selmetra.Thermography.IRAccess;

using Selmetra.Thermography.LibSupport;
using Selmetra.Thermography.IRAccess.Utilities;


namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
	/// <summary>
	/// This class is the internal representation of the Nemesis image. This image uses the
	/// plug-in components to serve as the internal data structure that SmartView needs to operate with
	/// IR images.
	/// </summary>
	public partial class OANemesisImage : IsiImage,
									IIsiImageFile,
									IAnnotationsContainer,
									IEmissivity,
									IFusion2,
									IFusion,
									IHistogram,
									IImageInfo,
									IInfraredImage,
									IMarkers,
									IRadiometricPalette,
									ISimplePalette,
									IRadiometric,
									IReferenceImagesContainer,
									IAudioAnnotationContainer,
									ICapabilities,
									IRSensorBulkData,
									Interfaces.CameraTypes.CameraType_Interface,
									CompassData,
									GPSData,
									AirTemperatureData,
									RelativeHumidityData,
									FusionImageDrawingAttributes
	{
		/// <summary>
		/// Builds one point per sensor pixel, rows outer and columns inner, so list order follows
		/// the linear arrays, where index = y * width + x. For example, with width 320 the point
		/// (5, 2) is read from index 645. Objects that do not expose bulk data fall back to the
		/// singleton path.
		/// </summary>
		public virtual IEnumerable<SensorTemperaturePoint> GetAllSensorTemperatures(int frameIndex, out System.Drawing.Size sensorSize)
		{
			IRSensorBulkData sensorBulkData = this as IRSensorBulkData;
			// Set to 0x0 before the fallback return, so callers of that path always get an empty
			// size back.
			sensorSize = new System.Drawing.Size(0, 0);
			if (sensorBulkData == null)
			{
				return GetAllSensorTemperaturesSingletons(frameIndex);
			}
			System.Drawing.Size temperatureSize = new System.Drawing.Size(0, 0);
			System.Drawing.Size colorSize = new System.Drawing.Size(0, 0);
			// The temperature call's size is the one reported and the one the loop walks; the
			// colour array is indexed with the same index.
			double[] pts = sensorBulkData.GetExpandedSensorPixelTemperatures(frameIndex, ref temperatureSize);
			sensorSize = temperatureSize;
			uint[] colors = sensorBulkData.GetExpandedSensorPixelColors(frameIndex, ref colorSize);
			int width = temperatureSize.Width;
			int height = temperatureSize.Height;
			// The capacity comes from the temperature size. When either array is null the list
			// stays empty, but sensorSize still carries the size that was returned.
			List<SensorTemperaturePoint> list = new List<SensorTemperaturePoint>(width * height);
			if ((pts != null) && (colors != null))
			{
				int index = 0;
				int xLeft = 0;
				int yBottom = 0;
				for (int y = yBottom; y < (yBottom + height); ++y)
				{
					for (int x = xLeft; x < (xLeft + width); ++x)
					{
						// The packed colour is cast to a signed int for FromArgb, so its top byte
						// becomes the alpha channel.
						System.Drawing.Color color = System.Drawing.Color.FromArgb((int)colors[index]);
						list.Add(new SensorTemperaturePoint(x, y, new Temperature(TemperatureUnit.Celsius, pts[index]), color));
						++index;
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Gets the temperature range of the image.
		/// </summary>
		/// <value>The temperature range.</value>
		public TemperatureRange TempRange
		{
			get
			{
				// Statistics are computed lazily for the current movie frame. AverageTemp, Stdev,
				// ColdPoint and HotPoint below follow the same rule.
				if (!radiometryIsValid)
				{
					GetRadiometryData(MovieFrameIndex);
				}
				return imageTempRange;
			}
		}

		/// <summary>
		/// Gets the average temperature of the image.
		/// </summary>
		/// <value>The average temperature.</value>
		public Temperature AverageTemp
		{
			get
			{
				if (!radiometryIsValid)
				{
					GetRadiometryData(MovieFrameIndex);
				}
				return averageTemp;
			}
		}

		/// <summary>
		/// Gets the standard deviation of the temperature of the image.
		/// </summary>
		/// <value>The stdev.</value>
		public double Stdev
		{
			get
			{
				if (!radiometryIsValid)
				{
					GetRadiometryData(MovieFrameIndex);
				}
				return stdev;
			}
		}

		/// <summary>
		/// Gets the cold point pixel location.
		/// </summary>
		/// <value>The cold point.</value>
		public Point ColdPoint
		{
			get
			{
				if (!radiometryIsValid)
				{
					GetRadiometryData(MovieFrameIndex);
				}
				return coldPoint;
			}
		}

		/// <summary>
		/// Gets the hot point pixel location.
		/// </summary>
		/// <value>The hot point.</value>
		public Point HotPoint
		{
			get
			{
				if (!radiometryIsValid)
				{
					GetRadiometryData(MovieFrameIndex);
				}
				return hotPoint;
			}
		}

		/// <summary>
		/// Gets the temperature range for the IR sensor that supplies pixels to the IR display buffers.
		/// </summary>    
		/// <value>The temperature range.</value>
		public TemperatureRange AccurateRange
		{
			get
			{
				// A clone is returned so callers cannot change the stored range.
				return calibrationRange.Clone;
			}
		}

		/// <summary>
		/// Gets the temperature range that is used for display purposes. This range is not as precise
		/// as the AccurateRange and should be used when a less-precise range will sufice (i.e., when
		/// adjusting the temperature scaling near the high end to emphisize a particular object or area).
		/// </summary>
		/// <value>The temperature range.</value>
		public TemperatureRange ApproximateRange
		{
			get
			{
				return displayRange.Clone;
			}
		}

		/// <summary>
		/// Gets the temperature range within which the Calculations functions of the
		/// instrument (spot meters, area meters, isotherms are <b>accurate</b>).
		/// Anything outside this range is extrapolated and therefore is considered <b>inaccurate</b>.
		/// </summary>
		public TemperatureRange CalculationsRange
		{
			get
			{
				return calibrationTableRange.Clone;
			}
		}

		/// <summary>
		/// The valid flag is cleared before the event is raised, so handlers that read statistics
		/// trigger a recompute instead of getting the old values. All image info except rotation is
		/// invalidated.
		/// </summary>
		public override void InvalidateRadiometry()
		{
			radiometryIsValid = false;
			if (RadiometryChanged != null)
			{
				RadiometryChanged(this, new EventArgs());
			}
			InvalidateImageInfo(ImageInfoTypes.All & ~ImageInfoTypes.ImageRotation);
			InvalidateHistogram();
		}
		protected void InvalidateRadiometricArea()
		{
			radiometricAreaIsValid = false;
		}
		private void GetCalibration()
		{

			IRImageCommonAttributes ira = this.Attributes;

			// All three ranges are stored in Celsius. calibrationTableRange is built from the same
			// calibration min and max as calibrationRange, but as a separate object.
			calibrationRange = new TemperatureRange(TemperatureUnit.Celsius, ira.CalInfo.GetCalibrationRangeMinTemp(TemperatureUnit.Celsius), ira.CalInfo.GetCalibrationRangeMaxTemp(TemperatureUnit.Celsius));
			displayRange = new TemperatureRange(TemperatureUnit.Celsius, ira.CalInfo.GetDisplayRangeMinTemp(TemperatureUnit.Celsius), ira.CalInfo.GetDisplayRangeMaxTemp(TemperatureUnit.Celsius));
			calibrationTableRange = new TemperatureRange(TemperatureUnit.Celsius, ira.CalInfo.GetCalibrationRangeMinTemp(TemperatureUnit.Celsius), ira.CalInfo.GetCalibrationRangeMaxTemp(TemperatureUnit.Celsius));

			// Correct values if necessary

			if (calibrationRange.Contains(displayRange))
			{
				// When the calibration range contains the display range, the display range becomes
				// a copy of the calibration range.
				displayRange = new TemperatureRange(calibrationRange);
			}
		}

		#region IReferenceImagesContainer Members

		/// <summary>
		/// Gets the collection of infrared reference images.
		/// </summary>
		/// <value>The infrared reference images.</value>
		public List<IReferenceImage> InfraredReferenceImages
		{
			get
			{
				// The initializing guard stops recursion. GetReferenceImages_base calls Add and
				// Remove, which come back through these getters.
				if (!referenceImagesAreValid && !initializingReferenceImages)
				{
					GetReferenceImages();
				}
				return infraredReferenceImages;
			}
		}

		/// <summary>
		/// Gets the collection of visible-light reference images.
		/// </summary>
		/// <value>The visible reference images.</value>
		public List<IReferenceImage> VisibleReferenceImages
		{
            get
            {
				if (!referenceImagesAreValid && !initializingReferenceImages)
				{
					GetReferenceImages();
				}
				return visibleReferenceImages;
			}
		}
		
		/// <summary>
		/// Adds an infrared reference image to the ReferenceImages collection.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		/// <remarks></remarks>
		public void AddIR(IReferenceImage referenceImage)
		{
			Add(true, referenceImage);
		}

		/// <summary>
		/// Adds a visible-light reference image to the ReferenceImages collection.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		/// <remarks></remarks>
		public void AddVisible(IReferenceImage referenceImage)
		{
			Add(false, referenceImage);
		}


		/// <summary>
		/// Adds the specified is IR.
		/// </summary>
		/// <param name="isIR">if set to <c>true</c> [is IR].</param>
		/// <param name="referenceImage">The reference image.</param>
		public void Add(bool isIR, IReferenceImage referenceImage)
		{
			// The collections are loaded before adding, so an added image is not wiped out by a
			// later lazy load.
			if (!referenceImagesAreValid && !initializingReferenceImages)
			{
				GetReferenceImages();
			}
			if (referenceImage != null)
			{
				bool added = false;
				if (isIR)
				{
					if (infraredReferenceImages == null)
					{
						infraredReferenceImages = new List<IReferenceImage>();
					}
					infraredReferenceImages.Add(referenceImage);
					added = true;
				}
				else
				{
					if (visibleReferenceImages == null)
					{
						visibleReferenceImages = new List<IReferenceImage>();
					}
					visibleReferenceImages.Add(referenceImage);
					added = true;
				}
				if (added)
				{
					// After subscribing, the handler is called once so the stored XML segment is
					// rebuilt and Dirty is set. During initialization the handler does nothing.
					referenceImage.ReferenceImageChanged += new EventHandler(referenceImageChanged);
					referenceImageChanged(this, new EventArgs());
				}
			}
		}


		/// <summary>
		/// Removes all related to the specified is IR.
		/// </summary>
		/// <param name="isIR">if set to <c>true</c> [is IR].</param>
		public void RemoveAll(bool isIR)
		{
			List<IReferenceImage> imagesToBeRemoved;
			if (isIR)
			{
				imagesToBeRemoved = infraredReferenceImages;
			}
			else
			{
				imagesToBeRemoved = visibleReferenceImages;
			}
			// Items are removed from the end one at a time through Remove, so each one is
			// unsubscribed. The loop ends when the list is empty.
			while (imagesToBeRemoved.Count > 0)
			{
				IReferenceImage refIm = imagesToBeRemoved[imagesToBeRemoved.Count - 1];
				Remove(isIR, refIm);
			}
		}

		/// <summary>
		/// Removes the specified reference image from the collection of infrared reference images.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		public void RemoveIR(IReferenceImage referenceImage)
		{
			Remove(true, referenceImage);
		}

		/// <summary>
		/// Removes the specified reference image from the collection of visible-light reference images.
		/// </summary>
		/// <param name="referenceImage">The reference image.</param>
		public void RemoveVisible(IReferenceImage referenceImage)
		{
			// Trim removes any of these characters from both ends, not the prefix as a whole
			// string. Digits are not in the set, so "Reference_3" leaves "3".
			string testForReferenceImage = "Reference_";
			char[] charsToTrim = testForReferenceImage.ToCharArray();

			// If this is extra reference image (in addition to the main one), remove it from the underlying armchair reference image collection.
			if (referenceImage.Label != null && referenceImage.Label.Contains(testForReferenceImage))
			{
				ReferenceImages referenceImagesList = null;
				try
				{
					referenceImagesList = Attributes.ReferenceImagesList;
					if (referenceImagesList != null)
					{
						string indexOfExtraRefImageString = referenceImage.Label.Trim(charsToTrim);
						int indexOfExtraRefImage = -1;
						try
						{
							// Parse or delete failures are swallowed. The image is still removed
							// from the visible list below.
							indexOfExtraRefImage = int.Parse(indexOfExtraRefImageString);
							/* ref image lists contain an empty 1st element.
							 * Thus delete from list 0 by index,
							 *		i.e. remove from the list with listIndex = 0
							 *		the element at index indexOfExtraRefImage.
							 *		We assume there is an blank or empty reference image at index 0 in each list.
							 */
							referenceImagesList.DeleteReferenceImageByIndex(0, indexOfExtraRefImage);
						}
						catch {}
					}
				}

				catch {}
			}
			// Removing unsubscribes the image and rewrites the segment before renumbering reads
			// it.
			Remove(false, referenceImage);

			// neeed to re-number the EmbeddedImageIndex elements in child nodes
			RenumberReferenceImageIndexes();
		}

		/// <summary>
		/// Restarts EmbeddedImageIndex at 1 for each node type, in document order. It then relabels
		/// the "Reference_" images 1, 2, … in list order. For example, after removing Reference_2
		/// of three, the old Reference_3 becomes Reference_2.
		/// </summary>
		private void RenumberReferenceImageIndexes()
		{
			int imageIndex;
			// Remember that there is not an image corresponding to the Fusion IsiImage, so the _base collections always have indexes starting at 1.
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(ReferenceImagesSeg);

			// Index 0, 1 and 2 select the node names used for untyped, infrared and visible
			// entries.
			for (int refImageType = 0; refImageType < 3; ++refImageType)	// ir, visible, and other
			{
				string nodeSelectionString = "//" + referenceImageNodeNames[refImageType];
				XmlNodeList refImageNodes = doc.SelectNodes(nodeSelectionString);
				if ((refImageNodes != null) && (refImageNodes.Count > 0))
				{
					imageIndex = 1;
					foreach (XmlNode refImageNode in refImageNodes)
					{
						XmlNode embeddedImageIndexNode = refImageNode.SelectSingleNode("EmbeddedImageIndex");
						if (embeddedImageIndexNode != null)
						{
							embeddedImageIndexNode.InnerText = imageIndex.ToString();
							++imageIndex;
						}
					}
				}
			}

			// The renumbered XML is written back before labels change. Changing labels can fire
			// change events that rebuild the segment.
			ReferenceImagesSeg = doc.InnerXml;

			imageIndex = 1;
			for (int i = 0; i < VisibleReferenceImages.Count; i++)
			{
				if (VisibleReferenceImages[i].Label != null && VisibleReferenceImages[i].Label.Contains("Reference_"))
				{
					VisibleReferenceImages[i].Label = "Reference_" + imageIndex.ToString();
					++imageIndex;
				}
			}
		}

		/// <summary>
		/// Removes the specified is IR.
		/// </summary>
		/// <param name="isIR">if set to <c>true</c> [is IR].</param>
		/// <param name="referenceImage">The reference image.</param>
		public void Remove(bool isIR, IReferenceImage referenceImage)
		{
			if (!referenceImagesAreValid && !initializingReferenceImages)
			{
				GetReferenceImages();
			}
			if (referenceImage != null)
			{
				if (isIR)
				{
					referenceImage.ReferenceImageChanged -= new EventHandler(referenceImageChanged);
					infraredReferenceImages.Remove(referenceImage);
				}
				else
				{
					referenceImage.ReferenceImageChanged -= new EventHandler(referenceImageChanged);
					visibleReferenceImages.Remove(referenceImage);
				}
				referenceImageChanged(this, new EventArgs());
			}
		}

		public void RefreshReferenceImages()
		{
			// Clearing the segment makes the base loader read the file's reference image list
			// again.
			ReferenceImagesSeg = null;
			GetReferenceImages();
		}

		private void GetReferenceImages()
		{
			GetReferenceImages_base();

			// The visible collection is rebuilt unless its first entry is a fusion image. When a
			// control segment exists, this keeps the fusion image at index 0.
			bool recreateMainReferenceImageCollection = false;
			if (VisibleReferenceImages == null || VisibleReferenceImages.Count == 0)
			{
				recreateMainReferenceImageCollection = true;
			}
			else if (VisibleReferenceImages.Count > 0 && !(VisibleReferenceImages[0] is ReferenceImageFromFusion))
			{
				recreateMainReferenceImageCollection = true;
			}
			if (recreateMainReferenceImageCollection)
			{
				// Dirty changes are suppressed so the rebuild does not mark the image as modified.
				// The previous setting is restored afterwards.
				bool saveAllowDirtyChanges = AllowDirtyChanges;
				AllowDirtyChanges = false;
				// The list is copied first because RemoveAll empties it.
				List<IReferenceImage> visibleReferenceImagesSave = new List<IReferenceImage>();
				foreach (IReferenceImage refImage in VisibleReferenceImages)
				{
					visibleReferenceImagesSave.Add(refImage);
				}
				RemoveAll(false);

				if (HasControlSegment)
				{
					Add(false, new ReferenceImageFromFusion((IFusion)this));
				}
				foreach (IReferenceImage refImage in visibleReferenceImagesSave)
				{
					// Existing fusion entries are dropped so only the one added above remains.
					if (!(refImage is ReferenceImageFromFusion))
					{
						Add(false, refImage);
					}
				}
				visibleReferenceImagesSave = null;
				AllowDirtyChanges = saveAllowDirtyChanges;
			}
		}
		
		protected virtual void GetReferenceImages_base()
		{
			// Set up reference image collections
			
			initializingReferenceImages = true;

			if (infraredReferenceImages != null)
			{
				RemoveAll(true);
			}
			if (visibleReferenceImages != null)
			{
				RemoveAll(false);
			}
			infraredReferenceImages = new List<IReferenceImage>();
			visibleReferenceImages = new List<IReferenceImage>();
			otherReferenceImages = new List<IReferenceImage>();

			// Without a stored segment, images come from the file's list 0. Entry 0 is skipped, so
			// loading starts at index 1.
			if (string.IsNullOrEmpty(ReferenceImagesSeg))
			{
				ReferenceImages armchair_imageList = Attributes.ReferenceImagesList;

				int armchairImageCount = 0;
				if (armchair_imageList != null)
				{
					armchairImageCount = armchair_imageList.GetReferenceImageCount(0);
				}

				if (armchairImageCount > 1)
				{
					for (int i = 1; i < armchairImageCount; ++i)
					{
						ReferenceImage armchair_img = armchair_imageList.GetReferenceImageByIndex(0, i);
						if (armchair_img != null)
						{
							System.Drawing.Image refImage = armchair_img.GetImage();
							if (refImage != null)
							{
								SizeF s = refImage.PhysicalDimension;
								// 307200 is 640 × 480. Larger images are redrawn so the longer
								// side is 640. For example, 1920x1080 gives a ratio of about 1.78,
								// so the result is 640x360.
								if (s.Width * s.Height > 307200.0f)
								{
									double ratio = s.Width / s.Height;
									int newWidth;
									int newHeight;
									if (ratio <= 1.0)
									{
										newHeight = 640;
										newWidth = (int)(newHeight * ratio);
									}
									else
									{
										newWidth = 640;
										newHeight = (int)(newWidth * (1.0 / ratio));
									}
									System.Drawing.Bitmap bm = new System.Drawing.Bitmap(newWidth, newHeight, refImage.PixelFormat);
									using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm))
									{
										g.DrawImage(refImage, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
									}
									// The source image is disposed once it has been redrawn into
									// the new bitmap, which replaces it.
									refImage.Dispose();
									refImage = bm;
								}
								// Reference images from file should always be visible-light images.
								ReferenceImageFromImage res = new ReferenceImageFromImage(refImage, i, false);
								Add(false, res);
							}
						}
					}
				}
			}

			else
			{
				XmlDocument doc = new XmlDocument();
				try
				{
					// If parsing fails, the document stays empty, no nodes are found, and the
					// collections end up empty but valid.
					doc.LoadXml(ReferenceImagesSeg);
				}
				catch {}

				for (int nodeType = 0; nodeType < 3; ++nodeType)
				{
					string nodeSelectionString = "//" + referenceImageNodeNames[nodeType];
					XmlNodeList refImageNodes = doc.SelectNodes(nodeSelectionString);
					if ((refImageNodes != null) && (refImageNodes.Count > 0))
					{
						foreach (XmlNode refImageNode in refImageNodes)
						{
							IReferenceImage refImage = CreateReferenceImage(refImageNode);

							switch (nodeType)
							{
								case 0:
									if (refImage != null)
									{
										// reference images without a type attribute can be either "IR" (if their subject is an IR image) or "visible" (if their subject is a visible image) 
										if (refImage.IsiImage is IInfraredImage)
										{
											Add(true, refImage); //infrared reference image
										}
										else if (!(refImage.IsiImage is IInfraredImage))
										{
											Add(false, refImage); //visible reference image
										}
										else
										{
											// send it to "others" list"
											otherReferenceImages.Add(refImage);
										}
									}
									break;
								case 1:
									// For typed nodes refImage may be null. Add ignores null.
									Add(true, refImage); // infrared type
									break;
								case 2:
									Add(false, refImage); //visible type
									break;
							}
						}
					}
				}
			}
			referenceImagesAreValid = true;
			initializingReferenceImages = false;
		}

		private IReferenceImage CreateReferenceImage(XmlNode referenceImageNode)
		{
			IReferenceImage res = null;
			// Kinds are tried in order, and the first one that can deserialize the node wins. An
			// unmatched node yields null.
			if (ReferenceImageFromFile.CanDeserialize(referenceImageNode))
			{
				ReferenceImageFromFile xRes = new ReferenceImageFromFile(string.Empty);
				xRes.Deserialize(referenceImageNode);
				res = xRes;
			}
			else if (ReferenceImageFromFusion.CanDeserialize(referenceImageNode))
			{
				ReferenceImageFromFusion xRes = new ReferenceImageFromFusion((IFusion)this);
				xRes.Deserialize(referenceImageNode);
				res = xRes;
			}
			else if (ReferenceImageFromImage.CanDeserialize(referenceImageNode))
			{
				bool isIR = false;
				// Inner text "0" marks the image as infrared.
				if (referenceImageNode.InnerText.CompareTo("0") == 0)
				{
					isIR = true;
				}
				res = new ReferenceImageFromImage(IrImage, referenceImageNode, isIR);
			}
			return res;
		}
		private void referenceImageChanged(object sender, EventArgs e)
		{
			if (!initializingReferenceImages)
			{
				// The whole XML is regenerated from all three lists. A named segment is added the
				// first time, before the text is stored.
				string refSeg = ReferenceImageFromFusion.GetReferenceImagesXml(referenceImagesRootNodeName, referenceImageNodeNames, InfraredReferenceImages, VisibleReferenceImages, otherReferenceImages);
				if (string.IsNullOrEmpty(ReferenceImagesSeg))
				{
					AddNamedTextDataSegment(referenceImagesRootNodeName);
				}
				ReferenceImagesSeg = refSeg;
				Dirty = true;
			}
		}
		#endregion

		#region IRSensorBulkData Members

		/// <summary>
		/// Gets the absolute scale IR sensor temperature [C] for each pixel.  This function can return null, if
		/// temperature data for the requested frame is not available.
		/// </summary>
		/// <param name="frameIndex">Video sequence (IR MPEG) frame number (use default single image frame number zero
		/// for JPEG).</param>
		/// <param name="sensorAreaSize">Returns the size of the IR sensor array in terms of horizontal and
		/// vertical pixels.  If for instance the array comprises 320 horizontal pixels and 240 vertical
		/// pixels then ArraySize will be return a value of (320, 240).  The return temperature float[] will have a
		/// length equal to the area of sensorAreaSize - in this example 76,800 floats.  
		/// Row/Column (Y,X) access can be accomplished by (taking example) as follows: 
		/// tempValue = tempValues[Y*ArraySize.Width + X]].</param>
		/// <returns>A linear (row and column stacked) array of absolute IR sensor temperatures.</returns>
		/// <remarks>	Callers of this function should be mindful that the IR sensor area may be smaller than
		/// the IR image seen on the display of the digital imager being used.</remarks>
		public double[] GetOriginalSensorPixelTemperatures(int frameIndex, ref System.Drawing.Size sensorAreaSize)
		{
			return GetSensorPixelTemperatures(frameIndex, false, ref sensorAreaSize);
		}

		/// <summary>
		/// An empty rectangle requests the full original sensor area. PIP mode uses the IR bitmap
		/// size instead. Any failure returns null, and sensorAreaSize is then left unchanged.
		/// </summary>
		private double[] GetSensorPixelTemperatures(int frameIndex, bool getPIPScaledData, ref System.Drawing.Size sensorAreaSize)
		{
			System.Drawing.Rectangle rect;
			if (getPIPScaledData)
			{
				System.Drawing.Size size = new System.Drawing.Size(0, 0);
				if (IrImage != null)
				{
					size = IrImage.IRBitmapSize;
				}
				else
				{
					if (Attributes != null)
					{
						size = ((IRMovieObject)Attributes).IRBitmapSize;
					}
				}
				rect = new System.Drawing.Rectangle(0, 0, size.Width, size.Height);
			}
			else
			{
				rect = System.Drawing.Rectangle.Empty;
			}

			try
			{
				double envBackgroundTemp;
				double reflectObjectTemp;
				int w;
				int h;
				IRLoadable l_irLoaded = this.IrLoaded;
				SensorTemperatureAccess l_SensorTempAccess = l_irLoaded as SensorTemperatureAccess;

				using (IDisposableDataBlock data = l_SensorTempAccess.GetTempMapOfIRSensor3Ex(frameIndex, false, getPIPScaledData, rect,
					this.Attributes.EBT.GetEmissivity(), this.Attributes.EBT.GetBackgroundTemp(TemperatureUnit.Celsius),
					TemperatureUnit.Celsius, out envBackgroundTemp, out reflectObjectTemp, out w, out h)
					)
				{
					double[,] temperatureMatrix = MatrixUtilities.ConvertTo2DArray_double(data);
					// The data is rotated by the image angle, so the width and height below come
					// from the rotated array. Dimension 0 is reported as the width.
					temperatureMatrix = MatrixUtilities.Rotate(temperatureMatrix, (int)this.Angle);

					double[] result = MatrixUtilities.ConvertToLinearArray(temperatureMatrix);
					sensorAreaSize = new System.Drawing.Size(temperatureMatrix.GetUpperBound(0) + 1, temperatureMatrix.GetUpperBound(1) + 1);

					return result;
				}
			}
			catch 
			{
			}
			return null;
		}

		/// <summary>
		/// Gets the IR sensor pixel colors.
		/// </summary>
		/// <param name="sensorAreaSize">Returns the size of the IR sensor array in terms of horizontal and
		/// vertical pixels.  If for instance the array comprises 320 horizontal pixels and 240 vertical
		/// pixels then ArraySize will be return a value of (320, 240).  The return color uint[] will have a
		/// length equal to the area of sensorAreaSize - in this example 76,800 pixel colors.  
		/// Row/Column (Y,X) access can be accomplished by (taking example) as follows: 
		/// colorValue = colorValues[Y*ArraySize.Width + X]].</param>
		/// <returns>
		/// A linear (row and column stacked) array of IR sensor pixel colors in the form of xRRGGBB, where R, G and B are
		/// red, blue and green intensity values.
		/// </returns>
		/// <remarks>	Callers of this function should be mindful that the IR sensor area may be smaller than
		/// the IR image seen on the display of the digital imager being used.</remarks>
		public uint[] GetOriginalSensorPixelColors(ref System.Drawing.Size sensorAreaSize)
		{
			return GetExpandedSensorPixelColors(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, false, ref sensorAreaSize);
		}


		/// <summary>
		/// Gets the absolute scale IR sensor temperature [C] for each pixel. This function can return null, if
		/// temperature data for the requested frame is not available.
		/// </summary>
		/// <param name="frameIndex">Video sequence (IR MPEG) frame number (use default single image frame number zero
		/// for JPEG).</param>		
		/// <param name="sensorAreaSize">Returns the size of the IR sensor array in terms of horizontal and
		/// vertical pixels.  If for instance the array comprises 320 horizontal pixels and 240 vertical
		/// pixels then ArraySize will be return a value of (320, 240).  The return temperature float[] will have a
		/// length equal to the area of sensorAreaSize - in this example 76,800 floats.  
		/// Row/Column (Y,X) access can be accomplished by (taking example) as follows: 
		/// tempValue = tempValues[Y*ArraySize.Width + X]].</param>
		/// <returns>A linear (row and column stacked) array of absolute IR sensor temperatures.</returns>
		/// <remarks>	Callers of this function should be mindful that the IR sensor area may be smaller than
		/// the IR image seen on the display of the digital imager being used.</remarks>
		public double[] GetExpandedSensorPixelTemperatures(int frameIndex, ref System.Drawing.Size sensorAreaSize)
		{
			bool getPIPScaledData = true;

			// Cameras without PIP support always get unscaled data.
			if (!Attributes.IsPIPModeSupported)
			{
				getPIPScaledData = false;
			}
			return GetSensorPixelTemperatures(frameIndex, getPIPScaledData, ref sensorAreaSize);
		}


		/// <summary>
		/// Gets the IR sensor pixel colors.  
		/// </summary>
		/// <param name="frameIndex">Video sequence frame number.</param>
		/// <param name="sensorAreaSize">Returns the size of the IR sensor array in terms of horizontal and
		/// vertical pixels.  If for instance the array comprises 320 horizontal pixels and 240 vertical
		/// pixels then ArraySize will be return a value of (320, 240).  The return color uint[] will have a
		/// length equal to the area of sensorAreaSize - in this example 76,800 pixel colors.  
		/// Row/Column (Y,X) access can be accomplished by (taking example) as follows: 
		/// colorValue = colorValues[Y*ArraySize.Width + X]].</param>
		/// <returns>
		/// A linear (row and column stacked) array of IR sensor pixel colors in the form of xRRGGBB, where R, G and B are
		/// red, blue and green intensity values.
		/// </returns>
		/// <remarks>	Callers of this function should be mindful that the IR sensor area may be smaller than
		/// the IR image seen on the display of the digital imager being used.</remarks>
		public uint[] GetExpandedSensorPixelColors(int frameIndex, ref System.Drawing.Size sensorAreaSize)
		{
			bool getPIPScaledData = true;

			if (!Attributes.IsPIPModeSupported)
			{
				getPIPScaledData = false;
			}
			return GetExpandedSensorPixelColors(frameIndex, getPIPScaledData, ref sensorAreaSize);
		}

		public uint[] GetExpandedSensorPixelColors(int frameIndex, bool getPIPScaledData, ref System.Drawing.Size sensorAreaSize)
		{
			System.Drawing.Rectangle rect;
			IRImg5 image = this.IrImage as IRImg5;
			if (getPIPScaledData)
			{
				System.Drawing.Size size = new System.Drawing.Size(0, 0);
				if (IrImage != null)
				{
					size = IrImage.IRBitmapSize;
				}
				else
				{
					if (Attributes != null)
					{
						size = ((IRMovieObject)Attributes).IRBitmapSize;
					}
				}
				rect = new System.Drawing.Rectangle(0, 0, size.Width, size.Height);
			}
			else
			{
				// The non-PIP request uses the PIP area size. Unlike the temperature path,
				// exceptions here propagate to the caller.
				System.Drawing.Size size;
				if (image != null)
				{
					size = image.GetPIPAreaSize();
				}
				else
				{
					size = IrImage.GetPIPAreaSize();
				}
				rect = new System.Drawing.Rectangle(0, 0, size.Width, size.Height);
			}

			IRLoadable l_irLoaded = this.IrLoaded;

			SensorTemperatureAccess l_SensorTempAccess = l_irLoaded as SensorTemperatureAccess;

			using (IDisposableDataBlock data = l_SensorTempAccess.GetColorMapOfIRSensor3Ex(frameIndex, getPIPScaledData, rect,
				this.Attributes.EBT.GetEmissivity(), this.Attributes.EBT.GetBackgroundTemp(TemperatureUnit.Celsius)))
			{
				uint[,] colorMatrix = MatrixUtilities.ConvertTo2DArray_uint32(data);
				colorMatrix = MatrixUtilities.Rotate(colorMatrix, (int)this.Angle);
				uint[] colorValues = MatrixUtilities.ConvertToLinearArray(colorMatrix);
				sensorAreaSize = new System.Drawing.Size(colorMatrix.GetUpperBound(0) + 1, colorMatrix.GetUpperBound(1) + 1);

				return colorValues;
			}


		}
		#endregion




		#region IIsiImageFile Members
		public event EventHandler DirtyChanged;
		public string FileName
		{
			get
			{
				// The name is taken from the loaded file on first read when none was set.
				if (string.IsNullOrEmpty(fileName))
				{
					fileName = IrLoaded.File.FullPath;
				}
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}
		public string FileFilter
		{
			get
			{
				return OpenAccessPlugIn.FileFilter;
			}
		}
		public void LoadFile(string fileNameToOpen, IRLoadable irLoadable, IDebuggingLogger log)
		{
			// Loading is done with dirty tracking off, so assigning the image does not mark it
			// modified.
			AllowDirtyChanges = false;

			fileName = fileNameToOpen;

			IrLoaded = irLoadable;
			AllowDirtyChanges = true;
		}

		public void OpenFile(string fileNameToOpen, IDebuggingLogger log, bool showProgressBar)
		{
			// If Load returns null, AllowDirtyChanges stays false.
			AllowDirtyChanges = false;

			var openFile = new IRFileExObject();

			// 6 is passed as the frame index, matching the commented constant.
			IRLoadable irLoadable = openFile.Load(fileNameToOpen, /*ORLibConstants.MPEGFRAMEINDEX_STILL_FRAME*/6, null, log, showProgressBar);

			if (irLoadable != null)
			{
				LoadFile(fileNameToOpen, irLoadable, log);
			}
		}



		public void SaveFile(IDebuggingLogger log, bool showProgressBar)
		{
			try
			{
				// Leftover temp files are deleted before saving. A failure to delete is ignored.
				System.IO.File.Delete(fileName + tempFileSuffix1);
				System.IO.File.Delete(fileName + tempFileSuffix2);
			}
			catch 
			{
			}
			SaveFileAs(fileName, log, showProgressBar);
		}

		public void SaveFileAs(string newFileName, IDebuggingLogger log, bool showProgressBar)
		{
			// Properties and markers are written into the loaded file before SaveAs, so they are
			// part of the saved file.
			SaveFileProperties();
			SaveMarkerData();
			IrLoaded.File.SaveAs(newFileName, log, showProgressBar);
			fileName = newFileName;
			// This clears the flag only when dirty changes are allowed.
			Dirty = false;
		}
		public override bool AllowDirtyChanges
		{
			get
			{
				return allowDirtyChanges;
			}
			set
			{
				allowDirtyChanges = value;
			}
		}
		public override bool Dirty
		{
			get
			{
				return dirty;
			}
			set
			{
				// The new value is ignored while AllowDirtyChanges is false. ImageChanged is
				// raised whenever the image is dirty after the set, even if nothing changed.
				if (AllowDirtyChanges && dirty != value)
				{
					dirty = value;
					if (DirtyChanged != null)
					{
						DirtyChanged(this, new EventArgs());
					}
				}
				if (dirty)
				{
					RaiseImageChangedEvent();
				}
			}
		}
		public Icon DocumentIcon
		{
			get
			{
				return GetIcon();
			}
		}
		protected virtual Icon GetIcon()
		{
			Icon res = SmartView.Base.Settings.Icons.IRFile;
			if (Annotations != null && Annotations.Categories.Count > 0)
			{
				res = SmartView.Base.Settings.Icons.IRFileAnnotated;
			}
			return res;
		}
		#endregion IsiImage members




		/// <summary>
		/// Returns the main nemesis image.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// Returns an image of the thermal sensor data.
		/// </returns>
		/// <seealso>Class Image</seealso>
		public override System.Drawing.Image MainImage
		{
			get
			{
				if (!imageIsValid)
				{
					DrawMainImage();
				}
				return mainNemesisImage;
			}
			set
			{
				// The first assignment, or a size change, invalidates the radiometric area.
				if (mainNemesisImage == null)
				{
					radiometricAreaIsValid = false;
				}
				else if (mainNemesisImage.Size != value.Size)
				{
					radiometricAreaIsValid = false;
				}
				mainNemesisImage = value;
			}
		}

		/// <summary>
		/// Gets the expected size of the radiometric image.
		/// </summary>
		/// <param name="adjustForRotation">if set to <c>true</c>, the horizontal and vertical pixel numbers
		/// are swapped if the image is rotated this many degrees.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		private System.Drawing.Size GetDesiredMainImageSize(bool adjustForRotation)
		{
			System.Drawing.Size result;

			int width = IRFrameColumns;
			int height = IRFrameRows;

			// The camera family picks the size, with 640x480 as the default. Nighthawk uses the
			// sensor width. Flexcam uses a square result when frame columns equal rows.
			switch (Attributes.CameraInfo.IRCameraFamily)
			{
				// our image will mimic the actual
				// IR radiometric pixel areas
				case IR_CAMERA_FAMILY.DIAMOND:
					result = this.Attributes.IRBitmapSize;
					break;

				default:
					result = new System.Drawing.Size(640, 480);
					break;

				case IR_CAMERA_FAMILY.EXPORESOLUTIONSAFETY:
					if (PIPMode)
						result = new System.Drawing.Size(640, 480);
					else
						result = new System.Drawing.Size(640, 480);
					break;

				case IR_CAMERA_FAMILY.NIGHTHAWK:
					switch (Attributes.CameraInfo.IRSensorSize.Width)
					{
						case 80:
							result = new System.Drawing.Size(240, 240);
							break;
						case 60:
							result = new System.Drawing.Size(240, 320);
							break;
						default: // Nighthawk 3 fix part 2
							result = new System.Drawing.Size(240, 320);
							break;
					}
					break;

				case IR_CAMERA_FAMILY.FLEXCAM:
					if (width == height)
					{
						result = new System.Drawing.Size(480, 480);
					}
					else
					{
						result = new System.Drawing.Size(640, 480);
					}
					break;

				case IR_CAMERA_FAMILY.SCOPEPRO:
					if (Attributes.CameraInfo.IRSensorSize.Width != 1280)
					{
						result = new System.Drawing.Size(640, 480);
					}
					else
					{
						result = Attributes.CameraInfo.IRSensorSize;
					}
					break;

				// 320x240 or 640x480
				case IR_CAMERA_FAMILY.VIS2:

					// VIS2 sizing depends on whether the full visible image is 320 pixels wide.
					System.Drawing.Image newImage = GetVisibleLightImage(new System.Drawing.Size(-1, -1), CropSize.Full, 0);
					if (newImage != null && newImage.Width == 320)
					{
						if (PIPMode)
							result = new System.Drawing.Size(320, 240);
						else
							result = new System.Drawing.Size(640, 480);
					}
					else
					{
						result = new System.Drawing.Size(640, 480);
					}
					break;
			}

			if (adjustForRotation)
			{
				// Only 90 and 270 degrees swap width and height.
				switch ((int)Angle)
				{
					case 90:
					case 270:
						result = new System.Drawing.Size(result.Height, result.Width);
						break;
				}
			}

			return result;
		}
	}
}
