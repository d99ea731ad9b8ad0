/*
 * Controls an isotherm band: an enable flag, minimum and maximum scale values with int status
 * setters, and a color choice with a color value.
 */
namespace Selmetra.Thermography.IRData
{
    using Selmetra.Thermography.IRAccess;
    using System.Runtime.InteropServices;

    internal interface IIRIsothermScaleSetup : IIRRelatedData
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsEnabled();
        void Enable([MarshalAs(UnmanagedType.U1)] bool enable);
        float GetScaleMin();
        int SetScaleMin(float scaleMin);
        float GetScaleMax();
        int SetScaleMax(float scaleMax);
        IsothermColorChoice GetColorChoice();
        uint GetColor([MarshalAs(UnmanagedType.U1)] bool argbFormat);
        /// <summary>
        /// The argbFormat flag tells how colorValue is laid out, matching the flag that GetColor
        /// takes.
        /// </summary>
        int SetColorChoice(IsothermColorChoice icc, uint colorValue, [MarshalAs(UnmanagedType.U1)] bool argbFormat);
    }
}
