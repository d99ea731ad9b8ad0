namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// How sure a plug-in is that it can load an image; ImageLoader loads with the highest.
    /// The order of the members is their rank.
    /// </summary>
    public enum ImageLoadingConfidence
    {
        /// <summary>The plug-in cannot load it.</summary>
        None = 0,
        /// <summary>The plug-in does not claim it.</summary>
        DontKnow = 1,
        Probably = 2,
        HighConfidenceCanLoad = 3
    }
}
