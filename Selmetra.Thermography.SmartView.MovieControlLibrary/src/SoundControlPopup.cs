// Dialogs of the movie control (MovieControl.buttonclick_SetVolume, handleMovieLoadStatus): the volume pop-up,
// which sets the control's soundVolume (0..100) and the player's volume, and the box shown when a movie did not load.
using System.Windows;
using System.Windows.Controls;
using Selmetra.Thermography.SmartView.MovieControlLibrary;

namespace ObdaVan
{
    public class SoundControlPopup : Window
    {
        private readonly MovieControl _movieControl;

        public SoundControlPopup(MovieControl movieControl)
        {
            _movieControl = movieControl;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.Manual;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;

            Slider volume = new Slider
            {
                Orientation = Orientation.Vertical,
                Minimum = 0,
                Maximum = 100,
                Height = 120,
                Margin = new Thickness(10),
                Value = movieControl.soundVolume
            };
            volume.ValueChanged += (s, e) => SetVolume(e.NewValue);
            Content = volume;
        }

        private void SetVolume(double value)
        {
            _movieControl.soundVolume = value;
            if (_movieControl.GalneTor != null)
            {
                _movieControl.GalneTor.Volume = value / 100.0;
                _movieControl.GalneTor.IsMuted = value <= 0;
            }
        }
    }

    public static class VideoLoadErrorMessageBox
    {
        public static void ShowMsgBox()
        {
            MessageBox.Show("The video could not be loaded.", "Video", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
