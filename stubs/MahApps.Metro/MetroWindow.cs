// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window (no Metro styling), under the XAML
// namespace the callers' XAML uses.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
