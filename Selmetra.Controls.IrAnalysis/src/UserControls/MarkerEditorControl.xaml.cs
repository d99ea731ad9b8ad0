/*
 * Builds the marker editor panel and fills its labels, buttons and statistic headers with text
 * from the language table. It also exposes IsItemSelected, a bool dependency property that
 * defaults to false and that bindings can watch.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    public partial class MarkerEditorControl : UserControl
    {
        public MarkerEditorControl()
        {
            InitializeComponent();
            SetLanguageContent();
        }

        /// <summary>
        /// This dependency property is used to mark visiblility for the Marker Data Page in an animation.
        /// </summary>
        public static readonly DependencyProperty IsItemSelectedProperty = DependencyProperty.Register("IsItemSelected", typeof(bool), typeof(MarkerEditorControl), new PropertyMetadata(false));

        /// <summary>
        /// Bindings read and write IsItemSelectedProperty directly and skip this wrapper, so logic
        /// added to these accessors would not run for them.
        /// </summary>
        public bool IsItemSelected 
        {
            get { return (bool)GetValue(IsItemSelectedProperty); }
            set { SetValue(IsItemSelectedProperty, value); }
        }

        private void SetLanguageContent()
        {
            chkToggleAll.Content = LanguageLookup.GetString("MARKERS_TOGGLE_ALL");
            // The name and color labels get a trailing colon, while the statistic headers below
            // use the looked-up text unchanged.
            lbMarkerName.Content = string.Format("{0}:", LanguageLookup.GetString("NAME"));
            lbColor.Content = string.Format("{0}:", LanguageLookup.GetString("COLOR"));
            btnShowMarkerInfo.Content = LanguageLookup.GetString("FULL_DATA_TABLE");
            btnDeleteMarker.Content = LanguageLookup.GetString("DELETE_MARKER");
            tbMax.Text = LanguageLookup.GetString("MAX");
            tbMin.Text = LanguageLookup.GetString("MIN");
            tbAvg.Text = LanguageLookup.GetString("AVG");
            tbStD.Text = LanguageLookup.GetString("STDEV");
        }
    }
}
