/*
 * Dual COM container for the annotations attached to an IR object, typed by IR_OBJECT_TYPE.
 * Annotations are found by index or name, or walked as selected or unselected through First/Next
 * pairs, where Next continues from state the implementer holds. A block can be filled from XML,
 * merged with another block, and written back to XML, and each of these steps can be limited to
 * selected annotations.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    [Guid("C16C7FE1-92F1-472d-9D18-BF861CCA781D")]
    public interface IRAnnotationsBlock
    {
        /// <summary>
        /// The annotated object is returned as a plain object; AnnotatedIRObjectType says which
        /// kind it is.
        /// </summary>
        [DispId(1)]
        object AnnotatedIRObject
        {
            get;
        }

        [DispId(2)]
        IR_OBJECT_TYPE AnnotatedIRObjectType
        {
            get;
        }

        [DispId(3)]
        bool HasSelectedAnnotations
        {
            get;
        }

        [DispId(4)]
        int AnnotationsCount
        {
            get;
        }

        [DispId(5)]
        IRAnnotation GetAnnotationByIndex( int index );

        [DispId(6)]
        IRAnnotation GetAnnotationByName( string annotationName );

        [DispId(7)]
        IRAnnotation GetFirstSelectedAnnotation();

        [DispId(8)]
        IRAnnotation GetNextSelectedAnnotation();

        [DispId(9)]
        IRAnnotation GetFirstUnselectedAnnotation();

        [DispId(10)]
        IRAnnotation GetNextUnselectedAnnotation();

        [DispId(11)]
        IRAnnotation CreateAnnotation( string annotationName, IR_ANNOTATION_TYPE annotationType);

        [DispId(12)]
        void DeleteAnnotation( IRAnnotation irAnnotation );

        [DispId(13)]
        bool DeleteAnnotationByName( string irAnnotationName );

        [DispId(14)]
        int DeleteAllAnnotations();

        /// <summary>
        /// treatFoundAnnotationsAsSelected marks the annotations read from the XML as selected,
        /// which later lets ToXml or MergeWith restrict themselves to those annotations.
        /// </summary>
        [DispId(15)]
        int InitFromXml( [In] string xml, bool treatFoundAnnotationsAsSelected );

        /// <summary>
        /// mergeSelectedDataOnly restricts the merge to the selected entries of the other block.
        /// </summary>
        [DispId(16)]
        int MergeWith( [In] IRAnnotationsBlock otherIRAnnotationBlock, bool mergeSelectedDataOnly );

        [DispId(17)]
        string ToXml( bool includeSelectedAnnotationsOnly );
    
    }
}
