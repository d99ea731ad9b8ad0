/*
 * Controls a color alarm scale. It has an overall enable flag, an inside-range flag, and minimum
 * and maximum bounds that are each enabled on their own. It also has an isotherm mode with its own
 * color.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    internal interface IIRColorAlarmScaleSetup : IIRRelatedData
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsEnabled();
        void Enable([MarshalAs(UnmanagedType.U1)] bool enable);
        [return: MarshalAs(UnmanagedType.U1)]
        bool GetInsideRange();
        void SetInsideRange([MarshalAs(UnmanagedType.U1)] bool insideRange);
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsScaleMinEnabled();
        void EnableScaleMin([MarshalAs(UnmanagedType.U1)] bool enable);
        float GetScaleMin();
        /// <summary>
        /// SetScaleMin and SetScaleMax return an int status, unlike the void enable setters.
        /// </summary>
        int SetScaleMin(float scaleMin);
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsScaleMaxEnabled();
        void EnableScaleMax([MarshalAs(UnmanagedType.U1)] bool enable);
        float GetScaleMax();
        int SetScaleMax(float scaleMax);
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsIsothermModeEnabled();
        void EnableIsothermMode([MarshalAs(UnmanagedType.U1)] bool isothermModeFlag);
        /// <summary>
        /// The flag asks for the color in ARGB layout; SetIsothermModeColor takes no such flag.
        /// </summary>
        uint GetIsothermModeColor([MarshalAs(UnmanagedType.U1)] bool argbColorRequired);
        void SetIsothermModeColor(uint argbColor);
    }
}
