/*
 * Adapts a sensor whose raw values are signed 16-bit to the IRSensorPData base. Temperature-range
 * queries, sensor-value bounds and conversion-table work are forwarded to the UInverse table held
 * in _uinverseTable. New is the construction path shown: it validates the inputs, copies the
 * sensor size and data sources into the base fields, builds the table from the coefficients and
 * scans frame 0 for its extrema before handing the instance out. ConvertTempC2SensorValue uses
 * those per-frame extrema to clamp its result, and Dispose frees the base before the table.
 */
using System;
using System.Drawing;
using Selmetra.Thermography.IRData;
using System.Runtime.InteropServices;
using ClrMarshal;


#pragma warning disable 1591

namespace Selmetra.Thermography.IRImage
{
    using System.Runtime.ExceptionServices;
    using LibSupport1;

    internal class IRSensorFlexCam : IRSensorPData
    {        
        /// <summary>
        /// Holds only values that TempHelpers.NormalizeTransmissionCorrectionCoefficient accepted;
        /// a rejected value leaves the previous one in place.
        /// </summary>
        private float _transmissionCorrectionCoeff;
        /// <summary>
        /// Owning handle to the conversion table. Every range and conversion query dereferences it,
        /// New fills it, and Dispose releases it.
        /// </summary>
        private readonly UInverseTableHandle _uinverseTable;

        public override float GetMinCalibratedTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMinCalibratedTempC(selectedRange);
        }

        public override float GetMaxCalibratedTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMaxCalibratedTempC(selectedRange);
        }

        public override float GetMinDisplayTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMinDisplayTempC(selectedRange);
        }

        public override float GetMaxDisplayTempC(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetMaxDisplayTempC(selectedRange);
        }

        /// <summary>
        /// The allowed background temperature range is the display range of the same measurement
        /// range.
        /// </summary>
        public override float GetBackgroundTemp_MinTempC(int selectedRange)
        {
            return GetMinDisplayTempC(selectedRange);
        }

        public override float GetBackgroundTemp_MaxTempC(int selectedRange)
        {
            return GetMaxDisplayTempC(selectedRange);
        }

        /// <summary>
        /// The table's bound query takes no range argument, so selectedRange has no effect and
        /// every range gets the same value.
        /// </summary>
        public override int GetLowestPossibleSensorValue(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetLowestPossibleSensorValue();
        }

        public override int GetHighestPossibleSensorValue(int selectedRange)
        {
            return _uinverseTable.op_MemberSelection().GetHighestPossibleSensorValue();
        }

        public override void SetTransmissionCorrectionCoeff(float transmissionCorrectionCoeff)
        {
            float correction = transmissionCorrectionCoeff;
            // A nonzero result from the normalizer rejects the value with an ArgumentException,
            // and the stored coefficient is left unchanged.
            if (TempHelpers.NormalizeTransmissionCorrectionCoefficient(ref correction) == 0)
                _transmissionCorrectionCoeff = correction;
            else throw new ArgumentException(
                                             "transmissionCorrectionCoeff");
        }
        
        public override float GetTransmissionCorrectionCoeff()
        {
            return _transmissionCorrectionCoeff;
        }

        public override int GetMovieTimeOffsetInMilliseconds(int frameIndex)
        {
            return 0;
        }

        public override int ConvertTempC2SensorValue(int frameIndex, float tempC, float em, float bgTempC, float transmissionCoeff, ref float sensorValue)
        {
            // Zeroed first, so each early ERR_INVALID_PARAMETER return leaves the caller with 0.
            sensorValue = 0;
            if (!TempHelpers.IsValidTempC(tempC))
            {
                return (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            if (!TempHelpers.IsValidTempC(bgTempC))
            {
                return (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            if (!TempHelpers.IsValidEmissivity(em))
            {
                return (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            // Only a local copy of em is normalized. The table takes emissivity before
            // transmission and background temperature, unlike this method's parameter order.
            float emCtrl = em;
            TempHelpers.NormalizeEmissivity(ref emCtrl);

            sensorValue = _uinverseTable.op_MemberSelection().ConvertTempC2SensorValue(tempC, emCtrl, transmissionCoeff, bgTempC);

            // Clamps to the sensor values at the frame's coldest and hottest pixels. With extrema
            // values 1200 and 8000, a table result of 9000 becomes 8000 and a result of 900
            // becomes 1200.
            if (sensorValue < GetSensorValue_Energy(frameIndex, GetMinTempIndex(frameIndex))) sensorValue = GetSensorValue_Energy(frameIndex, GetMinTempIndex(frameIndex));
            if (sensorValue > GetSensorValue_Energy(frameIndex, GetMaxTempIndex(frameIndex))) sensorValue = GetSensorValue_Energy(frameIndex, GetMaxTempIndex(frameIndex));

            return (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Errors are checked in order. A null argument gives ERR_INVALID_PARAMETER, zero width or
        /// height gives ERR_INVALID_DIMENSIONS, and a failed allocation gives ERR_ALLOC_FAILED;
        /// each of these returns null.
        /// </summary>
        public static IRSensorFlexCam New(IRadiometryInfo radiometryInfo, IIRSensorData irSensorData, IIRImageCoefficientsFlexCam coeffs, ref int err)
        {
            IRSensorFlexCam result = null;
            if ((radiometryInfo != null) && (irSensorData != null) &&
                (coeffs != null))
            {
                if ((irSensorData.GetIRDataWidth() != 0) && (irSensorData.GetIRDataHeight() != 0))
                {
                    // The handle owns the new instance during setup, and leaving the using block
                    // disposes it unless release has passed ownership to the caller.
                    using (SensorFlexCamHandle gcRoot_Result = new SensorFlexCamHandle())
                    {
                        try
                        {
                            gcRoot_Result.reset(new IRSensorFlexCam());
                        }
                        catch (OutOfMemoryException)
                        {
                            gcRoot_Result.reset(null);
                        }

                        if (gcRoot_Result.get() != null)
                        {
                            gcRoot_Result.get()._sensorWidth = irSensorData.GetIRDataWidth();
                            gcRoot_Result.get()._sensorHeight = irSensorData.GetIRDataHeight();
                            gcRoot_Result.get()._radiometryInfo = radiometryInfo;
                            gcRoot_Result.get()._sensorData = irSensorData;
                            // err first gets the table factory's code. If a table was built, err
                            // is overwritten by the signed extrema scan of frame 0; if no table
                            // was built, the factory's code stays.
                            gcRoot_Result.get()._uinverseTable.reset(UInverseTableFlexCam.New(coeffs, ref err));
                            if (gcRoot_Result.get()._uinverseTable.GetTable() != null)
                            {                                
                                err = gcRoot_Result.get().IdentifyMinAndMaxOfTheSensor_Short(0, -1, -1);
                            }

                            // Only a fully successful setup is released. Otherwise the partly
                            // built sensor is disposed with the handle and null is returned.
                            if (err == (int)ErrorCode.NO_ERROR)
                            {
                                result = gcRoot_Result.release();
                            }
                        }
                        else
                        {
                            err = (int)ErrorCode.ERR_ALLOC_FAILED;
                        }
                    }
                }
                else
                {
                    err = (int)ErrorCode.ERR_INVALID_DIMENSIONS;
                }
            }
            else
            {
                err = (int)ErrorCode.ERR_INVALID_PARAMETER;
            }

            return result;
        }

        protected override unsafe int ComputeTempConversionTableForSensorDataRange(
            int lowSensorValue,
            int highSensorValue,
            void * conversionTable,
            float em,
            float transmissionCoeff,
            float bgTempC)
        {
            // Bounds are narrowed to short for the table, so values outside -32768..32767 wrap;
            // this type's ±16383 limits fit.
            return _uinverseTable.op_MemberSelection().ComputeTempConversionTableForSensorDataRange(
                                                                                     (short)lowSensorValue,
                                                                                     (short)highSensorValue,
                                                                                     conversionTable, 
                                                                                     em,
                                                                                     transmissionCoeff,
                                                                                     bgTempC);
        }

        protected override unsafe int DetermineMinMaxOfArea(int frameIndex, Rectangle sensorArea, ref int minValueIdx, ref int maxValueIdx)
        {
            int numBytes = 0;
            // The byte count returned by the pointer getter is discarded. Extrema indices are
            // searched within sensorArea of the given frame.
            return MapExtremaIndicesShort(_sensorData.GetIRSensorDataPtrDirect(frameIndex, ref numBytes), sensorArea, ref minValueIdx, ref maxValueIdx);
        }

        protected override int MIN_SENSOR_VALUE()
        {
            return -16383;
        }

        protected override int MAX_SENSOR_VALUE()
        {
            return 16383;
        }

        public void ReservedFlexCam()
        {

        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    try
                    {
                        base.Dispose(true);
                    }
                    finally
                    {
                        _uinverseTable.Dispose();
                    }
                }
            }
            else
            {
                // The finalizer path disposes only the base and leaves _uinverseTable alone.
                base.Dispose(false);
            }
        }        
    }
}
#pragma warning restore 1591
