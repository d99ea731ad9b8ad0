using System;
using System.Linq;


namespace Selmetra.Thermography.LibSupport1
{
	using dword = Int32;
	using ULONG_PTR = UInt32;


	/// <summary>
	/// A bare bones class for owning a counted array of frame cache entries. The storage grows
	/// by the grow constant when it is full, up to an optional maximum capacity.
	/// </summary>
	internal class FrameCacheList : IDisposable
	{
		/**
		* Initial number of elements the object will store before having to resize.
		*/
		public const dword DEFAULT_GROW_CONSTANT = 10;

		// protected for sub-classing
		protected dword m_capacity; // elements available for use
		/// <summary>
		/// Zero or a negative value means no limit; only a positive value caps how far Add and
		/// SetCapacity may grow the storage.
		/// </summary>
		protected dword m_maxCapacity; // maximum capacity, if exceeded Add will fail
		/// <summary>
		/// When zero or negative, Add grows by DEFAULT_GROW_CONSTANT instead, so a grow request
		/// always adds at least one slot.
		/// </summary>
		protected dword m_grow; // initial number of elements for storage grow requests
		protected dword m_size; // elements currently in use
		protected Selmetra.Thermography.IS2.FrameCacheEntry[] m_elements; // arrary of referenceCountedObj_ptrs


		public void DeleteAll()
		{
			ChangeStorage(null, 0);
		}

		protected Selmetra.Thermography.IS2.FrameCacheEntry[] GetArrayElementsPtr()
		{
			return m_elements;
		}
		// handle the memory management to re-create the underlying storage of the
		// ptrNewStorage class of objects. Specific to the class methods.
		protected void ChangeStorage(Selmetra.Thermography.IS2.FrameCacheEntry[] ptrNewStorage, dword newCapacity)
		{
			// Passing null or a zero capacity drops every element and resets size, so DeleteAll
			// and Dispose both end in an empty list that can grow again.
			if (ptrNewStorage == null || newCapacity == 0)
			{
				m_elements = null;
				m_capacity = 0;
				m_size = 0;
			}
			// objects should always be fully constructed before being added to the array

			else
			{
				if (m_elements != null)
				{
					// Only the first m_size slots are copied, so the new array must hold at least
					// m_size entries; SetCapacity ensures this by refusing any capacity not above
					// the current length.
					for (dword i = 0; i < m_size; ++i)
					{
						ptrNewStorage[i] = m_elements[i];
					}
				}
				m_elements = ptrNewStorage;
				m_capacity = newCapacity;
			}
		} // ChangeStorage

		protected virtual void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				ChangeStorage(null, 0);
			} // if ( disposing == true )
		} // Dispose

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // Dispose

		#endregion
		/**
		* @param initialCapacity Number of elements to initially allocate to storage.
		* @param maxCapacity Maximum number of elements to allow for storage.
		* @param growConstant Number of elements the storage must grow by when required.
		*/
		public FrameCacheList(int initialCapacity, int maxCapacity, int growConstant)
		{
			// A negative initial capacity is clamped to zero, so the list then starts with no
			// storage and allocates on the first Add.
			m_capacity = (dword)System.Math.Max(initialCapacity, 0);
			m_maxCapacity = (dword)maxCapacity;
			m_grow = (dword)growConstant;
			m_size = 0;
			m_elements = null;

			Int32 cap = unchecked((Int32)m_capacity);
			// If the first allocation fails, the capacity is reset to zero so that Add does not
			// write into an array that was never created.
			if (cap > 0)
				if (SetCapacity(cap) != 0)
					m_capacity = 0;
		} // constructor

		/**
		* Gets how many elements are actually being stored.  This is not the same as how
		* many actually could be stored.
		* @return The number of elements being stored.
		*/
		public dword GetLength()
		{
			return m_size;
		} // size

		/**
		* Set the maximum number of elements to store in this container.
		* @param newCapacity The maximum number of elements to store.
		* @return 0 for success.
		* @return 8 if memory could not be allocated for the new capacity.
		* @return 87 if the new capacity does not exceed the current "length" of this container or exceeds the maximum capacity.
		*/
		public unsafe dword SetCapacity(Int32 newCapacity)
		{
			// The new capacity must be strictly greater than the current length, so a request
			// equal to the length is refused with 87 even though it would lose no data.
			if (newCapacity > unchecked((Int32)m_size)) // if the request actually lets us hold the number of valid elements we already have
				if (m_maxCapacity <= 0 || newCapacity <= unchecked((Int32)m_maxCapacity)) // and we aren't asking for something beyond our limits
				{
					// allocate some memory (which of course can fail, so we need to check)
					Selmetra.Thermography.IS2.FrameCacheEntry[] newArray = NewStorage(newCapacity);
					if (newArray == null)
						return 8; // not enough memory
					// The copy inside ChangeStorage keeps the existing elements in their
					// positions, so indexes already returned by Add stay valid after growing.
					ChangeStorage(newArray, unchecked((dword)newCapacity)); // remember new storage

					return 0; // all is well
				} // if

			return 87; // the request lets us throw away live data or we are asking for too much
		} // SetCapacity

		/// <summary>
		/// Add/Adopt the given object to the end of this object array.
		/// If the object array is beyond capacity, the array will grow by the grow constant
		/// (or DEFAULT_GROW_CONSTANT) to accommodate for the object.  If the object array cannot grow any further
		/// a memory-not-available error (8) is returned from this method.
		/// </summary>
		/// <param name="obj_ptr">The object pointer to be added.</param>
		/// <param name="err">Error/Notification code of this method.</param>
		/// <returns>The index in the array that the object was added to or -1 on failure.</returns>
		public unsafe dword Add(Selmetra.Thermography.IS2.FrameCacheEntry obj_ptr, ref dword err)
		{
			dword index = m_size;
			// With a capacity of 10 and 4 elements stored, this is 6, so the element goes straight
			// into slot 4 without reallocating.
			if ((m_capacity - index) > 0) // if the object array had already allocated storage...
			{
				dword wr = index;
				m_elements[wr] = obj_ptr;
				m_size++; // one more valid element
				err = 0;
				return wr; // return the index position of the added element
			}
			else // caller has not pre-allocated storage for this object array
					if ((m_maxCapacity > 0) && (index == m_maxCapacity)) // if the number of allocated storage was specified and it was full already
				{
					err = 8;
					return -1;
				}
				else // a grow constant was specified, so allocate more storage (if its still available for use)
				{
					// For example, with 10 elements, a full array and a grow constant of 5, the
					// new capacity is 15; if that exceeds a positive maximum, SetCapacity returns
					// 87 and Add fails.
					dword moreStorage = ((m_grow > 0) ? (dword)(m_grow) : DEFAULT_GROW_CONSTANT);

					// its about to grow, but not to much
					//
					var newStorage = index + moreStorage; // new maxsize of storage
				   err = (dword)SetCapacity((Int32)newStorage); // grow storage
					if (err != 0)
						return -1;
				}

			// now we will have enough room added the element
			m_elements[m_size] = obj_ptr; // add it
			index = m_size; // the position to return to caller
			var wr1 = index;
			m_size = index + 1; // new sized array
			err = 0; // success!
			return wr1; // index position of object
		} // Add

		public Selmetra.Thermography.IS2.FrameCacheEntry GetAt(dword idx, ref dword err)
		{
			// Indexes at or past the length are rejected even when the array has spare capacity,
			// because those slots hold no element that was added.
			if ((idx < 0) || (idx >= m_size))
			{
				err = 87;
				return null;
			}

			err = 0;
			return m_elements[idx];
		} // GetAt

		protected Selmetra.Thermography.IS2.FrameCacheEntry GetRawObjectPtr(dword idx, bool releaseOwnership)
		{
			return m_elements[idx]; // get the element pointer from the array
		} // GetRawObjectPtr

		// private static interface to be called from member methods
		//
		protected static Selmetra.Thermography.IS2.FrameCacheEntry[] NewStorage(Int32 numElements)
		{
			Selmetra.Thermography.IS2.FrameCacheEntry[] storage = null;
			try
			{
				storage = new Selmetra.Thermography.IS2.FrameCacheEntry[numElements];
			}
			catch (System.OutOfMemoryException)
			{
				// An allocation failure is reported as a null array rather than an exception, and
				// SetCapacity turns that null into error 8.
				storage = null;
			}
			return storage;
		} // NewStorage
	} // FrameCacheList
} // Selmetra.Thermography.LibSupport1


namespace Selmetra.Thermography.IRAccess1
{
	using ATUINT32 = System.UInt32;
	using ATUINT16 = System.UInt16;
	using ATUINT8 = System.Byte;
	using ATUINT64 = System.UInt64;
	using ATINT32 = System.Int32;
	using ATINT16 = System.Int16;
	using ATINT8 = System.SByte;
	using ATINT64 = System.Int64;

	using Selmetra.Thermography.IS2;
	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.IRData;


	/**
	* Implementation of the IR isotherm settings interface.
	*/
	internal class IRIsothermSettingsImpl : IRIsothermSettings
	{
		//
		// attributes
		//
		IRPaletteObject _palette; //!< Pointer to the IR palette
		IIRIsothermScaleSetup _isothermSettings;

		public IRIsothermSettingsImpl(IRPaletteObject palette)
		{
			_palette = palette;
			_isothermSettings = palette.GetInternalIsothermSettings();
		}

		public virtual IRTempRange TempRange { get { return _palette.GetIsothermTempRange(); } }
		public virtual IRPalette Palette { get { return _palette; } }
		public virtual System.Drawing.Color IsothermColor
		{
			get
			{
				IIRIsothermScaleSetup scaleSetup = _isothermSettings;
				if (null == scaleSetup)
					return System.Drawing.Color.White;

				// The stored colour is a 32-bit ARGB value, so it is cast without overflow
				// checking to the signed int that FromArgb takes.
				return System.Drawing.Color.FromArgb(unchecked((int)scaleSetup.GetColor(true))); // ARGB
			}
			set
			{
				// An empty Color has no ARGB value to store, so it is rejected before the palette
				// is changed.
				if (value.IsEmpty) // AKA !valid color
					throw new System.ArgumentException("Empty/Invalid isotherm color");

				IsothermColorChoice colorChoice = _isothermSettings.GetColorChoice();
				IsothermColorChoice newColorChoice;


				// Color equality also compares names, so only the named constants map to the
				// preset choices; an unnamed colour with the same ARGB value is stored as a custom
				// colour.
				if (value == System.Drawing.Color.Black) // black
					newColorChoice = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_BLACK;
				else if (value == System.Drawing.Color.Red) // red
					newColorChoice = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_RED;
				else if (value == System.Drawing.Color.White) // white
					newColorChoice = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_WHITE;
				else
					newColorChoice = IsothermColorChoice.IRA_ISOTHERM_COLORCHOICE_CUSTOM;

				// The ARGB value is always passed, even for the preset choices.
				_isothermSettings.SetColorChoice(newColorChoice, unchecked(((UInt32)(value.ToArgb()))), true); // apply the changes

				// if the color choice actually changed, make sure it is reflected on the screen if possible
				if (newColorChoice != colorChoice && _palette.IsIsothermsEnabled)
					_palette.Invalidate();
			}
		} // IsothermColor

		public double LowBoundaryTempC
		{
			get
			{
				IIRIsothermScaleSetup scaleSetup = _isothermSettings;
				if (null == scaleSetup)
					return -274.0;

				return scaleSetup.GetScaleMin();
			}
		}

		public double HighBoundaryTempC
		{
			get
			{
				IIRIsothermScaleSetup scaleSetup = _isothermSettings;
				if (null == scaleSetup)
					return -274.0;

				return scaleSetup.GetScaleMax();
			}
		}
	} // IRIsothermSettingsImpl
} // Selmetra.Thermography.IRAccess1
