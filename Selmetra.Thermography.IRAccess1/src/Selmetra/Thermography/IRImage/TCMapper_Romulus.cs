using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using ClrMarshal;

namespace Selmetra.Thermography.IRImage
{
    /// <summary>
    /// Helper class which converts sensor data to render data.
    /// This class is a ported version of the TCMapper object originally created
    /// in C++ used on the C4K.
    /// 
    /// NOTE:  Based on TCMapper_IRISv3_65oz, this version has been renamed with the name of 
    /// the Star Empire.
    /// 
    /// </summary>
    internal class TCMapper_Romulus : TCMapper
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="numDistinctPaletteColors"></param>
        /// <param name="irSensor"></param>
        /// <param name="palScaleSetup"></param>
        /// <param name="isoScaleSetup"></param>
        /// <param name="caScaleSetup"></param>
        /// <param name="err"></param>
        public TCMapper_Romulus(int numDistinctPaletteColors,
            IRSensor irSensor,
            IIRPaletteScaleSetup palScaleSetup,
            IIRIsothermScaleSetup isoScaleSetup,
            IIRColorAlarmScaleSetup caScaleSetup,
            ref int err)
            :
            base(numDistinctPaletteColors, irSensor, palScaleSetup, isoScaleSetup, caScaleSetup, ref err)
        {
            bool initialized = false;
            try
            {
                TCMapper_Romulus_Init();
                initialized = true;
            }
            finally
            {
                // If initialization throws, the base resources are released here, because the
                // caller never receives an object it could dispose.
                if (!initialized)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Private base constructor.
        /// </summary>
        private TCMapper_Romulus()
        {
        }


        /// <summary>
        /// Performs initialization for the TCMapper_Romulus class.
        /// </summary>
        protected virtual void TCMapper_Romulus_Init()
        {
        }


        /// <summary>
        /// Dispose of unmanaged memory.
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    // The cleanup sits in finally after an empty try so that a thread abort cannot
                    // interrupt it.
                    base.Dispose(disposing);
                }
            }
            else
                base.Dispose(disposing);
        }

    } // class TCMapper_Romulus
}
