/*
 * Wraps an ITempAlarmData instance. The Read/Write field methods forward unchanged to it. The
 * IIRColorAlarmScaleSetup methods (enable, inside/outside range, min and max limits with their own
 * enable flags, isotherm mode and color) call TempAlarmDataHelpers and pass the proxy itself. The
 * wrapped instance is required at construction and is shared rather than owned. Dispose only drops
 * it, after which the forwarding calls throw a NullReferenceException.
 */
using System;
using Selmetra.Thermography.IRAccess;

namespace Selmetra.Thermography.IRData
{
    /// <summary>
    /// Class TempAlarmScaleProxy uses ITempAlarmData for read/write operations.
    /// TempAlarmScaleProxy is meant as decoupling layer between IRMetadataProxy class,
    /// which is meat to represent ColorDocument content and IIRColorAlarmScaleSetup interface.
    /// </summary>
    internal class TempAlarmScaleProxy : IIRColorAlarmScaleSetup, ITempAlarmData, IDisposable
    {
        #region Data members

        /// <summary>
        /// Shared, not owned: Dispose clears this reference but never disposes the object.
        /// </summary>
        private ITempAlarmData _tempAlarmData;

        #endregion Data members

        #region Object life

        /// <summary>
        /// The check tests the parameter rather than the field, with the same effect: a null
        /// argument aborts construction before any instance escapes.
        /// </summary>
        public TempAlarmScaleProxy(ITempAlarmData tempAlarmData)
        {
            this._tempAlarmData = tempAlarmData;

            if (tempAlarmData == null)
            {
                throw new ArgumentNullException("tempAlarmData");
            }

        }

        private TempAlarmScaleProxy()
        {
            this._tempAlarmData = null;
        }

        #endregion Object life	

        #region ITempAlarmData interface methods

        /// <summary>
        /// Every field method in this region is a straight pass-through with no checks or
        /// conversion.
        /// </summary>
        public virtual bool ReadTempAlarmEnabledField()
        {
            return this._tempAlarmData.ReadTempAlarmEnabledField();
        }

        public virtual void WriteTempAlarmEnabledField(bool enabled)
        {
            this._tempAlarmData.WriteTempAlarmEnabledField(enabled);
        }

        public virtual bool ReadTempAlarmRangeInvertedField()
        {
            return this._tempAlarmData.ReadTempAlarmRangeInvertedField();
        }

        public virtual void WriteTempAlarmRangeInvertedField(bool invertedRange)
        {
            this._tempAlarmData.WriteTempAlarmRangeInvertedField(invertedRange);
        }

        public virtual bool ReadTempAlarmRangeMinEnabledField()
        {
            return this._tempAlarmData.ReadTempAlarmRangeMinEnabledField();
        }

        public virtual void WriteTempAlarmRangeMinEnabledField(bool minRangeEnabled)
        {
            this._tempAlarmData.WriteTempAlarmRangeMinEnabledField(minRangeEnabled);
        }

        public virtual float ReadTempAlarmRangeMinTempCField()
        {
            return this._tempAlarmData.ReadTempAlarmRangeMinTempCField();
        }

        public virtual void WriteTempAlarmRangeMinTempCField(float rangeMinTempC)
        {
            this._tempAlarmData.WriteTempAlarmRangeMinTempCField(rangeMinTempC);
        }

        public virtual bool ReadTempAlarmRangeMaxEnabledField()
        {
            return this._tempAlarmData.ReadTempAlarmRangeMaxEnabledField();
        }

        public virtual void WriteTempAlarmRangeMaxEnabledField(bool maxRangeEnabled)
        {
            this._tempAlarmData.WriteTempAlarmRangeMaxEnabledField(maxRangeEnabled);
        }

        public virtual float ReadTempAlarmRangeMaxTempCField()
        {
            return this._tempAlarmData.ReadTempAlarmRangeMaxTempCField();
        }

        public virtual void WriteTempAlarmRangeMaxTempCField(float rangeMaxTempC)
        {
            this._tempAlarmData.WriteTempAlarmRangeMaxTempCField(rangeMaxTempC);
        }

        public virtual bool ReadIsothermModeField()
        {
            return this._tempAlarmData.ReadIsothermModeField();
        }

        public virtual void WriteIsothermModeField(bool isothermModeFlag)
        {
            this._tempAlarmData.WriteIsothermModeField(isothermModeFlag);
        }

        public virtual UInt32 ReadIsothermModeColorRGB32()
        {
            return this._tempAlarmData.ReadIsothermModeColorRGB32();
        }

        public virtual void WriteIsothermModeColorRGB32(UInt32 isothermModeColorRGB32)
        {
            this._tempAlarmData.WriteIsothermModeColorRGB32(isothermModeColorRGB32);
        }

        #endregion ITempAlarmData interface methods

        #region IIRColorAlarmScaleSetup interface methods

        /// <summary>
        /// Returns true even after Dispose, so it cannot be used to detect a disposed proxy.
        /// </summary>
        public virtual bool IsInitialized()
        {
            // Proxy by definition is initialized, otherwise it should not exist.
            return true;
        }

        public virtual bool IsEnabled()
        {
            return TempAlarmDataHelpers.IsTempAlarmEnabled(this);
        }

        public virtual void Enable(bool enable)
        {
            TempAlarmDataHelpers.EnableTempAlarm(this, enable);
        }

        /// <summary>
        /// The setup interface speaks of an inside range, while the stored field is an inverted
        /// flag. The value is therefore negated: inverted false reads as inside true.
        /// </summary>
        public virtual bool GetInsideRange()
        {
            return !TempAlarmDataHelpers.IsTempAlarmRangeInverted(this);
        }

        public virtual void SetInsideRange(bool insideRange)
        {
            // Maps insideRange onto the stored inverted flag. True gives 0, so inverted is false;
            // false gives 1, so inverted is true. The net result equals !insideRange, mirroring
            // GetInsideRange.
            byte insideRangeFlag = unchecked((byte)(insideRange ? 0 : 1));
            TempAlarmDataHelpers.SetTempAlarmRangeInverted(this, insideRangeFlag != 0);
        }

        /// <summary>
        /// The min and max limits each carry their own enable flag, separate from the alarm's
        /// overall enable flag read by IsEnabled.
        /// </summary>
        public virtual bool IsScaleMinEnabled()
        {
            return TempAlarmDataHelpers.IsTempAlarmRangeMinEnabled(this);
        }

        public virtual void EnableScaleMin(bool enable)
        {
            TempAlarmDataHelpers.EnableTempAlarmRangeMin(this, enable);
        }

        public virtual float GetScaleMin()
        {
            return TempAlarmDataHelpers.GetTempAlarmRangeMinTempC(this);
        }

        /// <summary>
        /// The int status from the helper is passed back without interpretation, as is the one from
        /// SetScaleMax.
        /// </summary>
        public virtual int SetScaleMin(float scaleMin)
        {
            return TempAlarmDataHelpers.SetTempAlarmRangeMinTempC(this, scaleMin);
        }

        public virtual bool IsScaleMaxEnabled()
        {
            return TempAlarmDataHelpers.IsTempAlarmRangeMaxEnabled(this);
        }

        public virtual void EnableScaleMax(bool enable)
        {
            TempAlarmDataHelpers.EnableTempAlarmRangeMax(this, enable);
        }

        public virtual float GetScaleMax()
        {
            return TempAlarmDataHelpers.GetTempAlarmRangeMaxTempC(this);
        }

        public virtual int SetScaleMax(float scaleMax)
        {
            return TempAlarmDataHelpers.SetTempAlarmRangeMaxTempC(this, scaleMax);
        }

        public virtual bool IsIsothermModeEnabled() 
        {
            return TempAlarmDataHelpers.IsIsothermModeEnabled(this);
        }

        public virtual void EnableIsothermMode(bool isothermModeFlag)
        {
            TempAlarmDataHelpers.EnableIsothermMode(this, isothermModeFlag);
        }

        /// <summary>
        /// argbColorRequired is forwarded to the helper, which chooses the color layout of the
        /// result. The stored field itself is an RGB32 value.
        /// </summary>
        public virtual UInt32 GetIsothermModeColor(bool argbColorRequired)
        {
            return TempAlarmDataHelpers.GetIsothermModeColor(this, argbColorRequired);
        }

        public virtual void SetIsothermModeColor(UInt32 argbColor)
        {
            TempAlarmDataHelpers.SetIsothermModeColor(this, argbColor);
        }

        #endregion IIRColorAlarmScaleSetup interface methods

        #region IDisposable interface method implementation

        /// <summary>
        /// Only clears the reference. The disposing=false path is reachable only from a derived
        /// class, since this class declares no finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._tempAlarmData = null;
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
