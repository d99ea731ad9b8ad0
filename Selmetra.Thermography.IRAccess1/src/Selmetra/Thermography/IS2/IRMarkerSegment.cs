/*
 * Abstract base for annotation markers stored as configurable data segments, holding what every
 * marker shares: emissivity, background temperature, a visibility flag and an optional label.
 * Subclasses supply the annotation type, the fixed part of the size and the byte layout.
 * CreateIRMarkerSegment maps a segment type to a point, rectangle, line, ellipse or polygon marker
 * and reports the outcome through err. Serialization is big-endian for the Gladiator device family
 * and uses the loader's own serializer otherwise.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
    abstract partial class IRMarkerSegment : DataSegmentWithConfiguration, IIRMarkerSetup
    {
        protected float m_Emissivity;           // Emissivity of the point.
        protected float m_BgTempC;              // Background temperature rendering of reflected energy.
        protected Boolean m_Visible;            // A visibility flag for this annotation.
        protected readonly StringHandle m_MarkerLabel;  // Text

        // A visible marker with no label yet; emissivity and background are set by the loader
        // or the caller.
        protected IRMarkerSegment(DemandLoad_Interface loader) : base(loader)
        {
            // The label starts unset, so GetLabel returns an empty string and the label takes 0
            // bytes.
            m_MarkerLabel = new StringHandle();
            m_Visible = true;
        }
        
        public abstract SegmentType
        GetRadiometricAnnotationType();

        protected abstract int
        GetMinSegmentSize();

        static public IRMarkerSegment
        CreateIRMarkerSegment(SegmentType st, DemandLoad_Interface loader, ref int err)
        {
            // The new marker is held in a handle while it is built; unknown types return before
            // the handle holds anything.
            using (MarkerSegmentHandle h = new MarkerSegmentHandle())
            {
                try
                {
                    switch (st)
                    {
                        case SegmentType.POINT_MARK_DATA:
                            h.reset(new PointMarkerSegment(loader));
                            break;

                        case SegmentType.RECT_MARK_DATA:
                            h.reset(new RectMarkerSegment(loader));
                            break;

                        case SegmentType.LINE_MARK_DATA:
                            h.reset(new LineMarkerSegment(loader));
                            break;

                        case SegmentType.ELLIPSE_MARK_DATA:
                            h.reset(new EllipseMarkerSegment(loader));
                            break;

                        case SegmentType.POLYGON_MARK_DATA:
                            h.reset(new PolygonMarkerSegment(loader));
                            break;

                        default:
                            // An unsupported type gives err -2005 and null.
                            err = -2005;
                            return null;
                    }
                }
                catch (OutOfMemoryException)
                {
                    // A failed construction leaves the handle empty.
                    h.reset(null);
                }

                // err is 0 when a marker was built and 8 otherwise; the marker is then taken out
                // of the handle before the handle is disposed.
                err = h.get() != null ? 0 : 8;
                return h.release();
            }
        }

        protected override LibSupport1.DataSerializer
        GetImageTypeSpecificSerializer()
        {
            // The Gladiator family always serializes big-endian, whatever the loader reports.
            if(m_loader.GetDetectedTIDeviceFamily() == TI_FAMILY.GLADIATOR_TI_FAMILY)
                return LibSupport1.DataSerializer.bigEndianDataSerializer;
            
            return m_loader.GetDataSerializer();
        }

        protected virtual Int32 GetSizeBytesRequiredForLabel()
        {
            // Two bytes per character: "Spot1" needs 10 bytes, and no label needs 0.
            return m_MarkerLabel.get() != null ? m_MarkerLabel.get().Length * 2 : 0;
        }
        
        
        #region Implementation of IDataSegment

        protected internal override int
        GetSegmentSize(Int32 fileOffset)
        {
            // The base size is 0, and concrete markers override this.
            return 0;
        }
        #endregion
        #region Implementing IContainer
        public override IConfigDataContainerIRData
        GetConfigData()
        {
            return m_ConfigData.get();
        }
        #endregion

        #region Implementation of IRadiometricAnnotation
        
        public virtual float
        GetEmissivity()
        {
            return m_Emissivity;
        }

        /// <summary>
        /// Any float is accepted here; only the background temperature is range-checked.
        /// </summary>
        public virtual int
        SetEmissivity(float em)
        {
            m_Emissivity = em;
            return 0;
        }

        public virtual float
        GetBgTempC()
        {
            return m_BgTempC;
        }

        public virtual int
        SetBgTempC(float bgTempC)
        {
            // An invalid temperature returns 13 and keeps the previous value.
            if (!IRImage.TempHelpers.IsValidTempC(bgTempC))
            {
                return 13;
            }

            m_BgTempC = bgTempC;
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean
        GetVisible()
        {
            return m_Visible;
        }

        public virtual void 
        SetVisible([MarshalAs(UnmanagedType.U1)]Boolean visible)
        {
            m_Visible = visible;
        }

        public virtual int
        GetMarkerType()
        {
            return (Int32)GetRadiometricAnnotationType();
        }

        public virtual string
        GetLabel()
        {
            String l = m_MarkerLabel.get();
            // An unset label reads as an empty string, never null.
            return l != null ? l : string.Empty;
        }

        public virtual Int32 
        SetLabel(String label)
        {
            if (label == null)
            {
                // Null clears the label without a length check.
                m_MarkerLabel.reset(null);
                return 0;
            }

            Int32 lengthInfo = 0;
            Int32 errorCode = 0;
            // CheckStringLength returns null to reject the label; its error code is then returned
            // and the old label kept.
            String newLabel = Module1.CheckStringLength(label, ref lengthInfo, ref errorCode);
            if (newLabel == null)
                return errorCode;

            m_MarkerLabel.reset(newLabel);
            return 0;
        }

        #endregion

        /// <summary>
        /// The finalizer path only runs base disposal. The disposing path releases the label in
        /// finally, even if base disposal throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]Boolean disposing)
        {
            if (disposing == false)
            {
                base.Dispose(false);
                return;
            }

            try
            {
                base.Dispose(true);
            }
            finally
            {
                ((IDisposable)m_MarkerLabel).Dispose();
            }
        }
    }
}
