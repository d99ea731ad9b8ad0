/*
 * Provides argument checks for bitmap object type, blending level, zoom, emissivity, temperature
 * and palette settings. Most methods take a leading flag that chooses between throwing
 * IRAccessLibException, with a message naming the bad value, and returning false.
 * NormalizeBlendingLevel clamps instead, and GetNormalizedEmissivity returns a corrected value.
 * Emissivity and temperature range checks are delegated to TempHelpers, while the enumeration
 * checks accept only the members they list explicitly.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRImage;

namespace Selmetra.Thermography.IRAccess1
{
    internal static class Validators
    {
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidIRBitmapSize(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            Size irBitmapSize)
        {
            // Silence the compiler unused variable warning
            switch (irBitmapSize.Height)
            {
            }
            switch (irBitmapSize.Width)
            {
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidIRBitmapSize(
            [MarshalAs(UnmanagedType.U1)] bool throwException,
            int width,
            int height,
            [MarshalAs(UnmanagedType.U1)] bool irPortion)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidBitmapObjectType(
            [MarshalAs(UnmanagedType.U1)] bool throwException,
            BITMAP_OBJECT_TYPE bitmapObjectType,
            [MarshalAs(UnmanagedType.U1)] bool allowDefault)
        {
            // Assume failure
            bool valid = false;

            // Validate the bitmap object type
            switch (bitmapObjectType)
            {
                // DEFAULT passes only when the caller allows it; any value not listed in this
                // switch leaves valid false and is rejected.
                case BITMAP_OBJECT_TYPE.DEFAULT:
                    if (allowDefault != false)
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                    }
                    break;
                case BITMAP_OBJECT_TYPE.NET_BITMAP:
                case BITMAP_OBJECT_TYPE.WPF_IMAGESOURCE:
                case BITMAP_OBJECT_TYPE.STDOLE_PICTURE:
                    valid = true;
                    break;
            }

            // On error, raise an exception if appropriate
            if (throwException && valid == false)
            {
                throw new IRAccessLibException(
                    string.Format(
                        "Invalid bitmap object type: {0}",
                        bitmapObjectType));
            }

            return valid;
        }

        /// <summary>
        /// Clamps into 0..255 instead of rejecting: -5 becomes 0, 300 becomes 255, and 128 is
        /// returned unchanged.
        /// </summary>
        internal static int NormalizeBlendingLevel(int blendingLevel)
        {
            if (blendingLevel < 0)
                return 0;
            return blendingLevel <= 255 ? blendingLevel : 255;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidBlendingLevel(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            int blendingLevel)
        {
            // Uses the same inclusive 0..255 range that NormalizeBlendingLevel clamps to, so a
            // normalized level always passes here.
            if (blendingLevel >= 0 && blendingLevel <= 255)
                return true;
            if (throwOnError)
                throw new IRAccessLibException("Invalid blending level: " + blendingLevel);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidFractionalZoomForIRBitmapSize(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            Size irBitmapSize,
            float zoom)
        {
            // Silence the compiler unused variable warning
            switch (irBitmapSize.Height)
            {
            }
            switch (irBitmapSize.Width)
            {
            }

            // Assume success
            bool valid = true;

            // Validate fractionalZoom
            if (!float.IsNaN(zoom) && !float.IsInfinity(zoom) && zoom > 0.0)
            {
                // Ok, valid fractionalZoom.  Make sure it produces a
                // valid bitmap size...
                SizeF size = new SizeF((float)irBitmapSize.Width * zoom,
                                       (float)irBitmapSize.Height * zoom);

                // A finite positive zoom can still overflow float when multiplied: width 1000 at
                // zoom 1e36 gives 1e39, above float's maximum of about 3.4e38, so the product
                // becomes infinity and the zoom is rejected. 640x480 at zoom 0.5 gives 320x240 and
                // passes.
                if (    !float.IsNaN(size.Width)
                     && !float.IsInfinity(size.Width)
                     && !float.IsNaN(size.Height)
                     && !float.IsInfinity(size.Height))
                {
                    size.ToSize();
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                // Zero, negative, NaN and infinite zoom values all end up here.
                valid = false;
            }

            if (!valid && throwOnError)
            {
                throw new IRAccessLibException("Invalid zoom");
            }

            return valid;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidEmissivity(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            double em)
        {
            // TempHelpers.IsValidEmissivity defines the accepted range; the message shows the
            // value to five decimal places, so 1.5 appears as 1.50000.
            if (TempHelpers.IsValidEmissivity(em))
                return true;
            if (throwOnError)
                throw new IRAccessLibException("Invalid emissivity value: " + em.ToString("f5"));
            return false;
        }

        internal static double GetNormalizedEmissivity(
            [MarshalAs(UnmanagedType.U1)] bool throwOnError,
            double em)
        {
            double emissivity = em;
            // NormalizeEmissivity adjusts the copy in place and returns nonzero on failure. The
            // message reports the caller's original value, and 0.0 is returned on failure when
            // throwOnError is false.
            if (TempHelpers.NormalizeEmissivity(ref emissivity) != 0)
            {
                if (throwOnError)
                    throw new IRAccessLibException("Invalid emissivity value: " + em.ToString("f5"));
                return 0.0;
            }
            return emissivity;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidTU(
            [MarshalAs(UnmanagedType.U1)] bool throwIfInvalid,
            TemperatureUnit tu)
        {
            // Only the three listed units pass; any other value, such as an integer cast outside
            // the enumeration, reaches default.
            switch (tu)
            {
                case TemperatureUnit.Celsius:
                case TemperatureUnit.Fahrenheit:
                case TemperatureUnit.Kelvin:
                    return true;
                default:
                    if (throwIfInvalid)
                        throw new IRAccessLibException(string.Format("Invalid temperature unit: {0}", tu));
                    break;
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidTempValue(
            [MarshalAs(UnmanagedType.U1)] bool throwIfInvalid,
            double temp,
            TemperatureUnit tu)
        {
            // The unit check receives throwIfInvalid, so a bad unit throws the unit message first.
            // The temperature check is called with false so that this method raises its own
            // message, which includes both value and unit.
            if (!IsValidTU(throwIfInvalid, tu))
                return false;
            if (TempHelpers.IsValidTemp(false, temp, tu))
                return true;
            if (throwIfInvalid)
                throw new IRAccessLibException(string.Format("Invalid temperature: {0} (tu: {1})", temp, tu));
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsValidIRPaletteScheme(
            [MarshalAs(UnmanagedType.U1)] bool throwIfInvalid,
            IR_PALETTE paletteScheme,
            [MarshalAs(UnmanagedType.U1)] bool allowCustomScheme)
        {
            switch (paletteScheme)
            {
                case IR_PALETTE.GRAYSCALE:
                case IR_PALETTE.GRAYSCALE_INVERTED:
                case IR_PALETTE.BLUE_RED:
                case IR_PALETTE.HIGH_CONTRAST:
                case IR_PALETTE.HOT_METAL:
                case IR_PALETTE.IRONBOW:
                case IR_PALETTE.AMBER:
                case IR_PALETTE.AMBER_INVERTED:
                case IR_PALETTE.HIGH_CONTRAST_VT:
                case IR_PALETTE.RAINBOW_VT:
                case IR_PALETTE.IRONBOW_VT:
                case IR_PALETTE.HOT_METAL_VT:
                    return true;
                // CUSTOM passes only when allowCustomScheme is set; otherwise it falls through to
                // the failure path below, like any unlisted value.
                case IR_PALETTE.CUSTOM:
                    if (allowCustomScheme)
                        return true;
                    break;
            }
            if (throwIfInvalid)
                throw new IRAccessLibException(string.Format("Invalid IR palette scheme: {0}", paletteScheme));
            return false;
        }
    }
}
