/*
 * Base for each shown marker kind: radiometry info plus config data, visibility, a numeric marker
 * type, and a label whose setter returns an int status.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    internal interface IIRMarkerSetup : IRadiometryInfo
    {
        IConfigDataContainerIRData GetConfigData();
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetVisible();
        void SetVisible([MarshalAs(UnmanagedType.U1)] bool visible);
        int GetMarkerType();
        string GetLabel();
        int SetLabel(string label);
    }
}
