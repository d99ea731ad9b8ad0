/*
 * Builds the remote-control guide by pairing the numbers 1 to 9 with localized button descriptions
 * and binding that map to the list view when the control is constructed.
 */
using Selmetra.Thermography.IRAccess.Language;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Selmetra.Controls.IrAnalysis.UserControls
{
    /// <summary>
    /// Interaction logic for RemoteControlGuide.xaml
    /// </summary>
    public partial class RemoteControlGuide
    {
        public RemoteControlGuide()
        {
            InitializeComponent();

            // Keys 1 to 9 number the guide entries; Dictionary.Add throws ArgumentException on a
            // repeated key, so each number can be used only once.
            Dictionary<int, string> guideText = new Dictionary<int, string>();
            guideText.Add(1, LanguageLookup.GetString("FOCUS_ROCKER_SWITCH_WITH_AUTOFOCUS"));
            guideText.Add(2, LanguageLookup.GetString("T_TEMPERATURE"));
            guideText.Add(3, LanguageLookup.GetString("A_AUTO"));
            guideText.Add(4, LanguageLookup.GetString("MULTIFUNCTION_2"));
            guideText.Add(5, LanguageLookup.GetString("MULTIFUNCTION_1"));
            guideText.Add(6, LanguageLookup.GetString("S_SAVE"));
            guideText.Add(7, LanguageLookup.GetString("JOYSTICK"));
            guideText.Add(8, LanguageLookup.GetString("C_ESCAPE"));
            guideText.Add(9, LanguageLookup.GetString("M_MULTIFUNCTION_BUTTON"));

            // Items reach the list as KeyValuePair<int, string>, exposing Key and Value to its
            // item template.
            lv.ItemsSource = guideText;
        }
    }
}
