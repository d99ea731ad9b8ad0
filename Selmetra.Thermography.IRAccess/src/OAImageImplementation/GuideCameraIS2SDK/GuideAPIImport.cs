/*
 * Binds static C# methods to cdecl exports of Is2Temperature.dll, so each call goes straight to
 * native code with the runtime marshalling the arguments. One group works on a file opened by path
 * with openIS2File, with getters and modifiers for measurement parameters, and is paired with
 * closeIs2File. A second group, named with Is3, is paired as startMeasureIs3Data and
 * stopMeasureIs3Data over caller-supplied buffers. None of these calls takes a handle, so whatever
 * is opened or started is held inside the library between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation.GuideCameraIS2SDK {
    internal class GuideApiImport {
        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int openIS2File(string filepath);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getY16OriginalData(IntPtr y16);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float getTemperatureByY16(short y16);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float getTemperatureByPosition(int x, int y);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void modifyMeasureParam(short emiss, short distance, short backgroudTemperature,
            short transmissivity);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void modifyEmiss(short emiss);

        /// <summary>
        /// Windows resolves DLL names without regard to case, so this lower-case spelling loads the
        /// same module as the other imports.
        /// </summary>
        [DllImport("is2temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void modifyDistance(short distance);

        /// <summary>
        /// EntryPoint maps this managed name onto the native export modifyReflectT. The exported
        /// name, not the C# name, is the one that must exist in the DLL.
        /// </summary>
        [DllImport("Is2Temperature.dll", EntryPoint = "modifyReflectT", CallingConvention = CallingConvention.Cdecl)]
        public static extern void modifyBackgroundTemperature(short backgroundTemperature);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void modifyTransmissivity(short transmissivity);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void modifyHum(short hum);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 getEmiss();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 getDistance();

        /// <summary>
        /// Aliased in the same way, onto the export getReflectT.
        /// </summary>
        [DllImport("Is2Temperature.dll", EntryPoint = "getReflectT", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 getBackgroundTemperature();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 getTransmissivity();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 getHum();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getIrWidth();
        
        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getIrHeight();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void closeIs2File();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int startMeasureIs3Data(int ti_calibration_method, int irWidth,
                                                     int irHeight, IntPtr measureData,
                                                     int measureDataLength);
         
        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void stopMeasureIs3Data();

        /// <summary>
        /// Like getY16OriginalData, this writes through a raw pointer whose capacity the caller
        /// must guarantee.
        /// </summary>
        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getIs3CurrentFrameData(IntPtr y16);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float getIs3TemperatureByY16(short y16);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float getIs3TemperatureByPosition(int x, int y);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short getIs3Y16ByTemp(float temperature);

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getIs3IrWidth();
        
        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getIs3IrHeight();

        [DllImport("Is2Temperature.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int refreshIs3IrData(IntPtr is3IrData,
                                                  int is3IrDataLength);
    }
}
