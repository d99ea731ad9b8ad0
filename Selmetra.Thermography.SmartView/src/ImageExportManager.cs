/*
 * Exports thermal images either as picture files or as delimited temperature text, driven by a
 * dialog. PromptAndExport sets up ExportForm from what the image or images support, then calls
 * ExportAsImage or ExportAsData for one image, or ExportAllAsImage or ExportAllAsData for several.
 * The per-file methods return a count where -1 means a failure and -2 means the user declined to
 * overwrite; the batch methods add up the counts and collect the paths that failed before showing
 * one message. Picture export sizes and builds the bitmaps, can add a time stamp and a palette
 * scale, and saves through SaveBitmap. Data export writes a unit note, a pixel temperature grid
 * from AppendTable, and marker rows. The export folder and temperature unit are shared through
 * Settings.Default.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.Language;
using Selmetra.Thermography.SmartView.Components;
using Selmetra.Thermography.SmartView.Properties;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;


namespace Selmetra.Thermography.SmartView
{
	/// <summary>
	/// This class is used for exporting thermography images to various formats.
	/// </summary>
	public class ImageExportManager
	{
		/// <summary>
		/// These names define the XML layout for one marker element: label and file name
		/// attributes, emissivity, background, min, max and avg attributes, a numPoints count, and
		/// child elements point0, point1 and so on. AddMarkerToXmlDocument writes this layout and
		/// AppendMarkers reads it back using the same constants, so a renamed value has to match on
		/// both sides.
		/// </summary>
		private const string rootNodeName = "markers";
		private const string markerNodeName = "marker";
		private const string labelAttributeName = "label";
		private const string fileNameAttributeName = "filename";
		private const string emissivityAttributeName = "emissivity";
		private const string backgroundTempAttributeName = "background";
		private const string minTempAttributeName = "min";
		private const string maxTempAttributeName = "max";
		private const string avgTempAttributeName = "avg";
		private const string pointsAttributeName = "numPoints";
		private const string pointNodeNamePrefix = "point";

		/// <summary>
		/// Every member is static, and the private constructor keeps the class from being created.
		/// </summary>
		private ImageExportManager()
		{
		}

		/// <summary>
		/// Prompts the user for an export location and exports a given image there.
		/// </summary>
		public static void PromptAndExport(IsiImage image)
		{
			// A null image returns before any dialog is shown.
			if (image == null)
				return;

			IIsiImageFile imageFile = image as IIsiImageFile;

			ExportForm exportForm = new ExportForm();
			exportForm.MultipleInput = false;
			// Each dialog option is turned on only when the image supports it, so fusion, scale
			// and time stamp choices stay hidden for images that cannot supply them.
			exportForm.AllowFusionOptions = IsiImage.HasControlImage(image);
			exportForm.AllowScaleOption = IsiImage.HasPalette(image);
			exportForm.AllowTimeStampOption = IsiImage.HasImageInfo(image);
			// Data export starts from whether the image is radiometric. It is switched off again
			// when the palette requires ultra contrast, so such an image can only be exported as a
			// picture.
			bool allowDataExport = IsiImage.IsRadiometric(image);
			IRadiometricPalette radiometricPalette = image as IRadiometricPalette;

			if (radiometricPalette != null)
			{
				if (radiometricPalette.UltraContrastRequired)
				{
					allowDataExport = false;
				}
			}

			exportForm.AllowDataExport = allowDataExport;
			exportForm.ExportFolder = Settings.Default.ImageExportFolder;
			// The suggested name is the source file name without its folder, and the last used
			// export folder is offered again.
			exportForm.ExportFileName = Path.GetFileName(imageFile.FileName);

			if (exportForm.ShowDialog() == DialogResult.OK)
			{
				Cursor saveCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				// The -1 start value means that if neither export kind is chosen, the result stays
				// -1 and the error message is shown.
				int fileCount = -1;

				// A name typed without an extension gets the data format appended, so "scan"
				// becomes "scan.csv" when the data format is "csv". This happens whatever export
				// kind is chosen.
				if (Path.GetExtension(exportForm.ExportFileName).Length == 0)
					exportForm.ExportFileName += "." + exportForm.DataFormat;

				if (exportForm.ExportAsImage)
					fileCount = ExportAsImage(image, exportForm.ExportLocation, exportForm.ImageFormat, exportForm.FusionImageType, exportForm.IncludeDateTime, exportForm.IncludeScale);

				// When both image and data export are chosen, the data export's count overwrites
				// the image count and decides which message is shown.
				if (exportForm.ExportAsData)
					fileCount = ExportAsData(image, exportForm.ExportLocation, exportForm.DataFormat, exportForm.IncludeMarkers, exportForm.MarkersOnly);

				// A positive count saves the folder and reports success. A result of 0 or -1 shows
				// the error message. A result of -2, a declined overwrite, shows nothing.
				if (fileCount > 0)
				{
					Settings.Default.ImageExportFolder = Path.GetDirectoryName(exportForm.ExportLocation);
					ShowSuccessMessage(fileCount);
				}
				else if (fileCount != -2)
				{
					ShowErrorMessage(exportForm.ExportLocation);
				}

				Cursor.Current = saveCursor;
			}
		}

		/// <summary>
		/// Prompts the user for an export location and exports a given list of images there.
		/// </summary>
		public static void PromptAndExport(List<IsiImage> images)
		{
			if (images == null)
				return;

			int imageCount = images.Count;

			if (imageCount == 0)
				return;

			// A single-item list goes through the single-image path, so it gets that dialog's
			// suggested file name and the ultra-contrast check.
			if (imageCount == 1)
			{
				PromptAndExport(images[0]);
				return;
			}

			ExportForm exportForm = new ExportForm();
			exportForm.MultipleInput = true;
			// Exists enables an option if at least one image in the list qualifies. Images that
			// lack the feature are handled by the export methods themselves.
			exportForm.AllowFusionOptions = images.Exists(new Predicate<IsiImage>(IsiImage.HasControlImage));
			exportForm.AllowScaleOption = images.Exists(new Predicate<IsiImage>(IsiImage.HasPalette));
			exportForm.AllowTimeStampOption = images.Exists(new Predicate<IsiImage>(IsiImage.HasImageInfo));
			exportForm.AllowDataExport = images.Exists(new Predicate<IsiImage>(IsiImage.IsRadiometric));
			// Data export is limited to markers when no image in the list has an exportable pixel
			// field.
			exportForm.MarkerOnlyDataExport = !images.Exists(new Predicate<IsiImage>(IsiImage.PixelFieldIsExportable));
			exportForm.ExportFolder = Settings.Default.ImageExportFolder;

			if (exportForm.ShowDialog() == DialogResult.OK)
			{
				Cursor saveCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				// The batch methods show their own success or error messages, so their results are
				// not checked here.
				if (exportForm.ExportAsImage)
					ExportAllAsImage(images, exportForm.ExportLocation, exportForm.Extension, exportForm.ImageFormat, exportForm.FusionImageType, exportForm.IncludeDateTime, exportForm.IncludeScale);

				if (exportForm.ExportAsData)
					ExportAllAsData(images, exportForm.ExportLocation, exportForm.Extension, exportForm.DataFormat, exportForm.IncludeMarkers, exportForm.MarkersOnly, exportForm.SingleFile);

				Cursor.Current = saveCursor;
			}
		}

		/// <summary>
		/// The method builds one or more bitmaps, adds the optional stamp and scale to each, and
		/// saves them one by one. fileCount carries over from one layer to the next, so once a
		/// layer sets a negative code, the later layers in the same call are not saved and the
		/// negative code is returned.
		/// </summary>
		private static int ExportAsImage(IsiImage image, string exportFullFileName, ImageFormat exportFormat, FusionImageType fusionImageType, bool includeDateTime, bool includeScale)
		{
			// NOTE:	This method returns the number of files exported.  If there was an error exporting, the return value is negative.
			//			Possible return codes:
			//				> 0	:	The number of files exported.
			//				0	:	No files were exported, but nobody seems to care about that (eg. the user canceled the operation)
			//				< 0	:	There was an error exporting the files.
			//			This method recognizes two error codes:
			//				-1	:	There was an error exporting the file.
			//				-2	:	The file already exists and the user does not want to replace it.  (The method will continue on after this type of error;
			//						if the user specifies multiple files are to be exported.)
			int fileCount = 0;

			// Get a composite bitmap from the image.
			Image[] bitmaps = null;

			// always output at reasonable size 
			Size drawingAreaSize = image.DrawnSize;
			// A zero size is replaced first. Otherwise the doubling loop below would multiply zero
			// forever and never finish.
			if (drawingAreaSize.Width == 0 || drawingAreaSize.Height == 0)
				drawingAreaSize = new Size(640, 480);
			// Both sides are doubled until the shorter side reaches at least 480, keeping the
			// aspect ratio. For example, 160x120 becomes 320x240 and then 640x480.
			while (Math.Min(drawingAreaSize.Width, drawingAreaSize.Height) < 480)
			{
				drawingAreaSize.Width *= 2;
				drawingAreaSize.Height *= 2;
			}

			// generate resultant image
			IFusion fusionImage = image as IFusion;
			if (fusionImage != null)
			{
				// A fusion image can be exported as infrared only, as every visible-light layer,
				// or as the blended composite. A non-fusion image always uses the composite at the
				// computed size.
				switch (fusionImageType)
				{
					case FusionImageType.InfraredOnly:
						bitmaps = new Image[1] { fusionImage.GetInfraredImage() };
						break;

					case FusionImageType.VisibleLightOnly:
						// NOTE: there may be multiple layers of visual light reference images
						// retrieve each from fusion image and export them all
						int vlImageCount = fusionImage.GetVLReferenceImageCount();

						Size imageSize = new Size(-1, -1);

						// One bitmap is made for each visible-light layer, and the layer index is
						// passed as i. This is what makes the layer suffix naming below necessary.
						bitmaps = new Image[vlImageCount];

						for (int i = 0; i < vlImageCount; i++)
						{
							bitmaps[i] = fusionImage.GetVisibleLightImage(imageSize, CropSize.Full, i);
						}
						break;

					case FusionImageType.BLEND:
						bitmaps = new Image[1] { image.GetCompositeBitmap(drawingAreaSize) };
						break;

					default:
						break;

				}
			}
			else
			{
				bitmaps = new Image[1] { image.GetCompositeBitmap(drawingAreaSize) };
			}


			for (int i = 0; i < bitmaps.Length; i++)
			{
				Image bitmap = bitmaps[i];

				// Add the time stamp, if required
				if (includeDateTime)
				{
					IImageInfo imageInfo = image as IImageInfo;
					// The stamp is drawn onto the bitmap itself, and the same instance is
					// returned.
					bitmap = AddDateTimeStamp(bitmap, imageInfo);
				}

				// Add the scale, if required
				if (includeScale)
				{
					ISimplePalette simplePalette = image as ISimplePalette;
					// When a palette is present, AddScale returns a new, wider bitmap. This
					// overwrites the local bitmap only, not the entry in the array.
					bitmap = AddScale(bitmap, simplePalette);
				}

				// determine proper export name based on source filename and number of expected exports
				string ExportName = exportFullFileName;
				// Only multi-layer exports are renamed. For example, D:\out\scan.jpg with two
				// layers becomes D:\out\scan_0.jpg and D:\out\scan_1.jpg.
				if (bitmaps.Length > 1)
				{
					string Folder = Path.GetDirectoryName(exportFullFileName);
					string JustFilename = Path.GetFileNameWithoutExtension(exportFullFileName);
					string FileExtension = Path.GetExtension(exportFullFileName);
					ExportName = JustFilename + "_" + i.ToString(); // for Layer0 is 0, Layer1 is 1, etc.
					ExportName += FileExtension;
					ExportName = Path.Combine(Folder, ExportName);
				}

				// Make sure the export file doesn't already exist.
				if (File.Exists(ExportName))
				{
					// The overwrite question is asked for each target that already exists.
					// Declining or cancelling gives -2, which batch callers neither count nor
					// report as an error.
					SaveFileForm.SaveFileResult savedResult = SaveFileForm.ShowDialog(LanguageLookup.GetString("FILE_ALREADY_EXISTS_OVERWRITE") + " " + ExportName);
					if (savedResult == SaveFileForm.SaveFileResult.YesToAll)
					{
						try
						{
							File.Delete(ExportName);
						}
						catch
						{	// User may not have permissions or file may be in use.
							fileCount = -1;
						}
					}
					else if ((savedResult == SaveFileForm.SaveFileResult.NoToAll) || (savedResult == SaveFileForm.SaveFileResult.Cancel))
					{
						fileCount = -2;
					}
					else
					{
						fileCount = -1;	// This file will not be exported because the user (or user name or filenames) is not allowed to delete it.
					}
				}

				// Save the scaled bitmap
				if (fileCount >= 0)
				{
					// A save is attempted only while no negative code is set. Each successful
					// layer adds one, so a two-layer export that succeeds returns 2.
					try
					{	// Use default parameters
						if (SaveBitmap(bitmap, exportFormat, ExportName))
						{
							fileCount++;
						}
						else
						{
							fileCount = -1;
						}
					}
					catch (Exception)
					{
						fileCount = -1;
					}
				}
			}
			return fileCount;
		}

		/// <summary>
		/// Returns true only when the temporary file was written, moved over the target, and given
		/// a new creation time. Any exception along the way is swallowed and the method returns
		/// false.
		/// </summary>
		private static bool SaveBitmap(Image bmp, ImageFormat exportFormat, string filename)
		{
			bool saveOK = false;

			// First save to a temporary file.  This allows us to determine the success of the method
			// according to the correct data.  The method will return true if the file exists EVEN IF
			// previously, an unnecessary file was left over in a directory with its same name.
			string tempFile = filename + "-tmp";

			// save file with alpha if input file has alpha that
			if (bmp.PixelFormat != PixelFormat.Format32bppArgb && bmp.PixelFormat != PixelFormat.Format32bppRgb)
			{
				// Images that are not already 32 bits per pixel are redrawn onto a new 32bpp ARGB
				// bitmap before saving, so the saved data uses that pixel format.
				Bitmap alpha = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
				if (alpha != null)
				{
					using (Graphics g = Graphics.FromImage(alpha))
					{
						g.DrawImage(bmp, 0, 0);
					}
					bmp = alpha;
				}
			}

			try
			{
				// The format is passed explicitly, so the "-tmp" suffix on the name does not
				// affect the encoder chosen. For example, "a.png" is first written as "a.png-tmp".
				bmp.Save(tempFile, exportFormat);

				if (File.Exists(tempFile))
				{
					// An existing target is deleted before the move, because File.Move throws when
					// the destination already exists.
					if (File.Exists(filename))
						File.Delete(filename);
					File.Move(tempFile, filename);
					try
					{
						// saveOK becomes true only after the creation time is set. If that call
						// fails, the moved file stays on disk but the method still returns false.
						File.SetCreationTime(filename, DateTime.Now);
						saveOK = true;
					}
					catch
					{
					}
				}
			}
			catch (Exception)
			{
			}

			return saveOK;
		}

		private static Image AddScale(Image bmp, ISimplePalette palette)
		{
			// NOTE:	This function takes a bitmap and places it side by side with a palette scale created from a palette.  The
			//			routine will fit the palette to the height of the image and place it to the right of the image.  The resultant
			//			bitmap returned will be the combined size of the palette and bitmap.
			Image scaledBitmap = bmp;

			if (palette != null)
			{
				Image scaleImage;
				IRadiometricPalette radiometricPalette = palette as IRadiometricPalette;
				if (radiometricPalette != null)
				{
					// NOTE: 1/4 is based on arbitrary choice, making the scale a reduced width
					int height = bmp.Height;
					// The scale is requested at a quarter of the image height in width and the
					// full image height. For a 640x480 bitmap, that is 120x480.
					scaleImage = radiometricPalette.GetPaletteScaleImage(Settings.Default.TemperatureUnit, new Size(height / 4, height));
				}
				else
				{
					scaleImage = palette.GetPaletteScaleImage();
				}
				double aspectRatio = (double)bmp.Width / (double)bmp.Height;
				// Both pieces are brought to the taller of the two heights. For a 640x480 bitmap
				// and a 120x480 scale, maxSize is 480, the bitmap stays 640x480, the scale factor
				// is 1, and the result is 760x480. If the scale image were 600 tall instead, the
				// bitmap would be stretched to 800x600.
				int maxSize = Math.Max(bmp.Height, scaleImage.Height);

				Size fitBitmapSize = new Size((int)(maxSize * aspectRatio), maxSize);
				double scale = (double)fitBitmapSize.Height / (double)scaleImage.Height;
				Size scaledScaleBitmapSize = new Size((int)(scaleImage.Width * scale), (int)(scaleImage.Height * scale));

				// The result is the width of the fitted bitmap plus the width of the scaled scale
				// image, at the shared height. The scale is drawn starting at the right edge of
				// the bitmap.
				scaledBitmap = new Bitmap(fitBitmapSize.Width + scaledScaleBitmapSize.Width, fitBitmapSize.Height);

				using (Graphics g = Graphics.FromImage(scaledBitmap))
				{
					g.DrawImage(bmp, 0, 0, fitBitmapSize.Width, fitBitmapSize.Height);
					g.DrawImage(scaleImage, fitBitmapSize.Width, 0, scaledScaleBitmapSize.Width, scaledScaleBitmapSize.Height);
				}
			}

			return scaledBitmap;
		}

		/// <summary>
		/// The font size depends only on width. A width of 640 or less gives 8, 641 to 1000 gives
		/// 16, 1001 to 1500 gives 24, 1501 to 2000 gives 36, and above 2000 gives 48. Because
		/// exports are scaled up so the shorter side is at least 480, widths of 640 or more are
		/// common.
		/// </summary>
		private static Font GetFont(System.Drawing.Size drawingAreaSize)
		{
			// sizes determined from testing at 640x480
			float fontSize = 8.0f;
			if (drawingAreaSize.Width > 2000)
				fontSize = 48;
			else if (drawingAreaSize.Width > 1500)
				fontSize = 36;
			else if (drawingAreaSize.Width > 1000)
				fontSize = 24;
			else if (drawingAreaSize.Width > 640)
				fontSize = 16;

			return new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
		}

		/// <summary>
		/// Outputs date and time on the image
		/// </summary>
		/// <param name="bmap"></param>
		/// <param name="imageInfo"></param>
		private static Image AddDateTimeStamp(Image bmap, IImageInfo imageInfo)
		{
			// Without image info, the bitmap is returned unchanged.
			if (imageInfo != null)
			{
				// required by .NET 2.0.
				DateTime imageTime = imageInfo.ImageTime;

				try
				{
					// Graphics.FromImage throws for indexed pixel formats. The catch below then
					// returns the bitmap without a stamp.
					using (Graphics g = Graphics.FromImage(bmap))
					{
						// Get a font that will fit into the drawing space well.
						using (Font font = GetFont(bmap.Size))
						{
							SolidBrush TextBrushForeColor = new SolidBrush(Color.White);
							SolidBrush TextBrushBackColor = new SolidBrush(Color.Black);
							string TextString = imageInfo.ImageTime.ToString(CultureInfo.CurrentCulture);
							SizeF TextSizeF = g.MeasureString(TextString, font);

							// The text is centered horizontally, and its top sits one and a half
							// text heights above the bottom edge. For a 640x480 image with text
							// 200 wide and 20 tall, the text is drawn at (220, 450).
							int HorizontalLoc = (int)((bmap.Width - TextSizeF.Width) / 2.0);
							int VerticalLoc = (int)(bmap.Height - TextSizeF.Height * 1.5);

							// Draw four overlapping texts as borders
							g.DrawString(TextString, font, TextBrushBackColor, HorizontalLoc - 1, VerticalLoc);
							g.DrawString(TextString, font, TextBrushBackColor, HorizontalLoc, VerticalLoc - 1);
							g.DrawString(TextString, font, TextBrushBackColor, HorizontalLoc + 1, VerticalLoc);
							g.DrawString(TextString, font, TextBrushBackColor, HorizontalLoc, VerticalLoc + 1);

							// Draw the whole string
							g.DrawString(TextString, font, TextBrushForeColor, HorizontalLoc, VerticalLoc);
						}
					}
				}
				catch (Exception)
				{
				}
			}

			return bmap;
		}

		/// <summary>
		/// Each eligible image goes through ExportAsImage with its own path. Counts are added up,
		/// and only failed paths are listed. The folder setting is updated only when no image
		/// failed.
		/// </summary>
		private static void ExportAllAsImage(List<IsiImage> images, string exportFolder, string extension, ImageFormat exportFormat, FusionImageType fusionImageType, bool includeDateTime, bool includeScale)
		{
			string filesWithErrors = string.Empty;
			int total = 0;
			int exportFileCount = 0;

			foreach (IsiImage image in images)
			{
				// Only visible-light, infrared and picture-in-picture images are exported. Other
				// image types are skipped silently.
				if (image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.VISIBLE_LIGHT_IMAGE
					|| image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.IRImage
					|| image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.PIP)
				{
					IIsiImageFile imageFile = image as IIsiImageFile;
					// The target is the chosen folder plus the source file name with its extension
					// replaced. For example, folder D:\out, source C:\a\scan01.dat and extension
					// "jpg" give D:\out\scan01.jpg.
					string exportPath = exportFolder + Path.DirectorySeparatorChar + Path.GetFileName(imageFile.FileName);
					exportPath = Path.ChangeExtension(exportPath, extension);
					exportFileCount = ExportAsImage(image, exportPath, exportFormat, fusionImageType, includeDateTime, includeScale);
					// Declined overwrites (-2) are neither counted nor listed. Any other negative
					// code adds the path to the error list, one path per line.
					if (exportFileCount >= 0)
					{
						total += exportFileCount;
					}
					else if (exportFileCount != -2)
					{
						filesWithErrors += exportPath + Environment.NewLine;
					}
				}
			}

			if (!string.IsNullOrEmpty(filesWithErrors))
				ShowErrorMessage(filesWithErrors);
			else
			{
				Settings.Default.ImageExportFolder = exportFolder;
				ShowSuccessMessage(total);
			}
		}

		/// <summary>
		/// The file is laid out as a note line naming the temperature unit, a blank line, the pixel
		/// grid from AppendTable unless markers only was chosen, and then one block per visible
		/// marker shape. It returns 1 on success, -1 on any failure, or -2 when the user declines
		/// to overwrite.
		/// </summary>
		private static int ExportAsData(IsiImage image, string exportLocation, string dataFormat, bool includeMarkers, bool markersOnly)
		{
			int fileCount = 0;
			StreamWriter writer = null;
			IRadiometric radiometry = image as IRadiometric;
			string separator = GetSeparator(dataFormat);

			try
			{
                if (File.Exists(exportLocation))
                {
                    SaveFileForm.SaveFileResult result = SaveFileForm.ShowDialog(LanguageLookup.GetString("FILE_ALREADY_EXISTS_OVERWRITE") + " " + exportLocation);
                    if (result == SaveFileForm.SaveFileResult.YesToAll)
                    {
                        try
                        {
                            File.Delete(exportLocation);
                        }
                        catch
                        {	// User may not have permissions or file may be in use.
                            fileCount = -1;
                        }
                    }
                    else if ((result == SaveFileForm.SaveFileResult.NoToAll) || (result == SaveFileForm.SaveFileResult.Cancel))
                    {
                        fileCount = -2;
                    }
                    else
                    {
                        fileCount = -1;	// This file will not be exported because the user (or user name or filenames) is not allowed to delete it.
                    }
                }
                
                // Save the data
                if (fileCount >= 0)
				{
					// Encoding.Unicode writes UTF-16 little-endian text with a byte order mark, so
					// spreadsheet tools can read the degree signs and translated labels.
					writer = new StreamWriter(File.Create(exportLocation), Encoding.Unicode);
					string unitName = Temperature.GetUnitName(Settings.Default.TemperatureUnit);
					// The translated note contains the placeholder %1, which is replaced with the
					// name of the current unit.
					string note = LanguageLookup.GetString("ALL_TEMPERATURES_IN_PERCENT_1").Replace("%1", unitName);
					writer.WriteLine(note);
					writer.WriteLine();

					// write points
					if (!markersOnly)
					{
						AppendTable(writer, radiometry, separator);
					}

					// markers
					if (includeMarkers)
					{
                        // Child Images (shapes) begin here.
                        if (image.ShowChildImages)
                        {
                            // Markers are written only when the image shows its child images, and
                            // only for visible shapes.
                            foreach (IsiImage shape in image.ChildImages)
                            {
                                if (shape.Visible)
                                {
                                    // Each type of shape is handled differently.
                                    if (shape is MarkerLine 
                                        || shape is MarkerPoint 
                                        || shape is MarkerRectangle 
                                        || shape is MarkerEllipse
                                        || shape is MarkerPolygon)
                                    {
                                        // The unit suffix is added to every temperature column
                                        // heading. The two nulls leave out the file name column
                                        // that the single-file export fills in, and the first
                                        // character of the separator is passed as the delimiter.
                                        string tempString = String.Empty;

                                        switch (Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit)
                                        {
                                            case TemperatureUnit.Celsius:
                                                {
                                                    tempString = " (°C)";
                                                }
                                                break;
                                            case TemperatureUnit.Fahrenheit:
                                                {
                                                    tempString = " (°F)";
                                                }
                                                break;
                                            default:
                                                {
                                                    tempString = " (°K)";
                                                }
                                                break;
                                        }

                                        (shape as MarkerRadiometric).ExportData(
                                            separator[0],
                                            Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit,
                                            writer,
                                            null,
                                            null,
                                            LanguageLookup.GetString("LABEL"),
                                            LanguageLookup.GetString("EMISSIVITY"),
                                            LanguageLookup.GetString("BACKGROUND") + tempString,
                                            LanguageLookup.GetString("AVERAGE") + tempString,
                                            LanguageLookup.GetString("MINIMUM") + tempString,
                                            LanguageLookup.GetString("MAXIMUM") + tempString,
                                            LanguageLookup.GetString("POINTS") + tempString);
                                    }
                                }
                            }
                        }
                        writer.Close();
                    }
                    // The count becomes 1 once the file is written, whether or not any marker was
                    // written.
                    fileCount++;
				}
			}
			catch (Exception)
			{
				// Any exception, including a failure to create the file, turns the result into -1,
				// which puts this path in the caller's error list.
				fileCount = -1;	// This file will not be exported because the user (or user name or filenames) is not allowed to delete it.
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}

			return fileCount;
		}

		private static void ExportAllAsData(List<IsiImage> images, string exportLocation, string extension, string dataFormat,
			bool includeMarkers, bool markersOnly, bool singleFile)
		{
			// In single-file mode, all markers from all images go into one file at exportLocation,
			// which is a file path here rather than a folder.
			if (singleFile)
			{
				ExportAllAsDataToSingleFile(images, exportLocation, dataFormat);
				return;
			}

			int fileCount = 0;
			string filesWithErrors = string.Empty;
			int total = 0;

			foreach (IsiImage image in images)
			{
				// Images whose palette requires ultra contrast are skipped, as are visible-light
				// images. Only infrared and picture-in-picture images that pass this check are
				// written.
				bool imageForecolorsCompatible = true;
				IRadiometricPalette radiometricPreview = image as IRadiometricPalette;
				if (radiometricPreview != null)
				{
					if (radiometricPreview.UltraContrastRequired)
					{
						imageForecolorsCompatible = false;
					}
				}

				if ((image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.IRImage
					|| image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.PIP)
					&& (imageForecolorsCompatible == true))
				{
					IIsiImageFile imageFile = image as IIsiImageFile;
					// Each image gets its own file in the chosen folder, named after its source
					// file with the chosen extension.
					string exportFileName = exportLocation + "\\" + Path.GetFileName(imageFile.FileName);
					exportFileName = Path.ChangeExtension(exportFileName, extension);

					// The handling of results matches the picture batch: -2 is ignored, other
					// negative codes are listed, and the folder setting is saved only when nothing
					// failed.
					fileCount = ExportAsData(image, exportFileName, dataFormat, includeMarkers, markersOnly);
					if (fileCount >= 0)
					{
						total += fileCount;
					}
					else if (fileCount != -2)
					{
						filesWithErrors += exportFileName + Environment.NewLine;
					}
				}
			}

			if (!string.IsNullOrEmpty(filesWithErrors))
				ShowErrorMessage(filesWithErrors);
			else
			{
				Settings.Default.ImageExportFolder = exportLocation;
				ShowSuccessMessage(total);
			}
		}

		/// <summary>
		/// Writes one note line and then one marker row per visible line, point or rectangle marker
		/// on every infrared or picture-in-picture image. Each row includes the source file name.
		/// Success is reported as one file.
		/// </summary>
		private static void ExportAllAsDataToSingleFile(List<IsiImage> images, string exportLocation, string dataFormat)
		{
			string separator = GetSeparator(dataFormat);
			StreamWriter writer = null;
			int fileCount = 0;
			// dialogResult records only the outcome of the overwrite question. fileCount counts
			// the markers written, not files.
			int dialogResult = 0;

			try
			{
                if (File.Exists(exportLocation))
                {
                    SaveFileForm.SaveFileResult result = SaveFileForm.ShowDialog(LanguageLookup.GetString("FILE_ALREADY_EXISTS_OVERWRITE") + " " + exportLocation);
                    if (result == SaveFileForm.SaveFileResult.YesToAll)
                    {
                        try
                        {
                            File.Delete(exportLocation);
                        }
                        catch
                        {	// User may not have permissions or file may be in use.
                            dialogResult = -1;
                        }
                    }
                    else if ((result == SaveFileForm.SaveFileResult.NoToAll) || (result == SaveFileForm.SaveFileResult.Cancel))
                    {
                        dialogResult = -2;
                    }
                    else
                    {
                        dialogResult = -1;	// This file will not be exported because the user (or user name or filenames) is not allowed to delete it.
                    }
                }
                
                // Save the data
                if (dialogResult >= 0)
				{
					writer = new StreamWriter(File.Create(exportLocation), Encoding.Unicode);
					string unitName = Temperature.GetUnitName(Settings.Default.TemperatureUnit);
					string note = LanguageLookup.GetString("ALL_TEMPERATURES_IN_PERCENT_1").Replace("%1", unitName);
					writer.WriteLine(note);

					string temperatureUnitString = String.Empty;
					TemperatureUnit temperatureUnit = Selmetra.Thermography.SmartView.Properties.Settings.Default.TemperatureUnit;

					if (temperatureUnit == TemperatureUnit.Celsius)
						temperatureUnitString = " (°C)";
					else if (temperatureUnit == TemperatureUnit.Fahrenheit)
						temperatureUnitString = " (°F)";
					else
						temperatureUnitString = " (K)";

					foreach (IsiImage image in images)
					{
						// Unlike the per-file data export, this loop does not check
						// ShowChildImages, so visible markers are written even when the image
						// hides its child images.
						if (image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.IRImage
							|| image.ImageType == Selmetra.Thermography.IRAccess.ImageTypes.PIP)
						{
							foreach (IsiImage curChild in image.ChildImages)
							{
								if (curChild.Visible)
								{
									// Only line, point and rectangle markers go into the combined
									// file. Ellipse and polygon markers are left out here.
									if (curChild is MarkerLine
										|| curChild is MarkerPoint
										|| curChild is MarkerRectangle)
									{
										// The file name column holds the source name without its
										// extension, or an empty string when the image is not
										// file-backed.
										IIsiImageFile imageFile = image as IIsiImageFile;
										string fileName = string.Empty;
										if (imageFile != null)
											fileName = Path.GetFileNameWithoutExtension(imageFile.FileName);

										(curChild as MarkerRadiometric).ExportData(separator[0], temperatureUnit, writer,
											LanguageLookup.GetString("FILE_NAME"),
											fileName,
											LanguageLookup.GetString("LABEL"),
											LanguageLookup.GetString("EMISSIVITY"),
											LanguageLookup.GetString("BACKGROUND") + temperatureUnitString,
											LanguageLookup.GetString("AVERAGE") + temperatureUnitString,
											LanguageLookup.GetString("MINIMUM") + temperatureUnitString,
											LanguageLookup.GetString("MAXIMUM") + temperatureUnitString,
											LanguageLookup.GetString("POINTS") + temperatureUnitString);
										fileCount++;
									}
								}
							}
						}
					}

					// Save the directory of the file
					Settings.Default.ImageExportFolder = Path.GetDirectoryName(exportLocation);
				}

				// When no marker was written, the file has already been created holding only the
				// note line, and a warning is shown instead of the success message. A declined
				// overwrite shows nothing.
				if (fileCount > 0)
					ShowSuccessMessage(1);
				else if (dialogResult != -2)
					MessageBox.Show(LanguageLookup.GetString("MESSAGE_THERE_ARE_NO_MARKERS_TO_EXPORT"), Settings.Default.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			catch
			{
				ShowErrorMessage(exportLocation);
			}
			finally
			{
				// Closing the writer in finally flushes the data even after an exception. The
				// creation time is then set to the present, and any failure doing so is ignored.
				if (writer != null)
				{
					writer.Close();

					if (File.Exists(exportLocation))
					{
						try
						{
							File.SetCreationTime(exportLocation, DateTime.Now);
						}
						catch
						{
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The second argument, true, makes any call to this method a compile error. It still
		/// documents the XML layout that AppendMarkers reads: label and file name on every marker,
		/// extra attributes for radiometric markers, and one child element per temperature.
		/// </summary>
		[Obsolete("Method 'AddMarkerToXmlDocument' is obsolete because of its slowness. Never use it again.", true)]
        private static void AddMarkerToXmlDocument(XmlDocument markers, Marker marker, string fileName)
		{
			MarkerRadiometric markerRadiometric = marker as MarkerRadiometric;

			// Create a new node for the current marker.
			XmlNode markerNode = markers.CreateNode(XmlNodeType.Element, markerNodeName, string.Empty);

			// Add the label attribute
			XmlAttribute labelAttribute = markers.CreateAttribute(labelAttributeName);
			labelAttribute.InnerText = marker.Name;
			markerNode.Attributes.Append(labelAttribute);

			// Add the file name attribute
			XmlAttribute fileNameAttribute = markers.CreateAttribute(fileNameAttributeName);
			fileNameAttribute.InnerText = fileName;
			markerNode.Attributes.Append(fileNameAttribute);

			// Only radiometric markers (points and shapes) have more attributes
			if (markerRadiometric != null)
			{
				// Points get emissivity, background and average. Shapes also get minimum and
				// maximum, which AppendMarkers treats as optional.
				MarkerPoint point = marker as MarkerPoint;
				MarkerShape shape = marker as MarkerShape;
				TemperatureUnit temperatureUnit = markerRadiometric.TemperatureUnit;

				// Points -> Emissivity, Background, Avg
				if (point != null)
				{
					// Add emissivity
					XmlAttribute emissivityAttribute = markers.CreateAttribute(emissivityAttributeName);
					emissivityAttribute.InnerText = point.EmissivityDisplayString;
					markerNode.Attributes.Append(emissivityAttribute);

					// Add background temperature
					XmlAttribute backgroundTempAttribute = markers.CreateAttribute(backgroundTempAttributeName);
					backgroundTempAttribute.InnerText = point.GetBackgroundTempDisplayString(temperatureUnit, false);
					markerNode.Attributes.Append(backgroundTempAttribute);

					// Add average temperature
					XmlAttribute avgTempAttribute = markers.CreateAttribute(avgTempAttributeName);
					avgTempAttribute.InnerText = point.GetTemperatureDisplayString(temperatureUnit, false);
					markerNode.Attributes.Append(avgTempAttribute);
				}

				// Shapes -> Emissivity, Background, Min, Max, Avg
				if (shape != null)
				{
					// Add emissivity
					XmlAttribute emissivityAttribute = markers.CreateAttribute(emissivityAttributeName);
					emissivityAttribute.InnerText = shape.EmissivityDisplayString;
					markerNode.Attributes.Append(emissivityAttribute);

					// Add background temperature
					XmlAttribute backgroundTempAttribute = markers.CreateAttribute(backgroundTempAttributeName);
					backgroundTempAttribute.InnerText = shape.GetBackgroundTempDisplayString(temperatureUnit, false);
					markerNode.Attributes.Append(backgroundTempAttribute);

					// Add min temperature
					XmlAttribute minTempAttribute = markers.CreateAttribute(minTempAttributeName);
					minTempAttribute.InnerText = shape.GetMinTempDisplayString(temperatureUnit, false);
					markerNode.Attributes.Append(minTempAttribute);

					// Add max temperature
					XmlAttribute maxTempAttribute = markers.CreateAttribute(maxTempAttributeName);
					maxTempAttribute.InnerText = shape.GetMaxTempDisplayString(temperatureUnit, false);
					markerNode.Attributes.Append(maxTempAttribute);

					// Add average temperature
					XmlAttribute avgTempAttribute = markers.CreateAttribute(avgTempAttributeName);
					avgTempAttribute.InnerText = shape.GetAvgTempDisplayString(temperatureUnit, false);
					markerNode.Attributes.Append(avgTempAttribute);
				}

				// Get all temperatures of the marker, append them to the node
				int tempsCount = 0;
				Size tempsCountSize = new Size(0, 0);
				// Null temperatures are skipped without using up an index, so the elements stay
				// numbered point0, point1 and so on with no gaps.
				foreach (Temperature temperature in markerRadiometric.GetAllTemperatures(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, ref tempsCountSize))
				{
					if (temperature != null)
					{
						XmlNode tempNode = markers.CreateNode(XmlNodeType.Element, pointNodeNamePrefix + tempsCount.ToString(CultureInfo.InvariantCulture), string.Empty);
						tempNode.InnerText = temperature.ToString(temperatureUnit, markerRadiometric.AccurateRange, markerRadiometric.ApproximateRange, false);
						markerNode.AppendChild(tempNode);
						tempsCount++;
					}
				}

				// Append the number of temperatures to the node
				XmlAttribute pointsAttribute = markers.CreateAttribute(pointsAttributeName);
				// numPoints comes from GetTemperatureCount rather than from tempsCount, so it can
				// differ from the number of point elements when null temperatures were skipped.
				pointsAttribute.InnerText = markerRadiometric.GetTemperatureCount().ToString(CultureInfo.InvariantCulture);
				markerNode.Attributes.Append(pointsAttribute);
			}

			// Add this node to the document
			markers.DocumentElement.AppendChild(markerNode);
		}

		/// <summary>
		/// Builds a table indexed as [x, y] of temperature strings in the current unit, rotates it
		/// to match the image's display angle, and writes it out. The output is the source file
		/// name, a blank line, a header row of 1-based column numbers, and one row per y that
		/// starts with its 1-based row number.
		/// </summary>
		private static void AppendTable(StreamWriter stream, IRadiometric radiometry, string separator)
		{
			TemperatureUnit units = Settings.Default.TemperatureUnit;
			TemperatureRange earsToTemp = null;
			TemperatureRange fahrToTemp = null;

			try
			{
				// If reading the temperature ranges throws, nothing is written at all, not even
				// the file name line.
				earsToTemp = radiometry.AccurateRange;
				fahrToTemp = radiometry.ApproximateRange;
 			}
			catch (Exception)
			{
				return;
			}

			int xMax = 0;
			int yMax = 0;
			string[,] table = null;
			bool includePixelData = true;
			ICapabilities capabilitiesRadiometric = radiometry as ICapabilities;
			if (capabilitiesRadiometric != null)
			{
				// When the image reports that its pixel field cannot be exported, the table stays
				// null, and only the file name and an empty header line are written.
				includePixelData = capabilitiesRadiometric.PixelFieldIsExportable;
			}

			// work backwards by file version and get access to data
			// 9300 and V200
			IRSensorBulkData IRSensor = radiometry as IRSensorBulkData;
			// Images without bulk sensor data supply a list of points. Bulk sources supply a flat
			// array of temperatures.
			if (IRSensor == null)
			{
                if (includePixelData)
                {
                    Size imageSize = new Size(0, 0);
                    List<SensorTemperaturePoint> imagePixels = radiometry.GetAllSensorTemperatures(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, out imageSize) as List<SensorTemperaturePoint>;

                    // determine table size from incoming point information
                    foreach (SensorTemperaturePoint point in imagePixels)
                    {
                        if (xMax < point.X)
                            xMax = point.X;
                        if (yMax < point.Y)
                            yMax = point.Y;
                    }
                    // The table size is the largest coordinate plus one. For example, points
                    // reaching X=319 and Y=239 give a 320x240 table. Cells with no point stay null
                    // and are written as empty.
                    xMax++;
                    yMax++;

                    // store sensor points into table
                    table = new string[xMax, yMax];
                    foreach (SensorTemperaturePoint point in imagePixels)
                    {
                        // A point whose conversion throws leaves its cell null, so it is written
                        // as an empty cell.
                        try
                        {
                            // convert to current temperature
                            table[point.X, point.Y] = point.TemperatureValue.ToString(units, earsToTemp, fahrToTemp, false);
                        }
                        catch (Exception)
                        {
                            // shouldn't happen
                        }
                    }
                }
			}
			else  // 250 & 325 work directly off the pixel values
			{
                if (includePixelData)
                {
                    Size imageSize = new Size(0, 0);
                    double[] temps = IRSensor.GetOriginalSensorPixelTemperatures(RadiometricConstants.DEFAULT_SINGLE_FRAME_INDEX, ref imageSize);
                    if (temps != null)
                    {
                        int length = temps.Length;
                        // The array length decides the grid size. The first group of lengths takes
                        // width and height from the imageSize returned by the call. The fixed
                        // cases use dimensions whose product equals the length, for example 256 x
                        // 192 = 49152. Any other length falls back to the radiometric area.
                        switch (length)
                        {
                            case 4800:      // i7200, i7260
                            case 6400:
                            case 10800:     // B210
                            case 14400:
                            case 19200:
                                {
                                    xMax = imageSize.Width;
                                    yMax = imageSize.Height;
                                    break;
                                }

                            case 30000:     // 200 x 150
                                {
                                    xMax = 200;
                                    yMax = 150;
                                    break;
                                }

                            case 43200:     // 240 x 180
                                {
                                    xMax = 240;
                                    yMax = 180;
                                    break;
                                }

                            case 76800:     // 9200
                                {
                                    xMax = 320;
                                    yMax = 240;
                                    break;
                                }

                            case 49152:     // 325 or 250
                                {
                                    xMax = 256;
                                    yMax = 192;
                                    break;
                                }

                            case 110592:
                                {
                                    xMax = 384;
                                    yMax = 288;
                                    break;
                                }

                            default:
                                {	// What is it?, use radiometric size
                                    xMax = radiometry.RadiometricArea.Width;
                                    yMax = radiometry.RadiometricArea.Height;
                                    break;
                                }
                        }

                        Temperature temp = new Temperature();
                        int index = 0;
                        table = new string[xMax, yMax];
                        // The array is read row by row, so cell (i, j) comes from index j * xMax +
                        // i. With xMax 256, cell (3, 2) comes from index 515.
                        for (int j = 0; j < yMax; j++)
                        {
                            for (int i = 0; i < xMax; i++)
                            {
                                // The raw values are treated as Celsius and converted to the
                                // selected unit when formatted.
                                temp.Celsius = temps[index];
                                string tempStr = temp.ToString(units, earsToTemp, fahrToTemp, false);
                                table[i, j] = tempStr;
                                index++;
                            }
                        }
                    }
                }
            }

			// Save markers to file
			IIsiImageFile ImageFile = radiometry as IIsiImageFile;
			stream.WriteLine(ImageFile.FileName);
			stream.WriteLine();

			// RotateArray90 turns the table a quarter turn counterclockwise. An angle of 90
			// therefore uses three turns, which equals one clockwise turn. An angle of 180 uses
			// two turns and 270 uses one. Any other angle leaves the table unchanged.
			float Angle = 0.0f;
			if (radiometry is IsiImage)
				Angle = (radiometry as IsiImage).Angle;
			if (Angle == 90.0f)  // Rotate90 was used
			{
				table = RotateArray90(table);
				table = RotateArray90(table);
				table = RotateArray90(table);
			}
			else if (Angle == 180)   // Rotate180 was used
			{
				table = RotateArray90(table);
				table = RotateArray90(table);
			}
			else if (Angle == 270)   // Rotate180 was used
			{
				table = RotateArray90(table);
			}

			// write out the X coordinates
			if (table != null)
			{
				stream.Write(separator);
				// The header starts with a separator above the row-number column and then lists
				// the columns. A 3-column table with commas gives ",1,2,3," with a trailing
				// separator.
				for (int x = 1; x <= table.GetLength(0); x++)
				{
					stream.Write(x.ToString(CultureInfo.CurrentCulture));
					stream.Write(separator);
				}
			}
			stream.WriteLine();

			// write out the table
			if (table != null)
			{
				// write out the Y coordinate and table row
				for (int y = 0; y < table.GetLength(1); y++)
				{

					// Each row starts with its 1-based number. Every cell is followed by a
					// separator, so rows end with a trailing delimiter.
					stream.Write((y + 1).ToString(CultureInfo.CurrentCulture));
					stream.Write(separator);
					for (int x = 0; x < table.GetLength(0); x++)
					{
						string tempString = table[x, y];
						stream.Write(tempString);
						stream.Write(separator);
					}
					stream.WriteLine();
					// Flushing after each row writes large grids out as they go, instead of
					// holding them in the writer's buffer.
					stream.Flush();	// Push out to file.
				}
			}
		}

		/// <summary>
		/// Writes the marker XML sideways: one row per attribute and one column per marker element.
		/// Label, emissivity and background must be present on every marker. Missing min, average
		/// or max values leave an empty cell, so the columns stay aligned.
		/// </summary>
		private static void AppendMarkers(StreamWriter stream, XmlDocument markersDoc, string separator, bool includeFileName)
		{
			// Get pointers to the document elements
			XmlNode root = markersDoc.DocumentElement;

			// Labels
			stream.WriteLine();
			stream.WriteLine(LanguageLookup.GetString("MARKERS"));
			stream.Write(LanguageLookup.GetString("LABEL") + separator);
			foreach (XmlNode marker in root.ChildNodes)
			{
				if (marker.Name == markerNodeName)
				{
					// The cast result is used without a null check, so every marker element must
					// carry this attribute, as AddMarkerToXmlDocument always adds it.
					string labelString = ((XmlAttribute)marker.Attributes.GetNamedItem(labelAttributeName)).InnerText;
					stream.Write(labelString + separator);
				}
			}
			stream.WriteLine();

			// File Names
			if (includeFileName)
			{
				stream.Write(LanguageLookup.GetString("FILE_NAME") + separator);
				foreach (XmlNode marker in root.ChildNodes)
				{
					if (marker.Name == markerNodeName)
					{
						string fileNameString = ((XmlAttribute)marker.Attributes.GetNamedItem(fileNameAttributeName)).InnerText;
						stream.Write(fileNameString + separator);
					}
				}
				stream.WriteLine();
			}
			// Emissivities
			stream.Write(LanguageLookup.GetString("EMISSIVITY") + separator);
			foreach (XmlNode marker in root.ChildNodes)
			{
				if (marker.Name == markerNodeName)
				{
					string emissivityString = ((XmlAttribute)marker.Attributes.GetNamedItem(emissivityAttributeName)).InnerText;
					stream.Write(emissivityString + separator);
				}
			}
			stream.WriteLine();

			// Background Temperatures
			stream.Write(LanguageLookup.GetString("BACKGROUND") + separator);
			foreach (XmlNode marker in root.ChildNodes)
			{
				if (marker.Name == markerNodeName)
				{
					string bkTempString = ((XmlAttribute)marker.Attributes.GetNamedItem(backgroundTempAttributeName)).InnerText;
					stream.Write(bkTempString + separator);
				}
			}
			stream.WriteLine();

			// Min Temperatures
			stream.Write(LanguageLookup.GetString("MINIMUM") + separator);
			foreach (XmlNode marker in root.ChildNodes)
			{
				if (marker.Name == markerNodeName)
				{
					// Points have no minimum, so the empty cell keeps later markers lined up under
					// their labels.
					XmlAttribute minTempAttribute = (XmlAttribute)marker.Attributes.GetNamedItem(minTempAttributeName);
					if (minTempAttribute != null)
					{
						string minTempString = minTempAttribute.InnerText;
						stream.Write(minTempString);
					}
					stream.Write(separator);
				}
			}
			stream.WriteLine();

			// Avg Temperatures
			stream.Write(LanguageLookup.GetString("AVERAGE") + separator);
			foreach (XmlNode marker in root.ChildNodes)
			{
				if (marker.Name == markerNodeName)
				{
					XmlAttribute avgTempAttribute = (XmlAttribute)marker.Attributes.GetNamedItem(avgTempAttributeName);
					if (avgTempAttribute != null)
					{
						string avgTempString = avgTempAttribute.InnerText;
						stream.Write(avgTempString);
					}
					stream.Write(separator);
				}
			}
			stream.WriteLine();

			// Max Temperatures
			stream.Write(LanguageLookup.GetString("MAXIMUM") + separator);
			foreach (XmlNode marker in root.ChildNodes)
			{
				if (marker.Name == markerNodeName)
				{
					XmlAttribute maxTempAttribute = (XmlAttribute)marker.Attributes.GetNamedItem(maxTempAttributeName);
					if (maxTempAttribute != null)
					{
						string maxTempString = maxTempAttribute.InnerText;
						stream.Write(maxTempString);
					}
					stream.Write(separator);
				}
			}
			stream.WriteLine();

			// Points -- this will be complicated since we need to iterate through the node lists
			bool pointsLeft = true;
			// Row i writes element point{i} of each marker, and the loop stops after the first row
			// in which no marker had that element. For marker A with 3 points and marker B with 1,
			// the rows are "POINTS,a0,b0,", ",a1,,", ",a2,,", and then a final row of separators
			// only.
			for (int i = 0; pointsLeft; i++)
			{
				// Assume that there are no more points
				pointsLeft = false;

				// Write the appropriate separator / label
				if (i == 0)
				{
					stream.Write(LanguageLookup.GetString("POINTS") + separator);
				}
				else
				{
					stream.Write(separator);
				}

				// This loop goes through every child node without the name check used above. Nodes
				// without point elements still add a separator.
				foreach (XmlNode marker in root.ChildNodes)
				{
					// Find the point we are looking for
					string pointNodeName = pointNodeNamePrefix + i.ToString(CultureInfo.InvariantCulture);
					XmlNode point = marker.SelectSingleNode(pointNodeName);

					if (point != null)	// If it is there, write it
					{
						string pointString = point.InnerText;
						stream.Write(pointString + separator);
						pointsLeft = true;	// Signal that there are more points to process
					}
					else	// ...if it is not there, write a separator only
					{
						stream.Write(separator);
					}
				}
				stream.WriteLine();
			}
		}

		private static void ShowSuccessMessage(int fileCount)
		{
			// The translated text holds %1, which is replaced by the file count.
			string displayName = LanguageLookup.GetString("PERCENT_1_FILE_S_EXPORTED").Replace("%1", fileCount.ToString(CultureInfo.CurrentCulture));
			MessageBox.Show(displayName, Settings.Default.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private static void ShowErrorMessage(string filesList)
		{
			// Trailing line breaks left by the batch error lists are removed before the path list
			// is placed between the two message texts.
			filesList = filesList.TrimEnd(new char[] { '\r', '\n' });
			MessageBox.Show(LanguageLookup.GetString("MESSAGE_THE_FOLLOWING_FILES_COULD_NOT_BE_EXPORTED") + Environment.NewLine + Environment.NewLine +
				filesList + Environment.NewLine + Environment.NewLine +
				LanguageLookup.GetString("MESSAGE_THE_FILES_MAY_BE_WRITE_PROTECTED_OR_IN_USE_OR_THE_FOLDER_MAY_NOT_EXIST"),
				Settings.Default.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Matching is exact and case-sensitive. "txt" gives a tab, and "csv" or any other value,
		/// including "CSV", gives a comma.
		/// </summary>
		private static string GetSeparator(string format)
		{
			string separator;

			switch (format)
			{
				case "csv":
					separator = ",";
					break;
				case "txt":
					separator = "\t";
					break;
				default:
					separator = ",";
					break;

			}

			return separator;
		}

		/// <summary>
		/// Returns a new array with the dimensions swapped, turned a quarter counterclockwise, or
		/// null when given null. Old cell [i, j] moves to [j, width-1-i]. For a 3-wide, 2-tall
		/// array, the top-right cell [2,0] ends up at the new top-left [0,0].
		/// </summary>
		private static string[,] RotateArray90(string[,] array)
		{
			// check for null array
			string[,] returnarray = null;
			if (array != null)
			{
				int xmin = array.GetLength(0) - 1;
				int ymin = array.GetLength(1) - 1;

				returnarray = new string[array.GetLength(1), array.GetLength(0)];

				for (int i = xmin; i >= 0; i--)
				{
					for (int j = 0; j <= ymin; j++)
					{
						returnarray[j, xmin - i] = array[i, j];
					}
				}
			}
			return returnarray;
		}
	}
}
