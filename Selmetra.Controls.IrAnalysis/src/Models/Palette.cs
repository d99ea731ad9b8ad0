/*
 * Wraps one palette scheme for WPF display. The constructor renders the scheme to a System.Drawing
 * bitmap once, converts it to a BitmapImage icon, and copies its hot, cold and saturation colors
 * into WPF colors. All of these are exposed as properties that only the constructor sets.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selmetra.Controls.IrAnalysis.Models
{
    public class Palette
    {
		public Palette(string name, Thermography.IRAccess.ProtocolBuffers.PaletteSchemes paletteScheme)
		{
			Name = name;
			PaletteScheme = paletteScheme;

			var paletteDef = Thermography.IRAccess.Utilities.IRPaletteDef.GetIRPaletteDefinition(paletteScheme, Byte.MaxValue);

			var bmp = paletteDef.GetPaletteImage(false, 16, -1);

			//set the icon image
			using (var stream = new MemoryStream())
			{
				bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

				// Save leaves the stream positioned at its end, so it must be rewound or the
				// decoder would read no data.
				stream.Position = 0;
				PaletteIcon = new BitmapImage();
				PaletteIcon.BeginInit();
				PaletteIcon.StreamSource = stream;
				// OnLoad decodes the whole image during EndInit, so the icon stays valid after the
				// using block disposes the stream.
				PaletteIcon.CacheOption = BitmapCacheOption.OnLoad;
				PaletteIcon.EndInit();
			}

			//get the hot and cold colors
			var hot = bmp.GetPixel(0, 0); //the top pixel is the hot color
			var cold = bmp.GetPixel(0, bmp.Height - 1); //the bottom pixel is the cold color
			// System.Drawing and WPF colors are distinct types, so each ARGB channel is copied
			// across.
			HotColor = System.Windows.Media.Color.FromArgb(hot.A, hot.R, hot.G, hot.B);
			ColdColor = System.Windows.Media.Color.FromArgb(cold.A, cold.R, cold.G, cold.B);
			var sath = paletteDef.StandardSaturationHighColor;
			StandardSaturationHighColor = System.Windows.Media.Color.FromArgb(sath.A, sath.R, sath.G, sath.B);
			var satl = paletteDef.StandardSaturationLowColor;
			StandardSaturationLowColor = System.Windows.Media.Color.FromArgb(satl.A, satl.R, satl.G, satl.B);
		}


		public string Name { get; private set; }
		public Thermography.IRAccess.ProtocolBuffers.PaletteSchemes PaletteScheme { get; private set; }
		public BitmapImage PaletteIcon { get; private set; }
		public System.Windows.Media.Color ColdColor { get; private set; }
		public System.Windows.Media.Color HotColor { get; private set; }
		public System.Windows.Media.Color StandardSaturationLowColor { get; private set; }
		public System.Windows.Media.Color StandardSaturationHighColor { get; private set; }
	}
}
