/*
 * Pairs a display name with a PaletteSaturationType; both are set once in the constructor and
 * cannot be changed from outside.
 */
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public class Saturation
    {
        public string Name { get; private set; }
        public PaletteSaturationType Type { get; private set; }

        public Saturation(string name, PaletteSaturationType type)
        {
            Name = name;
            Type = type;
        }
    }
}
