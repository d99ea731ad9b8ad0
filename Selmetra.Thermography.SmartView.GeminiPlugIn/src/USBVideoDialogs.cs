namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    /// <summary>Remote display of the Orion (TiX5xx) cameras.</summary>
    public class USBVideoDialog_Orion : UsbVideoDialog
    {
        public USBVideoDialog_Orion(GeminiCamera engine) : base(engine)
        {
        }
    }

    /// <summary>Remote display of the Gemini (Ti200 to Ti480) cameras.</summary>
    public class USBVideoDialog_Gemini : UsbVideoDialog
    {
        public USBVideoDialog_Gemini(GeminiCamera engine) : base(engine)
        {
        }
    }
}
