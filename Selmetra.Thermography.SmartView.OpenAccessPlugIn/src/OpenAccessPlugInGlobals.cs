/*
 * String key names for stored segments: user annotations, converted older annotations, reference
 * images, comments, image header, graph configuration and presentation settings.
 */
namespace Selmetra.Thermography.SmartView.OpenAccessPlugIn
{
    public class OpenAccessPlugInGlobals
    {
        public const string annotationSegKeyName = "UserAnnotations";

        public const string annotationOldSegKeyName = "UserAnnotations_Converted";

        public const string referenceImagesSegKeyName = "ReferenceImages";

        public const string commentsSegKeyName = "Comments";

        public const string imageLabelSegKeyName = "ImageHeader";

        public const string graphConfigSegKeyName = "GraphConfiguration";
        
        public const string presentationSettings = "PresentationSettings";
    }
}
