/*
 * Sensor data for unsigned 16-bit pixels: reports the SUP type, reads each pixel as a value from 0
 * to 65535 and declares that range as its limits, relying on IRSensorPData for everything else.
 */
using mdr = global::System.Runtime.InteropServices;
using mds = global::System.Runtime.ExceptionServices;

namespace Selmetra.Thermography.IRImage
{
    internal abstract class IRSensorUSPData : IRSensorPData
    {
        public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
        {
            return IR_SENSOR_DATA_TYPE.SUP_DATA_TYPE;
        }

        /// <summary>
        /// Uses the same two-bytes-per-pixel addressing as the signed variant but reads the value
        /// unsigned, so 0xFFFF yields 65535.
        /// </summary>
        public override unsafe int GetSensorValue_Energy(int frameIndex, int pixelIndex)
        {
            short* sensorData = default;
            int errRef = default;
            sensorData = this._sensorData.GetIRSensorDataPtrDirect(frameIndex, ref errRef);
            ushort* pixelPtr = default;
            pixelPtr = (ushort*)((byte*)sensorData + pixelIndex * 2);
            ushort val = default;
            val = *pixelPtr;
            return (int)val;
        }

        protected override int MIN_SENSOR_VALUE()
        {
            return 0;
        }

        protected override int MAX_SENSOR_VALUE()
        {
            return 65535;
        }

        [mds.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([mdr.MarshalAs(mdr.UnmanagedType.U1)] bool disposing)
        {
            // Forwards the disposing flag to the base; in the true case the finally block runs
            // base.Dispose(true) after the immediate return.
            if (disposing)
            {
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }

            base.Dispose(false);
            return;
        }
    }
}
