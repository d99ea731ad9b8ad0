using System;
using System.ComponentModel;
using System.Windows;
using Selmetra.Controls.IrAnalysis.Models;
using Selmetra.Controls.IrAnalysis.ViewModels;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.SmartView.Base.Settings;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Controls.IrAnalysis
{
    /// <summary>
    /// The analysis window: a movie opened from a file (010's viewer) or a live camera (017's streaming
    /// plug-in), shown through an IrViewModel over the matching image source.
    /// </summary>
    public partial class IrAnalysisWindow : Window
    {
        private readonly IrViewModel _viewModel;

        /// <summary>
        /// Plays and analyses an IR movie.
        /// </summary>
        public IrAnalysisWindow(ISettings settings, IsiImage image)
            : this(settings, new IsiImageSource(image))
        {
        }

        /// <summary>
        /// Shows a connected camera's stream: a Phantom camera through PhantomImageSource, any other
        /// streaming camera through StreamingImageSource.
        /// </summary>
        public IrAnalysisWindow(ISettings settings, Camera_Interface engine)
            : this(settings, CreateLiveSource(engine))
        {
        }

        private IrAnalysisWindow(ISettings settings, IrImageSource imageSource)
        {
            InitializeComponent();
            _viewModel = new IrViewModel(settings, imageSource);
            if (imageSource is IsiImageSource)
            {
                irMovieControl.ImageSource = (IsiImageSource)imageSource;
                _viewModel.IrMovieControl = irMovieControl;
                irStreamingControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                irStreamingControl.ImageSource = imageSource;
                irMovieControl.Visibility = Visibility.Collapsed;
            }
            DataContext = _viewModel;
        }

        private static IrImageSource CreateLiveSource(Camera_Interface engine)
        {
            if (engine is PhantomCamera_Interface)
                return new PhantomImageSource((PhantomCamera_Interface)engine);
            if (engine is StreamingCamera_Interface)
                return new StreamingImageSource((StreamingCamera_Interface)engine);
            throw new ArgumentException("engine");
        }

        /// <summary>
        /// Offers to save a changed movie before the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _viewModel.ShowSaveVideo();
        }

        /// <summary>
        /// Called by the host after the window closed: stops listening for new markers and releases the
        /// image source. The view model stays readable (the host reads InitialImageModified and the source's
        /// InitialImage).
        /// </summary>
        public void FreeResources()
        {
            _viewModel.UnregisterListeners();
            _viewModel.ImageSource.Dispose();
        }
    }
}
