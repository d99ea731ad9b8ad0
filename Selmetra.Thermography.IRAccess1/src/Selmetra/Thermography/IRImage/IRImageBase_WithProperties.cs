/*
 * Shared base for IR image types, built on the loader access of IRLoadableBase. It lazily reads
 * the image's meter data segment and exposes named text properties such as Title, Comments,
 * Severity and PresentationSettings. It also declares the abstract marker, blending, temperature
 * and device queries that each concrete image type supplies. Named properties live in text
 * segments that the loader finds by name; reading one never creates it, while setting one creates
 * a text segment when none exists. _meterData owns the meter data object, and it is disposed
 * together with the loader when the image is disposed.
 */
using System.Drawing;
using System.Runtime.ExceptionServices;
using ClrMarshal;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.IRImage
{
	abstract class IRImageBase_WithProperties : IRLoadableBase, IBlendingLevelControl, IIRMarkersData
	{
		/// <summary>
		/// Starts empty and is filled on the first MeterData read; disposing it disposes the meter
		/// data when that object is disposable.
		/// </summary>
		protected readonly MeterDataHandle _meterData;

		protected IRImageBase_WithProperties(LoaderHandle loader)
			: base(loader)
		{
			_meterData = new MeterDataHandle();
		}

		public virtual IRData.IFWCSData MeterData
		{
			get
			{
				// When the file has no ST_FWCS segment, ReadFwcsSegment yields null and the handle
				// stays empty, so the lookup is repeated on each later access.
				if (null == _meterData.GetHandle())
				{
					_meterData.reset(ReadFwcsSegment(SegmentType.ST_FWCS, null));
				}
				return _meterData.GetHandle();
			}
		}

		public void Placeholder()
		{
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				// base.Dispose disposes the loader; the finally still disposes the meter data when
				// that call throws.
				try
				{
					base.Dispose(disposing);
				}
				finally
				{
					_meterData.Dispose();
				}
			}
			else
			{
				// On the finalizer path neither handle is touched here, and the base does nothing
				// for false either.
				base.Dispose(false);
			}
		}

		#region IIRMarkersData Implementation

		/// <summary>
		/// For markers, Get and Create methods report a status through err, while Delete methods
		/// return one.
		/// </summary>
		public abstract IIRRectMarkerSetup GetCenterBox();
		public abstract IIRPointMarkerSetup GetCenterPoint();

		public abstract IIRPointMarkerSetup GetHotPoint();
		public abstract IIRPointMarkerSetup GetColdPoint();

		public abstract int GetPointMarkersCount();
		public abstract IIRMarkerSetup GetPointMarker(int markerIdx, ref int err);
		public abstract IIRMarkerSetup CreatePointMarker(string markerName, ref int err);
		public abstract int DeletePointMarker(int markerIdx);

		public abstract int GetRectMarkersCount();
		public abstract IIRMarkerSetup GetRectMarker(int markerIdx, ref int err);
		public abstract IIRMarkerSetup CreateRectMarker(string markerName, ref int err);
		public abstract int DeleteRectMarker(int markerIdx);

		public abstract int GetLineMarkersCount();
		public abstract IIRMarkerSetup GetLineMarker(int markerIdx, ref int err);
		public abstract IIRMarkerSetup CreateLineMarker(string markerName, ref int err);
		public abstract int DeleteLineMarker(int markerIdx);

		public abstract int GetEllipseMarkersCount();
		public abstract IIRMarkerSetup GetEllipseMarker(int markerIdx, ref int err);
		public abstract IIRMarkerSetup CreateEllipseMarker(string markerName, ref int err);
		public abstract int DeleteEllipseMarker(int markerIdx);

		public abstract int GetPolygonMarkersCount();
		public abstract IIRMarkerSetup GetPolygonMarker(int markerIdx, ref int err);
		public abstract IIRMarkerSetup CreatePolygonMarker(string markerName, ref int err);
		public abstract int DeletePolygonMarker(int markerIdx);

		public abstract int DeleteMarker(IIRMarkerSetup marker);
		public abstract int DeleteAllMarkers(int markerTypeSelector);

		#endregion IIRMarkersData Implementation

		#region IBlendingLevelControl Implementation

		/// <summary>
		/// Returns true if the image supports annotations presentation level being modified
		/// </summary>
		public abstract bool IsBlendingLevelAdjustmentSupported();

		/// <summary>
		/// Returns the currently selected blending percent
		/// </summary>
		public abstract int GetImageTypeCompatibleBlendingLevelValue();

		/// <summary>
		/// Returns the blending percent for full IR
		/// </summary>
		public abstract int GetImageTypeCompatibleBlendingLevelValueForFullIR();

		/// <summary>
		/// Returns the blending percent for full VL
		/// </summary>
		public abstract int GetImageTypeCompatibleBlendingLevelValueForFullVL();

		/// <summary>
		/// Change the blending level to the provided value
		/// </summary>
		public abstract void SetImageTypeCompatibleBlendingLevelValue(int blendingLevel);
		#endregion IBlendingLevelControl Implementation

		/// <summary>
		/// Each getter and setter goes through GetNamedProperty or SetNamedProperty with the
		/// property's segment name. A getter therefore returns null when the file has no such
		/// segment, while a setter creates it.
		/// </summary>
		public virtual string GetTitle() { return GetNamedProperty("Title"); }
		public virtual string SetTitle(string titleStr) { return SetNamedProperty("Title", titleStr); }

		public virtual string GetComments() { return GetNamedProperty("Comments"); }
		public virtual string SetComments(string commentStr) { return SetNamedProperty("Comments", commentStr); }

		public virtual string GetPresentationSettings() { return GetNamedProperty("PresentationSettings"); }
		public virtual string SetPresentationSettings(string str) { return SetNamedProperty("PresentationSettings", str); }
		public abstract string GetPresentationSettingsValue(string keyName);

		/// <summary>
		/// Returns the segment object itself, creating it first only when createIfNotExists is
		/// true.
		/// </summary>
		public virtual IStringProperty GetCommentsProperty(bool createIfNotExists) { return GetNamedPropertySegment("Comments", createIfNotExists); }

		public virtual IStringProperty GetTitleProperty(bool createIfNotExists) { return GetNamedPropertySegment("Title", createIfNotExists); }

		public virtual string GetSeverity() { return GetNamedProperty("Severity"); }
		public virtual string SetSeverity(string severityStr) { return SetNamedProperty("Severity", severityStr); }

		public abstract bool ContainsAudioSegment();
		/// <summary>
		/// A named text segment index of 0 or more means the segment was found; a negative index
		/// means it is absent.
		/// </summary>
		public virtual bool ContainsUserAnnotationsSegment() { return GetLoader().FindNamedTextSegment("UserAnnotations_Converted") >= 0; }
		public abstract bool GetShowRadiometricAnnotations();
		public abstract void SetShowRadiometricAnnotations(bool showFlag);

		// The units temperatures are given in: the units asked for, or the image's default units
		// when no real unit is asked for.
		protected TemperatureUnit GetTemperatureDataUnits(TemperatureUnit desiredTempUnits)
		{
			switch (desiredTempUnits)
			{
				case TemperatureUnit.Celsius:
				case TemperatureUnit.Fahrenheit:
				case TemperatureUnit.Kelvin:
					return desiredTempUnits;
				// Any other unit value falls back to the image default; for example, asking for
				// Kelvin returns Kelvin, while a value outside the three real units returns
				// GetDefaultTempUnits().
				default:
					return GetDefaultTempUnits();
			}
		}

		public abstract TemperatureUnit GetDefaultTempUnits();
		public abstract void SetDefaultTempUnits(TemperatureUnit desiredTempUnits);

		public abstract Size GetIRBitmapSize();

		public abstract Rectangle GetIRBitmapRect();
		public abstract Rectangle GetIRAreaRect();

		public abstract Size GetTIDeviceIRSensorSize();
		public abstract Size GetTIDeviceModelIRSensorSize();

		public abstract Size GetControlImageSize();

		public abstract float GetCenterPointTempC(int frameIndex);
		public abstract float GetAvgTempC(int frameIndex);
		public abstract Rectangle GetColdPointIRSensorLocation(int frameIndex);
		public abstract float GetColdPointTempC(int frameIndex);
		public abstract Rectangle GetHotPointIRSensorLocation(int frameIndex);
		public abstract float GetHotPointTempC(int frameIndex);
		
		public abstract float GetEmissivity();
		public abstract float SetEmissivity(float newEmissivity);
		
		public abstract float GetBackgroundTemp(TemperatureUnit desiredTempUnits);
		public abstract float SetBackgroundTemp(float newBgTemp, TemperatureUnit newBgTempUnits);
		public abstract float GetBackgroundTempC();
		public abstract long GetCaptureDateTimeInWindowsFormat();
		public abstract long GetTIDeviceCalibrationDateInWindowsFormat();
		public abstract long GetCalibrationDate();
		public abstract string GetTIDeviceModelName();
		public abstract string GetTIDeviceSerialNumber();
		public abstract IRLENS_TYPE GetIRLensType();
		public abstract string GetIRLensDescription();
		public abstract string GetIRLensSerialNumber();
		public abstract float GetCalRangeMinTempC(int selectedRange);
		public abstract float GetCalRangeMaxTempC(int selectedRange);

		/// <summary>
		/// Tests for the same ST_FWCS segment that MeterData reads, without loading it.
		/// </summary>
		public virtual bool ContainsCNXReadings() { return GetLoader().FindFirstSegmentOfType(SegmentType.ST_FWCS) >= 0; }

		// The image's named text properties (Title, Comments, Severity, PresentationSettings) are
		// text segments of the file named after the property.
		protected IStringProperty GetNamedPropertySegment(string name, bool createIfNotExists)
		{
			IS2Loader loader = GetLoader();
			// An existing segment is reused; a new one is made only when none is found and
			// creation is allowed.
			int idx = loader.FindNamedTextSegment(name);
			if (idx >= 0)
				return loader.GetStringPropertyAt(idx, null);
			if (!createIfNotExists)
				return null;
			int err = 0;
			TextDataSegment segment = loader.CreateTextDataSegment(SegmentType.ST_TEXT_BLOB, ref err);
			// The new text segment is named after the property so that later FindNamedTextSegment
			// calls for this name can locate it; a nonzero result from SetPropertyName counts as
			// failure and yields null.
			if (null == segment || 0 != segment.SetPropertyName(name))
				return null;
			return segment;
		}

		// The named property through the caller's cache: looked up (and made when asked) only
		// while the cache is empty.
		protected IStringProperty GetNamedProperty(ref IStringProperty cachedProperty, string name, bool createIfNotExists)
		{
			// Only a null cache triggers a lookup. A failed lookup leaves the cache null and is
			// retried on the next call, while a found segment is reused without asking the loader
			// again.
			if (null == cachedProperty)
				cachedProperty = GetNamedPropertySegment(name, createIfNotExists);
			return cachedProperty;
		}

		protected string GetNamedProperty(string name)
		{
			// Read-only lookup: passing false means a missing property is reported as null rather
			// than created.
			IStringProperty property = GetNamedPropertySegment(name, false);
			return null == property ? null : property.GetPropertyValue();
		}

		// Returns the value kept, or null when it could not be stored.
		protected string SetNamedProperty(string name, string value)
		{
			// Creates the segment if needed and stores the value, then reads it back so the caller
			// gets what the segment now holds.
			IStringProperty property = GetNamedPropertySegment(name, true);
			if (null == property || 0 != property.SetPropertyValue(value))
				return null;
			return property.GetPropertyValue();
		}
	}
}
