/*
 * Declares calibration limit queries, each taking a selected range index: a range classifier, the
 * lowest and highest calibrated temperatures, the range and displayable bounds in Celsius, and the
 * lowest and highest raw sensor values.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface ICalDataInfo : ICalDataRoot
    {
        int GetCalRangeClassifier(int selectedRange);
        float GetLowestCalTempC(int selectedRange);
        float GetHighestCalTempC(int selectedRange);
        float GetCalRangeMinTempC(int selectedRange);
        float GetCalRangeMaxTempC(int selectedRange);
        float GetMinDisplayableTempC(int selectedRange);
        float GetMaxDisplayableTempC(int selectedRange);
        int GetLowestPossibleSensorValue(int selectedRange);
        int GetHighestPossibleSensorValue(int selectedRange);
    }
}
