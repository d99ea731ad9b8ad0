using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;    // for GuidAttribute, ClassInterfaceAttribute, ComVisibleAttribute atributes and ClassInterfaceType enum
using System.Collections;               // for IEnumerator interface
using System.Xml;							// For XmlWriter

namespace Selmetra.Thermography.IRAccess1
{
    /// <summary>
    /// IR annotations block consists of multiple IR annotations added by the user. Any Set of IR annotations can be added to
    /// any type of IR data object, for example, temperature can be annotated with the  following IR annotation ('Condition') with
    /// a single possible selection:
    /// Condition -> [ Normal | To be monitored* | Requires maintenance* ]
    /// </summary>
    [Guid("72D6A239-FA7F-46e1-93CC-6F590B67B4A4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public sealed partial class IRAnnotationsBlockObject : IRAccess.IRAnnotationsBlock
    {
        #region ifaceFields
        private object _annotatedObject;
        private IRAccess.IR_OBJECT_TYPE _annotatedObjectType;
        /// <summary>
        /// Ordinal comparison fixes the index order used by GetAnnotationByIndex, the iterators and
        /// ToXml. For example, "Zeta" sorts before "alpha" because uppercase code points are lower.
        /// </summary>
        private SortedList<string, IRAnnotationImpl> _annotations;
        /// <summary>
        /// Each entry stores a position in _annotations.Values, with one slot per IteratorIndexes
        /// value. -1 marks an iteration that is exhausted or was never started.
        /// </summary>
        private int[] _annotationsIterators;
        #endregion

        #region ctors
        /// <summary>
        /// Default constructor. Default instance has no '_annotatedObject' assigned, its IR object type (so the
        /// block is not intended for use with any kind of IR data - this does NOT follow XMP Media Management rules)
        /// </summary>
        public IRAnnotationsBlockObject()
        {
            _annotatedObject = null;
            _annotatedObjectType = IRAccess.IR_OBJECT_TYPE.UNKNOWN;
            _annotations = new SortedList<string, IRAnnotationImpl>(StringComparer.Ordinal);
            // The array length comes from IteratorIndex_Count (4). Any new slot has to be added
            // before that member.
            _annotationsIterators = new int[(int)IteratorIndexes.IteratorIndex_Count];
            ResetFirstNextIterators();
        }

        /// <summary>
        /// Internal constructor for internal C#-only use cases. Assigns the '_annotatedObject' reference at construction stage. Does not
        /// care about object lifetime between creation of such annotation block object and parsing of returned annotation block.
        /// Throws invalid argument exception if 'selectedAnnotationsBlockXML' argument has invalid XML content or is null
        /// </summary>
        internal IRAnnotationsBlockObject(object annotatedObject, IRAccess.IR_OBJECT_TYPE annotatedObjectType, string selectedAnnotationsBlockXML)
        {
            // The argument checks come before any field is set, so a rejected call leaves no
            // partially built object.
            if (annotatedObject == null)
            {
                throw new ArgumentNullException("annotatedObject==nullptr");
            }

            // Only images can carry a block built this way. Every other type, including
            // UNKNOWN, is rejected.
            switch (annotatedObjectType)
            {
                case IRAccess.IR_OBJECT_TYPE.IR_IMAGE:
                    break;
                default:
                    throw new ArgumentException("Invalid annotatedObjectType");
            }

            _annotatedObject = annotatedObject;
            _annotatedObjectType = annotatedObjectType;

            _annotations = new SortedList<string, IRAnnotationImpl>(StringComparer.Ordinal);
            _annotationsIterators = new int[(int)IteratorIndexes.IteratorIndex_Count];
            ResetFirstNextIterators();

            // A null or empty XML string yields an empty block. Only non-empty input is parsed,
            // and only after the collections exist, because InitFromXml fills them.
            if (selectedAnnotationsBlockXML != null && selectedAnnotationsBlockXML.Length > 0)
            {
                InitFromXml(selectedAnnotationsBlockXML, true);
            }
        }
        #endregion

        #region internal

        /// <summary>
        /// Internal C#-accessible version of GetFirst() interface method with a bit changed input parameter semantic
        /// 'publicItfCall' selects a separate iterator slot for public interface calls and for internal C# calls
        /// </summary>
        internal IRAnnotationImpl GetFirst(bool selectFlag, bool publicItfCall)
        {
            int idxValueToCheck;

            IRAnnotationImpl output = null;
            int idxAnnotation;

            IList<IRAnnotationImpl> annotationsIterationObj = _annotations.Values;      // protects from premature deallocation

            // Public and internal callers use separate slots, so an internal GetFirst, for example
            // from value selection, does not disturb an iteration a COM client has in progress.
            if (!publicItfCall)
            {
                idxValueToCheck = (!selectFlag) ? (int)IteratorIndexes.IteratorIndex_Unselected : (int)IteratorIndexes.IteratorIndex_Selected;
            }
            else
            {
                idxValueToCheck = (!selectFlag) ? (int)IteratorIndexes.IteratorIndex_UC_Unselected : (int)IteratorIndexes.IteratorIndex_UC_Selected;
            }

            // GetFirst always restarts from index 0, whatever state the slot had before.
            _annotationsIterators[idxValueToCheck] = 0;

            idxAnnotation = _annotationsIterators[idxValueToCheck];
            if (idxAnnotation < annotationsIterationObj.Count)
            {
                do
                {
                    IRAnnotationImpl temp = annotationsIterationObj[idxAnnotation];
                    // A match means the annotation's HasSelectedValues equals selectFlag, so each
                    // annotation appears in exactly one of the two sequences.
                    if ((null != temp) && (temp.HasSelectedValues == selectFlag))
                    {
                        output = temp;
                        break;
                    }

                    output = null;
                    ++_annotationsIterators[idxValueToCheck];
                    idxAnnotation = _annotationsIterators[idxValueToCheck];
                }
                while (idxAnnotation < annotationsIterationObj.Count);
            }

            if (null == output)
            {
                // -1 tells GetNext that this iteration is finished, so a following GetNext throws
                // instead of restarting.
                _annotationsIterators[idxValueToCheck] = -1;
            }

            return output;
        }

        /// <summary>
        /// Internal C#-accessible version of GetNext() interface method with a bit changed input parameter semantic
        /// 'publicItfCall' selects a separate iterator slot for public interface calls and for internal C# calls
        /// </summary>
        internal IRAnnotationImpl GetNext(bool selectFlag, bool publicItfCall)
        {
            int idxValueToCheck;

            IRAnnotationImpl output = null;

            IList<IRAnnotationImpl> annotationsIterationObj = _annotations.Values;      // protects from premature deallocation

            if (!publicItfCall)
            {
                idxValueToCheck = (!selectFlag) ? (int)IteratorIndexes.IteratorIndex_Unselected : (int)IteratorIndexes.IteratorIndex_Selected;
            }
            else
            {
                idxValueToCheck = (!selectFlag) ? (int)IteratorIndexes.IteratorIndex_UC_Unselected : (int)IteratorIndexes.IteratorIndex_UC_Selected;
            }

            // A negative slot means GetFirst was not called, or the previous walk ended. Both
            // cases reach the exception at the end.
            if (0 <= _annotationsIterators[idxValueToCheck])
            {
                // This is the same array instance, not a copy, so writes through either name
                // update the stored position.
                int[] _nextAnnotationsIterators = _annotationsIterators;

                // The scan resumes one past the last returned position. For example, if GetFirst
                // matched index 2, the scan starts at index 3.
                int idxAnnotationCopy = _nextAnnotationsIterators[idxValueToCheck] + 1;
                if (idxAnnotationCopy == annotationsIterationObj.Count)
                {
                    _annotationsIterators[idxValueToCheck] = -1;
                    return null;
                }
                if (idxAnnotationCopy < annotationsIterationObj.Count)
                {
                    _nextAnnotationsIterators[idxValueToCheck] = idxAnnotationCopy;
                    idxAnnotationCopy = _annotationsIterators[idxValueToCheck];
                    if (idxAnnotationCopy < annotationsIterationObj.Count)
                    {
                        do
                        {
                            IRAnnotationImpl tempAnnotation = annotationsIterationObj[idxAnnotationCopy];
                            if ((null != tempAnnotation) && (tempAnnotation.HasSelectedValues == selectFlag))
                            {
                                output = tempAnnotation;
                                break;
                            }

                            _nextAnnotationsIterators[idxValueToCheck] = _nextAnnotationsIterators[idxValueToCheck] + 1;
                            idxAnnotationCopy = _annotationsIterators[idxValueToCheck];
                        }
                        while (idxAnnotationCopy < annotationsIterationObj.Count);
                    }

                    // Running off the end marks the slot exhausted and returns null, matching how
                    // GetFirst ends.
                    if (null == output)
                    {
                        _annotationsIterators[idxValueToCheck] = -1;
                    }
                    return output;
                }
            }

            throw new InvalidOperationException("Invalid object state: Either 'GetFirst...' method wasn't called first or IR annotations were deleted/renamed/inserted during the iteration.");
        }

        /// <summary>
        /// Internal C#-accessible update method notification from IR annotations - updates the list to include pair prevIRAnnotationName, newIRAnnotationName
        /// </summary>
        internal void ReportRenamedAnnotation(string prevIRAnnotationName, string newIRAnnotationName)
        {
            if ((null != prevIRAnnotationName) && (null != newIRAnnotationName))
            {
                // The list is keyed by name. A rename has to remove the entry and re-add it under
                // the new key, which moves the annotation to its new sorted index.
                int indexOfOriginallyNamedAnnotation = _annotations.IndexOfKey(prevIRAnnotationName);
                if (0 > indexOfOriginallyNamedAnnotation)
                {
                    throw new KeyNotFoundException("Impossible to rename IR annotation: IR annotation with name '" + prevIRAnnotationName + "' does not exist");
                }

                IRAnnotationImpl tempData = _annotations.Values[indexOfOriginallyNamedAnnotation];
                _annotations.RemoveAt(indexOfOriginallyNamedAnnotation);
                // Add throws if newIRAnnotationName is already a key. By then the old entry has
                // been removed, so the annotation is no longer in the list.
                _annotations.Add(newIRAnnotationName, tempData);

                ResetFirstNextIterators();
            }
            else
            {
                throw new ArgumentNullException("prevIRAnnotationName == nullptr || newIRAnnotationName == nullptr");
            }
        }
        #endregion

        #region statics
        /// <summary>
        /// Default void block for graphical annotations block passed to the manager IR digital filters plugins
        /// </summary>
        public static string EMPTY_ANNOTATIONS_BLOCK_XML
        {
            get
            {
                // This is the same shape ToXml produces for a block with nothing to write, apart
                // from the single space ToXml puts inside the root.
                return "<annotations></annotations>";
            }
        }

        /// <summary>
        /// Text is to be used by the 'UserAnnotations' manager custom plugin
        ///
        /// This is a reserved key. Please avoid using it in your plugins, it would break the 'post-acquisitional data processing'
        /// feature when the 'UserAnnotations' custom plugins is running
        /// </summary>
        public static string LOOKUP_KEY
        {
            get
            {
                return "UserAnnotations";
            }
        }
        #endregion

        #region Public interface impl.
        /// <summary>
        /// Returns reference to the object that has this IR annotation block object assigned - this object has only one
        /// annotation block, no 'Base layer'/'Custom layer' differences here
        ///
        /// Valid to be called only during PostCaptureNotificationMurService.PostCaptureFilterProcessingCallback call or by 'post-processing' callback.
        /// The content of this block (Image lookup storage block) will later be used by the camera during save/reprocessing/WorkBench image open operations
        /// </summary>
        public object AnnotatedIRObject
        {
            get
            {
                return _annotatedObject;
            }
        }

        /// <summary>
        /// Returns the type of the 'object that has this IR annotation block object assigned'
        /// </summary>
        public IRAccess.IR_OBJECT_TYPE AnnotatedIRObjectType
        {
            get
            {
                return _annotatedObjectType;
            }
        }

        /// <summary>
        /// Returns TRUE if at least one IR annotation object in this block has at least one of its annotation values selected
        /// (and all other values - unselected). E. g. returns FALSE if the block is empty (has no IR annotations)
        /// or has unselected IR annotations.
        /// 
        /// As usual with other methods, method call time might vary
        /// </summary>
        public bool HasSelectedAnnotations
        {
            get
            {
                int idx;
                bool output = false;

                // The loop stops at the first annotation with a selected value. An empty block
                // returns false.
                IList<IRAnnotationImpl> temporaryEnumerable = _annotations.Values;
                for (idx = 0; idx < _annotations.Count; ++idx)
                {
                    if (temporaryEnumerable[idx].HasSelectedValues)
                    {
                        output = true;
                        break;
                    }
                }
                return output;
            }
        }

        /// <summary>
        /// Returns the total number of IR annotations in this group of annotations
        /// </summary>
        public int AnnotationsCount
        {
            get
            {
                return _annotations.Count;
            }
        }

        /// <summary>
        /// Get IR annotation object by its index in the collection. This method
        /// is only supposed to be used by the internal C# classes and not public interface API consumers
        /// </summary>
        /// <exception cref="IndexOutOfRangeException">'index' is either invalid or out of bounds</exception>
        public IRAccess.IRAnnotation GetAnnotationByIndex(int index)
        {
            // This is a position in ordinal name order, so indices change whenever an annotation
            // is created, renamed or deleted.
            if ((index >= 0) && (index < _annotations.Count))
            {
                return _annotations.Values[index];
            }
            else
            {
                throw new IndexOutOfRangeException("Invalid IR annotation index: " + index);
            }
        }

        /// <summary>
        /// Lookups for the IR annotation object by its name (this operation takes logarithmic time)
        /// Returns null if IR annotation can't be found
        /// </summary>
        public IRAccess.IRAnnotation GetAnnotationByName(string annotationName)
        {
            IRAnnotationImpl temp = null;
            if (annotationName == null)
            {
                throw new ArgumentNullException("annotationName==nullptr");
            }

            temp = null;
            // An unknown name returns null rather than throwing. Only a null name throws.
            if (false == _annotations.TryGetValue(annotationName, out temp))
            {
                return null;
            }
            else
            {
                return temp;
            }
        }

        /// <summary>
        /// Returns the first selected or unselected IR annotation. Result might differ if IR annotations are inserted or renamed on the fly -
        ///
        /// The 'Get...' methods themselves are fairly quick and do not require any performance optimizations
        /// </summary>
        public IRAccess.IRAnnotation GetFirstSelectedAnnotation()
        {
            return GetFirst(true, true);
        }

        /// <summary>
        /// Returns next selected IR annotation. Raises exception if invoked before GetFirstSelectedAnnotation()
        /// or if at least one IR annotation block changes occur in between
        /// </summary>
        public IRAccess.IRAnnotation GetNextSelectedAnnotation()
        {
            return GetNext(true, true);
        }

        /// <summary>
        /// Returns the first unselected IR annotation.
        /// </summary>
        public IRAccess.IRAnnotation GetFirstUnselectedAnnotation()
        {
            return GetFirst(false, true);
        }

        /// <summary>
        /// Returns next unselected IR annotation. Raises exception if invoked before GetFirstUnselectedAnnotation()
        /// or if at least one IR annotation block changes occur in between
        /// </summary>
        public IRAccess.IRAnnotation GetNextUnselectedAnnotation()
        {
            return GetNext(false, true);
        }

        /// <summary>
        /// Creates a new IR annotation within this block object
        ///
        /// Note that the '<', '>' and '&' characters are not permitted to present in the name of IR annotations.
        ///
        /// Exception is raised if such IR annotation already exists
        ///
        /// This method, apart from the arguments validation, is fairly quick
        /// </summary>
        /// <exception cref="ArgumentException">'irAnnotationName' has one of the following possible issues:
        /// 1) irAnnotationName == nullptr, empty string or contains only space characters;
        /// 2) irAnnotationName contains '<', '>' or '&' characters;
        /// 3) irAnnotationName has already been registered in this IR annotation blocks group;
        /// </exception>
        public IRAccess.IRAnnotation CreateAnnotation(string irAnnotationName, IRAccess.IR_ANNOTATION_TYPE irAnnotationType)
        {
            IRAnnotationImpl output;
            // This validates first, so a null name throws ArgumentNullException before the
            // duplicate check.
            IRAnnotationImpl.CheckAnnotationContent(irAnnotationName);

            // ensure that IR annotation with the same name doesn't already exist within this annotation block
            if (GetAnnotationByName(irAnnotationName) != null)
            {
                throw new ArgumentException("Duplicate IR annotation name: '" + irAnnotationName + "'");
            }

            // register this annotation within this annotation block group
            output = new IRAnnotationImpl(irAnnotationType, irAnnotationName, this);
            // A name is written only after the duplicate check, so SortedList.Add does not throw
            // here on a repeated key.
            _annotations.Add(irAnnotationName, output);

            ResetFirstNextIterators();
            return output;
        }

        /// <summary>
        /// Deletes IR annotation from the parent IR annotation block, renders IR annotation reference invalid
        /// Note that implementation-specific fields can still be valid until this reference goes out of scope
        ///
        /// Resets all logic AND physical iterators used in the block
        ///
        /// This method is relatively quick
        /// </summary>
        /// <exception cref="ArgumentNullException">'irAnnotation' == null</exception>
        /// <exception cref="ArgumentException">'irAnnotation' is invalid, detached from its parent IR annotation block or its parent IR annotation block
        /// is different from the current IR annotation block object</exception>
        ///
        /// Note that implementation-specific fields can still be valid after successful invocation of this method until this reference goes out of scope
        public void DeleteAnnotation(IRAccess.IRAnnotation irAnnotation)
        {
            if (null == irAnnotation)
            {
                throw new ArgumentNullException("irAnnotation == nullptr");
            }

            // ensure that annotation has this block in its parent diag obj ref
            if ((!irAnnotation.IsOrphan) && (irAnnotation.AnnotationsBlock == this))
            {
                // delete reference by the annotation name, subsequent 'irAnnotation' references are to become invalid
                if (!DeleteAnnotationByName(irAnnotation.Name))
                {
                    throw new ArgumentException("Failed to locate IR annotation with name '" + irAnnotation.Name + "'");
                }
                return;
            }

            throw new ArgumentException("'irAnnotation' parameter is either invalid or belongs to a different IR annotation block");
        }

        /// <summary>
        /// Differs from DeleteAnnotation() method by the fact that IR annotation instance is specified with its name
        /// Returns TRUE if IR annotation has been deleted or FALSE if IR annotation can't be found therefore not deleted (no exception is raised)
        /// 
        /// Resets all logic AND physical iterators used in the block on success
        ///
        /// Method call time may vary
        /// </summary>
        public bool DeleteAnnotationByName(string irAnnotationName)
        {
            IRAccess.IRAnnotation irAnnotation;
            if (null == irAnnotationName)
            {
                throw new ArgumentNullException("irAnnotationName == nullptr");
            }

            irAnnotation = GetAnnotationByName(irAnnotationName);
            if (irAnnotation == null)
            {
                return false;
            }
            // The annotation is removed from the list before it is unlinked, so it can no longer
            // be reached by name or index.
            _annotations.Remove(irAnnotation.Name);
            ((IRAnnotationImpl)irAnnotation).UnlinkFromAnnotationBlock();

            ResetFirstNextIterators();
            return true;
        }

        /// <summary>
        /// Deletes all IR annotations from this IR annotation block. Resets all logic AND physical iterators used in the block
        /// 
        /// Method call time may vary
        /// </summary>
        public int DeleteAllAnnotations()
        {
            int count;

            IList<IRAnnotationImpl> temporaryEnumerable = _annotations.Values;
            count = _annotations.Count;
            
            // Every annotation is unlinked before the list is cleared. References handed out
            // earlier then fail their own checks instead of staying usable.
            foreach (IRAnnotationImpl annotationImpl in temporaryEnumerable)
            {
                // making all IR annotation references obtained previously with the GetAnnotationByIndex()
                // method become invalid ('orphan') so that later use can't be allowed
                annotationImpl.UnlinkFromAnnotationBlock();
            }

            _annotations.Clear();
            ResetFirstNextIterators();
            // The return value is the count taken before clearing, for example 3 for a block that
            // held three annotations.
            return count;
        }

        /// <summary>
        /// Possible use case for this method: image overprocessing - calculating the temperature data for an image which didn't
        /// have such info originally
        ///
        /// This method merges IR annotations from 'otherIRAnnotation' block passed as an input argument to the IR annotation
        /// of THIS block object
        ///
        /// Set of IR annotation objects within THIS IR annotation block object (so the final set of IR annotation objects within
        /// the modified block object THIS after returning from this method) consists of the following possible elements:
        ///
        /// - IR annotations from THIS block object (the 'base' set of IR annotation objects)
        /// - IR annotations from the 'other' block object which don't intersect with any 'base' block IR annotation objects by name
        /// - [if 'mergeSelectedDataOnly' = TRUE] only the IR annotation objects from the 'other' block which have at least one value
        /// selected (nothing is merged if the 'other' block has no selected IR annotations in this case)
        /// - for all resulting IR annotation objects: maximal list of IR annotation values which doesn't have any duplicates and
        /// also considering 'mergeSelectedDataOnly' input flag
        /// 
        /// Method call time may vary
        /// </summary>
        /// <returns>Total number of IR annotation objects added to this block object during the merge, 0 if no changes to the
        /// existing content of IR annotation objects</returns>
        /// <exception cref="ArgumentNullException">'otherIRAnnotationBlock' argument is nullptr</exception>
        /// <exception cref="ArgumentException">'otherIRAnnotationBlock' argument is identical to THIS block object</exception>
        public int MergeWith(IRAccess.IRAnnotationsBlock otherIRAnnotationBlock, bool mergeSelectedDataOnly)
        {
            IRAccess.IRAnnotation idxThis, idxThat;
            IRAccess.IRAnnotationValue valuesIterator;

            int idxOtherAnnotations;
            int idxOtherValues;

            int newAnnotationObjCount = 0;

            if (null == otherIRAnnotationBlock)
            {
                throw new ArgumentNullException("otherIRAnnotationBlock==nullptr");
            }

            // This is a reference comparison. A different block with identical content is still
            // merged.
            if (otherIRAnnotationBlock == this)
            {
                throw new ArgumentException("IR annotation block can't be merged with itself");
            }

            // An empty source, or a selected-only merge from a source with no selected
            // annotations, returns 0 without touching this block.
            if ((0 == otherIRAnnotationBlock.AnnotationsCount) || (mergeSelectedDataOnly && !otherIRAnnotationBlock.HasSelectedAnnotations))
            {
                return 0;
            }

            // The other block's count is read on every pass. Merging does not change that block,
            // so the loop covers all of its annotations.
            for (idxOtherAnnotations = 0; idxOtherAnnotations < otherIRAnnotationBlock.AnnotationsCount; ++idxOtherAnnotations)
            {
                idxThat = otherIRAnnotationBlock.GetAnnotationByIndex(idxOtherAnnotations);
                if (false == mergeSelectedDataOnly || idxThat.HasSelectedValues)
                {

                    // parent block might not contain IR annotation with this name
                    idxThis = GetAnnotationByName(idxThat.Name);
                    // An annotation with the same name is reused, and its type stays as it is
                    // here. Only missing names are created with the other block's type.
                    if (null == idxThis)
                    {
                        // Only new annotations are counted. Values added to an existing annotation
                        // do not change the result. For example, adding two values to an existing
                        // annotation and creating one new annotation returns 1.
                        newAnnotationObjCount++;
                        idxThis = CreateAnnotation(idxThat.Name, idxThat.AnnotationType);
                    }

                    for (idxOtherValues = 0; idxOtherValues < idxThat.ValuesCount; ++idxOtherValues)
                    {
                        valuesIterator = idxThat.GetAnnotationValueByIndex(idxOtherValues);
                        if ((false == mergeSelectedDataOnly) || valuesIterator.IsSelected)
                        {
                            // Values are matched by name, so a value that already exists keeps its
                            // own selection state.
                            if (null == idxThis.GetAnnotationValueByName(valuesIterator.Value))
                            {
                                // A new value takes its selection state from the source value.
                                idxThis.CreateAnnotationValue(valuesIterator.Value, "false", valuesIterator.IsSelected);
                            }
                        }
                    }
                }
            }

            if (newAnnotationObjCount > 0)
            {
                ResetFirstNextIterators();
            }
            return newAnnotationObjCount;
        }

        /// <summary>
        /// Reads the annotations of an XML block in the form ToXml writes: each "anncat" element
        /// gives an annotation ("name"; "select" 1 for single choice, otherwise user entered) with
        /// its "it" values, which are selected when treatFoundAnnotationsAsSelected is set.
        /// Annotations and values already present are kept and not repeated. Returns the number
        /// of annotations read, or -1 for text that is not such XML.
        /// </summary>
        public int InitFromXml(string xml, bool treatFoundAnnotationsAsSelected)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(xml);
            }
            catch (XmlException)
            {
                return -1;
            }
            if (null == document.DocumentElement || "annotations" != document.DocumentElement.Name)
            {
                return -1;
            }
            int count = 0;
            foreach (XmlNode category in document.DocumentElement.SelectNodes("anncat"))
            {
                XmlNode nameNode = category.SelectSingleNode("name");
                if (null == nameNode)
                {
                    continue;
                }
                XmlNode selectNode = category.SelectSingleNode("select");
                IRAccess.IR_ANNOTATION_TYPE type = (null != selectNode && "1" == selectNode.InnerText.Trim())
                    ? IRAccess.IR_ANNOTATION_TYPE.SINGLE_VALUE : IRAccess.IR_ANNOTATION_TYPE.USER_ENTERED;
                IRAccess.IRAnnotation annotation = GetAnnotationByName(nameNode.InnerText) ?? CreateAnnotation(nameNode.InnerText, type);
                foreach (XmlNode item in category.SelectNodes("it"))
                {
                    IRAccess.IRAnnotationValue value = annotation.GetAnnotationValueByName(item.InnerText);
                    if (null == value)
                    {
                        annotation.CreateAnnotationValue(item.InnerText, item.InnerText, treatFoundAnnotationsAsSelected);
                    }
                    else if (treatFoundAnnotationsAsSelected)
                    {
                        value.Select(true);
                    }
                }
                count++;
            }
            return count;
        }

        /// <summary>
        /// Returns XML fragment which correspond to all IR annotation blocks present in this IR annotation block.
        /// If 'includeSelectedAnnotationsOnly' is set to FALSE, returns content of all IR annotation blocks in this block
        /// even if some or all of their values are unselected. Otherwise returns XML data body only for selected
        /// IR annotation block values
        ///
        /// Parent IR annotation block can be void, in this case resulting XML data will contain void list of IR annotation
        /// blocks
        ///
        /// Method call time may vary. May throw exception if XML header/footer writing or other stream API calls failed
        /// </summary>
        public string ToXml(bool includeSelectedAnnotationsOnly)
        {
            XmlWriter xmlWriter;
            IRAccess.IRAnnotation iteratorAnnotationObj;

            int idxAnnotation;
            int annotationCount = _annotations.Count;

            bool atLeastOneAnnotationWritten = false;
            StringBuilder resultingContent = new StringBuilder();
            XmlWriterSettings settingsWriter = new XmlWriterSettings();

            settingsWriter.OmitXmlDeclaration = true;
            // Encoding has no effect when writing into a StringBuilder. The result is always a
            // .NET string.
            settingsWriter.Encoding = Encoding.Unicode; // UTF-16 encoding as input for MSXML
            settingsWriter.CloseOutput = true;

            xmlWriter = XmlWriter.Create(resultingContent, settingsWriter);
            // The root element is written even for an empty block, so the output is always a
            // single well-formed element.
            xmlWriter.WriteStartElement("annotations");

            for (idxAnnotation = 0; idxAnnotation < annotationCount; ++idxAnnotation)
            {
                iteratorAnnotationObj = GetAnnotationByIndex(idxAnnotation);
                // With the selected-only flag, an annotation is written only if it has a selected
                // value, and then only its selected values.
                if (!includeSelectedAnnotationsOnly || iteratorAnnotationObj.HasSelectedValues)
                {
                    xmlWriter.WriteStartElement("anncat");
                    xmlWriter.WriteElementString("name", iteratorAnnotationObj.Name);

                    // Every type other than SELECT_ONE, including 'annotation only', is written as
                    // "many".
                    string tempString = (IRAccess.IR_ANNOTATION_TYPE.SINGLE_VALUE == iteratorAnnotationObj.AnnotationType) ? "1" : "many";
                    xmlWriter.WriteElementString("select", tempString);

                    int idxValue;
                    int iteratorValuesCount = iteratorAnnotationObj.ValuesCount;

                    for (idxValue = 0; idxValue < iteratorValuesCount; ++idxValue)
                    {
                        IRAccess.IRAnnotationValue annotationValue;
                        annotationValue = iteratorAnnotationObj.GetAnnotationValueByIndex(idxValue);
                        if (!includeSelectedAnnotationsOnly || annotationValue.IsSelected)
                        {
                            // Names passed CheckAnnotationContent, and WriteElementString escapes
                            // the text in any case, so values cannot break the element structure.
                            xmlWriter.WriteElementString("it", annotationValue.Value);
                        }
                    }

                    xmlWriter.WriteEndElement();
                    atLeastOneAnnotationWritten = true;
                }
            }

            // XML header/footer
            if (!atLeastOneAnnotationWritten)
            {
                // frontend data validation ('skip saving if XML root child is nullptr')
                xmlWriter.WriteString(" ");
            }
            xmlWriter.WriteEndElement();        // closes parent element

            xmlWriter.Flush();
            // CloseOutput has no stream to close here. Close completes the writer so the
            // StringBuilder holds the full text before it is read.
            xmlWriter.Close();

            return resultingContent.ToString();
        }
    
        #endregion

        #region Privates
        /// <summary>
        /// Slots of the First/Next iterators array
        /// </summary>
        private enum IteratorIndexes
        {
            IteratorIndex_Selected = 0,
            IteratorIndex_Unselected = 1,
            IteratorIndex_UC_Selected = 2,
            IteratorIndex_UC_Unselected = 3,
            IteratorIndex_Count = 4
        }

        /// <summary>
        /// Analogue of IndexOfFirstNextIterator() macro with the same semantics
        /// </summary>
        int GetFirstNextIteratorIndex(bool selectFlag, bool publicItfCall)
        {
            // This gives the same slot mapping that GetFirst and GetNext compute inline. All three
            // must stay in step with IteratorIndexes.
            if (publicItfCall)
            {
                return (!selectFlag) ? (int)IteratorIndexes.IteratorIndex_UC_Unselected : (int)IteratorIndexes.IteratorIndex_UC_Selected;
            }
            else
            {
                return (!selectFlag) ? (int)IteratorIndexes.IteratorIndex_Unselected : (int)IteratorIndexes.IteratorIndex_Selected;
            }
        }

        /// <summary>
        /// Hook called whenever the set of IR annotations changes; iterator state itself is re-initialized by the 'GetFirst...' methods
        /// </summary>
        void ResetFirstNextIterators()
        {
        }
        #endregion
    }
}
