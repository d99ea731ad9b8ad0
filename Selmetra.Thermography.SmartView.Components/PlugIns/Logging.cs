using System;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>Areas a plug-in logs under; tested bitwise against IDebuggingLogger.LoggingArea.</summary>
    [Flags]
    public enum LoggingAreas
    {
        None = 0,
        SPVPlugins = 0x00010000
    }

    /// <summary>Levels a plug-in logs at; tested bitwise against IDebuggingLogger.LoggingLevel.</summary>
    [Flags]
    public enum LoggingLevels
    {
        None = 0,
        LifecycleMessage = 0x00010000,
        SPVError = 0x00020000
    }
}
