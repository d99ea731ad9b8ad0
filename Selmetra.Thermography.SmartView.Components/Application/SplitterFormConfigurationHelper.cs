using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Windows.Forms;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>Form placement plus the splitter positions of the form's split containers.</summary>
    public class SplitterFormSettings : FormSettings
    {
        /// <summary>"name=distance" pairs separated by ';', one per split container.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SplitterDistances
        {
            get { return (string)this["SplitterDistances"]; }
            set { this["SplitterDistances"] = value; }
        }
    }

    /// <summary>Like FormConfigurationHelper, and also puts the form's splitters back where the user left them.</summary>
    public class SplitterFormConfigurationHelper : FormConfigurationHelper
    {
        public SplitterFormConfigurationHelper(Form form, SplitterFormSettings formSettings)
            : base(form, formSettings)
        {
        }

        protected override void ApplyConfiguration()
        {
            base.ApplyConfiguration();
            SplitterFormSettings settings = formSettings as SplitterFormSettings;
            if (form == null || settings == null || string.IsNullOrEmpty(settings.SplitterDistances))
                return;
            Dictionary<string, int> distances = new Dictionary<string, int>();
            foreach (string pair in settings.SplitterDistances.Split(';'))
            {
                int separator = pair.IndexOf('=');
                int distance;
                if (separator > 0 && int.TryParse(pair.Substring(separator + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out distance))
                    distances[pair.Substring(0, separator)] = distance;
            }
            foreach (SplitContainer container in SplitContainers(form))
            {
                int distance;
                if (distances.TryGetValue(container.Name, out distance))
                {
                    try
                    {
                        container.SplitterDistance = distance;
                    }
                    catch (ArgumentException)
                    {
                        // the stored position no longer fits the container: keep the designed one
                    }
                }
            }
        }

        protected override void SaveConfiguration()
        {
            SplitterFormSettings settings = formSettings as SplitterFormSettings;
            if (form != null && settings != null)
            {
                List<string> pairs = new List<string>();
                foreach (SplitContainer container in SplitContainers(form))
                {
                    if (!string.IsNullOrEmpty(container.Name))
                        pairs.Add(container.Name + "=" + container.SplitterDistance.ToString(CultureInfo.InvariantCulture));
                }
                settings.SplitterDistances = string.Join(";", pairs.ToArray());
            }
            base.SaveConfiguration();
        }

        private static IEnumerable<SplitContainer> SplitContainers(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                SplitContainer container = child as SplitContainer;
                if (container != null)
                    yield return container;
                foreach (SplitContainer inner in SplitContainers(child))
                    yield return inner;
            }
        }
    }
}
