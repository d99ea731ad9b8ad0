/*
 * Holds one annotation value: its text, its checked string and a link back to the Annotation_Impl
 * that created it. The text and checked string can be replaced through their setters.
 */
namespace Selmetra.Thermography.IRAccess.Utilities.Annotations
{
	public class AnnotationValue_Impl : IRAnnotationValue
	{
		private bool _selected;
		private string _value = string.Empty;
		private string _checked = string.Empty;
		private Annotation_Impl _annotation;

		/// <summary>
		/// The parent is only stored; the value is not added to the parent's collection here.
		/// </summary>
		public AnnotationValue_Impl(Annotation_Impl parent, string value, string checkedValue, bool selected)
		{
			_annotation = parent;
			_value = value;
			_checked = checkedValue;
			_selected = selected;
		}

		#region IRAnnotationValue members...
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
		public string Checked
		{
			get
			{
				return _checked;
			}
			set
			{
				_checked = value;
			}
		}
		public IRAnnotation Annotation
		{
			get
			{
				if (null != _annotation)
				{
					return _annotation;
				}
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
		public bool IsSelected
		{
			get
			{
				return false;
			}
		}
		public IRAnnotationValue Select(bool selectFlag)
		{
			return null;
		}
		#endregion
	}
}
