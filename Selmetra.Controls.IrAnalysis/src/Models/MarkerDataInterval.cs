/*
 * Holds a name and a MarkerDataIntervalType, both set only by the constructor because their
 * setters are private.
 */
namespace Selmetra.Controls.IrAnalysis.Models
{
    public class MarkerDataInterval
    {
        public string Name { get; private set; }
        public MarkerDataIntervalType Type { get; private set; }

        public MarkerDataInterval(string name, MarkerDataIntervalType type)
        {
            Name = name;
            Type = type;
        }
    }
}
