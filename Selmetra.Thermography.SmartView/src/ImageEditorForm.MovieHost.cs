namespace Selmetra.Thermography.SmartView
{
	using System;
	using System.Drawing;
	using System.Windows.Forms.Integration;
	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.SmartView.Components;
	using Selmetra.Thermography.SmartView.MovieControlLibrary;

	public partial class ImageEditorForm
	{
		// Mono host: the WPF movie control (and its ElementHost) of the editor lives here. Mono has no
		// PresentationFramework/WindowsFormsIntegration: it cannot load a class with fields of their types, nor run a
		// method that names them. So the editor's code that also runs for still images reaches them only through
		// IMovieHost (no WPF types), made by NewMovieHost; the movie-only methods keep reaching them through the
		// editor's movieControl1/elementHost properties. Where WPF is absent the editor has no movie host.
		private interface IMovieHost
		{
			TemperatureUnit DisplayTemperatureUnits { set; }
			int DegreesOfRotation { set; }
			bool AviIsPlaying { get; }
			int DisplayedIRFrameNumber { get; }
			bool MovieOpenedOK { get; }
			void ShowMovie(IsiImage image);
			void Hide();
			bool Pause();
			void Play();
			void InvalidateFrame(int irFrameNumber);
			void SetBounds(Size size, Point location);
			void UpdateLayout();
			void Invalidate();
			Bitmap ExtractFrame();
		}

		private IMovieHost NewMovieHost(System.ComponentModel.ComponentResourceManager resources)
		{
			try
			{
				return CreateMovieHost(resources);
			}
			catch (TypeLoadException)
			{
				return null;
			}
		}

		private IMovieHost CreateMovieHost(System.ComponentModel.ComponentResourceManager resources)
		{
			return new MovieHost(this, resources);
		}

		private class MovieHost : IMovieHost
		{
			private readonly ImageEditorForm form;
			public ElementHost elementHost;
			public MovieControlLibrary.MovieControl movieControl1;

			public MovieHost(ImageEditorForm form, System.ComponentModel.ComponentResourceManager resources)
			{
				this.form = form;
				this.elementHost = new System.Windows.Forms.Integration.ElementHost();
				this.movieControl1 = new Selmetra.Thermography.SmartView.MovieControlLibrary.MovieControl();
				form.panelImageMoviePalette.Controls.Add(this.elementHost);
				// 
				// elementHost
				// 
				resources.ApplyResources(this.elementHost, "elementHost");
				this.elementHost.Name = "elementHost";
				this.elementHost.Child = this.movieControl1;

				this.movieControl1.StateChange += new Selmetra.Thermography.SmartView.MovieControlLibrary.MovieControl.StateChangeHandler(form.movieControl1_StateChange);
				this.movieControl1.FrameChange += new Selmetra.Thermography.SmartView.MovieControlLibrary.MovieControl.FrameChangeHandler(form.movieControl1_FrameChange);
			}

			public TemperatureUnit DisplayTemperatureUnits
			{
				set { movieControl1.DisplayTemperatureUnits = value; }
			}

			public int DegreesOfRotation
			{
				set { movieControl1.DegreesOfRotation = value; }
			}

			public bool AviIsPlaying
			{
				get { return movieControl1.AviIsPlaying; }
			}

			public int DisplayedIRFrameNumber
			{
				get { return movieControl1.DisplayedIRFrameNumber; }
			}

			public bool MovieOpenedOK
			{
				get { return movieControl1.MovieOpenedOK; }
			}

			public void ShowMovie(IsiImage image)
			{
				movieControl1.MovieFrameRequest -= new MovieControl.MovieFrameRequestHandler(form.MovieFrameRequestHandler);
				movieControl1.Movie = image.LoadableObject as IRMovie;
				movieControl1.DegreesOfRotation = (int)image.Angle;
				movieControl1.Visibility = System.Windows.Visibility.Visible;
				movieControl1.MovieFrameRequest += new MovieControl.MovieFrameRequestHandler(form.MovieFrameRequestHandler);
				elementHost.Visible = true;
			}

			public void Hide()
			{
				elementHost.Visible = false;
			}

			public bool Pause()
			{
				if (movieControl1.CurrentPlayState == MovieControlLibrary.MovieControl.moviePlayState.playing)
				{
					movieControl1.pauseMovie();
					return true;
				}
				return false;
			}

			public void Play()
			{
				movieControl1.playMovie();
			}

			public void InvalidateFrame(int irFrameNumber)
			{
				movieControl1.invalidateFrame(irFrameNumber);
			}

			public void SetBounds(Size elementHostSize, Point elementHostLocation)
			{
				elementHost.Size = elementHostSize; elementHost.Location = elementHostLocation;
			}

			public void UpdateLayout()
			{
				movieControl1.UpdateLayout();
				movieControl1.InvalidateVisual();
			}

			public void Invalidate()
			{
				elementHost.Invalidate();
			}

			public Bitmap ExtractFrame()
			{
				return movieControl1.ExtractBitmapFrameFromAVIAsBitmap(1);
			}
		}
	}
}
