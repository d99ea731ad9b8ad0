/*
 * Represents one named annotation category with a type string and a set of text values keyed by a
 * unique lookup name. Values are added through CreateAnnotationValue, which makes each key unique
 * by appending a numeric suffix. They are read back by position, by key, or as a copied list for
 * serialization. The type string is mapped to an IR_ANNOTATION_TYPE on every read of
 * AnnotationType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace Selmetra.Thermography.IRAccess.Utilities.Annotations
{
	public class Annotation_Impl : IRAnnotation
	{
		private AnnotationsBlock_Impl _block;
		private string _name = string.Empty;
		private string _type = string.Empty;
		/// <summary>
		/// Keys are the unique lookup names, which may carry a suffix, while each stored value
		/// keeps the text it was created with.
		/// </summary>
		private Dictionary<string, AnnotationValue_Impl> _values;

		private int[] _valueIterators;

		public Annotation_Impl(string name, string type)
		{
			_name = name;
			_type = type;
			// Give it a default set of values...
			_values = new Dictionary<string, AnnotationValue_Impl>();
		}

		#region IRAnnotation members...
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}
		public IR_ANNOTATION_TYPE AnnotationType
		{
			get
			{
				return DetermineType(_type);
			}
		}
		/// <summary>
		/// Comparison is on the upper-cased string, so "many" maps to MULTIPLE_VALUE; any
		/// unrecognised token, an empty string included, falls back to SINGLE_VALUE.
		/// </summary>
		public IR_ANNOTATION_TYPE DetermineType(string categoryType)
		{
			IR_ANNOTATION_TYPE tmp = IR_ANNOTATION_TYPE.SINGLE_VALUE;
			string token = categoryType.ToUpper();

			if (token.CompareTo("USER") == 0)
			{
				tmp = IR_ANNOTATION_TYPE.USER_ENTERED;
			}
			else if (token.CompareTo("SINGLE") == 0 || token.CompareTo("1") == 0)
			{
				tmp = IR_ANNOTATION_TYPE.SINGLE_VALUE;
			}
			else if (token.CompareTo("MULTI") == 0 || token.CompareTo("MANY") == 0)
			{
				tmp = IR_ANNOTATION_TYPE.MULTIPLE_VALUE;
			}
			return tmp;
		}

		public IRAnnotationsBlock AnnotationsBlock
		{
			get
			{
				return null;
			}
		}

		public bool IsOrphan
		{
			get
			{
				return false;
			}
		}

		public int ValuesCount
		{
			get
			{
				if (_values != null)
				{
					return _values.Count;
				}
				return 0;
			}
		}

		public bool HasSelectedValues
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Values in the order they were added; null outside 0..ValuesCount-1.
		/// </summary>
		public IRAnnotationValue GetAnnotationValueByIndex(int idx)
		{
			if (_values == null || idx < 0 || idx >= _values.Count)
			{
				return null;
			}
			int i = 0;
			// A linear walk over the dictionary's enumeration, so lookup cost grows with the
			// index.
			foreach (var value in _values.Values)
			{
				if (i++ == idx)
				{
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// The value of that name (a repeated name is stored as name_1, name_2, ...); null if none.
		/// </summary>
		public IRAnnotationValue GetAnnotationValueByName(string valueName)
		{
			AnnotationValue_Impl value = null;
			if (_values != null && valueName != null)
			{
				_values.TryGetValue(valueName, out value);
			}
			return value;
		}

		public IRAnnotationValue GetFirstSelectedValue()
		{
			return null;
		}

		public IRAnnotationValue GetNextSelectedValue()
		{
			return null;
		}

		public IRAnnotationValue GetFirstUnselectedValue()
		{
			return null;
		}

		public IRAnnotationValue GetNextUnselectedValue()
		{
			return null;
		}

		/// <summary>
		/// The value object is built before its key is chosen, so its Value never carries the
		/// suffix: adding "Wet" three times gives keys "Wet", "Wet_1" and "Wet_2", while every
		/// value's Value stays "Wet".
		/// </summary>
		public IRAnnotationValue CreateAnnotationValue(string valueName, string checkedValue, bool appendAsSelected)
		{
			AnnotationValue_Impl impl = new AnnotationValue_Impl(this, valueName, checkedValue, appendAsSelected);

			int iter = 1;
			string tmpName = valueName;
			while (_values.ContainsKey(tmpName))
			{
				tmpName = valueName + "_" + iter.ToString();
				iter++;
			}
			_values.Add(tmpName, impl);
			return impl;
		}

		public void DeleteAnnotationValue(IRAnnotationValue irAnnotationValue)
		{
		}

		public bool DeleteAnnotationValueByName(string annotationValue)
		{
			return false;
		}

		public int DeleteAllAnnotationValues()
		{
			return -1;
		}
		#endregion

		/// <summary>
		/// Returns a new list on each call, so adding to or removing from that list does not change
		/// the stored values.
		/// </summary>
		public IList<AnnotationValue_Impl> Values
		{
			get
			{
				return _values.Values.ToList();
			}
		}

	}	// public class Annotation_Impl : IRAnnotation...
}
