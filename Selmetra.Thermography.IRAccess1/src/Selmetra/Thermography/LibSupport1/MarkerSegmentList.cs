/*
 * Keeps IRMarkerSegment references in a growable array with an optional upper bound and reports
 * results as integer status codes: 0 for success, 87 for a bad index or capacity, and 8 when the
 * list is full or memory runs out. Add grows the array by a fixed step through SetCapacity,
 * NewStorage and ChangeStorage; ChangeStorage copies the live entries into the new array and, when
 * given null, clears the whole list. RemoveAt hands the removed segment back to the caller,
 * whereas DeleteAt disposes it. DeleteAll and Dispose drop references without disposing the
 * segments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.LibSupport1
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class MarkerSegmentList : IDisposable
	{
		public const int DEFAULT_GROW_CONSTANT = 10;

		/// <summary>
		/// Length of m_elements, or 0 while it is null; m_size counts only the slots in use.
		/// </summary>
		protected int m_capacity;
		/// <summary>
		/// A value of zero or less means there is no upper bound.
		/// </summary>
		protected int m_maxCapacity;
		protected int m_grow;
		protected int m_size;
		protected Selmetra.Thermography.IS2.IRMarkerSegment[] m_elements;

		public int GetLength()
		{
			return m_size;
		}

		public void DeleteAll()
		{
			ChangeStorage(null, 0);
		}

		public Selmetra.Thermography.IS2.IRMarkerSegment GetAt(int idx, ref int err)
		{
			if (idx < 0 || idx >= m_size)
			{
				err = 87;
				return null;
			}

			err = 0;
			return m_elements[idx];
		}

		protected Selmetra.Thermography.IS2.IRMarkerSegment[] GetArrayElementsPtr()
		{
			return m_elements;
		}

		protected Selmetra.Thermography.IS2.IRMarkerSegment GetRawObjectPtr(int idx, [MarshalAs(UnmanagedType.U1)] bool releaseOwnership)
		{
			return m_elements[idx];
		}

		protected void ChangeStorage(Selmetra.Thermography.IS2.IRMarkerSegment[] ptrNewStorage, int newCapacity)
		{
			// A null array or a zero capacity resets the storage, capacity and size. Otherwise the
			// first m_size entries are copied over, so the new array must hold at least m_size
			// items; SetCapacity guarantees that.
			if ((ptrNewStorage != null) && (newCapacity != 0))
			{
				int i;
				if (m_elements != null)
				{
					for (i = 0; i < m_size; ++i)
					{
						ptrNewStorage[i] = m_elements[i];
					}
				}

				m_elements = ptrNewStorage;
				m_capacity = newCapacity;
			}
			else
			{
				m_elements = null;
				m_capacity = 0;
				m_size = 0;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only the array is dropped; segments still in the list are not disposed here.
			if (disposing)
				ChangeStorage(null, 0);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public MarkerSegmentList(int initialCapacity, int maxCapacity, int growConstant)
		{
			// If the first allocation is refused, the list starts empty with capacity 0. For
			// example, an initial capacity of 20 with a maximum of 10 makes SetCapacity return 87,
			// so capacity ends at 0.
			m_capacity = Math.Max(initialCapacity, 0);
			m_maxCapacity = maxCapacity;
			m_grow = growConstant;
			m_size = 0;
			m_elements = null;
			int init = m_capacity;
			init = ((init > 0) && (SetCapacity(init) != 0)) ? 0 : init;

			m_capacity = init;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsAtMaximumCapacity()
		{
			return m_size == m_maxCapacity;
		}

		public int SetCapacity(int newCapacity)
		{
			// The new capacity must be larger than the current size, so a capacity equal to the
			// size is rejected too.
			if (newCapacity <= m_size)
				return 87;

			int maxCapacity = m_maxCapacity;
			if (maxCapacity > 0 && newCapacity > maxCapacity)
				return 87;

			var newStorage = NewStorage(newCapacity);
			// Allocation failure is reported as 8 and leaves the existing storage untouched.
			if (newStorage == null)
				return 8;

			ChangeStorage(newStorage, newCapacity);
			return 0;
		}

		/// <summary>
		/// Returns the new index, or -1 with err set. When full, the list grows by m_grow, or by 10
		/// if m_grow is not positive, but not beyond a positive maximum. A positive maximum that has
		/// already been reached gives err 8.
		/// </summary>
		public int Add(Selmetra.Thermography.IS2.IRMarkerSegment obj_ptr, ref int err)
		{
			int size = m_size;
			if ((m_capacity - size) > 0)
			{
				var index = size;
				m_elements[index] = obj_ptr;
				++m_size;
				err = 0;
				return index;
			}

			int maxCapacityExceeded = m_maxCapacity;
			if (maxCapacityExceeded > 0 && size == maxCapacityExceeded)
			{
				err = 8;
				return -1;
			}

			int grow = m_grow;
			grow = grow > 0 ? grow : DEFAULT_GROW_CONSTANT;
			// The step is capped at a positive maximum. For example, size 10, grow 10 and maximum
			// 15 ask for 15 rather than 20.
			int minCapacity = size + grow;
			if (maxCapacityExceeded > 0 && minCapacity > maxCapacityExceeded)
				minCapacity = maxCapacityExceeded;
			int minCapacityResult = SetCapacity(minCapacity);
			err = minCapacityResult;
			if (minCapacityResult != 0)
				return -1;

			// After growth the free slot is at m_size, because ChangeStorage kept the size and
			// copied the old entries.
			m_elements[m_size] = obj_ptr;
			size = m_size;
			{
				var index = size;
				++m_size;
				err = 0;
				return index;
			}
		}

		public Selmetra.Thermography.IS2.IRMarkerSegment RemoveAt(int idx, ref int err)
		{
			Selmetra.Thermography.IS2.IRMarkerSegment p = null;
			if ((idx < 0) || (idx >= m_size))
			{
				err = 87;
				return p;
			}

			Selmetra.Thermography.IS2.IRMarkerSegment[] elements = m_elements;
			p = elements[idx];
			// Later entries shift left by one. For example, removing index 1 from four items moves
			// items 2 and 3 to slots 1 and 2, clears slot 3 and leaves size 3; the caller then
			// owns the returned segment.
			if (idx < (m_size - 1))
			{
				var i = idx;
				do
				{
					var next = i + 1;
					elements[i] = elements[next];
					i = next;
				}
				while (i < (m_size - 1));

				elements[m_size - 1] = null;
			}

			elements[m_size - 1] = null;
			--m_size;
			err = 0;
			return p;
		}

		public int DeleteAt(int idx)
		{
			int err = 0;
			var removed = RemoveAt(idx, ref err);

			if (err != 0)
				return err;

			// The removed segment is disposed here, unlike with RemoveAt, so the caller must not
			// use it afterwards.
			if (removed != null)
				((IDisposable)removed).Dispose();

			return 0;
		}

		protected static Selmetra.Thermography.IS2.IRMarkerSegment[] NewStorage(int numElements)
		{
			Selmetra.Thermography.IS2.IRMarkerSegment[] storage;
			try
			{
				// An OutOfMemoryException becomes null, which SetCapacity turns into status 8.
				storage = new Selmetra.Thermography.IS2.IRMarkerSegment[numElements];
			}
			catch (OutOfMemoryException)
			{
				storage = null;
			}

			return storage;
		}
	}
}
