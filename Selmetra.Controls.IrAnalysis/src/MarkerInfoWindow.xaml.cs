using System.Windows;

namespace Selmetra.Controls.IrAnalysis
{
    /// <summary>
    /// The marker data table; its DataContext is a MarkerInfoViewModel set by IrViewModel.
    /// </summary>
    public partial class MarkerInfoWindow : Window
    {
        public MarkerInfoWindow()
        {
            InitializeComponent();
        }
    }
}
