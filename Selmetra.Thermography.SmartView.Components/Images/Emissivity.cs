using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// An emissivity value (0..1) that tells its listeners when it changes.
    /// </summary>
    public class Emissivity
    {
        private decimal value;

        public Emissivity()
            : this(1.00m)
        {
        }

        public Emissivity(decimal value)
        {
            this.value = value;
        }

        public event EventHandler EmissivityChanged;

        public decimal Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    EmissivityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The emissivity table: the localized EMISSIVITY_TABLE_* phrases, each "material (emissivity)",
        /// in the order the phrase table declares them; phrases without text are left out.
        /// </summary>
        public static IEnumerable<string> Materials
        {
            get
            {
                List<string> materials = new List<string>();
                foreach (FieldInfo constant in typeof(LanguageLookup).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (constant.IsLiteral && constant.Name.StartsWith("EMISSIVITY_TABLE_", StringComparison.Ordinal))
                    {
                        string text = LanguageLookup.GetString((string)constant.GetValue(null));
                        if (!string.IsNullOrEmpty(text))
                            materials.Add(text);
                    }
                }
                return materials;
            }
        }

        /// <summary>A copy with the same value and no listeners.</summary>
        public Emissivity Clone
        {
            get { return new Emissivity(value); }
        }

        public override string ToString()
        {
            return value.ToString("0.00", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// The transmission correction (0..1) of a window or filter between camera and target; some
    /// cameras do not support it.
    /// </summary>
    public class Transmission
    {
        private decimal value = 1.00m;
        private readonly bool supported;

        public Transmission(bool supported)
        {
            this.supported = supported;
        }

        public event EventHandler TransmissionChanged;

        public bool Supported
        {
            get { return supported; }
        }

        /// <summary>The lowest value the camera accepts.</summary>
        public decimal MinimumValue { get; set; }

        public decimal Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    TransmissionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public override string ToString()
        {
            return value.ToString("0.00", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Atmospheric compensation: relative humidity and the distance to the target.
    /// </summary>
    public class HumidityCompensation
    {
        private int relativeHumidityPercent;
        private int distanceInMeters;

        public event EventHandler HumidityCompensationChanged;

        public int RelativeHumidityPercent
        {
            get { return relativeHumidityPercent; }
            set
            {
                if (relativeHumidityPercent != value)
                {
                    relativeHumidityPercent = value;
                    HumidityCompensationChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int DistanceInMeters
        {
            get { return distanceInMeters; }
            set
            {
                if (distanceInMeters != value)
                {
                    distanceInMeters = value;
                    HumidityCompensationChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
