/*
 * Keeps a growable array of IS2SegmentDescriptor entries with a logical size (m_size), an
 * allocated capacity and an optional ceiling (m_maxCapacity, where zero or less means no limit).
 * Add grows storage through SetCapacity, NewStorage and ChangeStorage, and ChangeStorage copies
 * the live entries into the new array; removal shifts later entries down. Methods report failure
 * through integer codes rather than exceptions: 0 on success, 8 when storage cannot be obtained or
 * the ceiling is reached, and 87 for a bad index or capacity.
 */
using System;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IS2;

namespace Selmetra.Thermography.LibSupport1
{
	internal class SegmentDescriptorList : IDisposable
	{
		public int GetLength()
		{
			return this.m_size;
		}

		public void DeleteAll()
		{
			// Drops the array and resets size and capacity to zero without disposing the entries;
			// DeleteAt is the only member here that disposes an entry.
			this.ChangeStorage(null, 0);
		}

		public IS2SegmentDescriptor GetAt(int idx, ref int err)
		{
			int result;
			// Valid indexes are 0 to m_size - 1; any other index sets err to 87 and returns null.
			if (idx >= 0 && idx < this.m_size)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			if ((byte)result == 0)
			{
				err = 87;
				return null;
			}
			err = 0;
			return this.m_elements[idx];
		}

		protected IS2SegmentDescriptor[] GetArrayElementsPtr()
		{
			return this.m_elements;
		}

		protected IS2SegmentDescriptor GetRawObjectPtr(int idx, [MarshalAs(UnmanagedType.U1)] bool releaseOwnership)
		{
			IS2SegmentDescriptor result = this.m_elements[idx];
			return result;
		}

		protected void ChangeStorage(IS2SegmentDescriptor[] ptrNewStorage, int newCapacity)
		{
			// A null array or zero capacity clears the list. Otherwise the first m_size entries
			// are copied into the new array, which SetCapacity guarantees is larger than m_size.
			if (ptrNewStorage != null && newCapacity != 0)
			{
				int i = 0;
				IS2SegmentDescriptor[] elements = this.m_elements;
				if (elements != null)
				{
					i = 0;
					if (0 < this.m_size)
					{
						do
						{
							ptrNewStorage[i] = elements[i];
							i++;
						}
						while (i < this.m_size);
					}
				}
				this.m_elements = ptrNewStorage;
				this.m_capacity = newCapacity;
				return;
			}
			this.m_elements = null;
			this.m_capacity = 0;
			this.m_size = 0;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ChangeStorage(null, 0);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public int SetCapacity(int newCapacity)
		{
			// Capacity can only grow past the current size and may not exceed a positive
			// m_maxCapacity; anything else returns 87. A failed allocation returns 8.
			if (newCapacity > this.m_size)
			{
				int maxCapacity = this.m_maxCapacity;
				if (maxCapacity <= 0 || newCapacity <= maxCapacity)
				{
					IS2SegmentDescriptor[] newArray = SegmentDescriptorList.NewStorage(newCapacity);
					if (newArray != null)
					{
						this.ChangeStorage(newArray, newCapacity);
						return 0;
					}
					return 8;
				}
			}
			return 87;
		}

		public int Add(IS2SegmentDescriptor obj_ptr, ref int err)
		{
			int size = this.m_size;
			int result;
			// With a free slot, the entry is stored at index m_size and that index is returned.
			if (this.m_capacity - size > 0)
			{
				int @int = size;
				this.m_elements[@int] = obj_ptr;
				this.m_size = this.m_size + 1;
				err = 0;
				result = @int;
			}
			else
			{
				int maxCapacity = this.m_maxCapacity;
				// A full list already at its positive ceiling fails with err 8 and index -1.
				if (maxCapacity > 0 && size == maxCapacity)
				{
					err = 8;
					result = -1;
				}
				else
				{
					int configuredGrow = this.m_grow;
					int growOrDefault;
					if (configuredGrow > 0)
					{
						growOrDefault = configuredGrow;
					}
					else
					{
						growOrDefault = 10;
					}
					int growConstant = growOrDefault;
					// Example: size 10, grow 0 (so the default of 10 applies) and a ceiling of 15
					// give 20, which is clamped to 15.
					int newCapacity = size + growConstant;
					if (maxCapacity > 0 && newCapacity > maxCapacity)
					{
						newCapacity = maxCapacity;
					}
					// err carries SetCapacity's code, so a failed growth reports 8 or 87 with
					// index -1.
					int setCapacityErr = err = this.SetCapacity(newCapacity);
					if (setCapacityErr != 0)
					{
						result = -1;
					}
					else
					{
						this.m_elements[this.m_size] = obj_ptr;
						size = this.m_size;
						result = size;
						this.m_size = size + 1;
						err = 0;
					}
				}
			}
			return result;
		}

		protected static IS2SegmentDescriptor[] NewStorage(int numElements)
		{
			IS2SegmentDescriptor[] result = null;
			try
			{
				// An OutOfMemoryException becomes null, which SetCapacity reports as 8.
				result = new IS2SegmentDescriptor[numElements];
			}
			catch (OutOfMemoryException)
			{
				result = null;
			}
			return result;
		}

		public SegmentDescriptorList(int initialCapacity, int maxCapacity, int growConstant)
		{
			// A negative initial capacity is treated as 0, which leaves the array null until the
			// first Add grows it.
			this.m_capacity = Math.Max(initialCapacity, 0);
			this.m_maxCapacity = maxCapacity;
			this.m_grow = growConstant;
			this.m_size = 0;
			this.m_elements = null;
			int capacity = this.m_capacity;
			// If the initial allocation fails, capacity is reset to 0, so Add takes the growth
			// path instead of writing into a null array.
			if (capacity > 0 && this.SetCapacity(capacity) != 0)
			{
				this.m_capacity = 0;
			}
		}

		public IS2SegmentDescriptor RemoveAt(int idx, ref int err)
		{
			IS2SegmentDescriptor result = null;
			int nextIdx;
			int isValidIdx;
			if (idx >= 0 && idx < this.m_size)
			{
				isValidIdx = 1;
			}
			else
			{
				isValidIdx = 0;
			}
			if ((byte)isValidIdx == 0)
			{
				err = 87;
			}
			else
			{
				IS2SegmentDescriptor[] elements = this.m_elements;
				result = elements[idx];
				// Later entries shift down one place to keep the list contiguous. The freed last
				// slot is cleared, and ownership of the returned entry passes to the caller.
				if (idx < this.m_size - 1)
				{
					for (int i = idx; i < this.m_size - 1; i++)
					{
						nextIdx = i + 1;
						elements[i] = elements[nextIdx];
					}
					elements[this.m_size - 1] = null;
				}
				elements[this.m_size - 1] = null;
				this.m_size = this.m_size - 1;
				err = 0;
			}
			return result;
		}

		public int DeleteAt(int idx)
		{
			int err = default(int);
			IS2SegmentDescriptor value = this.RemoveAt(idx, ref err);
			if (err != 0)
			{
				return err;
			}
			// Unlike RemoveAt, DeleteAt disposes the removed entry here.
			if (value != null)
			{
				value.Dispose();
			}
			return 0;
		}

		public const int DEFAULT_GROW_CONSTANT = 10;

		protected int m_capacity;

		protected int m_maxCapacity;

		protected int m_grow;

		protected int m_size;

		protected IS2SegmentDescriptor[] m_elements;
	}
}
