/*
 * Holds the information block of a stored infrared image: scalar settings such as emissivity,
 * background and shutter temperatures, a date stamp and display flags, plus six standard segments
 * and five lists of user markers, all reached through handles. GetSegmentSize adds up the bytes
 * that GetSerializedSegmentData then fills in one allocated buffer: a 41-byte header, the standard
 * segments, the user markers list by list, and three trailing bytes. Both paths, and
 * GetNumAnnotations, treat the block as initialized only when HasStdIRMarkers finds all six
 * standard segments present. The marker methods create, look up and delete markers through static
 * helpers that act on whatever list a handle holds, and they report integer codes with 0 for
 * success.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IRImage;
using Selmetra.Thermography.LibSupport1;
using ClrMarshal;

namespace Selmetra.Thermography.IS2
{
	    /// <summary>
	    /// Information block of a stored infrared image. It holds six standard segments (centre
	    /// point, hot point, cold point, centre box, palette scale, isotherm scale) and five lists
	    /// of user markers, and writes them all into one buffer.
	    /// </summary>
	    internal partial class IRImageInfoDataSegment : DataSegment, IIRImageInfo
	{
	    	/// <summary>
	    	/// Each of the eleven handles is created once here, which lets every handle field be
	    	/// readonly; ResetData later resets all of them to null instead of replacing them.
	    	/// </summary>
	    	public IRImageInfoDataSegment(DemandLoad_Interface loader) : base(loader)
	    	{
	    		m_centerPoint = new MarkerSegmentHandle();
	    		m_hotPoint = new MarkerSegmentHandle();
	    		m_coldPoint = new MarkerSegmentHandle();
	    		m_centerBox = new MarkerSegmentHandle();
	    		m_palScale = new PaletteScaleHandle();
	    		m_isoScale = new IsothermScaleHandle();
	    		m_pointMarkers = new LibObjectHandle();
	    		m_rectMarkers = new LibObjectHandle();
	    		m_lineMarkers = new LibObjectHandle();
	    		m_ellipseMarkers = new LibObjectHandle();
	    		m_polygonMarkers = new LibObjectHandle();
	    	}

		/// <summary>
		/// All of these except m_centerPointWidth are written into the serialized block; ResetData
		/// sets their defaults.
		/// </summary>
		protected bool m_showAnnotations;
		protected byte m_centerPointWidth;
		protected float m_emissivity;
		protected float m_backgroundTemperature;
		protected float m_shutterTemperature;
		protected float m_deltaTE;
		protected long m_dateStamp;
		protected bool m_displayFilename;
		protected byte m_zoomFactor;
		protected TemperatureUnit m_displayTemperatureUnits;
		protected short m_deltaTReferenceIndex;
		protected bool m_deltaTActive;
		/// <summary>
		/// The isotherm handle is read through GetScale, and every other handle through
		/// op_MemberSelection; any of them may yield null, which HasStdIRMarkers checks for.
		/// </summary>
		protected readonly MarkerSegmentHandle m_centerPoint;
		protected readonly MarkerSegmentHandle m_hotPoint;
		protected readonly MarkerSegmentHandle m_coldPoint;
		protected readonly MarkerSegmentHandle m_centerBox;
		protected readonly PaletteScaleHandle m_palScale;
		protected readonly IsothermScaleHandle m_isoScale;
		/// <summary>
		/// Each list handle may hold null; every count, lookup and delete method checks for that
		/// first, and the count methods treat a null list as empty.
		/// </summary>
		protected readonly LibObjectHandle m_pointMarkers;
		protected readonly LibObjectHandle m_rectMarkers;
		protected readonly LibObjectHandle m_lineMarkers;
		protected readonly LibObjectHandle m_ellipseMarkers;
		protected readonly LibObjectHandle m_polygonMarkers;

			/// <summary>
			/// GetSerializedSegmentData calls this again for every field it writes, so the byte
			/// order is chosen on each write from the loader's detected family.
			/// </summary>
			protected override DataSerializer GetImageTypeSpecificSerializer()
			{
				// This device family always gets a big-endian serializer; other families use the
				// loader's serializer.
				if (m_loader.GetDetectedTIDeviceFamily() == TI_FAMILY.GLADIATOR_TI_FAMILY)
				{
					return Selmetra.Thermography.LibSupport1.DataSerializer.bigEndianDataSerializer;
				}
				else
				{
					return m_loader.GetDataSerializer();
				}
			}

			/// <summary>
			/// Must agree byte for byte with what GetSerializedSegmentData writes, because the
			/// buffer is sized from this value and every write is checked against that size.
			/// </summary>
			protected internal override int GetSegmentSize(int fileOffset)
			{
				// length is both the ref argument that GetAt fills in inside the loops and the
				// final return value; it is overwritten at the end, so nothing GetAt leaves in it
				// reaches the result.
				MarkerSegmentList dynamicArray;
				int result = 0;
				int length = 0;
				// An uninitialized segment skips all summing and leaves result at 0, which the
				// final check turns into a size of 0.
				if (!IsInitialized())
				{
					length = 0;
				}
				else
				{
					// Each of the six standard segments adds its own size plus 4 bytes of framing.
					// Example: six segments of 20 bytes give 6 * (20 + 4) = 144.
					result = m_centerPoint.op_MemberSelection().GetSegmentSize(-1) + 4;
					result = m_hotPoint.op_MemberSelection().GetSegmentSize(-1) + result + 4;
					result = m_coldPoint.op_MemberSelection().GetSegmentSize(-1) + result + 4;
					result = m_centerBox.op_MemberSelection().GetSegmentSize(-1) + result + 4;
					result = m_palScale.op_MemberSelection().GetSegmentSize(-1) + result + 4;
					// The isotherm size is read through GetScale, the same accessor the writer
					// uses for that segment.
					result = m_isoScale.GetScale().GetSegmentSize(-1) + result + 4;
					// A null or empty list adds nothing; the same pattern repeats for all five
					// marker lists.
					dynamicArray = m_pointMarkers.op_MemberSelection();
					IRMarkerSegment irMarkerSegmentPtr = null;
					if ((dynamicArray != null) && (dynamicArray.GetLength() > 0))
					{
						// The loop rereads GetLength on every pass and leaves through break once
						// idx reaches it, so it behaves like a plain counted loop.
						for (int idx = 0; ; idx++)
						{
							if (idx < dynamicArray.GetLength())
							{
								// Each entry is cast to IRMarkerSegment, so an entry of any other
								// DataSegment type throws InvalidCastException here.
								irMarkerSegmentPtr = (IRMarkerSegment)dynamicArray.GetAt(idx, ref length);
								int annotSegSize = irMarkerSegmentPtr.GetSegmentSize(-1);
								// The unsigned cast maps 0 and negative sizes to large values, so
								// only sizes from 1 to 65535 are counted; each counted marker adds
								// its size plus 4 bytes of framing.
								if (((uint)annotSegSize -1 ) <= 65534)
								{
									result = annotSegSize + result + 4;
								}
								continue;
							}
							break;
						}
					}
					// rect markers
					dynamicArray = m_rectMarkers.op_MemberSelection();
					irMarkerSegmentPtr = null;
					if ((dynamicArray != null) && (dynamicArray.GetLength() > 0))
					{
						for (int idx = 0; ; idx++)
						{
							if (idx < dynamicArray.GetLength())
							{
								irMarkerSegmentPtr = (IRMarkerSegment)dynamicArray.GetAt(idx, ref length);
								int annotSegSize = irMarkerSegmentPtr.GetSegmentSize(-1);
								if (((uint)annotSegSize -1 ) <= 65534)
								{
									result = annotSegSize + result + 4;
								}
								continue;
							}
							break;
						}
					}
					// line markers
					dynamicArray = m_lineMarkers.op_MemberSelection();
					irMarkerSegmentPtr = null;
					if ((dynamicArray != null) && (dynamicArray.GetLength() > 0))
					{
						for (int idx = 0; ; idx++)
						{
							if (idx < dynamicArray.GetLength())
							{
								irMarkerSegmentPtr = (IRMarkerSegment)dynamicArray.GetAt(idx, ref length);
								int annotSegSize = irMarkerSegmentPtr.GetSegmentSize(-1);
								if (((uint)annotSegSize -1 ) <= 65534)
								{
									result = annotSegSize + result + 4;
								}
								continue;
							}
							break;
						}
					}
					// ellipse markers
					dynamicArray = m_ellipseMarkers.op_MemberSelection();
					irMarkerSegmentPtr = null;
					if ((dynamicArray != null) && (dynamicArray.GetLength() > 0))
					{
						for (int idx = 0; ; idx++)
						{
							if (idx < dynamicArray.GetLength())
							{
								irMarkerSegmentPtr = (IRMarkerSegment)dynamicArray.GetAt(idx, ref length);
								int annotSegSize = irMarkerSegmentPtr.GetSegmentSize(-1);
								if (((uint)annotSegSize -1 ) <= 65534)
								{
									result = annotSegSize + result + 4;
								}
								continue;
							}
							break;
						}
					}
					// polygon markers
					dynamicArray = m_polygonMarkers.op_MemberSelection();
					irMarkerSegmentPtr = null;
					if ((dynamicArray != null) && (dynamicArray.GetLength() > 0))
					{
						for (int idx = 0; ; idx++)
						{
							if (idx < dynamicArray.GetLength())
							{
								irMarkerSegmentPtr = (IRMarkerSegment)dynamicArray.GetAt(idx, ref length);
								int annotSegSize = irMarkerSegmentPtr.GetSegmentSize(-1);
								if (((uint)annotSegSize - 1) <= 65534)
								{
									result = annotSegSize + result + 4;
								}
								continue;
							}
							break;
						}
					}

					// Adds the 41-byte fixed header plus 3 trailing bytes: a 2-byte delta-T
					// reference index and a 1-byte delta-T active flag, written after the marker
					// area.
					result = GetMinSegmentSize() + result + 3;
				}
				// A non-positive total, whether from an uninitialized segment or from int
				// overflow, is reported as size 0.
				if (result <= 0)
				{
					length = 0;
				}
				else
				{
					length = result;
				}
				// Example: six 20-byte standard segments and two 30-byte point markers give 144 +
				// 2 * (30 + 4) + 41 + 3 = 256 bytes.
				return length;

			}

		/// <summary>
		/// Initialized means only that the six standard segments are present; the user marker lists
		/// may still be null.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
	        public override bool IsInitialized()
			{
				return HasStdIRMarkers();
			}

	        public override SegmentType GetSegmentType()
			{
				return SegmentType.ST_IR_IMAGE_INFO;
			}

	        /// <summary>
	        /// The segment itself implements the data interface, so callers get this same object.
	        /// </summary>
	        public override IIRRelatedData GetDataInterface()
			{
				return this;
			}

	        /// <summary>
	        /// Layout: 41-byte header, then the six standard segments, then point, rect, line,
	        /// ellipse and polygon markers in that order, then a 2-byte reference index and a
	        /// 1-byte flag. Returns null with err set on any failure; only on success is ownership
	        /// of the block passed to the caller.
	        /// </summary>
	        public override unsafe MemoryBlock GetSerializedSegmentData(int fileOffset, ref int err)
			{
				// err is tested right after allocation, and a nonzero value returns before any
				// pointer into the block is taken.
				using (MemoryBlockHandle mem = new MemoryBlockHandle(AllocateMemForSerialization(fileOffset, ref err)))
				{
					if (err != 0)
					{
						return null;
					}
					else
					{
							// buffer is a raw pointer into the block and bufferLen its allocated
							// size; every offset check below compares currOffset with bufferLen.
							byte *buffer = (byte*)mem.op_MemberSelection().GetMemoryPtrDirect();
							int  bufferLen = (int)mem.op_MemberSelection().GetNumAllocatedBytes();
							// Header: offsets 0, 4, 8 and 12 take four 4-byte floats and offset 16
							// the 8-byte date stamp, so the numeric part ends at byte 23.
							GetImageTypeSpecificSerializer().FloatToBuffer(buffer, 0, m_backgroundTemperature);
							GetImageTypeSpecificSerializer().FloatToBuffer(buffer, 4, m_emissivity);
							GetImageTypeSpecificSerializer().FloatToBuffer(buffer, 8, m_shutterTemperature);
							GetImageTypeSpecificSerializer().FloatToBuffer(buffer, 12, m_deltaTE);
							GetImageTypeSpecificSerializer().S64ToBuffer(buffer, 16, m_dateStamp);
							// Bytes 24 to 27 and 31 to 32 hold fixed values; only the fields taken
							// from members vary between images.
							GetImageTypeSpecificSerializer().U16ToBuffer(buffer, 24, 1);
							GetImageTypeSpecificSerializer().U16ToBuffer(buffer, 26, 0);
							// Flags are stored as single bytes, 1 for true and 0 for false, and
							// written straight into the buffer because byte order does not matter
							// for one byte.
							int tmp = m_displayFilename ? 1 : 0;
							
							int currOffset;
							int writeLen = 0;
							buffer[28] = (byte)tmp;	//displayFilename
							buffer[29] = m_zoomFactor;
							tmp = m_showAnnotations ? 1 : 0;
							buffer[30] = (byte)tmp;	//showAnnotations
							
							GetImageTypeSpecificSerializer().U16ToBuffer(buffer, 31, 1);
							// The display unit is written as its numeric enum value in two bytes,
							// at 33 and 34.
							GetImageTypeSpecificSerializer().U16ToBuffer(buffer, 33, (ushort)m_displayTemperatureUnits);

							// Number of all markers including std. IR markers has to be less than or equal to max. value
							// of uint16 type
							int numAnnotSegs = GetNumAnnotations();
							// The unsigned cast rejects 0 as well as counts above 65535, so the
							// count written at offset 35 always fits in a uint16.
							if (((uint)numAnnotSegs - 1) > 65534)
							{
								err = 13;
								return null;
							}
							// totalAnnotAreaLen sums the writeLen values reported by each
							// serialization call, while currOffset moves by the returned len; the
							// two are tracked separately.
							int totalAnnotAreaLen = 0;
							// The count comes from the list lengths plus 6, so it includes user
							// markers that are skipped below because they serialize to nothing.
							GetImageTypeSpecificSerializer().U16ToBuffer(buffer, 35, (ushort)numAnnotSegs);
							// The marker area starts right after the fixed header, at offset 41,
							// which equals GetMinSegmentSize(). Bytes 37 to 40 are left for the
							// area length, written after the loops.
							currOffset = 41;
							// The write order of the standard segments here (palette, isotherm,
							// centre point, centre box, hot, cold) differs from the order fields
							// are listed in, and is the order in the stored file.
							for (int n = 0; n < 6; n++)
							{
								DataSegment annotSeg;
								// The default branch cannot run for n from 0 to 5, but it keeps
								// annotSeg definitely assigned before use.
								switch(n)
								{
									case 0:
										annotSeg = m_palScale.op_MemberSelection();
										break;
									case 1:
										annotSeg = m_isoScale.GetScale();
										break;
									case 2:
										annotSeg = m_centerPoint.op_MemberSelection();
										break;
									case 3:
										annotSeg = m_centerBox.op_MemberSelection();
										break;
									case 4:
										annotSeg = m_hotPoint.op_MemberSelection();
										break;
									case 5:
										annotSeg = m_coldPoint.op_MemberSelection();
										break;
									default:
										err = 13;
										return null;
								}

								// Each call gets a pointer at currOffset and the bytes left after
								// it, bufferLen - currOffset; its return value is what currOffset
								// moves by, and writeLen is what goes into the area length.
								int len = SerializeAnnotationSegmentIntoBuffer(annotSeg, GetImageTypeSpecificSerializer(), buffer + currOffset,
																		  bufferLen - currOffset, ref writeLen, ref err);
								// A standard segment must always produce bytes; an empty one
								// counts as an error, whereas an empty user marker is skipped.
								if (len <= 0)
								{
									err = 13;
									return null;
								}

								// Overflow check
								totalAnnotAreaLen += writeLen;
								// A running total that drops to zero or below can only mean int
								// overflow.
								if (totalAnnotAreaLen <= 0)
								{
									err = 8;
									return null;
								}

								// Example: with bufferLen 256, currOffset 41 and a 24-byte
								// segment, currOffset becomes 65 and the room passed to the next
								// call is 191.
								currOffset += len;
								// Buffer with serialized data can't be larger than allocated memory
								if ((currOffset <= 0) || (currOffset > bufferLen))
								{
									err = 8;
									return null;
								}
							}
							// User markers follow in the order point, rect, line, ellipse,
							// polygon; the five loops differ only in the list they read.
							int numAnnotations = GetPointMarkersCount();	// Point Markers
							if (numAnnotations > 0)
							{
								for (int idx = 0; idx < numAnnotations; idx++)
								{
									// GetAt reports through err, and any nonzero value aborts with
									// that same err returned to the caller.
									DataSegment dataSeg = m_pointMarkers.op_MemberSelection().GetAt(idx, ref err);
									if (err != 0)
									{
										return null;
									}
									int len = SerializeAnnotationSegmentIntoBuffer(dataSeg, GetImageTypeSpecificSerializer(), buffer + currOffset,
																			  bufferLen - currOffset, ref writeLen, ref err);
									// A negative len returns null with err as the serialization
									// call left it, unlike the standard segment loop, which sets
									// 13.
									if (len < 0)
									{
										return null;
									}
									// User markers that serialize to nothing are skipped; they are
									// neither counted nor advance the offset.
									if (len == 0)
									{
										continue;
									}
									totalAnnotAreaLen += writeLen;
									if (totalAnnotAreaLen <= 0)
									{
										err = 8;
										return null;
									}

									currOffset += len;
									if ((currOffset <= 0) || (currOffset > bufferLen))
									{
										err = 8;
										return null;
									}
								}
							}

							// Rect Markers
							numAnnotations = GetRectMarkersCount();
							if (numAnnotations > 0)
							{
								for (int idx = 0; idx < numAnnotations; idx++)
								{
									// Same steps as the point marker loop, reading the rect list.
									DataSegment dataSeg = m_rectMarkers.op_MemberSelection().GetAt(idx, ref err);
									if (err != 0)
									{
										return null;
									}
									int len = SerializeAnnotationSegmentIntoBuffer(dataSeg, GetImageTypeSpecificSerializer(), buffer + currOffset,
																			  bufferLen - currOffset, ref writeLen, ref err);
									if (len < 0)
									{
										return null;
									}
									if (len == 0)
									{
										continue;
									}
									totalAnnotAreaLen += writeLen;
									if (totalAnnotAreaLen <= 0)
									{
										err = 8;
										return null;
									}
									currOffset += len;
									if ((currOffset <= 0) || (currOffset > bufferLen))
									{
										err = 8;
										return null;
									}
								}
							}

							// Line Markers
							numAnnotations = GetLineMarkersCount();
							if (numAnnotations > 0)
							{
								for (int idx = 0; idx < numAnnotations; idx++)
								{
									// Same steps as the point marker loop, reading the line list.
									DataSegment dataSeg = m_lineMarkers.op_MemberSelection().GetAt(idx, ref err);
									if (err != 0)
									{
										return null;
									}
									int len = SerializeAnnotationSegmentIntoBuffer(dataSeg, GetImageTypeSpecificSerializer(), buffer + currOffset,
																			  bufferLen - currOffset, ref writeLen, ref err);
									if (len < 0)
									{
										return null;
									}
									if (len == 0)
									{
										continue;
									}
									totalAnnotAreaLen += writeLen;
									if (totalAnnotAreaLen <= 0)
									{
										err = 8;
										return null;
									}

									currOffset += len;
									if ((currOffset <= 0) || (currOffset > bufferLen))
									{
										err = 8;
										return null;
									}
								}
							}

							// Ellipse Markers
							numAnnotations = GetEllipseMarkersCount();
							if (numAnnotations > 0)
							{
								for (int idx = 0; idx < numAnnotations; idx++)
								{
									// Same steps as the point marker loop, reading the ellipse
									// list.
									DataSegment dataSeg = m_ellipseMarkers.op_MemberSelection().GetAt(idx, ref err);
									if (err != 0)
									{
										return null;
									}
									int len = SerializeAnnotationSegmentIntoBuffer(dataSeg, GetImageTypeSpecificSerializer(), buffer + currOffset,
																			  bufferLen - currOffset, ref writeLen, ref err);
									if (len < 0)
									{
										return null;
									}
									if (len == 0)
									{
										continue;
									}
									totalAnnotAreaLen += writeLen;
									if (totalAnnotAreaLen <= 0)
									{
										err = 8;
										return null;
									}

									currOffset += len;
									if ((currOffset <= 0) || (currOffset > bufferLen))
									{
										err = 8;
										return null;
									}
								}
							}

							// Polygon Markers
							numAnnotations = GetPolygonMarkersCount();
							if (numAnnotations > 0)
							{
								for (int idx = 0; idx < numAnnotations; idx++)
								{
									// Same steps as the point marker loop, reading the polygon
									// list.
									DataSegment dataSeg = m_polygonMarkers.op_MemberSelection().GetAt(idx, ref err);
									if (err != 0)
									{
										return null;
									}
									int len = SerializeAnnotationSegmentIntoBuffer(dataSeg, GetImageTypeSpecificSerializer(), buffer + currOffset,
																			  bufferLen - currOffset, ref writeLen, ref err);
									if (len < 0)
									{
										return null;
									}
									if (len == 0)
									{
										continue;
									}
									totalAnnotAreaLen += writeLen;
									if (totalAnnotAreaLen <= 0)
									{
										err = 8;
										return null;
									}

									currOffset += len;
									if ((currOffset <= 0) || (currOffset > bufferLen))
									{
										err = 8;
										return null;
									}
								}
							}
							// The area length can be written only after every marker has been
							// written, so it is filled in last.
							GetImageTypeSpecificSerializer().U32ToBuffer(buffer, 37, (uint)totalAnnotAreaLen);
							// The 3 trailing bytes written here are the +3 counted in
							// GetSegmentSize.
							GetImageTypeSpecificSerializer().S16ToBuffer(buffer, currOffset, m_deltaTReferenceIndex);
							// Moves past the 2-byte reference index so the active flag lands in
							// the byte right after it.
							currOffset += 2;
							tmp = m_deltaTActive ? 1 : 0;
							buffer[currOffset] = (byte)tmp;
							GetImageTypeSpecificSerializer().FloatFromBuffer(buffer, 0);
							// err is set to 0 here so success is reported no matter what earlier
							// calls wrote into it.
							err = 0;
							// release takes the block out of the handle, so when the using block
							// disposes the handle, the returned block stays alive.
							MemoryBlock memBlock=mem.release();
							return memBlock;
					}
				}
			}

	        public virtual float GetEmissivity()
			{
				return m_emissivity;
			}

	        public virtual int SetEmissivity(float em)
			{
				// The stored value is always normalized by TempHelpers, so it may differ from the
				// value passed in.
				m_emissivity = em;
				TempHelpers.NormalizeEmissivity(ref m_emissivity);
				// Always returns 0; no emissivity is rejected, unlike SetBgTempC, which can refuse
				// a temperature.
				return 0;
			}

	        public virtual float GetBgTempC()
			{
				return m_backgroundTemperature;
			}

	        /// <summary>
	        /// Returns 13 and keeps the old value when the temperature fails the validity check.
	        /// </summary>
	        public virtual int SetBgTempC(float temp)
			{
				int result;
				if (!TempHelpers.IsValidTempC(temp))
				{
					result = 13;
				}
				else
				{
					m_backgroundTemperature = temp;
					result = 0;
				}
				return result;
			}

	        /// <summary>
	        /// Always reports Celsius; the stored display unit is not consulted, and the setter
	        /// ignores its argument.
	        /// </summary>
	        public virtual TemperatureUnit GetTemperatureUnits()
			{
				return TemperatureUnit.Celsius;
			}

	        public virtual TemperatureUnit GetDisplayTemperatureUnits()
			{
				return TemperatureUnit.Celsius;
			}

	        public virtual int SetDisplayTemperatureUnits(TemperatureUnit tempUnits)
			{
				return 0;
			}

	        [return: MarshalAs(UnmanagedType.U1)]
	        public virtual bool GetShowRadiometricAnnotations()
			{
				return m_showAnnotations;
			}

	        public virtual void SetShowRadiometricAnnotations([MarshalAs(UnmanagedType.U1)][In] bool showFlag)
			{
				m_showAnnotations = showFlag;
			}

	        public virtual byte GetZoomFactor()
			{
				return m_zoomFactor;
			}

	        /// <summary>
	        /// Any byte is accepted, including 0, which is the ResetData default.
	        /// </summary>
	        public virtual int SetZoomFactor(byte zoomFactor)
			{
				m_zoomFactor = zoomFactor;
				return 0;
			}

	        /// <summary>
	        /// Unlike the Show getters, these accessors pass a null segment straight to the caller
	        /// without checking.
	        /// </summary>
	        public virtual IIRPaletteData GetPaletteData()
			{
				return m_palScale.op_MemberSelection();
			}

	        public virtual ITempIsothermData GetIsothermData()
			{
				return m_isoScale.GetScale();
			}

	        public virtual IIRRectMarkerSetup GetCenterBox()
			{
				// The casts throw InvalidCastException if the handle holds another segment type; a
				// null handle value passes through as null.
				return (RectMarkerSegment)m_centerBox.op_MemberSelection();
			}

	        public virtual IIRPointMarkerSetup GetCenterPoint()
			{
				return (PointMarkerSegment)m_centerPoint.op_MemberSelection();
			}

	        public virtual IIRPointMarkerSetup GetHotPoint()
			{
				return (PointMarkerSegment)m_hotPoint.op_MemberSelection();
			}

	        public virtual IIRPointMarkerSetup GetColdPoint()
			{
				return (PointMarkerSegment)m_coldPoint.op_MemberSelection();
			}

	        /// <summary>
	        /// A null list counts as 0 markers, so callers such as GetNumAnnotations and the
	        /// serializer need not check the list themselves.
	        /// </summary>
	        public virtual int GetPointMarkersCount()
			{
				int result;
				if (m_pointMarkers.op_MemberSelection() == null)
				{
					result = 0;
				}
				else
				{
					result = m_pointMarkers.op_MemberSelection().GetLength();
				}
				return result;
			}

	        /// <summary>
	        /// A null list sets err to 5023 and returns null; otherwise range checking of markerIdx
	        /// is left to GetAt, which reports through err.
	        /// </summary>
	        public virtual IIRMarkerSetup GetPointMarker(int markerIdx, ref int err)
			{
				if (m_pointMarkers.op_MemberSelection() == null)
				{
					err = 5023;
					return null;
				}
				return m_pointMarkers.op_MemberSelection().GetAt(markerIdx, ref err);
			}

	        /// <summary>
	        /// The new marker's index comes back in markerIdx but is dropped here; callers reach
	        /// the marker through the returned object.
	        /// </summary>
	        public virtual IIRMarkerSetup CreatePointMarker(string markerName, ref int err)
	        {
		        int markerIdx = 0;
		        DemandLoad_Interface tmp = m_loader;
		        return AddMarkerToArray(SegmentType.POINT_MARK_DATA, markerName, m_pointMarkers.op_MemberSelection(), tmp, 
			        ref markerIdx, ref err);
	        }

			/// <summary>
			/// Deletes by position; markerIdx goes unchecked to DeleteAt, and a null list returns
			/// 87.
			/// </summary>
			public virtual int DeletePointMarker(int markerIdx)
			{
				return DeleteMarkerFromArray(markerIdx, m_pointMarkers.op_MemberSelection());
			}

			public virtual int GetRectMarkersCount()
			{
				if (m_rectMarkers.op_MemberSelection() == null)
				{
					return 0;
				}
				return m_rectMarkers.op_MemberSelection().GetLength();
			}

	        public virtual IIRMarkerSetup GetRectMarker(int markerIdx, ref int err)
			{
				if (m_rectMarkers.op_MemberSelection() == null)
				{
					err = 5023;
					return null;
				}
				return m_rectMarkers.op_MemberSelection().GetAt(markerIdx, ref err);
			}

	        /// <summary>
	        /// Same flow as CreatePointMarker, using RECT_MARK_DATA and the rect list.
	        /// </summary>
	        public virtual IIRMarkerSetup CreateRectMarker(string markerName, ref int err)
	        {
		        int markerIdx = 0;
		        DemandLoad_Interface tmp = m_loader;
		        return AddMarkerToArray(SegmentType.RECT_MARK_DATA, markerName, m_rectMarkers.op_MemberSelection(), tmp,
			        ref markerIdx, ref err);
	        }

			public virtual int DeleteRectMarker(int markerIdx)
			{
				return DeleteMarkerFromArray(markerIdx, m_rectMarkers.op_MemberSelection());
			}

			public virtual int GetLineMarkersCount()
			{
				if (m_lineMarkers.op_MemberSelection() == null)
				{
					return 0;
				}
				return m_lineMarkers.op_MemberSelection().GetLength();
			}

	        public virtual IIRMarkerSetup GetLineMarker(int markerIdx, ref int err)
			{
				if (m_lineMarkers.op_MemberSelection() == null)
				{
					err = 5023;
					return null;
				}
				return m_lineMarkers.op_MemberSelection().GetAt(markerIdx, ref err);
			}

	        /// <summary>
	        /// Same flow as CreatePointMarker, using LINE_MARK_DATA and the line list.
	        /// </summary>
	        public virtual IIRMarkerSetup CreateLineMarker(string markerName, ref int err)
	        {
		        int markerIdx = 0;
		         DemandLoad_Interface tmp = m_loader;
		        return AddMarkerToArray(SegmentType.LINE_MARK_DATA, markerName, m_lineMarkers.op_MemberSelection(), tmp,
			        ref markerIdx, ref err);
	        }

			public virtual int DeleteLineMarker(int markerIdx)
			{
				return DeleteMarkerFromArray(markerIdx, m_lineMarkers.op_MemberSelection());
			}

			public virtual int GetEllipseMarkersCount()
			{
				if (m_ellipseMarkers.op_MemberSelection() == null)
				{
					return 0;
				}
				return m_ellipseMarkers.op_MemberSelection().GetLength();
			}

	        public virtual IIRMarkerSetup GetEllipseMarker(int markerIdx, ref int err)
			{
				if (m_ellipseMarkers.op_MemberSelection() == null)
				{
					err = 5023;
					return null;
				}
				return m_ellipseMarkers.op_MemberSelection().GetAt(markerIdx, ref err);
			}

	        /// <summary>
	        /// Same flow as CreatePointMarker, using ELLIPSE_MARK_DATA and the ellipse list.
	        /// </summary>
	        public virtual IIRMarkerSetup CreateEllipseMarker(string markerName, ref int err)
	        {
		        int markerIdx = 0;
		        DemandLoad_Interface tmp = m_loader;
		        return AddMarkerToArray(SegmentType.ELLIPSE_MARK_DATA, markerName, m_ellipseMarkers.op_MemberSelection(), tmp, 
			        ref markerIdx, ref err);
	        }

			public virtual int DeleteEllipseMarker(int markerIdx)
			{
				return DeleteMarkerFromArray(markerIdx, m_ellipseMarkers.op_MemberSelection());
			}

			public virtual int GetPolygonMarkersCount()
			{
				if (m_polygonMarkers.op_MemberSelection() == null)
				{
					return 0;
				}
				return m_polygonMarkers.op_MemberSelection().GetLength();
			}

	        public virtual IIRMarkerSetup GetPolygonMarker(int markerIdx, ref int err)
			{
				if (m_polygonMarkers.op_MemberSelection() == null)
				{
					err = 5023;
					return null;
				}
				return m_polygonMarkers.op_MemberSelection().GetAt(markerIdx, ref err);
			}

	        /// <summary>
	        /// Same flow as CreatePointMarker, using POLYGON_MARK_DATA and the polygon list.
	        /// </summary>
	        public virtual IIRMarkerSetup CreatePolygonMarker(string markerName, ref int err)
	        {
		        int markerIdx = 0;
		        DemandLoad_Interface tmp = m_loader;
		        return AddMarkerToArray(SegmentType.POLYGON_MARK_DATA, markerName, m_polygonMarkers.op_MemberSelection(), tmp,
			        ref markerIdx, ref err);
	        }

			public virtual int DeletePolygonMarker(int markerIdx)
			{
				return DeleteMarkerFromArray(markerIdx, m_polygonMarkers.op_MemberSelection());
			}

			/// <summary>
			/// markerTypeSelector takes a SegmentType value cast to int; only the five user marker
			/// types are accepted, any other returns 87 with nothing cleared, and clearing a null
			/// list does nothing but still returns 0.
			/// </summary>
			public virtual int DeleteAllMarkers(int markerTypeSelector)
			{
				switch(markerTypeSelector)
				{
				case (int)SegmentType.POINT_MARK_DATA:
					{
						ClearMarkersArray(m_pointMarkers.op_MemberSelection());
					}
					break;
				case (int)SegmentType.LINE_MARK_DATA:
					{
						ClearMarkersArray(m_lineMarkers.op_MemberSelection());
					}
					break;
				case (int)SegmentType.RECT_MARK_DATA:
					{
						ClearMarkersArray(m_rectMarkers.op_MemberSelection());
					}
					break;
				case (int)SegmentType.ELLIPSE_MARK_DATA:
					{
						ClearMarkersArray(m_ellipseMarkers.op_MemberSelection());
					}
					break;
				case (int)SegmentType.POLYGON_MARK_DATA:
					{
						ClearMarkersArray(m_polygonMarkers.op_MemberSelection());
					}
					break;
				default:
					return 87;
				}
				return 0;
			}

			public virtual int DeleteMarker(IIRMarkerSetup marker)
			{
				if (marker == null)
				{
					return 87;
				}
				// The cast throws InvalidCastException if marker is some other implementation of
				// IIRMarkerSetup.
				IRMarkerSegment annot = (IRMarkerSegment)marker;
				// The four standard markers can never be deleted; passing one of them returns 87.
				if ((annot != m_centerPoint.op_MemberSelection()) && (annot != m_hotPoint.op_MemberSelection()) && 
					(annot != m_coldPoint.op_MemberSelection()) &&
					(annot != m_centerBox.op_MemberSelection()))
				{
					// The list is chosen from the marker's own reported type and then searched by
					// reference, so a marker whose type does not match the list holding it is not
					// found and returns 87.
					switch((SegmentType)marker.GetMarkerType())
					{
					case SegmentType.POINT_MARK_DATA:
						{
							return DeleteMarkerFromArray(annot, m_pointMarkers.op_MemberSelection());
						}

					case SegmentType.LINE_MARK_DATA:
						{
							return DeleteMarkerFromArray(annot, m_lineMarkers.op_MemberSelection());
						}

					case SegmentType.RECT_MARK_DATA:
						{
							return DeleteMarkerFromArray(annot, m_rectMarkers.op_MemberSelection());
						}

					case SegmentType.ELLIPSE_MARK_DATA:
						{
							return DeleteMarkerFromArray(annot, m_ellipseMarkers.op_MemberSelection());
						}

					case SegmentType.POLYGON_MARK_DATA:
						{
							return DeleteMarkerFromArray(annot, m_polygonMarkers.op_MemberSelection());
						}

					default:
						{
							return 87;
						}

					}
				}
				return 87;
			}

	        public virtual byte GetCenterPointWidth()
			{
				return m_centerPointWidth;
			}

	        public virtual int SetCenterPointWidth(byte cpWidth)
			{
				int result;
				// Only widths 1 and 4 are accepted; any other value returns 87 and leaves the
				// width unchanged.
				if ((cpWidth == 1) || (cpWidth == 4))
				{
					m_centerPointWidth = cpWidth;
					// GC.KeepAlive keeps this object reachable up to this point; it does not
					// change the result.
					GC.KeepAlive(this);
					result = 0;
				}
				else
				{
					GC.KeepAlive(this);
					result = 87;
				}
				return result;
			}

	        [return: MarshalAs(UnmanagedType.U1)]
	        public virtual bool GetShowCenterpoint()
			{
				// When the segment is missing the Show getters report false and the setters do
				// nothing, so a set followed by a get can still read false.
				bool annotNotAttached = m_centerPoint.op_MemberSelection() == null;
				bool result;
				if (annotNotAttached)
				{
					result = false;
				}
				else
				{
					result = m_centerPoint.op_MemberSelection().GetVisible();
				}
				return result;
			}
		
	        public virtual void SetShowCenterpoint([MarshalAs(UnmanagedType.U1)][In] bool showCP)
			{
				bool annotNotAttached = m_centerPoint.op_MemberSelection() == null;
				if (!annotNotAttached)
				{
					m_centerPoint.op_MemberSelection().SetVisible(showCP);
				}
			}

	        [return: MarshalAs(UnmanagedType.U1)]
	        public virtual bool GetShowCenterbox()
			{
				bool annotNotAttached = m_centerBox.op_MemberSelection() == null;
				bool result;
				if (annotNotAttached)
				{
					result = false;
				}
				else
				{
					result = m_centerBox.op_MemberSelection().GetVisible();
				}
				return result;
			}

	        public virtual void SetShowCenterbox([MarshalAs(UnmanagedType.U1)][In] bool showCB)
			{
				bool annotNotAttached = m_centerBox.op_MemberSelection() == null;
				if (!annotNotAttached)
				{
					m_centerBox.op_MemberSelection().SetVisible(showCB);
				}
			}

	        public virtual int GetHotpointPixelIndex()
			{
				// Always returns -1 and does not look at m_hotPoint; GetColdpointPixelIndex does
				// the same for the cold point.
				return -1;
			}

	        [return: MarshalAs(UnmanagedType.U1)]
	        public virtual bool GetShowHotpoint()
			{
				bool annotNotAttached = m_hotPoint.op_MemberSelection() == null;
				bool result;
				if (annotNotAttached)
				{
					result = false;
				}
				else
				{
					result = m_hotPoint.op_MemberSelection().GetVisible();
				}
				return result;
			}

	        public virtual void SetShowHotpoint([MarshalAs(UnmanagedType.U1)][In] bool showHot)
			{
				bool annotNotAttached = m_hotPoint.op_MemberSelection() == null;
				if (!annotNotAttached)
				{
					m_hotPoint.op_MemberSelection().SetVisible(showHot);
				}
			}

	        public virtual int GetColdpointPixelIndex()
			{
				return -1;
			}

	        [return: MarshalAs(UnmanagedType.U1)]
	        public virtual bool GetShowColdpoint()
			{
				bool annotNotAttached = m_coldPoint.op_MemberSelection() == null;
				bool result;
				if (annotNotAttached)
				{
					result = false;
				}
				else
				{
					result = m_coldPoint.op_MemberSelection().GetVisible();
				}
				return result;
			}

	        public virtual void SetShowColdpoint([MarshalAs(UnmanagedType.U1)][In] bool showCold)
			{
				bool annotNotAttached = m_coldPoint.op_MemberSelection() == null;
				if (!annotNotAttached)
				{
					m_coldPoint.op_MemberSelection().SetVisible(showCold);
				}
			}
 
	        /// <summary>
	        /// The minimum and maximum getters both return the current box size, so min and max are
	        /// always equal.
	        /// </summary>
	        public virtual uint GetMinimumCenterBoxWidth()
			{
				IIRRectMarkerSetup centerBox = GetCenterBox();
				int result;
				if (centerBox == null)
				{
					result = 0;
				}
				else
				{
					Rectangle markerLoc = centerBox.GetRectLocation();
					result = markerLoc.Width;
				}
				// The int width is cast to uint, so a negative width such as -1 comes out as
				// 4294967295.
				return (uint)result;
			}

	        public virtual uint GetMinimumCenterBoxHeight()
			{
				IIRRectMarkerSetup centerBox = GetCenterBox();
				int result;
				if (centerBox == null)
				{
					result = 0;
				}
				else
				{
					Rectangle markerLoc = centerBox.GetRectLocation();
					result = markerLoc.Height;
				}
				return (uint)result;
			}

	        public virtual uint GetMaximumCenterBoxWidth()
			{
				IIRRectMarkerSetup centerBox = GetCenterBox();
				int result;
				if (centerBox == null)
				{
					result = 0;
				}
				else
				{
					Rectangle markerLoc = centerBox.GetRectLocation();
					result = markerLoc.Width;
				}
				return (uint)result;
			}

	        public virtual uint GetMaximumCenterBoxHeight()
			{
				IIRRectMarkerSetup centerBox = GetCenterBox();
				int result;
				if (centerBox == null)
				{
					result = 0;
				}
				else
				{
					Rectangle markerLoc = centerBox.GetRectLocation();
					result = markerLoc.Height;
				}
				return (uint)result;
			}

	        public virtual uint GetCenterBoxFlags()
			{
				return 0U;
			}

	        [return: MarshalAs(UnmanagedType.U1)]
	        public virtual bool GetCenterBoxTemperatureIsValid()
			{
				return true;
			}
	        /// <summary>
	        /// This setter and SetCenterBoxAverageTemperature discard their argument; the matching
	        /// getters return fixed values.
	        /// </summary>
	        public virtual void SetCenterBoxTemperatureIsValid([MarshalAs(UnmanagedType.U1)][In] bool flag)
			{
			}


	        public virtual float GetCenterBoxAverageTemperature()
			{
				return -273.15f;
			}

	        public virtual void SetCenterBoxAverageTemperature(float value)
			{
			}

	        public virtual Rectangle GetCenterBoxRectangle()
			{
				// Rectangle.Empty is all zeros, the same as this starting value, so a missing
				// centre box yields a zero rectangle either way.
				Rectangle result = new Rectangle();
				IIRRectMarkerSetup centerBox = GetCenterBox();
				if (centerBox != null)
				{
					result = centerBox.GetRectLocation();
				}
				else
				{
					result = Rectangle.Empty;
				}
				return result;
			}

	        public virtual InterpolationScheme GetInterpolationScheme()
			{
				return InterpolationScheme.INTERP_LINEAR;
			}

			/// <summary>
			/// Returns null rather than throwing when allocation runs out of memory; callers must
			/// handle a null list. The list is capped at 65535 entries, matching the uint16 marker
			/// count in the serialized block.
			/// </summary>
			protected static MarkerSegmentList NewMarkersArray(int initialCapacity)
			{
				// The outer handle is always disposed in finally, but after release it holds
				// nothing, so the returned list survives.
				LibObjectHandle dynamicArray = null;
				try
				{
					dynamicArray = new LibObjectHandle((MarkerSegmentList)null);
					try
					{
						dynamicArray.reset(new MarkerSegmentList(initialCapacity, 65535, 10));
					}
					catch (OutOfMemoryException)
					{
						// Resetting to null makes the release below return null instead of a list.
						dynamicArray.reset(null);
					}
					return dynamicArray.release();
				}
				finally
				{
					if (dynamicArray != null)
					{
						((IDisposable)dynamicArray).Dispose();
					}
				}
			}

			/// <summary>
			/// On success the caller owns the returned segment and markerIdx holds its index. On
			/// any failure markerIdx stays -1, and the finally block disposes the half-built
			/// segment.
			/// </summary>
			protected static IRMarkerSegment AddMarkerToArray(SegmentType st, string markerName, MarkerSegmentList markersArray, DemandLoad_Interface loader, ref int markerIdx, ref int err)
			{
				MarkerSegmentHandle annotSeg = null;
				markerIdx = -1;	// can not be added in the array
				if (markersArray == null)
				{
					err = 87;	// logic error - array should always exist
					return null;
				}
				// Capacity is checked before a segment is created, so a full list causes no
				// allocation.
				if (markersArray.IsAtMaximumCapacity())
				{
					err = 8;	// legal, but no can do error
					return null;
				}
				try
				{
					// CreateIRMarkerSegment reports failure as a null segment and through err; on
					// null this returns with err as that call left it.
					annotSeg = new MarkerSegmentHandle(IRMarkerSegment.CreateIRMarkerSegment(st, loader, ref err));
					if (annotSeg.op_MemberSelection() == null)
					{
						return null;
					}
					// A null or empty name leaves the label unset and err as segment creation left
					// it.
					if (markerName != null && markerName.Length > 0)
					{
						int retCode = annotSeg.op_MemberSelection().SetLabel(markerName);
						err = retCode;
						if (retCode != 0)
						{
							return null;
						}
					}
					// markerIdx takes whatever Add returns before the sign check, and a negative
					// value returns null.
					int aIdx = markersArray.Add(annotSeg.op_MemberSelection(), ref err);
					markerIdx = aIdx;
					if (aIdx < 0)
					{
						return null;
					}
					// Release hands the segment out, so the finally block that follows disposes
					// nothing.
					return annotSeg.release();
				}
				finally
				{
                    if (annotSeg != null)
                    {
                        ((IDisposable)annotSeg).Dispose(); annotSeg = null;
                    }
				}
			}

			/// <summary>
			/// Matches by reference, not by value. Returns 87 when the marker is null, the list is
			/// null, or the marker is not in the list.
			/// </summary>
			protected static int DeleteMarkerFromArray(IRMarkerSegment m, MarkerSegmentList markersArray)
			{
				int dummyErr = 0;
				if ((m != null) && (markersArray != null))
				{
					int count = markersArray.GetLength();
					for (int idx = 0; idx < count; idx++)
					{
						// dummyErr collects GetAt errors and is never read, so an entry that fails
						// to load simply does not match.
						IRMarkerSegment curSeg = (IRMarkerSegment)markersArray.GetAt(idx, ref dummyErr);
						if (curSeg != m)
						{
							continue;
						}
						// Only the first matching entry is deleted, and the DeleteAt result is
						// returned.
						return markersArray.DeleteAt(idx);
					}
				}
				return 87;
			}

			protected static int DeleteMarkerFromArray(int markerIdx, MarkerSegmentList markersArray)
			{
				if (markersArray == null)
				{
					return 87;
				}
				// Range checking of markerIdx is left entirely to DeleteAt.
				return markersArray.DeleteAt(markerIdx);
			}

			private static void ClearMarkersArray(MarkerSegmentList markersArray)
			{
				if (markersArray == null)
				{
					return;
				}
				// Deleting from the end means each remaining index stays valid; going forward with
				// a fixed count would skip entries as they shift down.
				for (int idx = markersArray.GetLength() - 1; idx >= 0; idx--)
				{
					markersArray.DeleteAt(idx);
				}
			}

			protected new static int GetMinSegmentSize()
			{
				// 41 is the size of the fixed header GetSerializedSegmentData writes, bytes 0 to
				// 40, ending with the 4-byte area length at 37.
				return 41;
			}

			/// <summary>
			/// True only when all six standard segments exist; serialization and size both depend
			/// on this.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			protected bool HasStdIRMarkers()
			{
				byte tmp; 

				if ((m_centerPoint.op_MemberSelection() != null) && (m_hotPoint.op_MemberSelection() != null) && 
					(m_coldPoint.op_MemberSelection() != null) && (m_centerBox.op_MemberSelection() != null) && 
					(m_palScale.op_MemberSelection() != null))
				{
					// tmp carries the result as a byte; the isotherm check runs only after the
					// other five handles are known to hold segments.
					tmp = (m_isoScale.GetScale() != null) ? (byte)1 : (byte)0;
				}
				else
				{
					tmp = 0;  
				}

				return (tmp != 0);
			}

			protected void ResetData()
			{
				// Restores defaults: emissivity 1, centre point width 4, reference index 2, all
				// other fields zero or false, and every handle reset to null, so IsInitialized is
				// false until the six standard segments are set again.
				m_showAnnotations = false;
				m_centerPointWidth = 4;
				m_emissivity = 1f;
				m_backgroundTemperature = 0f;
				m_shutterTemperature = 0f;
				m_deltaTE = 0f;
				m_dateStamp = 0L;
				m_displayFilename = false;
				m_zoomFactor = 0;
				m_displayTemperatureUnits = TemperatureUnit.Celsius;
				m_deltaTReferenceIndex = 2;
				m_deltaTActive = false;
				m_centerPoint.reset(null);
				m_hotPoint.reset(null);
				m_coldPoint.reset(null);
				m_centerBox.reset(null);
				m_palScale.reset(null);
				m_isoScale.reset(null);
				m_pointMarkers.reset(null);
				m_rectMarkers.reset(null);
				m_lineMarkers.reset(null);
				m_ellipseMarkers.reset(null);
				m_polygonMarkers.reset(null);
			}

			[return: MarshalAs(UnmanagedType.U1)]
			protected bool IsKnownIRMarkerSegment(SegmentType st)
			{
				// Accepts the same five marker types that DeleteAllMarkers and DeleteMarker act
				// on.
				switch(st)
				{
				case SegmentType.POINT_MARK_DATA:
				case SegmentType.LINE_MARK_DATA:
				case SegmentType.RECT_MARK_DATA:
				case SegmentType.ELLIPSE_MARK_DATA:
				case SegmentType.POLYGON_MARK_DATA:
					{
						return true;
					}
				default:
					{
						return false;
					}
				}
			}

			/// <summary>
			/// The 6 counts the standard segments that are always written ahead of the user
			/// markers.
			/// </summary>
			protected int GetNumAnnotations()
			{
				if (!IsInitialized())
				{
					return 0;
				}
				// Example: 2 rect markers and 3 point markers with the other lists null give 2 + 3
				// + 0 + 0 + 0 + 6 = 11.
				return
					GetRectMarkersCount() + GetPointMarkersCount() + 
					GetLineMarkersCount() + GetEllipseMarkersCount() + 
					GetPolygonMarkersCount() + 6;
			}

			/// <summary>
			/// Each handle is disposed in its own nested finally, so one failing Dispose does not
			/// stop the rest. Disposal runs in reverse order of declaration.
			/// </summary>
			[HandleProcessCorruptedStateExceptions]
			protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				if (disposing)
				{
					try
					{
						// base.Dispose(true) runs first; the handles are disposed in the finally
						// chain after it, so they are released even if the base call throws.
						base.Dispose(true);
					}
					finally
					{
						try
						{
							if (m_polygonMarkers != null)
							{
								((IDisposable)m_polygonMarkers).Dispose();
							}
						}
						finally
						{
							try
							{
								if (m_ellipseMarkers != null)
								{
									((IDisposable)m_ellipseMarkers).Dispose();
								}
							}
							finally
							{
								try
								{
									if (m_lineMarkers != null)
									{
										((IDisposable)m_lineMarkers).Dispose();
									}
								}
								finally
								{
									try
									{
										if (m_rectMarkers != null)
										{
											((IDisposable)m_rectMarkers).Dispose();
										}
									}
									finally
									{
										try
										{
											if (m_pointMarkers != null)
											{
												((IDisposable)m_pointMarkers).Dispose();
											}
										}
										finally
										{
											try
											{
												if (m_isoScale != null)
												{
													((IDisposable)m_isoScale).Dispose();
												}
											}
											finally
											{
												try
												{
													if (m_palScale != null)
													{
														((IDisposable)m_palScale).Dispose();
													}
												}
												finally
												{
													try
													{
														if (m_centerBox != null)
														{
															((IDisposable)m_centerBox).Dispose();
														}
													}
													finally
													{
														try
														{
															if (m_coldPoint != null)
															{
																((IDisposable)m_coldPoint).Dispose();
															}
														}
														finally
														{
															try
															{
																if (m_hotPoint != null)
																{
																	((IDisposable)m_hotPoint).Dispose();
																}
															}
															finally
															{
																if (m_centerPoint != null)
																{
																	((IDisposable)m_centerPoint).Dispose();
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					return;
				}
				// With disposing false only the base is called, and the handle fields are left
				// untouched.
				base.Dispose(false);
			}
	}
}
