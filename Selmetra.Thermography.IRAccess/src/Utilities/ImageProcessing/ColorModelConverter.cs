/*
 * Converts pixel colours between GDI+ bitmaps, packed 16-bit 5-6-5 buffers and arrays of
 * ColorTriple, and among RGB, CIE XYZ, CIE L*a*b* and HSL, with a luminance sharpening step on
 * L*a*b* data. A typical path reads a bitmap or 5-6-5 buffer into RGB triples in [0..1], converts
 * them to XYZ scaled so white has Y = 100, then to L*a*b* against a named reference white. From
 * there the data either goes back through LABToXYZ and XYZToRGB or is written straight into a
 * 32-bit bitmap. Every array conversion allocates a new array of the input's length and only reads
 * the input, while the bitmap writers change the bitmap passed in. The conversion matrices and the
 * reference-white table are static, shared by all calls and built once at type initialization, so
 * the D65 label field must be initialized before the table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.Thermography.IRAccess;


namespace Selmetra.Thermography.IRAccess.Utilities.ImageProcessing
{
    /// <summary>
    /// Helper functions to convert between Color Space values in: RGB <-> XYZ <-> LAB
    /// 
    /// These functions are based on the following reference:
    ///     Algorithms for Image Processing and Computer Vision
    /// </summary>
    public class ColorModelConverter
    {


        /// <summary>
        /// Takes a Bitmap from the CameraApplication and converts each pixel color 
        /// into a RGB value in the range [0..1]
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <returns>Array of ColorTriple</returns>
        public static ColorTriple[] RGBColorArray_From_Bitmap(Bitmap bmp)
        {
            // Reads a 24- or 32-bit bitmap whose bytes are stored blue, green, red per pixel, and
            // returns one triple per pixel in row order with red in value1, green in value2 and
            // blue in value3, each scaled to [0..1]. Any pixel format that is not 32 bits per
            // pixel is stepped as 3 bytes per pixel.
            ColorTriple[] pixels = new ColorTriple[bmp.Width * bmp.Height];

            // nWidth and nHeight drive the loops; the local named stride is only the lock
            // rectangle's width in pixels, not the byte stride, which comes from bmpData.Stride
            // below.
            int nWidth = bmp.Width;
            int nHeight = bmp.Height;
            int stride = bmp.Width;

            Rectangle rect = new Rectangle(0, 0, stride, bmp.Height);
            // Locks the whole bitmap in its own pixel format so its raw bytes can be read through
            // a pointer; the lock holds until UnlockBits at the end.
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            bool is32BitPerPixel = false;
            // GetPixelFormatSize returns bits per pixel; only 32 triggers the extra skip, so a
            // 32-bit image steps 4 bytes and its fourth byte is ignored.
            if (System.Drawing.Image.GetPixelFormatSize(bmpData.PixelFormat) == 32)
            {
                is32BitPerPixel = true;
            }

            int index = 0;

            unsafe
            {
                for (int y = 0; y < nHeight; y++)
                {
                    // Each row start is recomputed from Scan0 plus y times bmpData.Stride because
                    // rows can be padded past width times bytes per pixel; a 24-bit image 10
                    // pixels wide has 30 data bytes per row but a Stride of 32, so carrying the
                    // pointer on from the previous row would drift.
                    byte* rowRegular = (byte*)bmpData.Scan0.ToPointer();
                    rowRegular = rowRegular + y * bmpData.Stride;
                    for (int x = 0; x < nWidth; x++)
                    {
                        // Offsets 0, 1 and 2 are read as blue, green and red, the in-memory byte
                        // order of GDI+ 24- and 32-bit formats.
                        int blueRegular = rowRegular[0];
                        int greenRegular = rowRegular[1];
                        int redRegular = rowRegular[2];
                        rowRegular = rowRegular + 1;
                        rowRegular = rowRegular + 1;
                        rowRegular = rowRegular + 1;
                        if (is32BitPerPixel == true)
                        {
                            rowRegular = rowRegular + 1;
                        }
                        // Dividing by 255.0 maps bytes 0..255 onto 0..1, so 128 becomes about
                        // 0.502; the double literal keeps this from being integer division, which
                        // would give only 0 or 1.
                        pixels[index].value1 = redRegular / 255.0;
                        pixels[index].value2 = greenRegular / 255.0;
                        pixels[index].value3 = blueRegular / 255.0;
                        index++;
                    }
                }
            }
            // Releases the lock taken above; the returned array holds its own values and does not
            // point into the bitmap's memory.
            bmp.UnlockBits(bmpData);
            return pixels;
        }



        /// <summary>
        /// Conversion RGB -> XYZ
        /// </summary>
        /// <param name="incomingRGB"></param>
        /// <returns></returns>
        public static ColorTriple[] RGBToXYZ(ColorTriple[] incomingRGB)
        {
            // One output triple per input triple; an empty input yields an empty array.
            ColorTriple[] outgoingXYZ = new ColorTriple[incomingRGB.Length];

            for (int i = 0; i < incomingRGB.Length; i++)
            {
                double var_R = incomingRGB[i].value1;
                double var_G = incomingRGB[i].value2;
                double var_B = incomingRGB[i].value3;

                // Undoes the sRGB transfer curve per channel: values above 0.04045 take the
                // power-2.4 segment, lower ones the linear segment. For 0.5, (0.5 + 0.055) / 1.055
                // = 0.526, raised to 2.4 gives about 0.214; 0.02 gives 0.02 / 12.92 = 0.00155.
                if (var_R > 0.04045)
                    var_R = Math.Pow(((var_R + 0.055) / 1.055), 2.4);
                else
                    var_R = var_R / 12.92;

                if (var_G > 0.04045)
                    var_G = Math.Pow(((var_G + 0.055) / 1.055), 2.4);
                else
                    var_G = var_G / 12.92;

                if (var_B > 0.04045)
                    var_B = Math.Pow(((var_B + 0.055) / 1.055), 2.4);
                else
                    var_B = var_B / 12.92;

                // Scaling the linear channels by 100 puts white (1, 1, 1) at X = 95.05, Y = 100, Z
                // = 108.9, the same 0..100 scale as the reference whites that XYZToLAB divides by.
                var_R = var_R * 100;
                var_G = var_G * 100;
                var_B = var_B * 100;

                //Observer. = 2°, Illuminant = D65
                outgoingXYZ[i].value1 = var_R * 0.4124 + var_G * 0.3576 + var_B * 0.1805;
                outgoingXYZ[i].value2 = var_R * 0.2126 + var_G * 0.7152 + var_B * 0.0722;
                outgoingXYZ[i].value3 = var_R * 0.0193 + var_G * 0.1192 + var_B * 0.9505;
            }

            return outgoingXYZ;
        }

        /// <summary>
        /// Conversion XYZ -> RGB
        /// </summary>
        /// <param name="incomingXYZ"></param>
        /// <returns></returns>
        public static ColorTriple[] XYZToRGB(ColorTriple[] incomingXYZ)
        {
            ColorTriple[] outgoingRGB = new ColorTriple[incomingXYZ.Length];

            for (int i = 0; i < incomingXYZ.Length; i++)
            {
                // Dividing by 100 undoes the scale applied in RGBToXYZ, so the input is expected
                // on the scale where white has Y = 100.
                double var_X = incomingXYZ[i].value1 / 100;
                double var_Y = incomingXYZ[i].value2 / 100;
                double var_Z = incomingXYZ[i].value3 / 100;

                // These coefficients are the inverse of the RGBToXYZ matrix to about four decimal
                // places; colours outside the sRGB gamut come out here as linear values below 0 or
                // above 1.
                double var_R = var_X * 3.2406 + var_Y * -1.5372 + var_Z * -0.4986;
                double var_G = var_X * -0.9689 + var_Y * 1.8758 + var_Z * 0.0415;
                double var_B = var_X * 0.0557 + var_Y * -0.2040 + var_Z * 1.0570;

                // Reapplies the sRGB transfer curve, with the power-1/2.4 segment above 0.0031308
                // and a factor of 12.92 below, so 0.214 maps back to about 0.5. Negative values
                // take the linear branch and stay negative; nothing is clamped, and RGB_to_ARGB32
                // clips only when it writes bytes.
                if (var_R > 0.0031308)
                    var_R = 1.055 * Math.Pow(var_R, (1 / 2.4)) - 0.055;
                else
                    var_R = 12.92 * var_R;

                if (var_G > 0.0031308)
                    var_G = 1.055 * Math.Pow(var_G, (1 / 2.4)) - 0.055;
                else
                    var_G = 12.92 * var_G;

                if (var_B > 0.0031308)
                    var_B = 1.055 * Math.Pow(var_B, (1 / 2.4)) - 0.055;
                else
                    var_B = 12.92 * var_B;

                outgoingRGB[i].value1 = var_R;
                outgoingRGB[i].value2 = var_G;
                outgoingRGB[i].value3 = var_B;
            }

            return outgoingRGB;
        }

        /// <summary>
        /// Alternative conversion RGB -> XYZ : D50 white reference, Wide Gamut RGB working space
        /// </summary>
        /// <param name="incomingRGB"></param>
        public static ColorTriple[] RGBToXYZ_Matrix(ColorTriple[] incomingRGB)
        {
            // Unlike RGBToXYZ, the input goes straight through the Wide Gamut RGB D50 matrix with
            // no transfer-curve step and no scaling by 100, so results stay on a 0..1 scale.
            ColorTriple[] resultXYZ = new ColorTriple[incomingRGB.Length];

            // One 3x1 column is allocated once and refilled for each pixel before the multiply.
            GeneralMatrix rgbMatrix = new GeneralMatrix(3, 1);
            for (int i = 0; i < incomingRGB.Length; i++)
            {
                rgbMatrix[0, 0] = incomingRGB[i].value1;
                rgbMatrix[1, 0] = incomingRGB[i].value2;
                rgbMatrix[2, 0] = incomingRGB[i].value3;


                GeneralMatrix xyzMatrix = ColorModelConverter._rgbToXYZMatrix_WideGamutRGB_D50.Multiply(rgbMatrix);

                resultXYZ[i].value1 = xyzMatrix[0, 0];
                resultXYZ[i].value2 = xyzMatrix[1, 0];
                resultXYZ[i].value3 = xyzMatrix[2, 0];



                //clip to valid component limits
                if (resultXYZ[i].value1 > 1.0)
                    resultXYZ[i].value1 = 1.0;
                else if (resultXYZ[i].value1 < 0.0)
                    resultXYZ[i].value1 = 0.0;

                // After the product X is held to [0..1], while Y and Z are only raised to 0 when
                // negative and may stay above 1.
                if (resultXYZ[i].value2 < 0.0)
                    resultXYZ[i].value2 = 0.0;

                if (resultXYZ[i].value3 < 0.0)
                    resultXYZ[i].value3 = 0.0;

            }

            return resultXYZ;
        }




        /// <summary>
        /// Alternative conversion XYZ -> RGB : D50 white reference, Wide Gamut RGB working space
        /// </summary>
        /// <param name="incomingXYZ"></param>
        public static ColorTriple[] XYZToRGB_Matrix(ColorTriple[] incomingXYZ)
        {
            // Mirrors RGBToXYZ_Matrix with the Wide Gamut D50 XYZ-to-RGB matrix, again with no
            // transfer curve, but without any clipping, so components can fall outside [0..1].
            ColorTriple[] resultRGB = new ColorTriple[incomingXYZ.Length];

            GeneralMatrix xyzMatrix = new GeneralMatrix(3, 1);
            for (int i = 0; i < incomingXYZ.Length; i++)
            {
                xyzMatrix[0, 0] = incomingXYZ[i].value1;
                xyzMatrix[1, 0] = incomingXYZ[i].value2;
                xyzMatrix[2, 0] = incomingXYZ[i].value3;
                GeneralMatrix rgbMatrix = ColorModelConverter._xyzToRGBMatrix_WideGamutRGB_D50.Multiply(xyzMatrix);

                resultRGB[i].value1 = rgbMatrix[0, 0];
                resultRGB[i].value2 = rgbMatrix[1, 0];
                resultRGB[i].value3 = rgbMatrix[2, 0];
            }

            return resultRGB;
        }

        /// <summary>
        /// Conversion XYZ -> CIE L*ab
        /// </summary>
        /// <param name="incoming_XYZ">incoming data</param>
        /// <param name="referenceWhiteLabel">key of the reference white as defined in initReferences_XYZ()</param>
        /// <returns></returns>
        public static ColorTriple[] XYZToLAB(ColorTriple[] incoming_XYZ, string referenceWhiteLabel)
        {
            ColorTriple[] outgoingLAB = new ColorTriple[incoming_XYZ.Length];

            //get reference values for our white
            ColorTriple[] referenceValues;
            // An unknown label falls back to the D65 entry, which initReferences_XYZ always adds;
            // a null label makes the dictionary lookup throw ArgumentNullException instead of
            // falling back.
            if (_referenceValues_XYZ.TryGetValue(referenceWhiteLabel, out referenceValues) == false)
            {
                _referenceValues_XYZ.TryGetValue(_ReferenceD65Label, out referenceValues);
            }

            // Only the first triple of the looked-up pair is used; its Y of 100 means the input
            // must be on the 0..100 scale that RGBToXYZ produces.
            double referenceX = referenceValues[0].value1;
            double referenceY = referenceValues[0].value2;
            double referenceZ = referenceValues[0].value3;
            double var_X;
            double var_Y;

            // Epsilon and kappa split each normalized component between the cube-root and the
            // linear segment; at t = 0.008856 both give about 0.2069 (903.3 × 0.008856 = 8.0, and
            // (8 + 16) / 116 = 0.2069), so the curve has no jump.
            const double EPSILON = 0.008856F;  //CIE Epsilon
            const double KAPPA = 903.3F;       //CIE Kappa

            for (int i = 0; i < incoming_XYZ.Length; i++)
            {
                var_X = incoming_XYZ[i].value1;
                var_Y = incoming_XYZ[i].value2;
                double var_Z = incoming_XYZ[i].value3;

                // Dividing by the reference white maps that white to 1 on every axis; with D65 the
                // input (95.047, 100, 108.883) gives 1 for all three, so L = 116 − 16 = 100 and a
                // = b = 0.
                var_X = var_X / referenceX;
                var_Y = var_Y / referenceY;
                var_Z = var_Z / referenceZ;

                if (var_X > EPSILON)
                    var_X = Math.Pow(var_X, (1.0F / 3.0F));
                else
                    var_X = (KAPPA * var_X + 16) / 116;
                
                if (var_Y > EPSILON)
                    var_Y = Math.Pow(var_Y, (1.0F / 3.0F));
                else
                    var_Y = (KAPPA * var_Y + 16) / 116;

                if (var_Z > EPSILON)
                    var_Z = Math.Pow(var_Z, (1.0F / 3.0F));
                else
                    var_Z = (KAPPA * var_Z + 16) / 116;
                
                // L* depends on Y alone, a* on the X−Y difference and b* on the Y−Z difference; a
                // grey whose Y is 18.42% of the white's has f(Y) = 0.569 and L = 116 × 0.569 − 16
                // ≈ 50.
                outgoingLAB[i].value1 = (116 * var_Y) - 16;
                outgoingLAB[i].value2 = 500 * (var_X - var_Y);
                outgoingLAB[i].value3 = 200 * (var_Y - var_Z);
            }

            return outgoingLAB;

        }




        /// <summary>
        /// Intermediate CIE-LAB function
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private static double LAB_f_function(double t)
        {

            double ret;
            // Same cube-root or linear split as XYZToLAB, written with 7.787 ≈ 903.3 / 116 and 4 /
            // 29 = 16 / 116; at t = 0.008856 both branches give about 0.2069, and t = 1 returns 1.
            if (t > 0.008856)
            {
                ret = Math.Pow(t, 1.0 / 3.0);
            }
            else
            {
                ret = (7.787 * t) + (4.0 / 29.0);
            }
            return ret;
        }

        /// <summary>
        /// Conversion CIE L*ab -> XYZ
        /// </summary>
        /// <param name="incoming_LAB">incoming data</param>
        /// <param name="referenceWhiteLabel">key of the reference white as defined in initReferences_XYZ()</param>
        public static ColorTriple[] LABToXYZ(ColorTriple[] incoming_LAB, string referenceWhiteLabel)
        {
            ColorTriple[] outgoingXYZ = new ColorTriple[incoming_LAB.Length];

            //get reference values for our white
            ColorTriple[] referenceValues;
            // Same lookup and fallback as XYZToLAB: unknown labels use D65, and the first triple
            // of the pair is the white that the outputs are scaled by.
            if (_referenceValues_XYZ.TryGetValue(referenceWhiteLabel, out referenceValues) == false)
            {
                _referenceValues_XYZ.TryGetValue(_ReferenceD65Label, out referenceValues);
            }
            double referenceX = referenceValues[0].value1;
            double referenceY = referenceValues[0].value2;
            double referenceZ = referenceValues[0].value3;


            const double EPSILON = 0.008856F;  //CIE Epsilon
            const double KAPPA = 903.3F;       //CIE Kappa


            for (int i = 0; i < incoming_LAB.Length; i++)
            {
                double lightness = incoming_LAB[i].value1;
                double a = incoming_LAB[i].value2;
                double b = incoming_LAB[i].value3;

                outgoingXYZ[i] = new ColorTriple();


                // fy, fx and fz reverse the last step of XYZToLAB, with fy from L and fx, fz
                // offset from it by a / 500 and b / 200; for L = 50 and a = b = 0 all three are 66
                // / 116 = 0.569.
                double fy = (lightness + 16) / 116;
                double fx = (a / 500) + fy;
                double fz = fy - (b / 200);

                double xt = Math.Pow(fx, 3);
                double yt = Math.Pow(fy, 3);
                double zt = Math.Pow(fz, 3);

                // Cubing gives the normalized components when they exceed epsilon; otherwise the
                // linear segment is inverted. For Y the test is the same as L > 8 (0.2069 × 116 −
                // 16 ≈ 8), and below it Y = L / kappa, so L = 8 gives about 0.00886. In the L = 50
                // example yt = 0.569³ = 0.184, above epsilon.
                if (yt > EPSILON)
                    fy = yt;
                else
                    fy = lightness / KAPPA;

                if (xt > EPSILON)
                    fx = xt;
                else
                    fx = (116 * fx - 16) / KAPPA;

                if (zt > EPSILON)
                    fz = zt;
                else
                    fz = (116 * fz - 16) / KAPPA;

                // Scaling by the reference white returns XYZ on its 0..100 scale; with D65 the L =
                // 50 grey becomes about (17.5, 18.4, 20.1).
                outgoingXYZ[i].value1 = referenceX * fx;
                outgoingXYZ[i].value2 = referenceY * fy;
                outgoingXYZ[i].value3 = referenceZ * fz;

            }

            return outgoingXYZ;
        }


        /// <summary>
        /// Maps each label to a pair of white-point triples on the 0..100 scale, all with Y = 100;
        /// XYZToLAB and LABToXYZ read only the first triple of a pair. Labels must be distinct
        /// because Dictionary.Add throws on a duplicate key, and the D65 entry is keyed by
        /// _ReferenceD65Label so the fallback lookups find it.
        /// </summary>
        private static Dictionary<string, ColorTriple[]> initReferences_XYZ()
        {
            Dictionary<string, ColorTriple[]> retVal = new Dictionary<string, ColorTriple[]>();

            //values from http://dba.med.sc.edu/price/irf/Adobe_tg/models/cietable.html
            retVal.Add("A (Incandescent)", new ColorTriple[]{ 
                new ColorTriple{value1=109.85,value2=100.0,value3=35.585},
                new ColorTriple{value1=111.144,value2=100.0,value3=35.200}});

            retVal.Add("C", new ColorTriple[]{ 
                new ColorTriple{value1=98.074,value2=100.0,value3=118.232},
                new ColorTriple{value1=97.285,value2=100.0,value3=116.145}});

            retVal.Add("D50", new ColorTriple[]{ 
                new ColorTriple{value1=96.422,value2=100.0,value3=82.521},
                new ColorTriple{value1=96.72,value2=100.0,value3=81.427}});

            retVal.Add("D55", new ColorTriple[]{ 
                new ColorTriple{value1=95.682,value2=100.0,value3=92.149},
                new ColorTriple{value1=95.799,value2=100.0,value3=90.926}});

            //used by ColorSpace.org
            retVal.Add(_ReferenceD65Label, new ColorTriple[]{ 
                new ColorTriple{value1=95.047,value2=100.0,value3=108.883},
                new ColorTriple{value1=94.811,value2=100.0,value3=107.304}});


            retVal.Add("D75", new ColorTriple[]{ 
                new ColorTriple{value1=94.972,value2=100.0,value3=122.638},
                new ColorTriple{value1=94.416,value2=100.0,value3=120.641}});

            retVal.Add("F2 (Fluorescent)", new ColorTriple[]{ 
                new ColorTriple{value1=99.187,value2=100.0,value3=67.395},
                new ColorTriple{value1=103.28,value2=100.0,value3=69.026}});

            retVal.Add("F7", new ColorTriple[]{ 
                new ColorTriple{value1=95.044,value2=100.0,value3=108.755},
                new ColorTriple{value1=95.792,value2=100.0,value3=107.687}});


            retVal.Add("F11", new ColorTriple[]{ 
                new ColorTriple{value1=100.966,value2=100.0,value3=64.370},
                new ColorTriple{value1=103.866,value2=100.0,value3=65.627}});
            
            return retVal;
        }
        
        //https://en.wikipedia.org/wiki/Illuminant_D65
        //http://www.patentsencyclopedia.com/app/20070196011
        /// <summary>
        /// Reference matrix for xyz to sRGB D65 conversion
        /// </summary>
        private static GeneralMatrix _xyzToRGBMatrix_sRGB_D65 = new GeneralMatrix(new double[] { 
            3.2404542, -1.5371385, -0.4985314,
            -0.9692660, 1.8760108, 0.0415560,
             0.0556434, -0.2040259, 1.0572252}, 3);

        /// <summary>
        /// Reference matrix for xyz to AdobeRGB D65 conversion
        /// </summary>
        private static GeneralMatrix _xyzToRGBMatrix_AdobeRGB_D65 = new GeneralMatrix(new double[] { 
             2.0413690, -0.5649464, -0.3446944,
            -0.9692660, 1.8760108, 0.0415560,
             0.0134474, -0.1183897, 1.0154096}, 3);

        /// <summary>
        /// Reference matrix for xyz to ProPhotoRGB D50 conversion
        /// </summary>
        private static GeneralMatrix _xyzToRGBMatrix_ProPhotoRGB_D50 = new GeneralMatrix(new double[] { 
             1.3459433, -0.2556075, -0.0511118,
            -0.5445989, 1.5081673, 0.0205351,
             0.0000000, 0.0000000, 1.2118128}, 3);

        /// <summary>
        /// Reference matrix for xyz to Wide Gamut RGB D50 conversion (the default matrix in PS CS4 10-bit color channel mode!)
        /// </summary>
        private static GeneralMatrix _xyzToRGBMatrix_WideGamutRGB_D50 = new GeneralMatrix(new double[] { 
             1.4628067,  -0.1840623, -0.2743606,
            -0.5217933,   1.4472381, 0.0677227,
             0.0349342,  -0.0968930, 1.2884099}, 3);



        //https://en.wikipedia.org/wiki/Illuminant_D65
        private static GeneralMatrix _rgbToXYZMatrix_sRGB_D65 = new GeneralMatrix(new double[] { 
            0.4124564, 0.3575761, 0.1804375,
            0.2126729, 0.7151522, 0.0721750,
            0.0193339, 0.1191920, 0.9503041}, 3);

        /// <summary>
        /// Adobe RGB D65 forward matrix; its first listed group of three sums to 0.95047 and its
        /// second to 1.0, the D65 white on a 0..1 scale.
        /// </summary>
        private static GeneralMatrix _rgbToXYZMatrix_AdobeRGB_D65 = new GeneralMatrix(new double[] { 
             0.5767309, 0.1855540, 0.1881852,
            0.2973769, 0.6273491, 0.0752741,
            0.0270343, 0.0706872, 0.9911085}, 3);

        /// <summary>
        /// ProPhoto RGB D50 forward matrix; its three listed groups sum to 0.96422, 1.0 and
        /// 0.82521, the D50 white of the reference table divided by 100.
        /// </summary>
        private static GeneralMatrix _rgbToXYZMatrix_ProPhotoRGB_D50 = new GeneralMatrix(new double[] { 
             0.7976749, 0.1351917, 0.0313534,
            0.2880402, 0.7118741, 0.0000857,
            0.0000000, 0.0000000, 0.8252100}, 3);

        /// <summary>
        /// Used by RGBToXYZ_Matrix, paired with _xyzToRGBMatrix_WideGamutRGB_D50 in
        /// XYZToRGB_Matrix; its groups also sum to the D50 white 0.96422, 1.0, 0.82521, which is
        /// why that method's output is on a 0..1 scale.
        /// </summary>
        private static GeneralMatrix _rgbToXYZMatrix_WideGamutRGB_D50 = new GeneralMatrix(new double[] { 
             0.7161046, 0.1009296, 0.1471858,
            0.2581874, 0.7249378, 0.0168748,
            0.0000000, 0.0517813, 0.7734287}, 3);

        /// <summary>
        /// Static initializers run in textual order, so this label must stay above
        /// _referenceValues_XYZ; below it, initReferences_XYZ would add a null key, Dictionary.Add
        /// would throw and type initialization would fail.
        /// </summary>
        private static string _ReferenceD65Label = "D65 (Daylight)";
        /// <summary>
        /// Built once at type initialization and shared by every call; no code in this class writes
        /// to it after that.
        /// </summary>
        private static Dictionary<string, ColorTriple[]> _referenceValues_XYZ = initReferences_XYZ();




        /// <summary>
        /// Takes the 16bit incoming RGB (565) array and fills it in a ColorTriple array with values between 0 and 1
        /// </summary>
        /// <param name="rgb">565 RGB24 format.</param>
        /// <param name="colCount">Number of columns</param>
        /// <param name="rowCount">Number of rows</param>
        /// <returns>ColorTriple array in RGB format [0..1].</returns>
        public static ColorTriple[] RGB565_to_RGBArray(byte[] rgb, int colCount, int rowCount)
        {
            // The output length is half the byte count, two bytes per pixel, but the loops run
            // colCount × rowCount times, so rgb must hold at least 2 × colCount × rowCount bytes
            // or indexing throws.
            ColorTriple[] rgb_array = new ColorTriple[rgb.Length / 2];

            int j = 0;
            int i = 0;
            for (int y = 0; y < rowCount; ++y)
            {
                for (int x = 0; x < colCount; ++x)
                {
                    Byte upper, lower;
                    // The low byte comes first in the buffer, so the pair (0x1F, 0xF8) packs to
                    // 0xF81F.
                    lower = (Byte) rgb[j];  // unpack the lo-hi format
                    upper = (Byte) rgb[j + 1];
                    ushort packedrgb = (ushort) ((upper << 8) | lower);
                    // The top 5 bits are red, the middle 6 green and the low 5 blue, widened to 8
                    // bits by shifts of 3, 2 and 3. For 0xF81F, red = 31 << 3 = 248, green = 0 and
                    // blue = 248, giving (0.973, 0, 0.973); because the low bits are not refilled,
                    // full intensity is 248 or 252, never 255.
                    int r = ((packedrgb >> 11) & 0x1f) << 3;
                    int g = ((packedrgb >> 5) & 0x3f) << 2;
                    int b = ((packedrgb >> 0) & 0x1f) << 3;

                    // value1 holds red and value3 blue, the same layout RGBColorArray_From_Bitmap
                    // produces, so both sources feed the same conversions.
                    rgb_array[i].value3 = b / 255.0;
                    rgb_array[i].value2 = g / 255.0;
                    rgb_array[i].value1 = r / 255.0;
                    i++;
                    j += 2;
                }
            }

            return rgb_array;
        }

        /// <summary>
        /// Takes an Array of ColorTriple and sets the pixel color of the handed in bitmap.
        /// </summary>
        /// <param name="rgb">Color RGB</param>
        /// <param name="colCount">Number of columns</param>
        /// <param name="rowCount">Number of rows</param>
        /// <param name="targetBitmap">Target Bitmap</param>
        public static void RGB_to_ARGB32(ColorTriple[] rgb, int colCount, int rowCount, ref Bitmap targetBitmap)
        {
            int nWidth = targetBitmap.Width;
            Rectangle rect = new Rectangle(0, 0, nWidth, targetBitmap.Height);
            // The lock uses the bitmap's own format, but the loop writes 4 bytes per pixel, so the
            // target must be a 32-bit format for pixels to line up.
            BitmapData bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);
            int i = 0;
            // Pixels are written only when the bitmap is exactly colCount by rowCount; otherwise
            // the lock is released and NotImplementedException is thrown. rgb must hold at least
            // colCount × rowCount triples.
            if (targetBitmap.Width == colCount && targetBitmap.Height == rowCount)
            {
                unsafe
                {
                    for (int y = 0; y < rowCount; y++)
                    {
                        byte* row = (byte*)bmpData.Scan0.ToPointer();
                        row = row + y * bmpData.Stride;
                        for (int x = 0; x < colCount; x++)
                        {
                            ColorTriple bgp = rgb[i];
                            // The local names run opposite to the fields: value1 (red) ends up in
                            // the third byte written and value3 (blue) in the first, which matches
                            // the blue, green, red, alpha byte order of GDI+ 32-bit formats; the
                            // fourth byte is 255, fully opaque.
                            int blue = (int)(255.0 * rgb[i].value1);
                            int green = (int)(255.0 * bgp.value2);
                            int red = (int)(255.0 * bgp.value3);
 
                            // The int cast truncates, so 0.999 gives 254, and values from outside
                            // [0..1], such as XYZToRGB output for out-of-gamut colours, are
                            // clamped to 0..255 here because the byte cast would wrap them (306
                            // would become 50).
                            if (blue > 255)
                                blue = 255;
                            if (blue < 0)
                                blue = 0;
                            if (green > 255)
                                green = 255;
                            if (green < 0)
                                green = 0;
                            if (red > 255)
                                red = 255;
                            if (red < 0)
                                red = 0;


                            *row++ = (byte)red;
                            *row++ = (byte)green;
                            *row++ = (byte)blue;
                            *row++ = 255;
                            i++;
                        }
                    }
                }
            }
            else
            {
                targetBitmap.UnlockBits(bmpData);
                throw new NotImplementedException();
            }
            // Releases the lock on the success path; the size-mismatch path releases it before
            // throwing.
            targetBitmap.UnlockBits(bmpData);
        }



        //************************color processing

        /// <summary>
        /// Takes an Array of ColorTriple and sets the pixel luminance value of the handed in bitmap.
        /// The luminance values in the ColorTriple arrays are given in the LAB color space.
        /// </summary>
        /// <param name="pixels_LAB">Color in LAB</param>
        /// <param name="colCount">Number of columns</param>
        /// <param name="rowCount">Number of rows</param>
        /// <param name="targetBitmap">Target Bitmap</param>
        public static void LAB_Luminance_to_ARGB32(ColorTriple[] pixels_LAB, int colCount, int rowCount, ref Bitmap targetBitmap)
        {
            int nWidth = targetBitmap.Width;
            Rectangle rect = new Rectangle(0, 0, nWidth, targetBitmap.Height);
            BitmapData bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, targetBitmap.PixelFormat);
            int i = 0;

            // L is normalized by the largest L in the array, so the brightest pixel becomes 255
            // whatever its absolute lightness; the maximum starts at 0, so negative L values never
            // raise it.
            double maximumLuminance = 0;
            for (i = 0; i < pixels_LAB.Length; i++)
            {
                if (pixels_LAB[i].value1 > maximumLuminance)
                    maximumLuminance = pixels_LAB[i].value1;
            }

            // i was used for the maximum search and is reset so it indexes the pixels in row order
            // again.
            i = 0;
            // Same size check, exception and 4-bytes-per-pixel write as RGB_to_ARGB32.
            if (targetBitmap.Width == colCount && targetBitmap.Height == rowCount)
            {
                unsafe
                {
                    for (int y = 0; y < rowCount; y++)
                    {
                        byte* row = (byte*)bmpData.Scan0.ToPointer();
                        row = row + y * bmpData.Stride;
                        for (int x = 0; x < colCount; x++)
                        {
                            ColorTriple lab = pixels_LAB[i];
                            // With a maximum L of 80, a pixel at L 40 gives 255 × 0.5 = 127.5,
                            // truncated to 127 and written to all three colour bytes as grey with
                            // alpha 255. The a and b channels are ignored, and the clamps catch
                            // negative L.
                            int thisLuminancePercentage = (int)(255.0 * (lab.value1 / maximumLuminance));

                            if (thisLuminancePercentage > 255)
                                thisLuminancePercentage = 255;
                            if (thisLuminancePercentage < 0)
                                thisLuminancePercentage = 0;

                            *row++ = (byte)thisLuminancePercentage;
                            *row++ = (byte)thisLuminancePercentage;
                            *row++ = (byte)thisLuminancePercentage;
                            *row++ = 255;
                            i++;
                        }
                    }
                }
            }
            else
            {
                targetBitmap.UnlockBits(bmpData);
                throw new NotImplementedException();
            }
            targetBitmap.UnlockBits(bmpData);
        }

        /// <summary>
        /// Takes an Array of ColorTriple in RGB color space and converts it to HSL
        /// </summary>
        /// <param name="incoming_RGB">Color in RGB</param>
        public static ColorTriple[] RGBToHSL(ColorTriple[] incoming_RGB)
        {
            // Hue, saturation and lightness all come out in [0..1]; hue in value1 is a fraction of
            // a full turn, so 120 degrees is 1/3.
            ColorTriple[] outgoing_HSL = new ColorTriple[incoming_RGB.Length];


            for (int i = 0; i < incoming_RGB.Length; i++)
            {
                double R  = incoming_RGB[i].value1;
                double G = incoming_RGB[i].value2;
                double B = incoming_RGB[i].value3;
            
                double min = Math.Min(Math.Min(R, G), B);
                double max = Math.Max(Math.Max(R, G), B);
        
                double H = 0;  //should be returned between 0..1, no degree!
                double S;
                double L;
            
                // Lightness is the mean of the largest and smallest channel, and a delta of 0
                // means a grey, whose hue and saturation are both set to 0.
                double delta = max - min;

                L = (max + min) / 2;
        
                if (delta == 0)
                {
                    H = 0;
                    S = 0.0;
                }
                else
                {
                    // Saturation divides delta by max + min for darker colours and by 2 − max −
                    // min for lighter ones, keeping it in [0..1]; pure red (1, 0, 0) has L = 0.5
                    // and takes the second form, 1 / 1 = 1.
                    if(L < 0.5)
			            S = delta / (max + min);
		            else
			            S = delta / (2 - max - min);

		            // Each delta_X measures how far that channel lies below the maximum, scaled so
		            // the difference of two of them gives hue in sixths of a turn. For pure red
		            // delta_R = 0.5 and delta_G = delta_B = 0.667, so H = 0; for pure green H =
		            // 1/3 + 0.667 − 0.667 = 1/3.
		            double delta_R = (((max - R) / 6.0) + (delta / 2.0)) / delta;
		            double delta_G = (((max - G) / 6.0) + (delta / 2.0)) / delta;
		            double delta_B = (((max - B) / 6.0) + (delta / 2.0)) / delta;

		            // When channels tie for the maximum, red is tested first and then green, so
		            // yellow (1, 1, 0) takes the red branch: delta_B − delta_G = 0.667 − 0.5 =
		            // 1/6.
		            if(R == max)
			            H = delta_B - delta_G;
		            else if(G == max)
			            H = (1.0 / 3.0) + delta_R - delta_B;
		            else if(B == max)
			            H = (2.0 / 3.0) + delta_G - delta_R;

		            // One wrap by a full turn brings the result back into [0..1]; magenta (1, 0,
		            // 1) gives 0.5 − 0.667 = −1/6, wrapped to 5/6.
		            if(H < 0)   H += 1; 
		            if(H > 1) 	H -= 1;
                }

                outgoing_HSL[i].value1 = H;
                outgoing_HSL[i].value2 = S;
                outgoing_HSL[i].value3 = L;

            }

            return outgoing_HSL;
        }


        /// <summary>
        /// Takes an Array of ColorTriple in HSL color space and converts it to RGB
        /// </summary>
        /// <param name="incoming_HSL">Color in HSL</param>
        public static ColorTriple[] HSLToRGB(ColorTriple[] incoming_HSL)
        {
            ColorTriple[] outgoing_RGB = new ColorTriple[incoming_HSL.Length];

            for (int i = 0; i < incoming_HSL.Length; i++)
            {
                double H = incoming_HSL[i].value1;
                double S = incoming_HSL[i].value2;
                double L = incoming_HSL[i].value3;
        

                 double R, G, B;

                // Zero saturation is grey, so every channel equals the lightness.
                if (S == 0)
                {
                    R = L;
                    G = L;
                    B = L;
                }
                else
                {
                    double v2;

                    // v2 is the largest channel value and v1 = 2L − v2 the smallest; for H = 0, S
                    // = 1, L = 0.5, v2 = 0.5 + 1 − 0.5 = 1 and v1 = 0.
                    if (L < 0.5)
                        v2 = (L * (1 + S));
                    else
                        v2 = ((L + S) - (L * S));
	

                    double v1 = 2 * L - v2;

                    // The three channels sample the same hue curve a third of a turn apart; the H
                    // = 0 example gives R = 1, G = 0 and B = 0, inverting RGBToHSL's result for
                    // pure red.
                    R = Hue_2_RGB(v1, v2, H + (1.0 / 3.0));
                    G = Hue_2_RGB(v1, v2, H);
                    B = Hue_2_RGB(v1, v2, H - (1.0 / 3.0));
                }



                outgoing_RGB[i].value1 = R;
                outgoing_RGB[i].value2 = G;
                outgoing_RGB[i].value3 = B;
            }
            return outgoing_RGB;
        }


        private static double Hue_2_RGB(double v1, double v2, double vH)
        {
            // A single wrap by a full turn is enough for an H in [0..1] shifted by ±1/3.
            if (vH < 0)
                vH += 1;
            if (vH > 1)
                vH -= 1;
            // The turn is split into a rising ramp below 1/6, the top value v2 up to 1/2, a
            // falling ramp up to 2/3 and the bottom value v1 beyond; for vH = 2/3 (blue at H = 0
            // after wrapping −1/3), 3 × 2/3 is not below 2, so v1 is returned.
            if ((6.0 * vH) < 1)
                return (v1 + (v2 - v1) * 6.0 * vH);
            if ((2.0 * vH) < 1)
                return (v2);
            if ((3.0 * vH) < 2)
                return (v1 + (v2 - v1) * ((2.0 / 3.0) - vH) * 6.0);
            return (v1);
        }

        /// <summary>
        /// http://www.codeproject.com/Articles/4861/Adjusting-image-brightness
        /// </summary>
        /// <param name="originalImage"></param>
        /// <param name="brightness"></param>
        /// <param name="contrast"></param>
        /// <param name="gamma"></param>
        /// <returns></returns>
        private static Image AdjustImageData(Image originalImage, double brightness, double contrast, double gamma, ref Bitmap result )
        {
            // Set the color matrix to use for the adjust operation
            float bc = (float)brightness - 1.0F;
            // The 5×5 matrix follows the GDI+ ColorMatrix layout: the first three diagonal entries
            // multiply red, green and blue by contrast, alpha passes through, and the last row
            // adds brightness − 1 to each colour channel in 0..1 colour units. With brightness 1.2
            // and contrast 1, each channel gains 0.2, about 51 levels out of 255.
            float[][] colorMatrixElements = { 
                new float[]{(float)contrast, 0.0f,            0.0f,            0.0f, 0.00f},
                new float[]{0.0f,            (float)contrast, 0.0f,            0.0f,  0.0f},
                new float[]{0.0f,            0.0f,            (float)contrast, 0.0f,  0.0f},
                new float[]{0.0f,            0.0f,            0.0f,            1.0f,  0.0f},
                new float[]{bc,              bc,              bc,              0.0f,  1.0f}};
            ImageAttributes ImgAttributes = new ImageAttributes();//Adjust the brightness, contrast, and gamma values of the image
            ImgAttributes.ClearColorMatrix();
            ImgAttributes.SetColorMatrix(new ColorMatrix(colorMatrixElements), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            // Gamma is applied together with the colour matrix when the image is drawn, and both
            // are registered for bitmap drawing only.
            ImgAttributes.SetGamma((float)gamma, ColorAdjustType.Bitmap);

            //Draw the source data into the target image...
            Graphics g = Graphics.FromImage(result as Image);
            // Drawing the whole source into the whole result rectangle scales it to the result's
            // size, and the adjustments take effect during this draw; the method returns the same
            // bitmap it received through result.
            g.DrawImage(originalImage, new Rectangle(0, 0, result.Width,
            result.Height), 0, 0, originalImage.Width, originalImage.Height,
            GraphicsUnit.Pixel, ImgAttributes);
            return result;
        }


        /// <summary>
        /// Signal enhancement
        /// </summary>
        /// <param name="pixels_LAB">Array of ColorTriple in LAB space</param>
        /// <param name="colCount">Cols</param>
        /// <param name="rowCount">Rows</param>
        /// <param name="desiredStandardDeviation">stdev</param>
        /// <returns></returns>
        public static ColorTriple[] ApplyUnsharpMask(ColorTriple[] pixels_LAB, int colCount, int rowCount, double desiredStandardDeviation)
        {

            // Only L (value1) is sharpened, copied into a flat buffer in the same row order; an
            // empty array throws on pixels_LAB[0].
            double[] tempBuffer = new double[pixels_LAB.Length];
            double luminanceOrigMax = pixels_LAB[0].value1;
            double luminanceOrigMin = pixels_LAB[0].value1;

            for (int i = 0; i < pixels_LAB.Length; i++)
            {

                tempBuffer[i] = pixels_LAB[i].value1;

                if (tempBuffer[i] > luminanceOrigMax)
                    luminanceOrigMax = tempBuffer[i];

                if (tempBuffer[i] < luminanceOrigMin)
                    luminanceOrigMin = tempBuffer[i];
            }


            UnsharpMaskFilter umf = null;
            int maskSize = 5;
            int maskIndex = 0;

            // The requested deviation picks a mask: below 0.7 a 3×3 mask, below 1.0 one of three
            // 5×5 masks, and 1.0 or more gives maskIndex 4 or 5, which the switch sends to its
            // default case with the weights of case 2 and the initial size of 5. For 0.75,
            // maskSize is 5 and maskIndex 1.
            if (desiredStandardDeviation < 0.7F)
            {
                maskSize = 3;
                maskIndex = 0;
            }
            else if (desiredStandardDeviation < 0.8F)
            {
                maskSize = 5;
                maskIndex = 1;
            }
            else if (desiredStandardDeviation < 0.9F)
            {
                maskSize = 5;
                maskIndex = 2;
            }
            else if (desiredStandardDeviation < 1.0)
            {
                maskSize = 5;
                maskIndex = 3;
            }
            else if (desiredStandardDeviation < 1.5)
                maskIndex = 4;
            else
                maskIndex = 5;

            // The filter is created with the chosen size in both directions before its weights are
            // filled in.
            umf = new UnsharpMaskFilter(maskSize, maskSize);
            umf.Factor = 1.0;
            umf.Bias = 0.0;

            double div = 1.0;
            double vabsResharp = 2.0;

            // Each case sets every cell of its mask, and div is the sum of its weights: case 0
            // gives 4 × 1 + 4 = 8, case 1 gives 4 × 8 + 4 × 21 + 4 × 1 + 59 = 179, case 2 gives 20
            // + 40 + 4 + 23 = 87 and case 3 gives 8 + 12 + 24 + 4 + 12 = 60.
            switch (maskIndex)
            {
                case 0:
                    umf.FilterMatrix[0, 0] = umf.FilterMatrix[2, 0] = umf.FilterMatrix[0, 2] = umf.FilterMatrix[2, 2] = 0.0;
                    umf.FilterMatrix[1, 0] = umf.FilterMatrix[0, 1] = umf.FilterMatrix[1, 2] = umf.FilterMatrix[2, 1] = 1.0;
                    umf.FilterMatrix[1, 1] = 4.0;
                    div = 8.0;
                    break;
                case 1:
                    umf.FilterMatrix[0, 0] = umf.FilterMatrix[4, 0] = umf.FilterMatrix[0, 4] = umf.FilterMatrix[4, 4] = 0.0;
                    umf.FilterMatrix[1, 0] = umf.FilterMatrix[3, 0] = umf.FilterMatrix[0, 1] = umf.FilterMatrix[4, 1] = 0.0;
                    umf.FilterMatrix[0, 3] = umf.FilterMatrix[4, 3] = umf.FilterMatrix[1, 4] = umf.FilterMatrix[3, 4] = 0.0;
                    umf.FilterMatrix[1, 1] = umf.FilterMatrix[3, 1] = umf.FilterMatrix[1, 3] = umf.FilterMatrix[3, 3] = 8.0;
                    umf.FilterMatrix[2, 1] = umf.FilterMatrix[1, 2] = umf.FilterMatrix[3, 2] = umf.FilterMatrix[2, 3] = 21.0;
                    umf.FilterMatrix[2, 0] = umf.FilterMatrix[0, 2] = umf.FilterMatrix[4, 2] = umf.FilterMatrix[2, 4] = 1.0;
                    umf.FilterMatrix[2, 2] = 59.0;
                    div = 179.0;
                    break;
                case 2:
                default:
                    umf.FilterMatrix[0, 0] = umf.FilterMatrix[4, 0] = umf.FilterMatrix[0, 4] = umf.FilterMatrix[4, 4] = 0.0;
                    umf.FilterMatrix[1, 0] = umf.FilterMatrix[3, 0] = umf.FilterMatrix[0, 1] = umf.FilterMatrix[4, 1] = 0.0;
                    umf.FilterMatrix[0, 3] = umf.FilterMatrix[4, 3] = umf.FilterMatrix[1, 4] = umf.FilterMatrix[3, 4] = 0.0;
                    umf.FilterMatrix[1, 1] = umf.FilterMatrix[3, 1] = umf.FilterMatrix[1, 3] = umf.FilterMatrix[3, 3] = 5.0;
                    umf.FilterMatrix[2, 1] = umf.FilterMatrix[1, 2] = umf.FilterMatrix[3, 2] = umf.FilterMatrix[2, 3] = 10.0;
                    umf.FilterMatrix[2, 0] = umf.FilterMatrix[0, 2] = umf.FilterMatrix[4, 2] = umf.FilterMatrix[2, 4] = 1.0;
                    umf.FilterMatrix[2, 2] = 23.0;
                    div = 87.0;
                    break;

                case 3:
                    umf.FilterMatrix[0, 0] = umf.FilterMatrix[4, 0] = umf.FilterMatrix[0, 4] = umf.FilterMatrix[4, 4] = 0.0;
                    umf.FilterMatrix[1, 0] = umf.FilterMatrix[3, 0] = umf.FilterMatrix[0, 1] = umf.FilterMatrix[4, 1] = 1.0;
                    umf.FilterMatrix[0, 3] = umf.FilterMatrix[4, 3] = umf.FilterMatrix[1, 4] = umf.FilterMatrix[3, 4] = 1.0;
                    umf.FilterMatrix[1, 1] = umf.FilterMatrix[3, 1] = umf.FilterMatrix[1, 3] = umf.FilterMatrix[3, 3] = 3.0;
                    umf.FilterMatrix[2, 1] = umf.FilterMatrix[1, 2] = umf.FilterMatrix[3, 2] = umf.FilterMatrix[2, 3] = 6.0;
                    umf.FilterMatrix[2, 0] = umf.FilterMatrix[0, 2] = umf.FilterMatrix[4, 2] = umf.FilterMatrix[2, 4] = 1.0;
                    umf.FilterMatrix[2, 2] = 12.0;
                    div = 60.0;
                    vabsResharp = 2.2f;
                    break;
            }

            // Dividing by div makes the weights of each mask sum to 1.
            for (int i = 0; i < maskSize; i++)
                for (int j = 0; j < maskSize; j++)
                    umf.FilterMatrix[j, i] /= div;

            // Apply receives the L buffer with the column and row counts, and its result is read
            // one value per pixel in the same order as the input.
            double[] bufferResult = umf.Apply(tempBuffer, colCount, rowCount);



            double luminanceResultMax = bufferResult[0];
            double luminanceResultMin = bufferResult[0];
            for (int i = 0; i < pixels_LAB.Length; i++)
            {
                tempBuffer[i] = bufferResult[i];

                if (tempBuffer[i] > luminanceResultMax)
                    luminanceResultMax = tempBuffer[i];

                if (tempBuffer[i] < luminanceResultMin)
                    luminanceResultMin = tempBuffer[i];
            }

            // Each output triple is built from the input triple by ColorTriple's constructor, then
            // only value1 is replaced, so a and b pass through and the new L is not clamped.
            ColorTriple[] outgoingLAB = new ColorTriple[pixels_LAB.Length];

            for (int i = 0; i < pixels_LAB.Length; i++)
            {
                outgoingLAB[i] = new ColorTriple(pixels_LAB[i]);
                // New L is vabsResharp × L minus the filtered value, which with factor 2 is L plus
                // (L − filtered). Where the filter returns L unchanged, say 50, the result stays
                // 50, while case 3's factor of 2.2 gives 110 − 50 = 60.
                double newL = (vabsResharp * outgoingLAB[i].value1) - bufferResult[i];
                outgoingLAB[i].value1 = newL;
            }

            return outgoingLAB;
        }
    }
}
