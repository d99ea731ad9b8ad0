/*
 * Wraps one measurement marker on an infrared image. It can be a standard marker (center box, full
 * sensor, center, hottest or coldest point) or a user-defined point, rectangle, ellipse, line or
 * polygon, built by New from protocol-buffer shape objects. Geometry getters and setters read and
 * write the pixel indices held in those shape objects. Setters that store new coordinates, and
 * changed emissivity or background values, clear the per-frame statistics cache. Statistics are
 * computed lazily: a getter finds the frame's entry invalid, and RecomputeStatistics either walks
 * a raster of the marker or scans the whole frame, then stores min, max, average, deviation, pixel
 * count and extreme locations. Emissivity and background temperature come from the parent image
 * whenever the marker uses image settings.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.Utilities;
using Selmetra.Thermography.IRAccess.Utilities.Mathematics;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  /// <summary>
  /// Implements EmissivityBGTempTransmission itself, so the marker can be handed to the temperature
  /// source as the emissivity, background and transmission provider when it does not use image
  /// settings.
  /// </summary>
  public class IRMarker_Implementation : IRMarker, IRMarker2, EmissivityBGTempTransmission
  {
    /// <summary>
    /// Per-frame statistics plus one reusable raster iterator. RecomputeStatistics fills it, and
    /// storing new coordinates clears all of it.
    /// </summary>
    private IRMarker_Implementation.MarkerStatsCache _markerStats = new IRMarker_Implementation.MarkerStatsCache();
    private IRImg _parent;
    /// <summary>
    /// True for the built-in marker kinds. It decides whether State returns the bare shape object
    /// or the wrapper.
    /// </summary>
    private bool _standardType;
    /// <summary>
    /// Holds the shape objects. For standard markers only markerRectangle or markerPoint is set;
    /// for user markers, whichever fields the source provided.
    /// </summary>
    private USER_DEFINED_MARKER_WRAPPER _bufferData;
    private ImageTemperatureSource _temperatureSource;
    /// <summary>
    /// Taken from the active shape's characteristics at load time. Name, Visible, emissivity,
    /// background, the image-settings flag and the settings XML are all read and written through
    /// this field.
    /// </summary>
    private MARKER_COMMON_CHARACTERISTICS _commonCharacteristics;
    /// <summary>
    /// Created on first ConfigData access from the stored settings XML. It stays null until then,
    /// and PrepareForSerialization then skips the write-back.
    /// </summary>
    private ConfigData_Implementation _configData;
    /// <summary>
    /// Stays INVALID until LoadFrom recognizes the source data.
    /// </summary>
    private IR_MARKER_TYPE _markerType = IR_MARKER_TYPE.INVALID;

    /// <summary>
    /// Returns null only for null source data. Otherwise it returns the new marker even when
    /// LoadFrom does not recognize the data; such a marker has Type INVALID and a null IRImage.
    /// </summary>
    public static IRMarker_Implementation New(
      IRImg parent,
      bool isStandardType,
      IR_MARKER_TYPE standardMarkerType,
      object srcData,
      ImageTemperatureSource temperatureSource,
      string optionalID = null)
    {
      IRMarker_Implementation markerImplementation = null;
      if (srcData != null)
      {
        markerImplementation = new IRMarker_Implementation();
        markerImplementation.LoadFrom(parent, isStandardType, standardMarkerType, srcData, temperatureSource, optionalID);
      }
      return markerImplementation;
    }

    /// <summary>
    /// Fills the wrapper and marker type from a source object and returns whether it was
    /// recognized. Parent, temperature source, standard flag and ID are assigned only on success.
    /// </summary>
    private bool LoadFrom(
      IRImg parent,
      bool isStandardType,
      IR_MARKER_TYPE standardMarkerType,
      object marker,
      ImageTemperatureSource temperatureSource,
      string optionalID)
    {
      bool recognized = false;
      if (isStandardType)
      {
        this._bufferData = new USER_DEFINED_MARKER_WRAPPER();
        // Standard markers accept only rectangle-backed types (centerBox, imageArea) and
        // point-backed types (centerPoint, hotSpot, coldSpot). Any other standardMarkerType leaves
        // recognized false.
        switch (standardMarkerType)
        {
          case IR_MARKER_TYPE.STD_CENTER_BOX:
          case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
            this._markerType = standardMarkerType;
            // Only the rectangle slot of the fresh wrapper is filled, so State and the geometry
            // methods see a rectangle.
            this._bufferData.markerRectangle = marker as USER_DEFINED_MARKER_RECTANGLE;
            this._commonCharacteristics = this._bufferData.markerRectangle.characteristics;
            recognized = true;
            break;
          case IR_MARKER_TYPE.STD_CENTER_POINT:
          case IR_MARKER_TYPE.STD_HOTTEST_POINT:
          case IR_MARKER_TYPE.STD_COLDEST_POINT:
            this._markerType = standardMarkerType;
            this._bufferData.markerPoint = marker as USER_DEFINED_MARKER_POINT;
            this._commonCharacteristics = this._bufferData.markerPoint.characteristics;
            recognized = true;
            break;
        }
      }
      else if (marker != null)
      {
        this._markerType = IR_MARKER_TYPE.INVALID;
        // A complete wrapper is adopted as is, keeping whatever shape fields it already carries.
        if (marker is USER_DEFINED_MARKER_WRAPPER definedMarkerWrapper)
        {
          this._bufferData = definedMarkerWrapper;
        }
        else
        {
          // A bare shape object goes into a fresh wrapper. Each as-cast leaves its slot null
          // unless the object is of that shape type.
          this._bufferData = new USER_DEFINED_MARKER_WRAPPER();
          this._bufferData.markerPoint = marker as USER_DEFINED_MARKER_POINT;
          this._bufferData.markerRectangle = marker as USER_DEFINED_MARKER_RECTANGLE;
          this._bufferData.markerEllipse = marker as USER_DEFINED_MARKER_POINT_ELLIPSE;
          this._bufferData.markerPolygon = marker as USER_DEFINED_MARKER_POINT_POLYGON;
          this._bufferData.markerLine = marker as USER_DEFINED_MARKER_POINT_LINE;
        }
        // The checks run in the order point, rectangle, ellipse, line, polygon, and each
        // overwrites the previous one. A wrapper holding several shapes is therefore treated as
        // the last one found: point plus polygon yields POLYGON with the polygon's
        // characteristics.
        if (this._bufferData.markerPoint != null)
        {
          this._markerType = IR_MARKER_TYPE.POINT;
          this._commonCharacteristics = this._bufferData.markerPoint.characteristics;
        }
        if (this._bufferData.markerRectangle != null)
        {
          this._markerType = IR_MARKER_TYPE.RECTANGLE;
          this._commonCharacteristics = this._bufferData.markerRectangle.characteristics;
        }
        if (this._bufferData.markerEllipse != null)
        {
          this._markerType = IR_MARKER_TYPE.ELLIPSE;
          this._commonCharacteristics = this._bufferData.markerEllipse.characteristics;
        }
        if (this._bufferData.markerLine != null)
        {
          this._markerType = IR_MARKER_TYPE.LINE;
          this._commonCharacteristics = this._bufferData.markerLine.characteristics;
        }
        if (this._bufferData.markerPolygon != null)
        {
          this._markerType = IR_MARKER_TYPE.POLYGON;
          this._commonCharacteristics = this._bufferData.markerPolygon.characteristics;
        }
        // If no shape field is set the type stays INVALID, which is the only way this branch
        // fails.
        recognized = this._markerType != IR_MARKER_TYPE.INVALID;
      }
      if (recognized)
      {
        this._parent = parent;
        this._temperatureSource = temperatureSource;
        this._standardType = isStandardType;
        this.OptionalID = optionalID;
        // Standard markers are put onto image emissivity, background and transmission at load.
        // SetEmissivity or SetBackgroundTemp can later turn that off.
        if (this._standardType)
        {
          this._markerType = standardMarkerType;
          this._commonCharacteristics.useImageEBT = true;
        }
      }
      return recognized;
    }

    /// <summary>
    /// Copies the presentation settings into the characteristics XML so they travel with State;
    /// call it before serializing. If ConfigData was never read, the XML already held is left
    /// untouched.
    /// </summary>
    public void PrepareForSerialization()
    {
      if (this._configData == null)
        return;
      this._commonCharacteristics.presentationSettingsXML = this._configData.GetSerializedState();
    }

    /// <summary>
    /// Returns the object to persist. Standard markers give back the bare rectangle or point shape.
    /// Every other type, INVALID included, gives the wrapper, even when the marker was loaded from
    /// a bare shape.
    /// </summary>
    public object State
    {
      get
      {
        object state;
        switch (this._markerType)
        {
          case IR_MARKER_TYPE.STD_CENTER_BOX:
          case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
            state = this._bufferData.markerRectangle;
            break;
          case IR_MARKER_TYPE.STD_CENTER_POINT:
          case IR_MARKER_TYPE.STD_HOTTEST_POINT:
          case IR_MARKER_TYPE.STD_COLDEST_POINT:
            state = this._bufferData.markerPoint;
            break;
          default:
            state = this._bufferData;
            break;
        }
        return state;
      }
    }

    public IR_MARKER_TYPE Type => this._markerType;

    public IRImg IRImage => this._parent;

    public bool IsStandard => this._standardType;

    public bool IsOrphan => false;

    public string Name
    {
      get => this._commonCharacteristics.markerName;
      set => this._commonCharacteristics.markerName = value;
    }

    public bool Visible
    {
      get => this._commonCharacteristics.markerEnabledFlag;
      set => this._commonCharacteristics.markerEnabledFlag = value;
    }

    public double GetEmissivity()
    {
      // Uses the parent image's emissivity when the marker follows image settings or stores
      // exactly 0.
      if (this._commonCharacteristics.useImageEBT || 0.0 == this._commonCharacteristics.markerEmissivity)
        return ((EmissivityBGTempTransmission) this._parent).GetEmissivity();
      // A stored value outside 0..1 is read as a percentage, divided by 100, clamped to 0.01..1
      // and written back. So 95 becomes 0.95; 150 becomes 1.5 and then 1; -5 becomes -0.05 and
      // then 0.01.
      if (this._commonCharacteristics.markerEmissivity < 0.0 || this._commonCharacteristics.markerEmissivity > 1.0)
      {
        float markerEmissivity = this._commonCharacteristics.markerEmissivity / 100f;
        if (markerEmissivity > 0.01 && markerEmissivity <= 1.0)
          this._commonCharacteristics.markerEmissivity = markerEmissivity;
        else if (markerEmissivity > 1.0)
          this._commonCharacteristics.markerEmissivity = 1f;
        else
          this._commonCharacteristics.markerEmissivity = 0.01f;
      }
      return this._commonCharacteristics.markerEmissivity;
    }

    /// <summary>
    /// Switches the marker to its own settings even when the value is unchanged. Statistics are
    /// cleared only if the float-rounded value differs from the stored one. The stored float is
    /// returned, so callers see the rounded value.
    /// </summary>
    public double SetEmissivity(double newEmissivity)
    {
      this._commonCharacteristics.useImageEBT = false;
      if (this._commonCharacteristics.markerEmissivity != (float) newEmissivity)
      {
        this._commonCharacteristics.markerEmissivity = (float) newEmissivity;
        this._markerStats.ClearCachedStats(-1);
      }
      return this._commonCharacteristics.markerEmissivity;
    }

    public double GetBackgroundTemp([In] TemperatureUnit desiredTempUnits)
    {
      // Falls back to the image on the same condition as GetEmissivity, including a stored
      // emissivity of 0. Otherwise it converts the Celsius-stored background into the requested
      // unit.
      return this._commonCharacteristics.useImageEBT || 0.0 == this._commonCharacteristics.markerEmissivity ? ((EmissivityBGTempTransmission) this._parent).GetBackgroundTemp(desiredTempUnits) : TemperatureMath.ConvertTemperatureUnits(this._commonCharacteristics.markerBackgroundTempC, TemperatureUnit.Celsius, desiredTempUnits);
    }

    /// <summary>
    /// Stores the background in Celsius as a float whatever the input unit, and returns it
    /// converted back into the caller's unit: 68 F is kept as 20 C and 68 is returned, up to float
    /// rounding. Any call turns off image settings, and a real change clears every frame's
    /// statistics.
    /// </summary>
    public double SetBackgroundTemp([In] double newBgTemp, [In] TemperatureUnit newBgTempUnits)
    {
      this._commonCharacteristics.useImageEBT = false;
      float newBgTempC = (float) TemperatureMath.ConvertTemperatureUnits(newBgTemp, newBgTempUnits, TemperatureUnit.Celsius);
      if (this._commonCharacteristics.markerBackgroundTempC != newBgTempC)
      {
        this._commonCharacteristics.markerBackgroundTempC = newBgTempC;
        this._markerStats.ClearCachedStats(-1);
      }
      return TemperatureMath.ConvertTemperatureUnits(this._commonCharacteristics.markerBackgroundTempC, TemperatureUnit.Celsius, newBgTempUnits);
    }

    public int GetHumidityPercent() => 0;

    public int SetHumidityPercent(int humidityPercent) => 0;

    public int GetDistanceMeters() => 0;

    public int SetDistanceMeters(int distanceMeters) => 0;

    /// <summary>
    /// The marker keeps no transmission value of its own. This call and the
    /// transmission-coefficient calls below go to the parent image.
    /// </summary>
    public float GetHumidityTransmission()
    {
      return ((EmissivityBGTempTransmission) this._parent).GetHumidityTransmission();
    }

    [Obsolete("SensorLocation is deprecated because it doesn't account for IR data files with multiple frames. Use GetSensorLocation() instead.")]
    public Rectangle SensorLocation
    {
      // Reads frame 0 through GetSensorLocation.
      get => this.GetSensorLocation(0);
      set
      {
      }
    }

    /// <summary>
    /// Returns the marker's extent in sensor pixels. Point and box types use the stored rectangle.
    /// A line becomes a rectangle from start to finish whose size may be negative: (10,5) to (4,8)
    /// gives width -6 and height 3. Hottest and coldest points go through GetBoundingBox, which may
    /// recompute statistics to find the extreme pixel. Polygons and INVALID return Rectangle.Empty.
    /// </summary>
    public Rectangle GetSensorLocation(int frameIndex)
    {
      Rectangle sensorLocation = Rectangle.Empty;
      switch (this._markerType)
      {
        case IR_MARKER_TYPE.STD_CENTER_POINT:
        case IR_MARKER_TYPE.STD_CENTER_BOX:
        case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
        case IR_MARKER_TYPE.POINT:
        case IR_MARKER_TYPE.RECTANGLE:
        case IR_MARKER_TYPE.ELLIPSE:
          sensorLocation = this.GetPointRectEllipseCoordinates(frameIndex, true);
          break;
        case IR_MARKER_TYPE.LINE:
          Point startPoint;
          Point endPoint;
          this.GetLineCoordinates(true, out startPoint, out endPoint);
          sensorLocation = new Rectangle(startPoint.X, startPoint.Y, endPoint.X - startPoint.X, endPoint.Y - startPoint.Y);
          break;
        case IR_MARKER_TYPE.STD_HOTTEST_POINT:
        case IR_MARKER_TYPE.STD_COLDEST_POINT:
          sensorLocation = this.GetBoundingBox(frameIndex);
          break;
      }
      return sensorLocation;
    }

    public void SetSensorLocation(int frameIndex, Rectangle newSensorLocation)
    {
    }

    [DispId(11)]
    public Rectangle GetLocationOnIRImageBitmap() => new Rectangle(-1, -1, -1, -1);

    public Rectangle GetLocationOnIRImageBitmap(int frameIndex) => new Rectangle(-1, -1, -1, -1);

    public bool SetLocationOnIRImageBitmap([In] Rectangle IRImgBitmapLocation) => false;

    [DispId(17)]
    public bool IsAnnotated => false;

    [DispId(18)]
    public IRAnnotationsBlock Annotations => null;

    [DispId(19)]
    public IConfigDataContainer ConfigData
    {
      // Created lazily from the characteristics XML and then kept. Later edits live in _configData
      // until PrepareForSerialization copies them back.
      get
      {
        if (this._configData == null)
          this._configData = ConfigData_Implementation.New(this._commonCharacteristics.presentationSettingsXML);
        return (IConfigDataContainer) this._configData;
      }
    }

    public string OptionalID { get; set; }

    /// <summary>
    /// Writes a new boundary into the first shape found among point, rectangle and ellipse; a point
    /// takes only the top-left corner. Rectangles and ellipses are canonicalized and stored with
    /// Right and Bottom as the lower-right index, so GetPointRectEllipseCoordinates rebuilds the
    /// same size: a canonical (2,3,10,4) is stored as UL (2,3) and LR (12,7). Returns false when
    /// none of those shapes exists, as for lines and polygons.
    /// </summary>
    public bool SetPointRectEllipseCoordinates(bool irSensorCoordinates, Rectangle markerBoundary)
    {
      if (this._bufferData.markerPoint != null)
      {
        PointStructure markerPixelIndex = this._bufferData.markerPoint.markerPixelIndex;
        markerPixelIndex.X = markerBoundary.Left;
        markerPixelIndex.Y = markerBoundary.Top;
        // -1 drops every frame's entry and the cached raster iterator, so the next statistics
        // request rasterizes the new shape again.
        this.ClearMarkerStatisticsCache(-1);
        return true;
      }
      Rectangle rect = GeometryHelpers.MakeCanonical(markerBoundary);
      if (this._bufferData.markerRectangle != null)
      {
        this._bufferData.markerRectangle.markerPixelIndexUL.X = rect.Left;
        this._bufferData.markerRectangle.markerPixelIndexUL.Y = rect.Top;
        this._bufferData.markerRectangle.markerPixelIndexLR.X = rect.Right;
        this._bufferData.markerRectangle.markerPixelIndexLR.Y = rect.Bottom;
        this.ClearMarkerStatisticsCache(-1);
        return true;
      }
      if (this._bufferData.markerEllipse != null)
      {
        this._bufferData.markerEllipse.markerPixelIndexUL.X = rect.Left;
        this._bufferData.markerEllipse.markerPixelIndexUL.Y = rect.Top;
        this._bufferData.markerEllipse.markerPixelIndexLR.X = rect.Right;
        this._bufferData.markerEllipse.markerPixelIndexLR.Y = rect.Bottom;
        this.ClearMarkerStatisticsCache(-1);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns the shape's rectangle. A point becomes a 1x1 box; a rectangle or ellipse becomes UL
    /// with size LR minus UL, canonicalized. The point slot is checked first, then rectangle, then
    /// ellipse.
    /// </summary>
    public Rectangle GetPointRectEllipseCoordinates(int frameIndex, bool irSensorCoordinates)
    {
      Rectangle[] rectangleArray = null;
      if (this._bufferData.markerPoint != null)
      {
        PointStructure markerPixelIndex = this._bufferData.markerPoint.markerPixelIndex;
        rectangleArray = new Rectangle[1];
        rectangleArray[0] = new Rectangle(markerPixelIndex.X, markerPixelIndex.Y, 1, 1);
      }
      else if (this._bufferData.markerRectangle != null)
      {
        PointStructure markerPixelIndexUl = this._bufferData.markerRectangle.markerPixelIndexUL;
        PointStructure markerPixelIndexLr = this._bufferData.markerRectangle.markerPixelIndexLR;
        rectangleArray = new Rectangle[1];
        rectangleArray[0] = new Rectangle(markerPixelIndexUl.X, markerPixelIndexUl.Y, markerPixelIndexLr.X - markerPixelIndexUl.X, markerPixelIndexLr.Y - markerPixelIndexUl.Y);
      }
      else if (this._bufferData.markerEllipse != null)
      {
        PointStructure markerPixelIndexUl = this._bufferData.markerEllipse.markerPixelIndexUL;
        PointStructure markerPixelIndexLr = this._bufferData.markerEllipse.markerPixelIndexLR;
        rectangleArray = new Rectangle[1];
        rectangleArray[0] = new Rectangle(markerPixelIndexUl.X, markerPixelIndexUl.Y, markerPixelIndexLr.X - markerPixelIndexUl.X, markerPixelIndexLr.Y - markerPixelIndexUl.Y);
      }
      if (rectangleArray != null)
        rectangleArray[0] = GeometryHelpers.MakeCanonical(rectangleArray[0]);
      // With irSensorCoordinates false and a parent present, the rectangle is mapped to bitmap
      // coordinates using the parent's FractionalZoom and PIPMode. The (-1,-1,-1,-1) result for a
      // missing shape is never mapped.
      if (!irSensorCoordinates && rectangleArray != null && this._parent != null)
        this._parent.MapIRSensorRects2IRBitmapRects(ref rectangleArray, this._parent.FractionalZoom, ((IRImageRenderingInfo) this._parent).PIPMode);
      return rectangleArray != null ? rectangleArray[0] : new Rectangle(-1, -1, -1, -1);
    }

    public bool SetLineCoordinates(bool irSensorCoordinates, Point starPoint, Point endPoint)
    {
      this._bufferData.markerLine.markerPixelIndexStart.X = starPoint.X;
      this._bufferData.markerLine.markerPixelIndexStart.Y = starPoint.Y;
      this._bufferData.markerLine.markerPixelIndexFinish.X = endPoint.X;
      this._bufferData.markerLine.markerPixelIndexFinish.Y = endPoint.Y;
      this.ClearMarkerStatisticsCache(-1);
      return true;
    }

    /// <summary>
    /// Packs start and finish into one rectangle so the rectangle-mapping routine can convert both
    /// points at once. Right and Bottom then recover the finish even for negative sizes: start
    /// (5,5) and finish (2,9) give width -3 and height 4, then Right 2 and Bottom 9.
    /// </summary>
    public void GetLineCoordinates(
      bool irSensorCoordinates,
      out Point startPoint,
      out Point endPoint)
    {
      PointStructure markerPixelIndexStart = this._bufferData.markerLine.markerPixelIndexStart;
      PointStructure markerPixelIndexFinish = this._bufferData.markerLine.markerPixelIndexFinish;
      Rectangle[] rects = new Rectangle[1]
      {
        new Rectangle(markerPixelIndexStart.X, markerPixelIndexStart.Y, markerPixelIndexFinish.X - markerPixelIndexStart.X, markerPixelIndexFinish.Y - markerPixelIndexStart.Y)
      };
      // Only a bitmap-coordinate request touches the parent; sensor-coordinate calls read the
      // stored indices directly.
      if (!irSensorCoordinates)
        this._parent.MapIRSensorRects2IRBitmapRects(ref rects, this._parent.FractionalZoom, ((IRImageRenderingInfo) this._parent).PIPMode);
      startPoint = new Point(rects[0].Left, rects[0].Top);
      endPoint = new Point(rects[0].Right, rects[0].Bottom);
    }

    /// <summary>
    /// Always rasterises frame 0. Each raster line yields its X values at row sensorRow.
    /// </summary>
    public virtual IEnumerable<Point> GetAllSensorPoints()
    {
      // Points are collected eagerly into a list, so the method returns only after the whole
      // raster has been walked.
      List<Point> allSensorPoints = new List<Point>();
      IRasterizedIRMarkerIterator markerRaster = this.GetMarkerRaster(0);
      if (markerRaster != null)
      {
        bool reachedEnd = false;
        int sensorRow;
        int[] firstRasterLine = markerRaster.GetFirstRasterLine(out sensorRow);
        do
        {
          for (int index = 0; index < firstRasterLine.Length; ++index)
            allSensorPoints.Add(new Point(firstRasterLine[index], sensorRow));
          // MoveNext advances the iterator and GetNextRasterLine then reads the row it landed on.
          // The loop ends when either one reports the end.
          reachedEnd = !markerRaster.MoveNext();
          firstRasterLine = markerRaster.GetNextRasterLine(out sensorRow);
          if (firstRasterLine == null)
            reachedEnd = true;
        }
        while (!reachedEnd);
      }
      return allSensorPoints;
    }

    /// <summary>
    /// An empty array is rejected before anything changes, leaving the old outline. Otherwise the
    /// vertex list is emptied and refilled in the given order, and all statistics are cleared.
    /// </summary>
    public bool SetPolygonCoordinates(bool irSensorCoordinates, Point[] polygonPoints)
    {
      if (polygonPoints.Length == 0)
        return false;
      this._bufferData.markerPolygon.markerPixelXIndices.RemoveRange(0, this._bufferData.markerPolygon.markerPixelXIndices.Count);
      for (int index = 0; index < polygonPoints.Length; ++index)
      {
        PointStructure pointStructure = new PointStructure();
        pointStructure.X = polygonPoints[index].X;
        pointStructure.Y = polygonPoints[index].Y;
        this._bufferData.markerPolygon.markerPixelXIndices.Add(pointStructure);
      }
      this.ClearMarkerStatisticsCache(-1);
      return true;
    }

    public Point[] GetPolygonCoordinates(bool irSensorCoordinates)
    {
      // Copies the stored vertices into a new array on each call, in stored order.
      Point[] polygonCoordinates = new Point[this._bufferData.markerPolygon.markerPixelXIndices.Count];
      for (int index = 0; index < polygonCoordinates.Length; ++index)
      {
        PointStructure markerPixelXindex = this._bufferData.markerPolygon.markerPixelXIndices[index];
        polygonCoordinates[index] = new Point(markerPixelXindex.X, markerPixelXindex.Y);
      }
      return polygonCoordinates;
    }

    public float GetTransmissionCorrectionCoefficient()
    {
      return ((EmissivityBGTempTransmission) this._parent).GetTransmissionCorrectionCoefficient();
    }

    public float SetTransmissionCorrectionCoefficient(float transmissionCorrectionCoeff)
    {
      return ((EmissivityBGTempTransmission) this._parent).SetTransmissionCorrectionCoefficient(transmissionCorrectionCoeff);
    }

    public double GetTemperatureValueUnderDifferentAssumptions(
      double temperatureC,
      double origEmiss,
      double origBGTemp,
      double origTransmission,
      double newEmiss,
      double newBGTemp,
      double newTransmission)
    {
      return -274.15;
    }

    public double ConvertSensorValue2TempC(
      int frameIndex,
      float sensorValue,
      float em,
      float bgTempC,
      float transmissionCoeff)
    {
      return -274.15;
    }

    public double ConvertTempC2SensorValue(
      int frameIndex,
      float tempC,
      float em,
      float bgTempC,
      float transmissionCoeff)
    {
      return -274.15;
    }

    public IRasterizedIRMarkerIterator GetMarkerRaster(int frameIndex)
    {
      Size sensorSize;
      return this.GetMarkerRaster(frameIndex, out sensorSize);
    }

    /// <summary>
    /// Chooses how the marker becomes raster rows. Polygons, ellipses and lines are painted into a
    /// sensor-sized bitmap; every other type, including all standard ones, is treated as its
    /// clipped rectangle. sensorSize starts as (-1,-1) and each helper replaces it with the
    /// camera's sensor size.
    /// </summary>
    public IRasterizedIRMarkerIterator GetMarkerRaster(int frameIndex, out Size sensorSize)
    {
      sensorSize = new Size(-1, -1);
      RasterizedIRMarkerIterator_Implementation markerCoordinates = null;
      switch (this._markerType)
      {
        case IR_MARKER_TYPE.POLYGON:
          markerCoordinates = this.GetRasterizedPolygonMarkerCoordinates(out sensorSize);
          break;
        case IR_MARKER_TYPE.ELLIPSE:
          markerCoordinates = this.GetRasterizedEllipseMarkerCoordinates(out sensorSize);
          break;
        case IR_MARKER_TYPE.LINE:
          markerCoordinates = this.GetRasterizedLineMarkerCoordinates(out sensorSize);
          break;
        default:
          markerCoordinates = this.GetRasterizedPointOrRectMarkerCoordinates(frameIndex, out sensorSize);
          break;
      }
      return markerCoordinates != null ? (IRasterizedIRMarkerIterator) markerCoordinates : null;
    }

    /// <summary>
    /// Reads the sensor size from the parent's camera info and always returns true.
    /// </summary>
    private bool GetSensorSize(int frameIndex, out Size sensorSize)
    {
      sensorSize = ((IRImageRenderingInfo) this._parent).CameraInfo.IRSensorSize;
      return true;
    }

    private RasterizedIRMarkerIterator_Implementation GetRasterizedPointOrRectMarkerCoordinates(
      int frameIndex,
      out Size sensorSize)
    {
      RasterizedIRMarkerIterator_Implementation coordinatesIterator = new RasterizedIRMarkerIterator_Implementation();
      Rectangle coordinates = this.GetPointRectEllipseCoordinates(frameIndex, true);
      sensorSize = ((IRImageRenderingInfo) this._parent).CameraInfo.IRSensorSize;
      // Clipping keeps the raster on the sensor. With a 320x240 sensor the clip box is
      // (0,0,319,239), so a 50x50 rectangle at (300,200) becomes 19x39 at (300,200). A rectangle
      // fully off the sensor intersects to empty.
      coordinates.Intersect(new Rectangle(0, 0, sensorSize.Width - 1, sensorSize.Height - 1));
      coordinatesIterator.Init(coordinates);
      return coordinatesIterator;
    }

    private RasterizedIRMarkerIterator_Implementation GetRasterizedLineMarkerCoordinates(
      out Size sensorSize)
    {
      RasterizedIRMarkerIterator_Implementation coordinatesIterator = new RasterizedIRMarkerIterator_Implementation();
      sensorSize = ((IRImageRenderingInfo) this._parent).CameraInfo.IRSensorSize;
      Point startPoint;
      Point endPoint;
      this.GetLineCoordinates(true, out startPoint, out endPoint);
      // The line is drawn white on a black sensor-sized bitmap, and the iterator is given white as
      // the colour that marks raster pixels.
      Bitmap image = new Bitmap(sensorSize.Width, sensorSize.Height, PixelFormat.Format32bppArgb);
      using (Graphics graphics = Graphics.FromImage(image))
      {
        graphics.FillRectangle(Brushes.Black, new Rectangle(new Point(0, 0), sensorSize));
        graphics.DrawLine(Pens.White, startPoint, endPoint);
      }
      coordinatesIterator.Init(image, Color.White.ToArgb());
      return coordinatesIterator;
    }

    private RasterizedIRMarkerIterator_Implementation GetRasterizedEllipseMarkerCoordinates(
      out Size sensorSize)
    {
      RasterizedIRMarkerIterator_Implementation coordinatesIterator = new RasterizedIRMarkerIterator_Implementation();
      sensorSize = ((IRImageRenderingInfo) this._parent).CameraInfo.IRSensorSize;
      // Always reads frame-0 coordinates. The outline is both drawn and filled so pixels on the
      // border join the interior.
      Rectangle coordinates = this.GetPointRectEllipseCoordinates(0, true);
      System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
      path.AddEllipse(coordinates);
      Bitmap image = new Bitmap(sensorSize.Width, sensorSize.Height, PixelFormat.Format32bppArgb);
      using (Graphics graphics = Graphics.FromImage(image))
      {
        graphics.FillRectangle(Brushes.Black, new Rectangle(new Point(0, 0), sensorSize));
        graphics.DrawPath(Pens.White, path);
        graphics.FillPath(Brushes.White, path);
      }
      coordinatesIterator.Init(image, Color.White.ToArgb());
      return coordinatesIterator;
    }

    private RasterizedIRMarkerIterator_Implementation GetRasterizedPolygonMarkerCoordinates(
      out Size sensorSize)
    {
      RasterizedIRMarkerIterator_Implementation coordinatesIterator = new RasterizedIRMarkerIterator_Implementation();
      sensorSize = ((IRImageRenderingInfo) this._parent).CameraInfo.IRSensorSize;
      // Vertices are used in stored order, and the polygon is closed and filled the same way as
      // the ellipse.
      Point[] polygonCoordinates = this.GetPolygonCoordinates(true);
      System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
      path.AddPolygon(polygonCoordinates);
      Bitmap image = new Bitmap(sensorSize.Width, sensorSize.Height, PixelFormat.Format32bppArgb);
      using (Graphics graphics = Graphics.FromImage(image))
      {
        graphics.FillRectangle(Brushes.Black, new Rectangle(new Point(0, 0), sensorSize));
        graphics.DrawPath(Pens.White, path);
        graphics.FillPath(Brushes.White, path);
      }
      coordinatesIterator.Init(image, Color.White.ToArgb());
      return coordinatesIterator;
    }

    [DispId(14)]
    public double GetMinTemp([In] TemperatureUnit desiredTempUnits)
    {
      return this.GetMinTemp(0, desiredTempUnits);
    }

    /// <summary>
    /// Fills the frame's cache entry on demand, then converts the cached Celsius value into the
    /// requested unit. The GetMaxTemp and GetAvgTemp overloads below follow the same pattern.
    /// </summary>
    public double GetMinTemp(int frameIndex, [In] TemperatureUnit desiredTempUnits)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      return TemperatureMath.ConvertTemperatureUnits(this._markerStats.Stat_MinTempC(frameIndex), TemperatureUnit.Celsius, desiredTempUnits);
    }

    /// <summary>
    /// -1 clears every frame and the raster iterator. A specific frame resets only that entry but
    /// still drops the iterator. Returns false only when there is no cache object.
    /// </summary>
    public bool ClearMarkerStatisticsCache(int frameIndex)
    {
      if (this._markerStats == null)
        return false;
      this._markerStats.ClearCachedStats(frameIndex);
      return true;
    }

    [DispId(15)]
    public double GetMaxTemp([In] TemperatureUnit desiredTempUnits)
    {
      return this.GetMaxTemp(0, desiredTempUnits);
    }

    public double GetMaxTemp(int frameIndex, [In] TemperatureUnit desiredTempUnits)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      return TemperatureMath.ConvertTemperatureUnits(this._markerStats.Stat_MaxTempC(frameIndex), TemperatureUnit.Celsius, desiredTempUnits);
    }

    [DispId(16)]
    public double GetAvgTemp([In] TemperatureUnit desiredTempUnits)
    {
      return this.GetAvgTemp(0, desiredTempUnits);
    }

    public double GetAvgTemp(int frameIndex, [In] TemperatureUnit desiredTempUnits)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      return TemperatureMath.ConvertTemperatureUnits(this._markerStats.Stat_AvgTempC(frameIndex), TemperatureUnit.Celsius, desiredTempUnits);
    }

    /// <summary>
    /// Returns the marker's extent with negative sizes flipped to positive. Hottest and coldest
    /// points need the extreme pixel, so they may trigger a full statistics pass. Polygons use the
    /// min and max of their vertices, starting from 10000 and -1: vertices (3,4), (9,2) and (5,8)
    /// give (3,2) with size 6x6.
    /// </summary>
    protected Rectangle GetBoundingBox(int frameIndex)
    {
      Rectangle boundingBox = Rectangle.Empty;
      switch (this._markerType)
      {
        case IR_MARKER_TYPE.STD_CENTER_POINT:
        case IR_MARKER_TYPE.STD_CENTER_BOX:
        case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
        case IR_MARKER_TYPE.POINT:
        case IR_MARKER_TYPE.RECTANGLE:
        case IR_MARKER_TYPE.ELLIPSE:
          boundingBox = this.GetPointRectEllipseCoordinates(frameIndex, true);
          break;
        case IR_MARKER_TYPE.LINE:
          Point startPoint;
          Point endPoint;
          this.GetLineCoordinates(true, out startPoint, out endPoint);
          boundingBox = new Rectangle(startPoint, new Size(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y));
          break;
        case IR_MARKER_TYPE.STD_HOTTEST_POINT:
          if (!this._markerStats.CachedStatsAreValid(frameIndex))
            this.RecomputeStatistics(frameIndex);
          Point maxTempLocation = this._markerStats.Stat_MaxTempLocation(frameIndex);
          boundingBox = new Rectangle(maxTempLocation, new Size(1, 1));
          break;
        case IR_MARKER_TYPE.STD_COLDEST_POINT:
          if (!this._markerStats.CachedStatsAreValid(frameIndex))
            this.RecomputeStatistics(frameIndex);
          Point minTempLocation = this._markerStats.Stat_MinTempLocation(frameIndex);
          boundingBox = new Rectangle(minTempLocation, new Size(1, 1));
          break;
        case IR_MARKER_TYPE.POLYGON:
          Point[] polygonCoordinates = this.GetPolygonCoordinates(true);
          int minY;
          int minX = minY = 10000;
          int maxX;
          int maxY = maxX = -1;
          foreach (Point point in polygonCoordinates)
          {
            minX = Math.Min(minX, point.X);
            maxX = Math.Max(maxX, point.X);
            minY = Math.Min(minY, point.Y);
            maxY = Math.Max(maxY, point.Y);
          }
          boundingBox = new Rectangle(minX, minY, maxX - minX, maxY - minY);
          break;
      }
      // Flips a box given as a corner plus a negative extent: X 10 with width -6 becomes X 4 with
      // width 6.
      if (boundingBox.Width < 0)
      {
        boundingBox.X -= Math.Abs(boundingBox.Width);
        boundingBox.Width = -boundingBox.Width;
      }
      if (boundingBox.Height < 0)
      {
        boundingBox.Y -= Math.Abs(boundingBox.Height);
        boundingBox.Height = -boundingBox.Height;
      }
      return boundingBox;
    }

    /// <summary>
    /// Scans the entire frame, with temperatures taken under the image's EBT, instead of walking a
    /// raster. Strict comparisons keep the first pixel in row order that reaches each extreme.
    /// </summary>
    protected bool RecomputeStatistics_StandardMarker(
      int frameIndex,
      out double avgTempC,
      out double minTempC,
      out double maxTempC,
      out double stdDeviationK,
      out int pixelCount,
      out Point maxTempLocation,
      out Point minTempLocation)
    {
      avgTempC = 0.0;
      // The start values are sentinels that any real temperature replaces: minimum 10000 and
      // maximum -274.15.
      minTempC = 10000.0;
      maxTempC = -274.15;
      stdDeviationK = 0.0;
      pixelCount = 0;
      maxTempLocation = new Point(-1, -1);
      minTempLocation = new Point(-1, -1);
      float[,] temperatureValuesCelsius = this._temperatureSource.GetTemperatureValuesCelsius(frameIndex, false, ((IRImageRenderingInfo) this._parent).EBT);
      if (temperatureValuesCelsius == null)
        return false;
      // The array is indexed [x, y], so dimension 0 gives the width and dimension 1 the height.
      Rectangle rectangle = new Rectangle(0, 0, temperatureValuesCelsius.GetLength(0), temperatureValuesCelsius.GetLength(1));
      StatisticsAccumulator statisticsAccumulator = StatisticsAccumulator.GetEmpty();
      for (int y = 0; y < rectangle.Height; ++y)
      {
        for (int x = 0; x < rectangle.Width; ++x)
        {
          double temperatureC = temperatureValuesCelsius[x, y];
          if (temperatureC < minTempC)
          {
            minTempC = temperatureC;
            minTempLocation.X = x;
            minTempLocation.Y = y;
          }
          if (temperatureC > maxTempC)
          {
            maxTempC = temperatureC;
            maxTempLocation.X = x;
            maxTempLocation.Y = y;
          }
          statisticsAccumulator.AppendValue(temperatureC);
        }
      }
      pixelCount = statisticsAccumulator.SampleCount;
      // An empty frame gives -274.15, the value used throughout this class for "no temperature".
      avgTempC = pixelCount == 0 ? -274.15 : statisticsAccumulator.Average;
      stdDeviationK = statisticsAccumulator.StdDeviation;
      // Hottest and coldest markers move onto their extreme pixel and report only that pixel; the
      // full-sensor marker resizes to the whole frame. Each move clears the whole statistics
      // cache, which is why RecomputeStatistics stores results only afterward.
      switch (this._markerType)
      {
        case IR_MARKER_TYPE.STD_COLDEST_POINT:
          Rectangle coldestPixelBox = new Rectangle(minTempLocation, new Size(1, 1));
          this.SetPointRectEllipseCoordinates(true, coldestPixelBox);
          avgTempC = maxTempC = minTempC;
          pixelCount = 1;
          stdDeviationK = 0.0;
          break;
        case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
          this.SetPointRectEllipseCoordinates(true, rectangle);
          break;
        case IR_MARKER_TYPE.STD_HOTTEST_POINT:
          Rectangle hottestPixelBox = new Rectangle(maxTempLocation, new Size(1, 1));
          this.SetPointRectEllipseCoordinates(true, hottestPixelBox);
          avgTempC = minTempC = maxTempC;
          pixelCount = 1;
          stdDeviationK = 0.0;
          break;
      }
      return true;
    }

    /// <summary>
    /// Computes statistics over the marker's raster. The iterator passed by ref is reused only if
    /// its sensor-area overlap lies inside the current bounding box; otherwise a new raster is
    /// built. On success the iterator used is written back for the next call. Returns false, with
    /// outputs left at their sentinels, when there is no raster or it has no rows.
    /// </summary>
    protected bool RecomputeStatistics_General(
      int frameIndex,
      out double avgTempC,
      out double minTempC,
      out double maxTempC,
      out double stdDeviationK,
      out int pixelCount,
      out Point maxTempLocation,
      out Point minTempLocation,
      ref IRasterizedIRMarkerIterator rasterizedIterator)
    {
      avgTempC = 0.0;
      minTempC = 10000.0;
      maxTempC = -274.15;
      stdDeviationK = 0.0;
      pixelCount = 0;
      maxTempLocation = new Point(-1, -1);
      minTempLocation = new Point(-1, -1);
      StatisticsAccumulator statisticsAccumulator = StatisticsAccumulator.GetEmpty();
      IRasterizedIRMarkerIterator rasterizedIRMarkerIterator = rasterizedIterator;
      Rectangle boundingBox = this.GetBoundingBox(frameIndex);
      Size sensorSize;
      this.GetSensorSize(frameIndex, out sensorSize);
      if (rasterizedIRMarkerIterator != null)
      {
        Rectangle irSensorAreaOverlap = rasterizedIRMarkerIterator.IRSensorAreaOverlap;
        if (!boundingBox.Contains(irSensorAreaOverlap))
          rasterizedIRMarkerIterator = null;
      }
      if (rasterizedIRMarkerIterator == null)
        rasterizedIRMarkerIterator = this.GetMarkerRaster(frameIndex, out sensorSize);
      if (rasterizedIRMarkerIterator != null && rasterizedIRMarkerIterator.RasterLineCount > 0)
      {
        // Widening by one brings the right and bottom edge pixels into the box, because
        // Rectangle.Contains excludes them. A box at column 10 with width 10 then admits columns
        // 10 through 20.
        ++boundingBox.Width;
        ++boundingBox.Height;
        Point point = new Point(boundingBox.Left, boundingBox.Top);
        // The temperature block starts at the box's top-left clamped into the sensor, so pixel
        // (column, row) sits at (column - X, row - Y) in the array.
        Point pointIsWithinRect = GeometryHelpers.MakeSurePointIsWithinRect(point, new Rectangle(0, 0, sensorSize.Width, sensorSize.Height));
        // Temperatures use the marker's own EBT through this object, or the parent's when the
        // marker follows image settings.
        EmissivityBGTempTransmission tempTransmission = (EmissivityBGTempTransmission) this;
        if (this._commonCharacteristics.useImageEBT)
          tempTransmission = (EmissivityBGTempTransmission) this._parent;
        float[,] temperatureValuesCelsius = this._temperatureSource.GetTemperatureValuesCelsius(frameIndex, boundingBox, tempTransmission);
        int rasterLine;
        int[] firstRasterLine = rasterizedIRMarkerIterator.GetFirstRasterLine(out rasterLine);
        // A null temperature block skips the loop, leaving pixelCount 0 and the -274.15 average.
        bool reachedEnd = firstRasterLine == null;
        while (!reachedEnd && temperatureValuesCelsius != null)
        {
          foreach (int sensorColumn in firstRasterLine)
          {
            // A pixel whose lookup throws, for example because it falls outside the returned
            // block, is skipped and not counted.
            try
            {
              if (boundingBox.Contains(sensorColumn, rasterLine))
              {
                int x = sensorColumn - pointIsWithinRect.X;
                int y = rasterLine - pointIsWithinRect.Y;
                double temperatureC = temperatureValuesCelsius[x, y];
                if (temperatureC < minTempC)
                {
                  minTempC = temperatureC;
                  minTempLocation.X = sensorColumn;
                  minTempLocation.Y = rasterLine;
                }
                if (temperatureC > maxTempC)
                {
                  maxTempC = temperatureC;
                  maxTempLocation.X = sensorColumn;
                  maxTempLocation.Y = rasterLine;
                }
                statisticsAccumulator.AppendValue(temperatureC);
              }
            }
            catch (Exception)
            {
            }
          }
          reachedEnd = !rasterizedIRMarkerIterator.MoveNext();
          firstRasterLine = rasterizedIRMarkerIterator.GetNextRasterLine(out rasterLine);
        }
        pixelCount = statisticsAccumulator.SampleCount;
        avgTempC = pixelCount == 0 ? -274.15 : statisticsAccumulator.Average;
        stdDeviationK = statisticsAccumulator.StdDeviation;
        rasterizedIterator = rasterizedIRMarkerIterator;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Refreshes one frame's cache entry and returns whether it was stored. For the STX and DPA
    /// camera families the result is a single reading at the marker's frame-0 top-left, stored with
    /// pixel count 1, zero deviation and (-1,-1) locations. Other families compute under a lock on
    /// this marker, so concurrent recomputations run one at a time.
    /// </summary>
    protected bool RecomputeStatistics(int frameIndex)
    {
      bool cached = false;
      double avgTempC = -274.15;
      double minTempC = -274.15;
      double maxTempC = -274.15;
      double stdDeviationK = 0.0;
      int pixelCount = -1;
      Point maxTempLocation = new Point(-1, -1);
      Point minTempLocation = new Point(-1, -1);
      IRasterizedIRMarkerIterator rasterizedIterator = null;
      IR_CAMERA_FAMILY irCameraFamily = ((IRImageInfo) this._parent).IRCameraFamily;
      if (irCameraFamily == IR_CAMERA_FAMILY.STX || irCameraFamily == IR_CAMERA_FAMILY.DPA)
      {
        Rectangle coordinates = this.GetPointRectEllipseCoordinates(0, true);
        double sensorTemp = this._parent.GetIRSensorTemp(frameIndex, coordinates.X, coordinates.Y, TemperatureUnit.Celsius);
        cached = this._markerStats.CacheStatistics(frameIndex, sensorTemp, sensorTemp, sensorTemp, 0.0, 1, minTempLocation, maxTempLocation, rasterizedIterator);
      }
      else
      {
        lock (this)
        {
          // Hottest, coldest and full-sensor markers scan the whole frame. Every other type,
          // including center point and center box, takes the raster path with the shared cached
          // iterator.
          switch (this._markerType)
          {
            case IR_MARKER_TYPE.STD_HOTTEST_POINT:
            case IR_MARKER_TYPE.STD_COLDEST_POINT:
            case IR_MARKER_TYPE.STD_FULL_IR_SENSOR:
              this.RecomputeStatistics_StandardMarker(frameIndex, out avgTempC, out minTempC, out maxTempC, out stdDeviationK, out pixelCount, out maxTempLocation, out minTempLocation);
              break;
            default:
              rasterizedIterator = this._markerStats.RasterizedIterator;
              this.RecomputeStatistics_General(frameIndex, out avgTempC, out minTempC, out maxTempC, out stdDeviationK, out pixelCount, out maxTempLocation, out minTempLocation, ref rasterizedIterator);
              this._markerStats.RasterizedIterator = rasterizedIterator;
              break;
          }
          // Storing comes after the helpers because standard-marker recomputation moves the
          // marker, which clears every entry. The result is stored as valid even when the helper
          // returned false, so sentinel values stay cached until the next clear.
          cached = this._markerStats.CacheStatistics(frameIndex, avgTempC, minTempC, maxTempC, stdDeviationK, pixelCount, minTempLocation, maxTempLocation, rasterizedIterator);
        }
      }
      return cached;
    }

    [DispId(20)]
    public Point GetMinTempLocation() => this.GetMinTempLocation(0);

    public Point GetMinTempLocation(int frameIndex)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      return this._markerStats.Stat_MinTempLocation(frameIndex);
    }

    [DispId(21)]
    public Point GetMaxTempLocation() => this.GetMaxTempLocation(0);

    public Point GetMaxTempLocation(int frameIndex)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      return this._markerStats.Stat_MaxTempLocation(frameIndex);
    }

    public double GetStdDev(TemperatureUnit desiredTempUnits) => this.GetStdDev(0, desiredTempUnits);

    /// <summary>
    /// A standard deviation is a temperature difference. Kelvin and Celsius share a scale, so the
    /// value is returned as is, while Fahrenheit goes through the dedicated deviation conversion.
    /// Magnitudes up to 0.0001, and any other unit, return 0.0.
    /// </summary>
    public double GetStdDev(int frameIndex, TemperatureUnit desiredTempUnits)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      double stdDeviationK = this._markerStats.Stat_StdDeviationK(frameIndex);
      if (0.0001 < Math.Abs(stdDeviationK))
      {
        switch (desiredTempUnits)
        {
          case TemperatureUnit.Kelvin:
          case TemperatureUnit.Celsius:
            return stdDeviationK;
          case TemperatureUnit.Fahrenheit:
            return TemperatureMath.ConvertStdDeviationTemperatureUnits(stdDeviationK, TemperatureUnit.Celsius, desiredTempUnits);
        }
      }
      return 0.0;
    }

    public int GetTemperaturePixelCount(int frameIndex)
    {
      if (!this._markerStats.CachedStatsAreValid(frameIndex))
        this.RecomputeStatistics(frameIndex);
      // Hottest, coldest and STX or DPA readings store a count of 1, and 0 means no pixel was
      // sampled.
      return this._markerStats.Stat_PixelCount(frameIndex);
    }

    /// <summary>
    /// Statistics for one frame. A fresh entry holds sentinel values and is marked invalid until
    /// CacheStatistics puts a filled, valid entry in its place.
    /// </summary>
    private class MarkerStatsCacheEntry
    {
      public int _cachedFrameIndex = -1;
      public bool _cachedStatsValid;
      public double _stat_avgTempC;
      public double _stat_minTempC;
      public double _stat_maxTempC;
      public double _stdDeviationK;
      public int _pixelCount;
      public Point _minTempLocation;
      public Point _maxTempLocation;

      public MarkerStatsCacheEntry() => this.ClearCachedStats(-1);

      /// <summary>
      /// Resets the entry to sentinels and returns the new validity flag, which is false.
      /// </summary>
      public bool ClearCachedStats(int frameIndex)
      {
        this._stat_avgTempC = this._stat_minTempC = this._stat_maxTempC = -274.15;
        this._stdDeviationK = 0.0;
        this._pixelCount = 0;
        this._minTempLocation.X = this._maxTempLocation.X = -1;
        this._minTempLocation.Y = this._maxTempLocation.Y = -1;
        this._cachedStatsValid = false;
        return this._cachedStatsValid;
      }
    }

    /// <summary>
    /// Maps each frame index to its statistics entry and holds one raster iterator shared by all
    /// frames. Every clear drops that iterator.
    /// </summary>
    private class MarkerStatsCache
    {
      private Dictionary<int, IRMarker_Implementation.MarkerStatsCacheEntry> cache = new Dictionary<int, IRMarker_Implementation.MarkerStatsCacheEntry>();
      private IRasterizedIRMarkerIterator _rasterizedIterator;

      public MarkerStatsCache() => this.ClearCachedStats(-1);

      /// <summary>
      /// Each Stat_ getter returns a sentinel for a frame with no entry: -274.15 for temperatures,
      /// 0.0 for deviation, -1 for the pixel count and (-1,-1) for locations.
      /// </summary>
      public double Stat_AvgTempC(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._stat_avgTempC : -274.15;
      }

      public double Stat_MinTempC(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._stat_minTempC : -274.15;
      }

      public double Stat_MaxTempC(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._stat_maxTempC : -274.15;
      }

      public double Stat_StdDeviationK(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._stdDeviationK : 0.0;
      }

      public int Stat_PixelCount(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._pixelCount : -1;
      }

      public Point Stat_MinTempLocation(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._minTempLocation : new Point(-1, -1);
      }

      public Point Stat_MaxTempLocation(int frameIndex)
      {
        return this.cache.ContainsKey(frameIndex) ? this.cache[frameIndex]._maxTempLocation : new Point(-1, -1);
      }

      public bool CachedStatsAreValid(int frameIndex)
      {
        // A frame counts as valid only if it has an entry whose flag is set. Cleared entries stay
        // in the map but fail this test.
        return this.cache.ContainsKey(frameIndex) && this.cache[frameIndex]._cachedStatsValid;
      }

      /// <summary>
      /// -1 replaces the whole map and returns true. Any other index resets that frame's entry in
      /// place and returns false, and also returns false if the frame has no entry.
      /// </summary>
      public bool ClearCachedStats(int frameIndex)
      {
        this._rasterizedIterator = null;
        if (-1 == frameIndex)
        {
          this.cache = new Dictionary<int, IRMarker_Implementation.MarkerStatsCacheEntry>();
          return true;
        }
        if (this.cache.ContainsKey(frameIndex))
          return this.cache[frameIndex].ClearCachedStats(frameIndex);
        return false;
      }

      public bool CacheStatistics(
        int frameIndex,
        double avgTempC,
        double minTempC,
        double maxTempC,
        double stdDeviationK,
        int pixelCount,
        Point minTempLocation,
        Point maxTempLocation,
        IRasterizedIRMarkerIterator rasterizingIterator)
      {
        // Replaces the frame's entry with a new valid one rather than updating it. It also sets
        // the shared iterator to the one passed, so the last frame computed decides which raster
        // is reused. Always returns true.
        IRMarker_Implementation.MarkerStatsCacheEntry statsCacheEntry = new IRMarker_Implementation.MarkerStatsCacheEntry()
        {
          _cachedFrameIndex = frameIndex,
          _cachedStatsValid = true,
          _stat_avgTempC = avgTempC,
          _stat_minTempC = minTempC,
          _stat_maxTempC = maxTempC,
          _stdDeviationK = stdDeviationK,
          _pixelCount = pixelCount,
          _minTempLocation = minTempLocation,
          _maxTempLocation = maxTempLocation
        };
        this.cache[frameIndex] = statsCacheEntry;
        this._rasterizedIterator = rasterizingIterator;
        return this.cache[frameIndex]._cachedStatsValid;
      }

      /// <summary>
      /// RecomputeStatistics reads this before the raster path and writes it back afterward.
      /// </summary>
      public IRasterizedIRMarkerIterator RasterizedIterator
      {
        get => this._rasterizedIterator;
        set => this._rasterizedIterator = value;
      }
    }
  }
}
