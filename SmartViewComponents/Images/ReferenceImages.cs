using System;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>An image attached to another one for reference (a photo note or a second thermogram).</summary>
    public interface IReferenceImage
    {
        /// <summary>The attached image.</summary>
        IsiImage IsiImage { get; }

        event EventHandler ReferenceImageChanged;
    }
}
