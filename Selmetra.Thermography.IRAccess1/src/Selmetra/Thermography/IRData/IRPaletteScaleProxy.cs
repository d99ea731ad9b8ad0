/*
 * Wraps an IIRPaletteData instance and exposes it through two layers. The raw Read/Write field
 * methods forward straight to the wrapped object. The higher-level palette methods (size, scale
 * mode, scheme, scale range, saturation colors) call PaletteDataHelpers and pass the proxy itself.
 * The wrapped instance must be non-null at construction and is shared with whoever supplied it.
 * Dispose only drops the reference, after which every forwarding call fails with a
 * NullReferenceException.
 */
using System;
using System.Linq;


using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRData
{
    /// <summary>
    /// Class IRPaletteScaleProxy is used to decouple IIRPaletteScale part of IR metadata access methods from IRMetadataProxy class.
    /// All field reads and writes are forwarded to the wrapped IIRPaletteData instance.
    /// </summary>
    internal class IRPaletteScaleProxy : IIRPaletteScaleSetup, IIRPaletteData, IDisposable
    {
        #region Data members.

        /// <summary>
        /// The proxy does not own this object: it is never disposed here, only cleared by Dispose.
        /// </summary>
        private IIRPaletteData _irPaletteData;

        #endregion Data members.

        #region Object life.

        /// <summary>
        /// The field is assigned before the null check, but the throw aborts construction. So no
        /// instance exists with a null wrapped object until Dispose clears it.
        /// </summary>
        public IRPaletteScaleProxy(IIRPaletteData irPaletteData)
        {
            this._irPaletteData = irPaletteData;

            if (this._irPaletteData == null)
            {
                throw new ArgumentNullException("irPaletteData");
            }
        }

        private IRPaletteScaleProxy()
        {
            this._irPaletteData = null;
        }

        #endregion Object life.

        #region Additional IIRPaletteScaleSetup interface methods.

        /// <summary>
        /// Each Read/Write field method in this region passes its argument or result through
        /// unchanged; no range checks or conversions happen at this layer.
        /// </summary>
        public virtual UInt32 ReadPaletteSizeField()
        {
            return this._irPaletteData.ReadPaletteSizeField();
        }

        public virtual float ReadMinPaletteSpanCForManualScaleMode()
        {
            return this._irPaletteData.ReadMinPaletteSpanCForManualScaleMode();
        }

        public virtual float ReadMinPaletteSpanCForAutoScaleMode()
        {
            return this._irPaletteData.ReadMinPaletteSpanCForAutoScaleMode();
        }

        public virtual bool ReadAutoScaleModeField()
        {
            return this._irPaletteData.ReadAutoScaleModeField();
        }

        public virtual void WriteAutoScaleModeField(bool autoScaleMode)
        {
            this._irPaletteData.WriteAutoScaleModeField(autoScaleMode);
        }

        public virtual int ReadPaletteSchemeField()
        {
            return this._irPaletteData.ReadPaletteSchemeField();
        }

        public virtual void WritePaletteSchemeField(int palScheme)
        {
            this._irPaletteData.WritePaletteSchemeField(palScheme);
        }

        public virtual float ReadPaletteRangeMinTempCField()
        {
            return this._irPaletteData.ReadPaletteRangeMinTempCField();
        }

        public virtual void WritePaletteRangeMinTempCField(float rangeMinTempC)
        {
            this._irPaletteData.WritePaletteRangeMinTempCField(rangeMinTempC);
        }

        public virtual float ReadPaletteRangeMaxTempCField()
        {
            return this._irPaletteData.ReadPaletteRangeMaxTempCField();
        }

        public virtual void WritePaletteRangeMaxTempCField(float rangeMaxTempC)
        {
            this._irPaletteData.WritePaletteRangeMaxTempCField(rangeMaxTempC);
        }

        public virtual int ReadSaturationColorChoiceField()
        {
            return this._irPaletteData.ReadSaturationColorChoiceField();
        }

        public virtual void WriteSaturationColorChoiceField(int saturationColorChoice)
        {
            this._irPaletteData.WriteSaturationColorChoiceField(saturationColorChoice);
        }

        public virtual UInt32 ReadCustomMinSaturationColorRGB32Field()
        {
            return this._irPaletteData.ReadCustomMinSaturationColorRGB32Field();
        }

        public virtual void WriteCustomMinSaturationColorRGB32Field(UInt32 rgbColorValue)
        {
            this._irPaletteData.WriteCustomMinSaturationColorRGB32Field(rgbColorValue);
        }

        public virtual UInt32 ReadCustomMaxSaturationColorRGB32Field()
        {
            return this._irPaletteData.ReadCustomMaxSaturationColorRGB32Field();
        }

        public virtual void WriteCustomMaxSaturationColorRGB32Field(UInt32 rgbColorValue)
        {
            this._irPaletteData.WriteCustomMaxSaturationColorRGB32Field(rgbColorValue);
        }

        public virtual bool ReadUltraContrastModeField()
        {
            return this._irPaletteData.ReadUltraContrastModeField();
        }

        public virtual void WriteUltraContrastModeField(bool UltraContrastMode)
        {
            this._irPaletteData.WriteUltraContrastModeField(UltraContrastMode);
        }

        public virtual bool ReadUltraContrastModeSupported()
        {
            return this._irPaletteData.ReadUltraContrastModeSupported();
        }

        /// <summary>
        /// Returns whatever object the wrapped instance supplies; the proxy adds nothing of its
        /// own.
        /// </summary>
        public virtual IRomulusUltracontrastParameters GetUltracontrastParameters()
        {
            return this._irPaletteData.GetUltracontrastParameters();
        }
        #endregion Additional IIRPaletteScaleSetup interface methods.

        #region IIRPaletteData interface methods.

        /// <summary>
        /// Stays true even after Dispose has cleared the wrapped reference, so it does not show
        /// whether later calls will succeed.
        /// </summary>
        public virtual bool IsInitialized()
        {
            // Proxy by definition is initialized, otherwise it should not exist.
            return true;
        }
        #endregion IIRPaletteData interface methods.

        #region Additional methods.

        /// <summary>
        /// Gives callers direct access to the shared wrapped instance, bypassing the proxy. It
        /// returns null once the proxy has been disposed.
        /// </summary>
        public virtual IIRPaletteData GetIRPaletteData()
        {
            return this._irPaletteData;
        }
        #endregion Additional methods.

        #region IDisposable implementation methods.

        /// <summary>
        /// This class declares no finalizer, so the disposing=false path of Dispose(bool) can only
        /// be reached from a derived class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the reference; the wrapped IIRPaletteData is not disposed and stays usable
        /// by anyone else holding it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._irPaletteData = null;
            }
        }

        #endregion IDisposable implementation methods.

        #region IIRPaletteScale interface methods

        /// <summary>
        /// From here on, each method hands the proxy rather than the wrapped object to
        /// PaletteDataHelpers. The helpers therefore receive an object that implements both
        /// IIRPaletteScaleSetup and IIRPaletteData.
        /// </summary>
        public virtual UInt32 GetPaletteSize()
        {
            return PaletteDataHelpers.GetPaletteSize(this);
        }

        /// <summary>
        /// The scale mode is passed through unchanged, so the choice between the manual and auto
        /// span values is made inside the helper.
        /// </summary>
        public virtual float GetMinPaletteRangeSpanC(PaletteScaleMode scaleMode)
        {
            return PaletteDataHelpers.GetMinPaletteRangeSpanC(this, scaleMode);
        }

        public virtual bool GetAutoScaleMode()
        {
            return PaletteDataHelpers.GetAutoScaleMode(this);
        }

        public virtual void SetAutoScaleMode(bool autoScaleModeFlag)
        {
            PaletteDataHelpers.SetAutoScaleMode(this, autoScaleModeFlag);
        }

        /// <summary>
        /// The getter returns an IR_PALETTE and the setter takes one, while the raw scheme field
        /// above is a plain int. Any mapping between the two happens in the helpers.
        /// </summary>
        public virtual IR_PALETTE GetPaletteScheme()
        {
            return PaletteDataHelpers.GetPaletteScheme(this);
        }

        public virtual int SetPaletteScheme(IR_PALETTE scheme)
        {
            return PaletteDataHelpers.SetPaletteScheme(this, scheme);
        }

        /// <summary>
        /// GetScaleMin, GetScaleMax and their setters map the generic scale-range names onto the
        /// palette range minimum and maximum temperature helpers.
        /// </summary>
        public virtual float GetScaleMin()
        {
            return PaletteDataHelpers.GetPaletteRangeMinTempC(this);
        }

        /// <summary>
        /// The int status comes from the helper and is returned as-is; this class does not
        /// interpret it.
        /// </summary>
        public virtual int SetScaleMin(float scaleMin)
        {
            return PaletteDataHelpers.SetPaletteRangeMinTempC(this, scaleMin);
        }

        public virtual float GetScaleMax()
        {
            return PaletteDataHelpers.GetPaletteRangeMaxTempC(this);
        }

        public virtual int SetScaleMax(float scaleMax)
        {
            return PaletteDataHelpers.SetPaletteRangeMaxTempC(this, scaleMax);
        }

        public virtual PaletteSaturationColorChoice GetSaturationColorChoice()
        {
            return PaletteDataHelpers.GetSaturationColorChoice(this);
        }

        /// <summary>
        /// The argbFormat flag is forwarded to the helper, which decides the color layout of the
        /// returned value. The same flag appears on every saturation-color method below.
        /// </summary>
        public virtual UInt32 GetMinSaturationColor(bool argbFormat)
        {
            return PaletteDataHelpers.GetMinSaturationColor(this, argbFormat);
        }

        public virtual UInt32 GetMaxSaturationColor(bool argbFormat)
        {
            return PaletteDataHelpers.GetMaxSaturationColor(this, argbFormat);
        }

        public virtual UInt32 GetStdMinSaturationColor(bool argbFormat)
        {
            return PaletteDataHelpers.GetStdMinSaturationColor(this, argbFormat);
        }

        public virtual UInt32 GetStdMaxSaturationColor(bool argbFormat)
        {
            return PaletteDataHelpers.GetStdMaxSaturationColor(this, argbFormat);
        }

        /// <summary>
        /// Works from the two colors given as arguments together with the proxy, not only from the
        /// stored fields.
        /// </summary>
        public virtual PaletteSaturationColorChoice DetermineSaturationColorChoice(UInt32 lowSaturationColor, UInt32 highSaturationColor, bool argbFormat)
        {
            return PaletteDataHelpers.DetermineSaturationColorChoice(this, lowSaturationColor, highSaturationColor, argbFormat);
        }

        /// <summary>
        /// Both color values and both setMin/setMax flags are forwarded together with the choice in
        /// a single helper call.
        /// </summary>
        public virtual int SetSaturationColors(PaletteSaturationColorChoice pscc, UInt32 minSatColor, UInt32 maxSatColor, bool setMin, bool setMax, bool argbFormat)
        {
            return PaletteDataHelpers.SetSaturationColors(this, pscc, minSatColor, maxSatColor, setMin, setMax, argbFormat);
        }

        #endregion IIRPaletteScale interface methods
    }
}
