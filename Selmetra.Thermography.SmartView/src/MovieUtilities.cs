using System.Drawing;
using System.IO;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView
{
	/// <summary>
	/// This class contains IR movie functions which are called
	/// from the toolbar menus.
	/// </summary>
	internal class MovieUtilities
	{
        /// <summary>
        /// Exports the current IR frame of an IS3 file as a static ISx image file
        /// </summary>
        /// <param name="originalFilename">Name of the IS3 file</param>
        /// <param name="movie">IR movie object</param>
        /// <param name="movieControl">MovieControl object</param>
        public static void ExportIS2FromIS3(string originalFilename, IRMovieObject movie, Selmetra.Thermography.SmartView.MovieControlLibrary.MovieControl movieControl)
        {
            if (movie != null)
            {
                // Suggest new descriptive base filename in format 'originalfilename_framenum'
                string suggestedFileNameBase = Path.GetFileNameWithoutExtension(originalFilename);
                string Dir = Path.GetDirectoryName(originalFilename);
                int frameNum = movieControl.DisplayedIRFrameNumber;
                // Frame number is padded to four digits, e.g. "run.IS3" at frame 7 suggests
                // "run_0007.IS2".
                string suggestedFileName = suggestedFileNameBase + "_" + frameNum.ToString("0000") + ".IS2";

                bool FileNameFlag = false;
                string fullFileNameNewFile = string.Empty;
                int sequnceCount = 0;
                // If the name is taken, a counter starting at 0 is added, e.g. "run_0007_0.IS2",
                // then "_1", until a free name turns up.
                while (!FileNameFlag)
                {
                    // The suggestion is placed in the movie's own folder; the user may still pick
                    // another path in the save dialog.
                    fullFileNameNewFile = Dir + "\\" + suggestedFileName;
                    if (System.IO.File.Exists(fullFileNameNewFile))
                    {
                        suggestedFileName = suggestedFileNameBase + "_" + frameNum.ToString("0000") + "_" + sequnceCount.ToString() + ".IS2";
                        sequnceCount = sequnceCount + 1;
                    }
                    else
                    {
                        break;
                    }
                }

                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.FileName = fullFileNameNewFile;
                saveFileDialog.CreatePrompt = true;
                saveFileDialog.DefaultExt = "IS2";
                saveFileDialog.Filter = LanguageLookup.GetString("FILESPEC_DESCRIPTION_IS2_FILES_IS2") + "|"
                    + LanguageLookup.GetString("FILESPEC_FILTERSPEC_IS2");
                saveFileDialog.AddExtension = true;
                System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();

                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    // Get the current IR frame as a Bitmap
                    Bitmap thermalImage = movieControl.ExtractBitmapFrameFromAVIAsBitmap(1);

                    // Need to adjust for the fact that the IS3 database stores frames in the orientation in which they were
                    // captured, whereas ISx frames are stored in the default display orientation, which means that the frames
                    // need to be rotated to match the movie's orientation.
                    switch (movieControl.DegreesOfRotation)
                    {
                        // Each case applies the inverse rotation, so a frame from a movie rotated
                        // 90 degrees turns 270 the other way back to the stored orientation. Other
                        // angles leave the frame unrotated.
                        case 90:
                            thermalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);          // rotate image 90 degrees clockwise
                            break;

                        case 180:
                            thermalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;

                        case 270:
                            thermalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);           // rotate image 90 degrees counter clockwise
                            break;

                        case 0:
                            break;
                    }

                    // Export the IR frame as an ISx image file
                    movie.ExportIS2(frameNum, thermalImage, saveFileDialog.FileName, true);
                }
            }
        }
    }
}
