/*
 * Picks a CalibrationInfo adapter for an untyped calibration object by trying its known types in
 * turn, returning null when the input is null or matches none.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class IRCalData_Factory
    {
        public static CalibrationInfo New(object calDataSrc)
        {
            CalibrationInfo tmpCDI = null;

            if (calDataSrc != null)
            {
                // A protocol-buffer message goes to the Gemini adapter; any other object is tried
                // as the two legacy types.
                CALIBRATION_DATA_VGPB tempCalData = calDataSrc as CALIBRATION_DATA_VGPB;
                if (tempCalData != null)
                {
                    tmpCDI = IRCalData_Gemini.New(tempCalData);
                }
                else
                {
                    try
                    {
                        // A cast to the wrong type throws and is swallowed, leaving tmpCDI null so
                        // the Nemesis cast is tried next.
                        tmpCDI = IRCalData_Romulus.New((ROMULUS_CALIBRATION_DATA_V3)calDataSrc);
                    }
                    catch
                    {
                    }

                    if (tmpCDI == null)
                    {
                        try
                        {
                            tmpCDI = IRCalData_Nemesis.New((NEMESIS_CALIBRATION_DATA_V1)calDataSrc);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return tmpCDI;
        }
    }
}
