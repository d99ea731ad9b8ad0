using System.Drawing;
using System.IO;

namespace Selmetra.Thermography.SmartView.Base.Settings
{
    /// <summary>
    /// Icons shared by the host and the plug-ins. The shipped pictures are not in the repository, so
    /// each is a blank (transparent) placeholder of the usual size.
    /// </summary>
    public static class Icons
    {
        private static Icon irFile;
        private static Icon irFileAnnotated;
        private static Image editAnnotationsToolbarImage;

        /// <summary>Document icon of an infrared image file.</summary>
        public static Icon IRFile
        {
            get { return irFile ?? (irFile = BlankIcon(16)); }
        }

        /// <summary>Document icon of an infrared image file that carries annotations.</summary>
        public static Icon IRFileAnnotated
        {
            get { return irFileAnnotated ?? (irFileAnnotated = BlankIcon(16)); }
        }

        /// <summary>Toolbar picture of the annotations-file editor.</summary>
        public static Image EditAnnotationsToolbarImage
        {
            get { return editAnnotationsToolbarImage ?? (editAnnotationsToolbarImage = new Bitmap(16, 16)); }
        }

        /// <summary>A fully transparent 32-bit icon, built as an .ico stream.</summary>
        private static Icon BlankIcon(int size)
        {
            int maskRowBytes = ((size + 31) / 32) * 4;
            int imageBytes = 40 + size * size * 4 + maskRowBytes * size;
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // ICONDIR
            w.Write((short)0); w.Write((short)1); w.Write((short)1);
            // ICONDIRENTRY
            w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
            w.Write((short)1); w.Write((short)32); w.Write(imageBytes); w.Write(6 + 16);
            // BITMAPINFOHEADER (height counts the XOR and AND bitmaps)
            w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
            w.Write(0); w.Write(size * size * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            // transparent pixels, then an AND mask with every pixel masked out
            w.Write(new byte[size * size * 4]);
            byte[] mask = new byte[maskRowBytes * size];
            for (int i = 0; i < mask.Length; i++)
                mask[i] = 0xFF;
            w.Write(mask);
            w.Flush();
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
