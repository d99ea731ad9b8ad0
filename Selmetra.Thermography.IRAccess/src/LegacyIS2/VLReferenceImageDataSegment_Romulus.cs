namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    /// <summary class="public">
    /// This class defines the in memory representation of typical data segment which contains VL image
    /// data.  The specific dictates the expected operation within each
    /// of these methods... A Normal Flir SmartIR's version of the VL data segment 
    /// typically be in the .IS2 portion of the file.
    /// </summary>
    public class VLReferenceImageDataSegment_Romulus : VLDataSegment_Romulus
    {
        /// <summary>
        /// This field hides the base class's private record and is never used by anything shown
        /// here; loading and saving go through the base class.
        /// </summary>
        private THERMAL_IMAGER_INFO_DATA_V2 _record; // contains an iS2 compliant header for some version of VL data in an is2 stream

        /// <summary>
        /// Uses the base class's VL handling with a different segment type, so the reference image
        /// loads, saves and decodes the same way.
        /// </summary>
        public VLReferenceImageDataSegment_Romulus()
            : base(SegmentTypes.ST_VLDATA_REFERENCE_IMAGE)
        {

        }
        ~VLReferenceImageDataSegment_Romulus()
        {
        }
    }
}
