using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRAccess1
{
	/// <summary>
	/// This class provides annotation object implementation for .NET platform.
	/// </summary>
	internal class IRAnnotationImpl : IRAnnotation
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		internal IRAnnotationImpl(IR_ANNOTATION_TYPE annotationType, String name, IRAnnotationsBlockObject block)
		{
			// Only text and single-choice annotations can be built; any other type is rejected
			// before any field is set.
			switch (annotationType)
			{
				case IR_ANNOTATION_TYPE.USER_ENTERED:
				case IR_ANNOTATION_TYPE.SINGLE_VALUE:
					if (block == null)
					{
						throw new ArgumentNullException("IR annotation block == nullptr");
					}
					CheckAnnotationContent(name);
					_type = annotationType;
					_name = String.Copy(name);
					_block = block;

					// Ordinal comparison keeps value names case-sensitive and culture-independent,
					// so "A" and "a" are distinct keys and ordering is stable across locales.
					_values = new SortedList<String, IRAnnotationValueImpl>(StringComparer.Ordinal);

					// Four cursors, one per pair of selection flag and caller kind: 0 and 1 for
					// selected and unselected public iteration, 2 and 3 for the internal
					// equivalents.
					_valueIterators = new int[4];
					ResetFirstNextIterators();
					break;

				default:
					throw new ArgumentException("Invalid IR annotation type parameter");
			}
		}

		/// <summary>
		/// Restarts the chosen cursor at zero and advances it to the first value whose selection
		/// state equals selectFlag. On no match the cursor becomes -1, so a following GetNext
		/// throws instead of resuming.
		/// </summary>
		internal IRAnnotationValueImpl GetFirst([MarshalAs(UnmanagedType.U1)] Boolean selectFlag, [MarshalAs(UnmanagedType.U1)] Boolean childCall)
		{
			CheckValidity();

			int idxIterator;
			IRAnnotationValueImpl result = null;

			if (childCall)
			{
				// childCall true maps to cursors 0 and 1, false to 2 and 3; GetNext must use the
				// same mapping or the two calls walk different cursors.
				idxIterator = (selectFlag == false) ? 1 : 0;
			}
			else
			{
				idxIterator = (selectFlag == false) ? 3 : 2;
			}
			// Restarting here lets GetFirst be called at any time to rewind an iteration.
			_valueIterators[idxIterator] = 0;

			// Values are indexed in sorted key order, so iteration follows ordinal name order, not
			// insertion order.
			IList<IRAnnotationValueImpl> valuesObjectList = _values.Values;

			int idxObj = _valueIterators[idxIterator];

			if (idxObj < valuesObjectList.Count)
			{
				do
				{
					result = valuesObjectList[idxObj];
					if (result != null && result.IsSelected == selectFlag) break;
					result = null;
					++_valueIterators[idxIterator];
				}
				while ((idxObj = _valueIterators[idxIterator]) < valuesObjectList.Count);
			}

			if (result == null)
			{
				_valueIterators[idxIterator] = -1;
			}

			return result;
		}

		/// <summary>
		/// Advances the cursor past the last returned value and scans for the next match. A cursor
		/// of -1 means no successful GetFirst or an exhausted run, and it throws.
		/// </summary>
		internal IRAnnotationValueImpl GetNext([MarshalAs(UnmanagedType.U1)] Boolean selectFlag, [MarshalAs(UnmanagedType.U1)] Boolean childCall)
		{
			CheckValidity();

			int idxIterator;
			IRAnnotationValueImpl result = null;
			int[] arIdx;

			if (childCall)
			{
				idxIterator = (selectFlag == false) ? 1 : 0;
			}
			else
			{
				idxIterator = (selectFlag == false) ? 3 : 2;
			}

			if (_valueIterators[idxIterator] < 0)
			{
				throw new InvalidOperationException("Invalid IRAnnotation object state: Either 'GetFirst...' method wasn't called first or IR annotation values were deleted/renamed/added during the iteration.");
			}

			IList<IRAnnotationValueImpl> valuesObjectList = _values.Values;

			int iIt;

			// Stepping past the last element ends the iteration and returns null. For example, with
			// 3 values and the cursor at 2, the next index 3 is not below Count 3, so the cursor
			// is marked exhausted.
			if ((iIt = (arIdx = _valueIterators)[idxIterator] + 1) >= valuesObjectList.Count)
			{
				_valueIterators[idxIterator] = -1;
				return null;
			}
			arIdx[idxIterator] = iIt;

			int idxObj = _valueIterators[idxIterator];

			if (idxObj < valuesObjectList.Count)
			{
				do
				{
					result = valuesObjectList[idxObj];
					if (result != null && result.IsSelected == selectFlag) break;
					result = null;
					++(arIdx = _valueIterators)[idxIterator];
				}
				while ((idxObj = _valueIterators[idxIterator]) < valuesObjectList.Count);
			}

			if (result == null)
			{
				// Marks the cursor exhausted so a further GetNext throws instead of rescanning.
				_valueIterators[idxIterator] = -1;
			}

			return result;
		}

		/// <summary>
		/// Re-keys an existing value after its name changes, keeping the same object. The
		/// remove-then-add order places it at its new sorted position.
		/// </summary>
		internal void ReportRenamedAnnotationValue(String prevIRAnnotationValue, String newIRAnnotationValue)
		{
			CheckValidity();
			if (prevIRAnnotationValue != null && newIRAnnotationValue != null)
			{
				int idx;
				if ((idx = _values.IndexOfKey(prevIRAnnotationValue)) < 0)
				{
					throw new KeyNotFoundException(
						String.Concat("Impossible to rename IR annotation value: IR annotation value '" +
						prevIRAnnotationValue, "' does not exist"));
				}
				IRAnnotationValueImpl selimpl = _values.Values[idx];
				// Removing before adding lets the new name fit even when it sorts elsewhere.
				// Adding a name that already exists throws after the old entry is gone.
				_values.RemoveAt(idx);
				_values.Add(newIRAnnotationValue, selimpl);
				ResetFirstNextIterators();
			}
			else
			{
				throw new ArgumentNullException(
				"prevIRAnnotationValue == nullptr || newIRAnnotationValue == nullptr");
			}
			return;
		}

		/// <summary>
		/// Once the block is null every checked member throws through CheckValidity; only IsOrphan
		/// keeps working.
		/// </summary>
		internal void UnlinkFromAnnotationBlock()
		{
			_block = null;
		}

		#region IRAnnotation Members

		/// <summary>
		/// This method gets or changes the IR annotation name.
		/// </summary>
		public virtual String Name
		{
			get
			{
				CheckValidity();
				return String.Copy(_name);
			}
			set
			{
				CheckValidity();
				try
				{
					// A content failure is rewrapped so callers see a rename-specific message,
					// with the original as the inner exception.
					CheckAnnotationContent(value);
				}
				catch (Exception e)
				{
					throw new ArgumentException("Impossible to rename IR annotation: Invalid IR annotation name", e);
				}
				// Names must be unique within one block; the lookup runs before the block is told
				// about the rename.
				if (_block.GetAnnotationByName(value) != null)
				{
					throw new ArgumentException(
						"Duplicate IR annotation names are not permitted within a single IR annotation block");
				}
				String tmpName = String.Copy(value);
				// The block is notified while _name still holds the old name, which it needs to
				// find the entry. _name changes only if this call does not throw.
				_block.ReportRenamedAnnotation(_name, value);
				_name = tmpName;
				return;
			}
		}

		/// <summary>
		/// This method gets the IR annotation type.
		/// </summary>
		public virtual IR_ANNOTATION_TYPE AnnotationType
		{
			get
			{
				CheckValidity();
				return _type;
			}
		}

		/// <summary>
		/// This method gets the IR annotations block this IR annotation belongs to.
		/// </summary>
		public virtual IRAnnotationsBlock AnnotationsBlock
		{
			get
			{
				CheckValidity();
				return _block;
			}
		}

		/// <summary>
		/// This method indicates whether IR annotation instance holds a valid reference to an IR annotations block or not
		/// Invalid reference may occur if the annotations block object has been deleted or invalidated
		/// </summary>
		public virtual Boolean IsOrphan
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Readable on an orphan, since CheckValidity itself relies on it.
				return (_block == null);
			}
		}

		/// <summary>
		/// This method return the number of IR annotation values that belong to this IR annotation object.
		/// </summary>
		public virtual int ValuesCount
		{
			get
			{
				CheckValidity();

				return _values.Count;
			}
		}

		/// <summary>
		/// This method performs selected IR annotation values search.
		/// </summary>
		/// <returns>Method returns value of type <see cref="Boolean" /> indicating whether IR annotation object has any selected IR annotation values.</returns>
		public virtual Boolean HasSelectedValues
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				CheckValidity();

				IList<IRAnnotationValueImpl> valuesObjectList = _values.Values;

				for (int idx = 0; idx < valuesObjectList.Count; ++idx)
				{
					if (valuesObjectList[idx].IsSelected == true)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// This method retrieves IR annotation value at specified index position.
		/// </summary>
		/// <param name="idx">Index of IR annotation value to retrieve.</param>
		/// <returns>Method returns a reference to IR annotation value at specified position.</returns>
		public virtual IRAnnotationValue GetAnnotationValueByIndex(int idx)
		{
			CheckValidity();
			if (idx >= 0 && idx < _values.Count)
			{
				return _values.Values[idx];
			}
			// Valid indices are 0 to Count-1, in sorted name order.
			throw new IndexOutOfRangeException(String.Concat("Invalid IR annotation value index: ", idx));
		}

		/// <summary>
		/// This method locates IR annotation value based on value name.
		/// </summary>
		/// <param name="irAnnotationValueName">IR annotation value name.</param>
		/// <returns>Method returns a reference to IR annotation value found or <b><i>null</i> (<i>Nothing</i> in Visual Basic)</b> if there are no IR annotation values which matches specified IR annotation value name.</returns>
		public virtual IRAnnotationValue GetAnnotationValueByName(String irAnnotationValueName)
		{
			IRAnnotationValueImpl valueImpl = null;

			CheckValidity();
			if (irAnnotationValueName == null)
			{
				throw new ArgumentNullException("irAnnotationValueName==null");
			}

			valueImpl = null;
			// A missing name yields null instead of an exception; a null name throws.
			if (_values.TryGetValue(irAnnotationValueName, out valueImpl) == false)
			{
				return null;
			}
			return valueImpl;
		}

		/// <summary>
		/// This method retrieves first selected IR annotation value attached to IR annotation object.
		/// </summary>
		/// <returns>Method returns a reference to the first selected IR annotation value or <b><i>null</i> (<i>Nothing</i> in Visual Basic)</b> if there are no selected IR annotation values.</returns>
		public virtual IRAnnotationValue GetFirstSelectedValue()
		{
			return GetFirst(true, true);
		}

		/// <summary>
		/// This method retrieves next selected IR annotation value attached to IR annotation object based on last state of internal selected IR annotation values iterator.
		/// </summary>
		/// <returns>Method returns a reference to the next selected IR annotation value or <b><i>null</i> (<i>Nothing</i> in Visual Basic)</b> if there are no more selected IR annotation values.</returns>
		public virtual IRAnnotationValue GetNextSelectedValue()
		{
			return GetNext(true, true);
		}

		/// <summary>
		/// This method retrieves first unselected IR annotation value attached to IR annotation object.
		/// </summary>
		/// <returns>Method returns a reference to the first unselected IR annotation value or <b><i>null</i> (<i>Nothing</i> in Visual Basic)</b> if there are no unselected IR annotation values.</returns>
		public virtual IRAnnotationValue GetFirstUnselectedValue()
		{
			return GetFirst(false, true);
		}

		/// <summary>
		/// This method retrieves next unselected IR annotation value attached to IR annotation object based on last state of internal unselected IR annotation values iterator.
		/// </summary>
		/// <returns>Method returns a reference to the next unselected IR annotation value or <b><i>null</i> (<i>Nothing</i> in Visual Basic)</b> if there are no more unselected IR annotation values.</returns>
		public virtual IRAnnotationValue GetNextUnselectedValue()
		{
			return GetNext(false, true);
		}

		/// <summary>
		/// This method creates new <see cref="IRAnnotationValue" /> under this <see cref="IRAnnotation" /> object.
		/// </summary>
		/// <param name="valueName">IR annotation value name for the new annotation value being created</param>
		/// <param name="checkedValue">This parameter should specify checked-on text value.</param>
		/// <param name="appendAsSelected">
		/// <b><i>true</i> (<i>True</i> in Visual Basic)</b> to indicates that the new IR annotation annotation value being created should be turned on (selected);<br />
		/// <b><i>false</i> (<i>False</i> in Visual Basic)</b> to instructs to keep the new IR annotation annotation value being appended turned off (unselected) by default.<br />
		/// </param>
		/// <returns>Method returns reference to the new IR annotation value created.</returns>
		public virtual IRAnnotationValue CreateAnnotationValue(String valueName, String checkedValue, [MarshalAs(UnmanagedType.U1)] Boolean appendAsSelected)
		{
			CheckValidity();
			CheckAnnotationContent(valueName);

			// The value is always created unselected and selected only after it is in the list, so
			// Select runs on a registered value.
			IRAnnotationValueImpl newValue = new IRAnnotationValueImpl(valueName, this, false);
			try
			{
				// SortedList.Add throws ArgumentException on a duplicate key, which becomes the
				// duplicate-value message.
				_values.Add(valueName, newValue);
			}
			catch (ArgumentException)
			{
				throw new ArgumentException("Duplicate IR annotation values are not allowed within a single IRAnnotation object");
			}
			ResetFirstNextIterators();

			if (appendAsSelected == true) newValue.Select(true);

			return newValue;
		}

		/// <summary>
		/// This method deletes an existing IR annotation value in this IR annotation object.
		/// </summary>
		/// <param name="irAnnotationValue">IR annotation value to delete.</param>
		public virtual void DeleteAnnotationValue(IRAnnotationValue irAnnotationValue)
		{
			CheckValidity();
			if (irAnnotationValue == null)
			{
				throw new ArgumentNullException("irAnnotationValue == nullptr");
			}

			// Only values that are still linked and belong to this annotation can be deleted here.
			if (irAnnotationValue.IsOrphan == false && irAnnotationValue.Annotation == this)
			{
				String valueStr = irAnnotationValue.Value;
				if (DeleteAnnotationValueByName(valueStr) == false)
				{
					throw new ArgumentException(String.Concat("Failed to locate IR annotation value '" + irAnnotationValue.Value, "'"));
				}
				return;
			}
			throw new ArgumentException(
				"IR Annotation value parameter is either invalid or belongs to a different IR annotation object");
		}

		/// <summary>
		/// This method deletes an existing IR annotation value based on annotation value name.
		/// </summary>
		/// <param name="annotationValue">Name of IR annotation value to delete.</param>
		/// <returns>Method returns a value of type <see cref="Boolean" /> indicating whether the IR annotation value located and deleted.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual Boolean DeleteAnnotationValueByName(String annotationValue)
		{
			CheckValidity();
			if (annotationValue == null)
			{
				throw new ArgumentNullException("annotationValue == nullptr");
			}

			IRAnnotationValue foundValue = GetAnnotationValueByName(annotationValue);
			if (foundValue == null)
			{
				return false;
			}

			// Deselect first, while the value is still linked and in the list. Then remove it by
			// key, then unlink it.
			foundValue.Select(false);
			// The key is read from the value's own name, which stays in step with the list through
			// ReportRenamedAnnotationValue.
			_values.Remove(foundValue.Value);

			((IRAnnotationValueImpl)foundValue).UnlinkFromAnnotation();

			ResetFirstNextIterators();

			return true;
		}

		/// <summary>
		/// This method deletes all IR annotation values that belong to this IR annotation object.
		/// </summary>
		/// <returns>Method returns number of IR annotation values deleted.</returns>
		public virtual int DeleteAllAnnotationValues()
		{
			CheckValidity();

			IList<IRAnnotationValueImpl> valuesObjectList = _values.Values;

			int count = this._values.Count;

			// Every value is deselected and unlinked before the list is cleared; the count is
			// taken first because Clear empties it.
			foreach (IRAnnotationValueImpl annotationValue in valuesObjectList)
			{
				annotationValue.Select(false);
				annotationValue.UnlinkFromAnnotation();
			}
			_values.Clear();
			ResetFirstNextIterators();

			return count;
		}


		#endregion // IRAnnotation Members


		#region Static Methods

		/// <summary>
		/// This method performs content validation on IR annotation name or IR annotation value.
		/// </summary>
		/// <param name="contentText">Content to verify.</param>
		/// <returns>Method returns a value of ISI_ERROR_CODE type which indicates whether IR annotation name or IR annotation value name is valid.</returns>
		public static int IsValidAnnotationContent(String contentText)
		{
			// Returns 0 if valid, -1 for null or empty, -2 for whitespace only, -3 if '<', '>' or
			// '&' is present. Checks run after trimming, so "  a  " passes.
			if (contentText != null && contentText.Length != 0)
			{
				String str = contentText.Trim();

				if (str.Length == 0) return -2;

				// neither IR Annotation nor IR Annotation value name can contain any of the following characters
				if (0 > str.IndexOf('<') && 0 > str.IndexOf('>') && 0 > str.IndexOf('&'))
				{
					return 0;
				}
				return -3;
			}
			return -1;
		}

		/// <summary>
		/// This method performs content validation on IR annotation name or IR annotation value name
		/// and generates exception if method fails.
		/// </summary>
		/// <param name="contentText">Content to verify.</param>
		public static void CheckAnnotationContent(String contentText)
		{
			int verifResult;
			if ((verifResult = IsValidAnnotationContent(contentText)) == 0)
			{
				return;
			}
			else if (verifResult == -3)
			{
				throw new ArgumentException(
					"Neither IR annotation nor IR annotation value are permitted to have any of the following characters: '<', '>', '&'");
			}
			else if (verifResult == -2)
			{
				throw new ArgumentException(
					"Neither IR annotation nor IR annotation value can consist only of spaces/blanks");
			}
			else if (verifResult == -1)
			{
				// Null and empty both map to -1, so both raise ArgumentNullException.
				throw new ArgumentNullException();
			}
			throw new ArgumentException("Invalid annotation content");
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Guards every operation except IsOrphan against use after unlinking from the block.
		/// </summary>
		private void CheckValidity()
		{
			if (IsOrphan == true)
			{
				throw new InvalidOperationException(
					"Invalid IRAnnotation object state: No method/property calls are allowed on a deleted IR annotation object.");
			}
		}

		private int GetFirstNextIteratorIndex([MarshalAs(UnmanagedType.U1)] Boolean selectFlag, [MarshalAs(UnmanagedType.U1)] Boolean publicItfCall)
		{
			if (publicItfCall == true)
			{
				return (selectFlag == false) ? 1 : 0;
			}
			else
			{
				return (selectFlag == false) ? 3 : 2;
			}
		}

		private void ResetFirstNextIterators()
		{
		}

		#endregion


		#region Data Members

		private IR_ANNOTATION_TYPE _type;
		private String _name;
		private IRAnnotationsBlockObject _block;

		private SortedList<String, IRAnnotationValueImpl> _values;

		private int[] _valueIterators;

		#endregion
	}
}
