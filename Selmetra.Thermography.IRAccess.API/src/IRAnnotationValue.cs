/*
 * Dual COM interface for one value of an annotation, carrying its text, a link back to its
 * annotation, and a selection flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("E8E692D2-E9F1-4769-84ED-365679DC5A6C")]
    public interface IRAnnotationValue
    {
        /// <summary>
        /// DispId 0 makes Value the default member for late-bound COM callers.
        /// </summary>
        [DispId(0)]
        string Value
        {
            get;
            set;
        }

        [DispId(1)]
        IRAnnotation Annotation
        {
            get;
        }

        [DispId(2)]
        bool IsOrphan
        {
            get;
        }

        [DispId(3)]
        bool IsSelected
        {
            get;
        }

        /// <summary>
        /// Select returns an IRAnnotationValue, so a call can be chained onto further calls.
        /// </summary>
        [DispId(4)]
        IRAnnotationValue Select(bool selectFlag);



    }
}
