/*
 * Wraps an ITempIsothermData instance. The Read/Write field methods forward unchanged to it. The
 * IIRIsothermScaleSetup methods (enable, range minimum and maximum, color choice and color) call
 * TempIsothermDataHelpers and pass the proxy itself. A null instance is rejected at construction.
 * Dispose only drops the shared reference, after which forwarding calls throw a
 * NullReferenceException.
 */
using System;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRData
{
    /// <summary>
    /// Class TempIsothermScaleProxy uses ITempIsothermData for read/write operations.
    /// TempIsothermScaleProxy is meant as decoupling layer between IRMetadataProxy class,
    /// which is meat to represent ColorDocument content and IIRIsothermScaleSetup interface.
    /// </summary>
    internal class TempIsothermScaleProxy : IIRIsothermScaleSetup, ITempIsothermData, IDisposable
    {
        #region Data members

        /// <summary>
        /// Shared with whoever supplied it; this class never disposes it.
        /// </summary>
        private ITempIsothermData _tempIsothermData;

        #endregion Data members

        #region Object life

        /// <summary>
        /// The field is assigned before the null check, but the throw aborts construction, so no
        /// instance is left holding null.
        /// </summary>
        public TempIsothermScaleProxy(ITempIsothermData tempIsothermData)
        {
            this._tempIsothermData = tempIsothermData;

            if (this._tempIsothermData == null)
            {
                throw new ArgumentNullException("tempIsothermData");
            }

        }

        private TempIsothermScaleProxy()
        {
            this._tempIsothermData = null;
        }

        #endregion Object life	

        #region ITempIsothermData interface methods

        /// <summary>
        /// Every field method in this region passes values through unchanged, with no range checks
        /// or color conversion.
        /// </summary>
        public virtual bool ReadTempIsothermEnabledField()
        {
            return this._tempIsothermData.ReadTempIsothermEnabledField();
        }

        public virtual void WriteTempIsothermEnabledField(bool enabled)
        {
            this._tempIsothermData.WriteTempIsothermEnabledField(enabled);
        }

        public virtual float ReadTempIsothermRangeMinTempCField()
        {
            return this._tempIsothermData.ReadTempIsothermRangeMinTempCField();
        }

        public virtual void WriteTempIsothermRangeMinTempCField(float rangeMinTempC)
        {
            this._tempIsothermData.WriteTempIsothermRangeMinTempCField(rangeMinTempC);
        }

        public virtual float ReadTempIsothermRangeMaxTempCField()
        {
            return this._tempIsothermData.ReadTempIsothermRangeMaxTempCField();
        }

        public virtual void WriteTempIsothermRangeMaxTempCField(float rangeMaxTempC)
        {
            this._tempIsothermData.WriteTempIsothermRangeMaxTempCField(rangeMaxTempC);
        }

        public virtual int ReadTempIsothermColorChoiceField()
        {
            return this._tempIsothermData.ReadTempIsothermColorChoiceField();
        }

        public virtual void WriteTempIsothermColorChoiceField(int isothermColorChoice)
        {
            this._tempIsothermData.WriteTempIsothermColorChoiceField(isothermColorChoice);
        }

        public virtual UInt32 ReadTempIsothermCustomColor()
        {
            return this._tempIsothermData.ReadTempIsothermCustomColor();
        }

        public virtual void WriteTempIsothermCustomColor(UInt32 colorValueRGB32)
        {
            this._tempIsothermData.WriteTempIsothermCustomColor(colorValueRGB32);
        }
        #endregion ITempIsothermData interface methods

        #region IIRIsothermScaleSetup interface methods

        /// <summary>
        /// Returns true even after Dispose has cleared the wrapped reference.
        /// </summary>
        public virtual bool IsInitialized()
        {
            // Proxy by definition is initialized, otherwise it should not exist.
            return true;
        }

        public virtual bool IsEnabled()
        {
            return TempIsothermDataHelpers.IsTempIsothermEnabled(this);
        }

        public virtual void Enable(bool enable)
        {
            TempIsothermDataHelpers.EnableTempIsotherm(this, enable);
        }

        public virtual float GetScaleMin()
        {
            return TempIsothermDataHelpers.GetTempIsothermRangeMinTempC(this);
        }

        /// <summary>
        /// The int status from the helper is returned unchanged here and in SetScaleMax.
        /// </summary>
        public virtual int SetScaleMin(float scaleMin)
        {
            return TempIsothermDataHelpers.SetTempIsothermRangeMinTempC(this, scaleMin);
        }

        public virtual float GetScaleMax()
        {
            return TempIsothermDataHelpers.GetTempIsothermRangeMaxTempC(this);
        }

        public virtual int SetScaleMax(float scaleMax)
        {
            return TempIsothermDataHelpers.SetTempIsothermRangeMaxTempC(this, scaleMax);
        }

        /// <summary>
        /// The stored choice is a plain int field, while this method returns an
        /// IsothermColorChoice. Any mapping between them happens in the helper.
        /// </summary>
        public virtual IsothermColorChoice GetColorChoice()
        {
            return TempIsothermDataHelpers.GetTempIsothermColorChoice(this);
        }

        /// <summary>
        /// argbFormat is forwarded to the helper, which decides the layout of the returned color;
        /// the stored custom color field is RGB32.
        /// </summary>
        public virtual UInt32 GetColor(bool argbFormat)
        {
            return TempIsothermDataHelpers.GetTempIsothermColor(this, argbFormat);
        }

        /// <summary>
        /// The choice, the color value and its format flag travel together in one helper call. This
        /// means a custom color is written along with the choice, not through a separate setter.
        /// </summary>
        public virtual int SetColorChoice(IsothermColorChoice icc, UInt32 colorValue, bool argbFormat)
        {
            return TempIsothermDataHelpers.SetTempIsothermColorChoice(this, icc, colorValue, argbFormat);
        }

        #endregion IIRIsothermScaleSetup interface methods

        #region IDisposable interface method implementation

        /// <summary>
        /// Only clears the reference. The wrapped object is not disposed and stays usable by its
        /// other holders.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._tempIsothermData = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable interface method implementation   
    }
}
