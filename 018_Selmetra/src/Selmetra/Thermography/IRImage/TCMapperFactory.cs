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
        /// Romulus sensor data gets its own mapper; every other data type, including unknown ones,
        /// falls back to the Nemesis mapper. Errors are reported through err.
        /// </summary>
        public static TCMapper New(
          int numDistinctPaletteColors,
          IRSensor irSensor,
          IIRPaletteScaleSetup palScaleSetup,
          IIRIsothermScaleSetup isoScaleSetup,
          IIRColorAlarmScaleSetup caScaleSetup,
          ref int err)
        {
            var irSensorDataType = irSensor.GetIRSensorDataType();
            TCMapper tcMapper;
            switch (irSensorDataType)
            {
                case IR_SENSOR_DATA_TYPE.Romulus:
                    tcMapper = new TCMapper_Romulus(numDistinctPaletteColors, irSensor, palScaleSetup,
                      isoScaleSetup, caScaleSetup, ref err);
                    break;
                default:
                    tcMapper = new TCMapper_Nemesis(numDistinctPaletteColors, irSensor, palScaleSetup,
                      isoScaleSetup, caScaleSetup, ref err);
                    break;
            }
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
