using System;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess1;
using Selmetra.Thermography.IRData;

namespace Selmetra.Thermography.IRImage
{
    internal class TCMapperFactory : IDisposable
    {
        private TCMapperFactory()
        {
        }

        private void Cleanup()
        {
        }

        /// <summary>
        /// Romulus sensors get their own mapper; every other sensor falls back to the Nemesis
        /// mapper. Errors are reported through err.
        /// </summary>
        public static TCMapper New(
          int numDistinctPaletteColors,
          IRSensor irSensor,
          IIRPaletteScaleSetup palScaleSetup,
          IIRIsothermScaleSetup isoScaleSetup,
          IIRColorAlarmScaleSetup caScaleSetup,
          ref int err)
        {
            // The Romulus sensor reports the same radiometric data type as the Nemesis one, so
            // the sensor class decides.
            TCMapper tcMapper;
            if (irSensor is IRSensorRomulus)
                tcMapper = new TCMapper_Romulus(numDistinctPaletteColors, irSensor, palScaleSetup,
                  isoScaleSetup, caScaleSetup, ref err);
            else
                tcMapper = new TCMapper_Nemesis(numDistinctPaletteColors, irSensor, palScaleSetup,
                  isoScaleSetup, caScaleSetup, ref err);
            return tcMapper;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
