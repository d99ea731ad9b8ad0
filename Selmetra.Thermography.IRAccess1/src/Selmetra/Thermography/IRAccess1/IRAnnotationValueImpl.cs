using System;
using System.Collections.Generic;
using System.Collections; // for IEnumerator class

namespace Selmetra.Thermography.IRAccess1
{
    /// <summary>
    /// IRAnnotationValueImpl C# class is an implementer of IRAnnotationValue type which represents an individual
    /// name of a single IR annotation object
    /// Internal use only, not accessible from the COM interface
    /// </summary>
    internal class IRAnnotationValueImpl : IRAccess.IRAnnotationValue
    {
        #region fields
        private string _value;
        private bool _selected;
        private IRAnnotationImpl _annotation;
        #endregion

        #region ctors
        /// <summary>
        /// Construction of an object (internal use only, kept for code readability in case of code porting to C++)
        /// 'annotation' is a reference to the parent annotation object, can't be null-pointer
        /// </summary>
        /// <param name="value">Validated name of this annotation (see below)</param>
        /// <param name="annotation">Parent IR annotation (can't be a null reference)</param>
        /// <param name="selectFlag">Specifies if this value option has been selected</param>
        /// <exception cref="ArgumentException">'value' == nullptr, 'value'.Length == 0, 'value' contains only space characters or contains '<', '>' or '&' characters</exception>
        internal IRAnnotationValueImpl(string value, IRAnnotationImpl annotation, bool selectFlag)
        {
            // Validation runs before the null check on the parent, so a bad name is reported even
            // when 'annotation' is also null.
            IRAnnotationImpl.CheckAnnotationContent(value);
            if (annotation == null)
            {
                throw new ArgumentNullException("annotation==nullptr");
            }

            // The name is copied in and copied out again in the getter, so callers never share
            // this string instance.
            _value = string.Copy(value);
            _annotation = annotation;
            _selected = selectFlag;
        }

        /// <summary>
        /// Invalidates this IR annotation value object. Any subsequent interface calls on this object will fail as soon
        /// as you retrieve this reference later (for example, by assigning the result of one of the 'Get/Find...()' methods).
        /// Note that implementation-specific object fields can still be valid until this reference goes out of scope.
        /// </summary>
        internal void UnlinkFromAnnotation()
        {
            _annotation = null;
        }
        #endregion

        #region Public interface impl.
        /// <summary>
        /// Current 'value' string value of this IR annotation value object. Can be an empty string, not a null reference
        /// On 'set' access, length of the new value must not be zero, the new value must not have space characters only
        /// and name of the annotation value can consist of any Unicode characters which are allowed as XML element names
        /// Note that the '<', '>' and '&' characters are not permitted to present in the name of this annotation value
        /// It will be set to null reference after this IR annotation value has been detached from any IR annotation
        /// </summary>
        public virtual string Value
        {
            get
            {
                // Every access except IsOrphan goes through CheckValidity, so a detached value
                // throws here instead of returning a stale name.
                CheckValidity();
                return string.Copy(_value);
            }
            set
            {
                CheckValidity();
                // Any validation failure, including the ArgumentNullException for null or empty
                // input, is rewrapped as an ArgumentException that keeps the original as the inner
                // exception.
                try
                {
                    IRAnnotationImpl.CheckAnnotationContent(value);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Impossible to rename IR annotation value: Invalid value name", e);
                }
                // Renaming to a name the parent already holds is rejected. This includes renaming
                // to the current name, because the lookup finds this value itself.
                if (_annotation.GetAnnotationValueByName(value) != null)
                {
                    throw new ArgumentException("Duplicate IR annotation values are not permitted within a single IR annotation");
                }

                // The new name is copied before the parent is notified, and _value changes only
                // after ReportRenamedAnnotationValue returns. If the parent throws, this object
                // keeps its old name and stays consistent with the parent's index.
                string prevAnnotationValueName = string.Copy(value);
                _annotation.ReportRenamedAnnotationValue(_value, value); // raises exception on failure
                _value = prevAnnotationValueName;
            }
        }

        /// <summary>
        /// A reference to the parent IR annotation object. Returns nullptr after this object has been detached
        /// (presumably after being deleted) from the parent IR annotation object
        /// </summary>
        public virtual IRAccess.IRAnnotation Annotation
        {
            get
            {
                CheckValidity();
                return _annotation;
            }
        }

        /// <summary>
        /// Reports the orphan state of the parent IR annotation; TRUE when this value has no parent IR annotation
        /// </summary>
        public virtual bool IsOrphan
        {
            get
            {
                // Without a parent this is true, and CheckValidity then fails every other member
                // of a detached value.
                return (_annotation == null) || _annotation.IsOrphan;
            }
        }

        /// <summary>
        /// Specifies if this IR annotation value option has been selected (a bit faster than IRAnnotation.GetFirst/Next...(true...) methods)
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                CheckValidity();
                return _selected;
            }
        }

        /// <summary>
        /// Marks a single annotation value as selected and unselects all other annotation values in the parent
        /// IR annotation if and only if the parent IR annotation has a single selection option. An exception is 'annotation
        /// only' IR annotation object which can have any number of selected annotation values.
        /// 
        /// This method returns null IRAnnotationValue reference if no unselect operation has been performed and returns a reference
        /// to a previously selected item if any selection state changes have happened
        /// 
        /// Method invocation is relatively time consuming (this is not the fastest way of checking out if the item is selected or not)
        /// </summary>
        /// <param name="selectFlag">TRUE/'checked', FALSE/'unchecked'</param>
        public virtual IRAccess.IRAnnotationValue Select(bool selectFlag)
        {
            CheckValidity();
            // Only non-'annotation only' types enforce a single selection. Deselecting, or any
            // selection on an 'annotation only' annotation, just sets the flag and returns null.
            if (selectFlag && (IRAccess.IR_ANNOTATION_TYPE.USER_ENTERED != _annotation.AnnotationType))
            {
                // 'select only one' type of IR annotation object, unselect the previously selected value
                IRAnnotationValueImpl existingSelectedValue = _annotation.GetFirst(true, false); // works much faster than GetFirst(true, true)
                // If this value is already the selected one, nothing else is touched and null is
                // returned, since no other item changed state.
                if ((null != existingSelectedValue) && (existingSelectedValue != this))
                {
                    // This call passes false, so it takes the plain branch below and cannot
                    // recurse further.
                    existingSelectedValue.Select(false);
                }
                else
                {
                    existingSelectedValue = null;
                }

                // The flag is set only after the previous selection is cleared, so the GetFirst
                // lookup above cannot find this value as the selected one.
                _selected = selectFlag;
                return existingSelectedValue;
            }

            _selected = selectFlag;
            return null;
        }
        #endregion

        #region static methods
        /// <summary>
        /// Validates content of IR annotation values, local graphical annotation text, IR annotation name and IR annotation type
        /// value. Totally equal to public IRAnnotationBlock.ValidateXmlFragment() method, the only difference is that here content
        /// of name/text/value fields is not a part of well-formed XML block (just 'Annotationxmldata'not 'fragment')
        ///
        /// May return the following value on output:
        /// 0 - success; 
        /// -1 - invalid parameters (null reference);
        /// -2 - input is empty or contains only space characters; 
        /// or -3 - input has invalid chars ('<', '>', '&') (which might break XML block structure)
        /// </summary>
        public static int IsValidAnnotationContent(string contentText)
        {
            string tempString;
            // Both null and "" give -1, not -2. Only input with a nonzero length that is all
            // whitespace gives -2, for example "   ".
            if ((null == contentText) || (contentText.Length == 0))
            {
                return -1;
            }

            // valid IR annotation objects can't consist of blank/space characters only
            tempString = contentText.Trim();
            if (tempString.Length == 0)
            {
                return -2;
            }

            // input must have no '<' '>' '&' characters which break the well-formedness of IR annotation blocks
            if ((0 <= tempString.IndexOf('<')) || (0 <= tempString.IndexOf('>')) || (0 <= tempString.IndexOf('&')))
            {
                return -3;
            }

            return 0;
        }

        /// <summary>
        /// Internal C#-only method which turns result of IsValidAnnotationContent() method into function that throws exceptions
        /// </summary>
        /// <exception cref="ArgumentException">Case -3, -2 ('contentText' parameter is invalid)</exception>
        /// <exception cref="ArgumentNullException">Case -1 ('contentText' parameter is an empty string or nullptr)</exception>
        public static void CheckAnnotationContent(string contentText)
        {
            // This maps the codes of IsValidAnnotationContent onto exceptions. Any new return code
            // added there falls into the generic default case.
            switch (IsValidAnnotationContent(contentText))
            {
                case 0:
                    break;
                case -3:
                    throw new ArgumentException("Neither IR annotation nor IR annotation value are permitted to have any of the following characters: '<', '>', '&'");
                case -2:
                    throw new ArgumentException("Neither IR annotation nor IR annotation value can consist only of spaces/blanks");
                case -1:
                    // Null and empty input both end up here, so callers cannot tell them apart by
                    // exception type.
                    throw new ArgumentNullException();
                default:
                    throw new ArgumentException("Invalid annotation content");
            }
        }
        #endregion

        #region Privates
        /// <summary>
        /// Checks if this annotation object is still valid (it can become invalid if developer has deleted it)
        /// and raises an exception otherwise
        /// </summary>
        void CheckValidity()
        {
            // This throws when IsOrphan reports true: the value or its parent annotation was
            // deleted.
            if (IsOrphan)
            {
                throw new InvalidOperationException("Invalid IRAnnotationValue state: Either IR annotation value or IR annotation object itself was deleted");
            }
        }
        #endregion
    }
}
