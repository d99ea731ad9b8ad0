/*
 * Defines an abstract palette that maps an intensity to a ColorF through GetColor and derives a
 * gradient bitmap, a 32-bit ARGB lookup table and a big-endian binary table from it. Its Inverted
 * and UseSaturationColors flags raise Changed only when their value actually changes.
 * PaletteCollection is a palette that stores palettes keyed by IR_PALETTE and forwards name,
 * colors and saturation colors to the selected one. It applies inversion itself before forwarding,
 * and it returns gray and black or white when it holds no palettes.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    public abstract class Palette
    {
        private bool inverted = false;
        private bool saturationColors = true;

        public abstract string Name { get; }
        public event EventHandler Changed;
        public bool Inverted {
            get { return this.inverted; }
            // Assigning the current value is silent; only a real change raises Changed.
            set { 
                if (this.inverted != value) {
                    this.inverted = value; 
                    this.FireChanged();
                }
            }
        }
        public bool UseSaturationColors {
            get { return this.saturationColors; }
            set { 
                if (this.saturationColors != value) {
                    this.saturationColors = value; 
                    this.FireChanged();
                }
            }
        }
        public abstract ColorF SaturateLowColor { get; }
        public abstract ColorF SaturateHighColor {get;}

        /// <summary>
        /// Takes height before width. Each row is one color sampled at y/(height-1), so row 0 gets
        /// intensity 0 and the last row gets 1. Pixels are written through Scan0, which needs an
        /// unsafe context.
        /// </summary>
        public unsafe Bitmap GenerateBitmap(int height, int width)
        {
            // points to first row
            Bitmap imageData = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            BitmapData data   = imageData.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite,PixelFormat.Format32bppRgb);
            int* pixel = (int*)data.Scan0.ToPointer();

            for (int y = 0; y < height; y++) 
            {
                ColorF c = this.GetColor((double)y / (double)(height - 1));
                int color = c.To8bitRGB(); 
                for (int i = 0; i < width; i++) {
                    *pixel++ = color;
                }
            }
            imageData.UnlockBits(data);
            return imageData;
        }

        /// <summary>
        /// With saturation colors on, slots 0 and elements-1 are reserved and the gradient fills
        /// the elements-2 slots between them. Example: elements 256 gives colorTableSize 254 and a
        /// step of 1/253, so ct[1..253] hold the ramp, ct[254] holds GetColor(1), and ct[0] and
        /// ct[255] hold the saturate colors.
        /// </summary>
        public int[] Generate32bppLookupTable(int elements)
        {
            int start = 0, colorTableSize = elements;
            if (this.UseSaturationColors)
            {
                start++;
                colorTableSize -= 2;
            }
            double i = 0;
            double inc = 1.0 / (colorTableSize -1);
            int[] ct = new int[elements];
            for (int t = 0; t < colorTableSize - 1; t++)
            {
                ct[t + start] = GetColor(i).ToARGB();
                i += inc;
            }
            // The last gradient slot is set to exactly GetColor(1) instead of relying on summed
            // steps, so the top color is reached despite floating-point drift.
            ct[colorTableSize + start - 1] = GetColor(1).ToARGB();
            if (this.UseSaturationColors)
            {
                ct[0] = this.SaturateLowColor.ToARGB();
                ct[elements - 1] = this.SaturateHighColor.ToARGB();
            }
            return ct;
        }

        /// <summary>
        /// Each entry is written as a big-endian 32-bit integer, so the result is 4*elements bytes
        /// long.
        /// </summary>
        public byte[] GenerateColorTableBinary(int elements)
        {
            MemoryStream ms = new MemoryStream();
            EndianBinaryWriter bw = new EndianBinaryWriter(ms);
            bw.BigEndian = true;
            int [] colorTable = Generate32bppLookupTable(elements);
            for (int t = 0; t < colorTable.Length; t++) 
            {
                bw.Write(colorTable[t]);
            }
            return ms.ToArray();
        }

        public abstract ColorF GetColor(double intensity);

        /// <summary>
        /// Handlers receive null rather than EventArgs.Empty.
        /// </summary>
        protected void FireChanged() 
        {
            if (Changed != null) {
                this.Changed(this, null);
            }
        }
    }

    public class PaletteCollection : Palette 
    {
        private IR_PALETTE index;
        private Dictionary<IR_PALETTE, Palette> palList = new Dictionary<IR_PALETTE, Palette>();
        public PaletteCollection()
        {
        }

        public override string Name {
            get {
                if (palList.Count == 0) {
                    return "None";
                } else {
                    return this.palList[this.index].Name;
                }
            }
        }
        public IR_PALETTE Index {
            get { 
                return this.index; 
            }
            set {
                // Clamps against the number of added palettes: with 3 palettes, a value of 5
                // becomes 2 and a negative value becomes 0.
                if (value >= (IR_PALETTE)this.palList.Count)
                    this.index = (IR_PALETTE)this.palList.Count - 1;
                else if (value < 0) {
                    this.index = (IR_PALETTE)0;
                } else {
                    this.index = value;
                }
            }
        }
        public override ColorF SaturateLowColor {
            get 
            {
                if (this.palList.Count == 0) {
                    return ColorF.Black;
                } else {
                    return this.palList[this.index].SaturateLowColor;
                }
            }
        }
        public override ColorF SaturateHighColor 
        {
            get 
            {
                if (this.palList.Count == 0) {
                    return ColorF.White;
                } else {
                    return this.palList[this.index].SaturateHighColor;
                }
            }
        }

        public Palette Current {
            get {
                return this.palList[this.index];
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id is already present.
        /// </summary>
        public void AddPalette(IR_PALETTE id, Palette p)
        {
            this.palList.Add(id, p);
        }
        /// <summary>
        /// Inversion happens here, so the selected palette receives 1 - intensity; with no palettes
        /// the result is a gray with all channels equal to the intensity.
        /// </summary>
        public override ColorF GetColor(double intensity) 
        {
            if (this.Inverted) {
                intensity = 1.0 - intensity;
            }
            if (palList.Count == 0) {
                return new ColorF(intensity, intensity, intensity);
            } else {
                return this.palList[this.index].GetColor(intensity);
            }
        }
    }
}
