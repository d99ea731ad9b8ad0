/*
 * Dual COM interface for a named, typed annotation that owns an ordered list of values, each of
 * which can be selected. Values are reached by index, by name, or by walking the selected or
 * unselected ones. Each walk begins with a First call; Next takes no argument, so it continues
 * from a position the implementer keeps between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("C3AAB3FC-99E6-4b48-A3B1-71F094E5B9A0")]
    public interface IRAnnotation
    {
        /// <summary>
        /// DispId 0 is DISPID_VALUE, which makes Name the default member for late-bound COM
        /// callers.
        /// </summary>
        [DispId(0)]
        string Name
        {
            get;
            set;
        }

        [DispId(1)]
        IR_ANNOTATION_TYPE AnnotationType
        {
            get;
        }

        /// <summary>
        /// This is a back-reference to the block that owns this annotation.
        /// </summary>
        [DispId(2)]
        IRAnnotationsBlock AnnotationsBlock
        {
            get;
        }

        [DispId(3)]
        bool IsOrphan
        {
            get;
        }

        [DispId(4)]
        int ValuesCount
        {
            get;
        }

        [DispId(5)]
        bool HasSelectedValues
        {
            get;
        }


        [DispId(6)]
        IRAnnotationValue GetAnnotationValueByIndex(int idx);

        [DispId(7)]
        IRAnnotationValue GetAnnotationValueByName(String valueName);

        [DispId(8)]
        IRAnnotationValue GetFirstSelectedValue();

        [DispId(9)]
        IRAnnotationValue GetNextSelectedValue();

        [DispId(10)]
        IRAnnotationValue GetFirstUnselectedValue();

        [DispId(11)]
        IRAnnotationValue GetNextUnselectedValue();

        /// <summary>
        /// appendAsSelected is marshalled as a COM VARIANT_BOOL, so unmanaged callers pass
        /// VARIANT_TRUE or VARIANT_FALSE.
        /// </summary>
        [DispId(12)]
        IRAnnotationValue CreateAnnotationValue([In] String valueName, [In] String checkedValue, [In, MarshalAs(UnmanagedType.VariantBool)] Boolean appendAsSelected);

        [DispId(13)]
        void DeleteAnnotationValue(IRAnnotationValue irAnnotationValue);

        /// <summary>
        /// Deleting by name returns a Boolean, while deleting all values returns an int.
        /// </summary>
        [DispId(14)]
        Boolean DeleteAnnotationValueByName(String annotationValue);

        [DispId(15)]
        int DeleteAllAnnotationValues();

    }
}
