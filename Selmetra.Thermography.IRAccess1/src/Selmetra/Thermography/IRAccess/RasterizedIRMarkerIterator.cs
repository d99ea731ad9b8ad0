using System;
using System.Runtime.InteropServices;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.LibSupport1;
using System.Drawing;


namespace Selmetra.Thermography.IRAccess
{
	using ATUINT32 = System.UInt32;
	using ATUINT16 = System.UInt16;
	using ATUINT8  = System.Byte    ;
	using ATUINT64 = System.UInt64  ;
	using ATINT32  = System.Int32   ;
	using ATINT16  = System.Int16   ;
	using ATINT8   = System.SByte   ;
	using ATINT64  = System.Int64   ;



	/// <summary>
	/// This class is only to help hide the implementation of the class
	/// </summary>
	public abstract class RasterizedIRMarkerIterator : IRasterizedIRMarkerIterator, IDisposable
	{
		/// <summary>
		/// Attribute - the area (in IR image sensor coordinates) that the iterator covers
		/// </summary>
		protected System.Drawing.Rectangle _irSensorAreaOverlap;
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool MoveNext();
		public abstract void Reset();
		public abstract int[] GetFirstRasterLine(out int irSensorRow);
		public abstract int[] GetNextRasterLine(out int irSensorRow);
		public virtual System.Drawing.Rectangle IRSensorAreaOverlap { get { return _irSensorAreaOverlap; } }
		public virtual int RasterLineCount { get { return _irSensorAreaOverlap.Height; } }

		public RasterizedIRMarkerIterator()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
		} // Dispose
		#region IDisposable Members

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		} // Dispose

		#endregion
	} // class RasterizedIRMarkerIterator


	/// <summary>
	/// This is the implementation for the Rasterized IRMarkerIterator
	/// </summary>
	internal partial class RasterizedIRMarkerIteratorImpl : RasterizedIRMarkerIterator
	{
		unsafe Int16* _coord; //!< The next position to evaluate
		unsafe Int16* _endOfRasterLine; //!< The current raster line evaluated
		Int16 _x; //!< Current x coordinate
		Int16 _y; //!< Current y coordinate
		readonly ClrMarshal.MemoryBlockHandle _raster; //!< The rasterized marker in IR sensor coordinates

		[return: MarshalAs(UnmanagedType.U1)]
		public override unsafe bool MoveNext()
		{
			ThrowIfDisposed();
			Int16* currCoord = _coord; // So, now when moving to the next coordinate,
			Int16* p = currCoord;    // It needs to take position to the beginning
			if (currCoord == null) // if this is the first next call
			{
				// The raster is a series of 16-bit values: a row y followed by its x values, and
				// -1 ends a line; a y of -1 or an x of -1 right after it ends the data.
				p = (Int16*)this._raster.op_MemberSelection().GetMemoryPtrDirect();
				Int16 y = *p++;

				// no yCoord
				if (y == -1)
					return false;

				Int16 x = *p++;
				// no xCoord
				if (x == -1)
					return false;

				// we have a valid next coordinate
				_x = x;
				_y = y;

				_coord = p;
				return true;
			}

			// Each call moves one value forward; when it reaches a -1 line end, it also reads the
			// next line's first x and its y, and stops if either one is -1.
			Int16 y1 = *p++;

			// if we reached the end of the raster line
			if (y1 == -1)
			{
				Int16 x1 = *p++;

				// no xCoord
				if (x1 == -1)
					return false;

				Int16 y2 = *p++;
				// no yCoord
				if (y2 == -1)
					return false;

				// after a line end the row value comes first, then the first x of that row
				_y = x1;
				_x = y2;
			}
			else
				_x = y1;
			_coord = p;

			return true;
		} // MoveNext

		public override unsafe void Reset()
		{
			ThrowIfDisposed();

			// With _coord null, the next MoveNext starts again from the beginning of the raster.
			_coord = null; // start over at the first coordinate
			_y = -1; // indicate no coordinate has been retrieved yet
			_x = -1;
		} // Reset

		public override unsafe int[] GetFirstRasterLine(out int irSensorRow)
		{
			ThrowIfDisposed();
			irSensorRow = -1;
			Int16* coord = (Int16*)this._raster.op_MemberSelection().GetMemoryPtrDirect();

			// Both the first row value and the first x value must be present; an empty raster
			// gives null with the row set to -1.
			if (*coord != -1 && *(coord + 1) != -1) // there is a marker
			{
				int irSensorY = *coord;
				coord++;            // Now start at the first x coordinate of the raster line
				int[] retval = GetRasterLine(coord); // calculate raster line
				// The end pointer is kept at the terminator that follows this line's x values, and
				// GetNextRasterLine starts reading from there.
				_endOfRasterLine = (Int16*)(coord + retval.Length);
				irSensorRow = irSensorY;

				return retval;
			}

			return null;
		} // GetFirstRasterLine

		public override unsafe int[] GetNextRasterLine(out int irSensorRow)
		{
			ThrowIfDisposed();
			irSensorRow = -1;
			Int16* coord = _endOfRasterLine;       // Start at the end of the current line
			if (coord == null)
			{
				// GetNextRasterLine needs an earlier successful GetFirstRasterLine to know where
				// the current line ends.
				throw new System.InvalidOperationException();
			}

			if (*coord == -1) // if we are at the end of the raster line
			{
				if (*(coord + 1) != -1) // and there is another raster line
				{
					int irSensorY = *(coord + 1);
					// Skips the -1 terminator and the row value, so the pointer sits on the first
					// x of the new line.
					coord += 2;
					_endOfRasterLine = coord;
					int[] retval = GetRasterLine(coord); // calculate it
					_endOfRasterLine = (Int16*)(retval.Length + _endOfRasterLine);
					irSensorRow = irSensorY;

					return retval;
				}
			}

			// no more raster lines
			return null;
		} // GetNextRasterLine

		public override System.Drawing.Rectangle IRSensorAreaOverlap { get { return _irSensorAreaOverlap; } }
		public override int RasterLineCount { get { return _irSensorAreaOverlap.Height; } }

		// Takes ownership of the raster.
		public RasterizedIRMarkerIteratorImpl(MemoryBlock raster, System.Drawing.Rectangle irSensorAreaOverlap)
		{
			_raster = new ClrMarshal.MemoryBlockHandle(raster);
			_irSensorAreaOverlap = irSensorAreaOverlap;
			Reset();
		}

		// The X values from coord up to the -1 that ends the raster line.
		private unsafe int[] GetRasterLine(Int16* coord)
		{
			int count = 0;
			while (coord[count] != -1)
				count++;
			int[] line = new int[count];
			for (int i = 0; i < count; i++)
				line[i] = coord[i];
			return line;
		}

		protected void ThrowIfDisposed()
		{
			// Dispose releases the raster memory, so any access after that is refused here instead
			// of reading through a dangling pointer.
			if (this._raster.GetBlock() == null)
				throw new ObjectDisposedException("RasterizedIRMarkerIterator");
		}
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if ( disposing == true )
			{
				try
				{
					// The finally block makes sure the raster handle is released even if the base
					// Dispose throws.
					base.Dispose( true );
				}
				finally
				{
					((IDisposable)this._raster).Dispose();
				} // finally
			} // if ( disposing == true )
			else
				base.Dispose( false );
		} // Dispose
	} // class RasterizedIRMarkerIteratorImpl

} // Selmetra.Thermography.IRAccess
