namespace Selmetra.Thermography.SmartView
{
	using System;
	using System.Drawing;
	using System.Diagnostics;
	using Selmetra.Thermography.IRAccess;
	using Selmetra.Thermography.IRAccess.Utilities;
	using Selmetra.Thermography.IRAccess.OAImageImplementation;
	using Selmetra.Thermography.SmartView.Components;
	using Selmetra.Thermography.SmartView.MovieControlLibrary;
	using Selmetra.Controls.IrAnalysis;
	using Selmetra.Controls.IrAnalysis.ViewModels;
	using Selmetra.Controls.IrAnalysis.Models;
	using System.Windows.Interop;

	public partial class ImageViewerForm
	{
		// Mono host: the WPF movie control (and its ElementHost) of the form, with every use of them, lives here.
		// Mono has no PresentationFramework/WindowsFormsIntegration: it cannot load a class with fields of their types,
		// nor run a method that names them, so the form reaches them only through IMovieHost (no WPF types), made by
		// NewMovieHost; where WPF is absent the form has no movie host and shows still images.
		private interface IMovieHost
		{
			TemperatureUnit DisplayTemperatureUnits { set; }
			IDisposable DetachMovie();
			bool IsInMovie(EventArgs e);
			void ShowVideo(IRMovie movie);
			void ShowMovie(IsiImage isiImage);
			void Hide();
			void Pause();
			void Export(string fileName, IRMovieObject movie);
			Bitmap ExtractFrame();
			Bitmap GetFusedImageForMovie();
		}

		// Mono host: the WPF analysis window (020), in a method of its own, so that EditImage runs where WPF is absent.
		private void EditInAnalysisWindow(MainForm mf)
		{
            IrAnalysisWindow window = null;
            IrViewModel viewModel = null;
            try
            {
                window = new IrAnalysisWindow(Properties.Settings.Default, this.IsiImage.Clone);
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                WindowInteropHelper windowOwner = new WindowInteropHelper(window);
                // The main form owns the dialog so that it centers over it. The owner
                // is cleared again once the dialog has closed.
                windowOwner.Owner = mf.Handle;
                window.ShowDialog();
                viewModel = (IrViewModel)window.DataContext;
                windowOwner.Owner = new IntPtr(0);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            finally
            {
                window?.FreeResources();
            }

            if(viewModel != null)
            {
                IsiImage source = ((IsiImageSource)viewModel.ImageSource).InitialImage;

                // Updating gui image stream. There are 2 scenarios:
                // - 1: When image is modified, new image should be pushed to UI
                // - 2: Otherwise the file (IR_MOVIE have been opened) needs to be released

                if (viewModel.InitialImageModified == true && source != null)
                {
                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    // A clone is shown, so the window's image is not shared with this
                    // form.
                    this.IsiImage = source.Clone;

                    if (infoWindow != null)
                    {
                        infoWindow.IsiImage = IsiImage;
                    }

                    IImageCaching imageCaching = MdiParent as IImageCaching;
                    if (imageCaching != null)
                    {
                        imageCaching.UpdateImageCache(IsiImage);
                    }
                    GC.Collect(0);
                }
                else
                {
                    IRFileExObject ire = source.LoadableObject.File as IRFileExObject;
                    if (ire != null)
                    {
                        ire.CloseIS3Reader();
                    }
                }

            }
		}

		private IMovieHost NewMovieHost()
		{
			try
			{
				return CreateMovieHost();
			}
			catch (TypeLoadException)
			{
				return null;
			}
		}

		private IMovieHost CreateMovieHost()
		{
			return new MovieHost(this);
		}

		private class MovieHost : IMovieHost
		{
			private readonly ImageViewerForm form;
			private System.Windows.Forms.Integration.ElementHost elementHost1;
			private MovieControl movieControl1;

			public MovieHost(ImageViewerForm form)
			{
				this.form = form;
				this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
				this.movieControl1 = new MovieControl();
				// 
				// elementHost1
				// 
				this.elementHost1.AutoSize = true;
				this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
				this.elementHost1.Location = new System.Drawing.Point(0, 0);
				this.elementHost1.Name = "elementHost1";
				this.elementHost1.Size = new System.Drawing.Size(368, 42);
				this.elementHost1.TabIndex = 0;
				this.elementHost1.Text = "elementHost1";
				this.elementHost1.DoubleClick += new System.EventHandler(form.imageCtrl_DoubleClick);
				this.elementHost1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(form.imageCtrl_DoubleClick);
				this.elementHost1.Child = this.movieControl1;
				form.Controls.Add(this.elementHost1);

				this.movieControl1.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(form.imageCtrl_DoubleClick);
				this.movieControl1.StateChange += new MovieControl.StateChangeHandler(ImageViewerForm_StateChange);
				this.movieControl1.FrameChange += new MovieControl.FrameChangeHandler(ImageViewerForm_FrameChange);
			}

			public TemperatureUnit DisplayTemperatureUnits
			{
				set { movieControl1.DisplayTemperatureUnits = value; }
			}

			public IDisposable DetachMovie()
			{
				System.IDisposable disp = movieControl1.Movie as System.IDisposable;
				movieControl1.Movie = null;
				return disp;
			}

			public bool IsInMovie(EventArgs e)
			{
				System.Windows.Input.MouseButtonEventArgs mbea = e as System.Windows.Input.MouseButtonEventArgs;
				if (mbea != null)
				{
					System.Windows.Point p = mbea.GetPosition(movieControl1);
					return movieControl1 != null && movieControl1.MovieOpenedOK && movieControl1.MovieRootRectangle.Contains(p);
				}
				return false;
			}

			public void ShowVideo(IRMovie movie)
			{
				movieControl1.Movie = movie;
				movieControl1.DegreesOfRotation = 0;
				this.movieControl1.Visibility = System.Windows.Visibility.Visible;
				this.elementHost1.Visible = true;
			}

			public void Hide()
			{
				this.movieControl1.Visibility = System.Windows.Visibility.Hidden;
				this.elementHost1.Visible = false;
			}

			public void ShowMovie(IsiImage IsiImage)
			{
				// The handler is removed first so that reopening a movie never subscribes
				// it twice.
				this.movieControl1.MovieFrameRequest -= MovieFrameRequestHandler;

				//NOTE: Here's where we set the temp units in the movie control render
				movieControl1.DisplayTemperatureUnits = (TemperatureUnit)Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;

				if (this.movieControl1 != null && this.movieControl1.Movie != null)
				{
					IRImage_Implementation p = movieControl1.Movie as IRImage_Implementation;
					if (p != null)
					{
						// The reader of the previous movie is closed before the new one is
						// attached, releasing its file.
						p.CloseIS3Reader();
					}
					movieControl1.Movie = null;
				}
				movieControl1.Movie = IsiImage.LoadableObject as IRMovie;
				movieControl1.DegreesOfRotation = (int)IsiImage.Angle;
				this.movieControl1.Visibility = System.Windows.Visibility.Visible;

				this.movieControl1.MovieFrameRequest += new MovieControl.MovieFrameRequestHandler(MovieFrameRequestHandler);
				this.elementHost1.Visible = true;
			}

			public void Pause()
			{
				if (movieControl1.CurrentPlayState == MovieControl.moviePlayState.playing)
				{
					movieControl1.pauseMovie();
				}
			}

			public void Export(string fileName, IRMovieObject movie)
			{
				bool pausedHere = false; //if we need to pause where we started exporting
				if (movieControl1.CurrentPlayState == MovieControl.moviePlayState.playing)
				{
					// A playing movie is paused for the export and resumed only if this method
					// paused it.
					movieControl1.pauseMovie();
					pausedHere = true;
				}

				VideoExportManager exportManager = new VideoExportManager(fileName, movie, movieControl1);

				try
				{
					exportManager.PromptAndExport();
				}
				catch
				{
				}
				exportManager.Dispose();

				if (pausedHere)
					movieControl1.playMovie();
			}

			public Bitmap ExtractFrame()
			{
				return movieControl1.ExtractBitmapFrameFromAVIAsBitmap(1.0);
			}

			public Bitmap GetFusedImageForMovie() 
			{
				Bitmap newBmp = null;

				if (this.movieControl1 != null
					&& form.imageCtrl != null
					&& form.imageCtrl.IsiImage != null
					&& (form.imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie))
				{
					int frameNumber = this.movieControl1.DisplayedIRFrameNumber;

					// int.MaxValue means no IR frame is currently displayed, so nothing is copied.
					if (frameNumber != int.MaxValue)
					{
						System.Windows.Rect movieRootRect = movieControl1.MovieRootRectangle;
						Rectangle rootRect = new Rectangle((int) movieRootRect.X, (int) movieRootRect.Y,
							(int) movieRootRect.Width, (int) movieRootRect.Height);

						SizeF origAVISize = movieControl1.OriginalAVISize;
						// The movie rectangle is expressed as fractions of the original AVI size. For
						// example, a left edge of 64 on a width of 640 gives 0.1.
						RectangleF spotRect = new RectangleF((float) rootRect.Left / (float)origAVISize.Width,
							(float)rootRect.Top / (float)origAVISize.Height,
							(float)rootRect.Right / (float)origAVISize.Width,
							(float)rootRect.Bottom / (float)origAVISize.Height);

						TemperatureUnit tempUnit = TemperatureUnit.Fahrenheit;

						// The unit defaults to Fahrenheit unless the setting is Kelvin or Celsius.
						switch (Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit)
						{
							case TemperatureUnit.Kelvin:
								tempUnit = TemperatureUnit.Kelvin;
								break;

							case TemperatureUnit.Celsius:
								tempUnit = TemperatureUnit.Celsius;
								break;
						}

						//NOTE: force ultracontrast mode if required
						IRImageCommonAttributes irCommonAtts = form.imageCtrl.IsiImage as IRImageCommonAttributes;
						if (((IRImageRenderingInfo)irCommonAtts).Palette.Settings.IsUltraContrastModeRequired)
						{
							tempUnit = TemperatureUnit.UltraContrast;
						}

						// HACK: We need to include the overlay frame marker data.
						// MovieControl knows nothing about IR markers, so this frame's data will be blank. So we'll burn in
						// the correct one.
						IImageFrame[] frames = this.movieControl1.Movie.GetOverlays(frameNumber,
							OverlayFrameChoice.BackgroundImage, // Need only the IR
							rootRect, tempUnit);

						if (frames == null || frames.Length == 0 || frames[0] == null)
						{

							// Unexpected; this shouldn't happen.
							Debug.Assert(false, "didn't get an IR Frame set for frame number " + frameNumber);
						}
						else // Got IR frame.
						{
							this.movieControl1.UpdateLayout();

							// Prepare a base image to fuse the frame with; a snapshot of the current displayed frame.
							Bitmap baseBmp = ImageUtils.UnRotateBitmap(
								movieControl1.ExtractBitmapFrameFromAVIAsBitmap(1.0),
								form.imageCtrl.Angle);

							Bitmap overlay = frames[0].OverlayImage as Bitmap;

							// Fuse the two bitmaps.
							int blend = 255;
							IFusion irFus = form.IsiImage as IFusion;
							if (irFus != null)
							{
								blend = irFus.Alpha;
							}
							
							newBmp = ImageUtils.FuseImages(baseBmp, overlay, spotRect, blend);
						}

						// The frames are released whether or not fusing succeeded.
						if (frames != null) MovieControl.DeleteFrames(frames);
					}
				}

				return newBmp;
			}

			private void MovieFrameRequestHandler()
			{
				IRMovieObject image = form.IsiImage.LoadableObject as IRMovieObject;
				IIsiImageFile ir = form.IsiImage as IIsiImageFile;

				if (ir != null && image != null && movieControl1 != null)
				{
					bool pausedHere = false;
					// The movie is paused only for the duration of the export and resumed only if it
					// was playing.
					if (movieControl1.CurrentPlayState == MovieControl.moviePlayState.playing)
					{
						movieControl1.pauseMovie();
						pausedHere = true;
					}
					MovieUtilities.ExportIS2FromIS3(ir.FileName, image, movieControl1);
					if (pausedHere)
						movieControl1.playMovie();
				}
			}

			void ImageViewerForm_StateChange(MovieControl.moviePlayState playState)
			{
			}

			void ImageViewerForm_FrameChange(int frameIndex)
			{
				if (movieControl1 != null && form.imageCtrl != null && form.imageCtrl.IsiImage != null && form.imageCtrl.IsiImage.ImageType == ImageTypes.IRMovie)
				{
					//don't worry about palette or fusion here; that's handled when setting up marker positions, etc
					form.imageCtrl.IsiImage.MovieFrameIndex = frameIndex;
				}
			}
		}
	}
}
