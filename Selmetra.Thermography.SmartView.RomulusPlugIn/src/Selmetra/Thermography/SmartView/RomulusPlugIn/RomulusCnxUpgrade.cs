/*
 * Holds the static switch that FirmwareUploader checks before it allows CNX enabling.
 */
namespace Selmetra.Thermography.SmartView.RomulusPlugIn
{
    public struct RomulusCnxUpgrade
    {
        public static readonly bool AllowUpgrades = true;
    }
}
