/*
 * Implements a radiometric IR sensor whose calibration comes from an IRomulusCalData and whose
 * pixels are a float frame buffer in an IIRTemperatureData. New validates the inputs and builds
 * the instance inside an owning handle. It fills in the inherited fields and runs the cold/hot
 * point search on frame 0 before handing the object out. Calibration queries forward to the cal
 * data, and transmission correction goes through the image info. GetPixelDataMap returns a crop or
 * a nearest-neighbour resample of a frame, reconverting every value when the requested emissivity,
 * background or transmission differ from the data's.
 */
using System;
using System.Linq;

using System.Runtime.InteropServices;
using Selmetra.Thermography;
using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRData;
using Selmetra.Thermography.IS2;
using Selmetra.Thermography.LibSupport1;
using CAL_RANGE_CLASSIFIER = Selmetra.Thermography.IRData.CAL_RANGE_CLASSIFIER;
using ClrMarshal;


namespace Selmetra.Thermography.IRImage
{
  //***************************************************************
  internal class IRSensorRomulus : IRSensorTData
  {

    /// <summary>
    /// Both fields are set by New and cleared by Dispose; the methods below dereference them
    /// directly, so they are usable only between those two calls.
    /// </summary>
    private IRomulusCalData    _calData       = null;
    private IIRImageInfoV1			_imageInfo     = null;

    //=============================================================
    private void  Init()
    {
      _calData       = null;
      _imageInfo     = null;
    }

    //=============================================================
    public override TemperatureUnit GetNativeTemperatureUnits()
    {
      return TemperatureUnit.Celsius;
    }
    
    //=============================================================
    public override float GetMinCalibratedTempC(int selectedRange)
    {
      // The calibrated limits and the cal range limits read the same cal data values; both pairs
      // pass selectedRange through unchanged.
      return _calData.GetCalRangeMinTempC(selectedRange);
    }
    
    //=============================================================
    public override float GetMaxCalibratedTempC(int selectedRange)
    {
      return _calData.GetCalRangeMaxTempC(selectedRange);
    }

    //=============================================================
    public override CAL_RANGE_CLASSIFIER GetCalRangeClassifier(int selectedRange)
    {
      // The cal data's classifier is cast straight to the IRData enum, so their numeric values
      // must line up.
      return (CAL_RANGE_CLASSIFIER) _calData.GetCalRangeClassifier(selectedRange);  
    }

    //=============================================================
    public override float GetCalRangeMinTempC(int selectedRange)
    {
      return _calData.GetCalRangeMinTempC(selectedRange);
    }

    //=============================================================
    public override float GetCalRangeMaxTempC(int selectedRange)
    {
      return _calData.GetCalRangeMaxTempC(selectedRange);
    }

    //=============================================================
    public override float GetMinDisplayTempC(int selectedRange)
    {
      return _calData.GetMinDisplayableTempC(selectedRange);
    }

    //=============================================================
    public override float GetMaxDisplayTempC(int selectedRange)
    {
      return _calData.GetMaxDisplayableTempC(selectedRange);
    }



    //=============================================================
    public override float  GetBackgroundTemp_MinTempC(int selectedRange)
    {
      // The background temperature bounds are fixed at -30 °C to 385 °C and do not depend on
      // selectedRange.
      return -30.0F;
    }

    //=============================================================
    public override float GetBackgroundTemp_MaxTempC(int selectedRange)
    {
      return 385.0F;
    }


    //=============================================================
    public override int GetLowestPossibleSensorValue(int selectedRange)
    {
      return _calData.GetLowestPossibleSensorValue(selectedRange);
    }

    //=============================================================
    public override int GetHighestPossibleSensorValue(int selectedRange)
    {
      return _calData.GetHighestPossibleSensorValue(selectedRange);
    }


    //*************************************************************
    public override float GetTransmissionCorrectionCoeff()
    {
      return _imageInfo.GetTransmissionCorrectionCoefficient();
    }

    //*************************************************************
    public override void SetTransmissionCorrectionCoeff(float transmissionCorrectionCoeff)
    {
      // NormalizeTransmissionCorrectionCoefficient may adjust the value through ref and returns 0
      // when it is acceptable; any other result throws and leaves the stored coefficient
      // unchanged.
      if(TempHelpers.NormalizeTransmissionCorrectionCoefficient(ref transmissionCorrectionCoeff) == 0)
      {
        _imageInfo.SetTransmissionCorrectionCoefficient(transmissionCorrectionCoeff);
      }
      else
      {
        throw new System.ArgumentException("transmissionCorrectionCoeff");
      }
    }


    //=============================================================
    public override int ConvertTempC2SensorValue(int        frameIndex,
                                                 float      tempC, 
                                                 float      em,
                                                 float      bgTempC, 
                                                 float      transmissionCoeff, 
                                                 ref float  sensorValue)
    {
      // sensorValue is zeroed first so every error return leaves it at 0; 87 is the code this
      // class uses for bad parameters.
      sensorValue = 0.0F;
      if( !TempHelpers.IsValidTempC(tempC))
      {
        return 87;  // invalid temperature
      }
      if( !TempHelpers.IsValidTempC(bgTempC))
      {
        return 87;  // invalid background temperature
      }
      if( ! TempHelpers.IsValidEmissivity(em))
      {
        return 87;  // invalid emissivity
      }
      var emissivity = em;

      var ignored = TempHelpers.NormalizeEmissivity(ref emissivity);

      // EnergyFromTempC on the frame's data performs the conversion with the emissivity,
      // background and transmission supplied by the caller.
      sensorValue = _sensorData.EnergyFromTempC(frameIndex,tempC,em,bgTempC,transmissionCoeff); 
      return (int)IR_ERROR.IR_ERROR_SUCCESS;
    }  //  ConvertTempC2SensorValue(int frameIndex,  float tempC, ...

    //=============================================================
    public override unsafe MemoryBlock GetPixelDataMap(int                   frameIndex, 
                                                int                   valueByteAlignment, // 4 or 8
                                                [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
                                                ref System.Drawing.Rectangle areaOfInterest,
                                                float                 em, 
                                                float                 bgTempC, 
                                                float                 transmissionCoeff, 
                                                ref int               err)
    {
      float sensorValue = 0.0F;
      float tempC       = 0.0F;

      // The result is built inside a MemoryBlockHandle, and release hands ownership of the block
      // to the caller.
      using(var hResult = new MemoryBlockHandle())
      {
        float dataEm                = _sensorData.GetEmissivity();
        float dataBgTempC           = _sensorData.GetBgTempC();
        float dataTransmissionCoeff = _sensorData.GetTransmissionCorrectionCoefficient();

        // Exact float comparison: the stored values are returned as they are only when all three
        // requested values equal those stored with the data, and any difference takes the
        // reconversion branch.
        if(dataEm == em && dataBgTempC == bgTempC && dataTransmissionCoeff == transmissionCoeff)
        {
          // A crop is possible only when PIP scaling is not asked for and the rectangle is no
          // larger than the sensor; otherwise the rectangle's width and height become the output
          // size of a resample of the whole frame.
          if(!getPIPScaledData && areaOfInterest.Width <= _sensorWidth && areaOfInterest.Height <= _sensorHeight)
          {
            hResult.reset(GetPixelDataMapUnscaled(_sensorData, frameIndex, valueByteAlignment, areaOfInterest, ref err));
          }
          else
          {
            hResult.reset(GetPixelDataMapScaled(_sensorData, frameIndex, areaOfInterest.Width, areaOfInterest.Height,
                                                valueByteAlignment, ref err));
          }
        }
        else
        {
          // In the reconversion branch the source is found through the segment's IS2 loader:
          // GetIRTSensorData with true first, then with false, then the segment itself. If the
          // sensor data is not a DataSegment or no source is found, the handle stays empty and the
          // method returns right after.
          DataSegment segment = _sensorData as DataSegment;
          if(null != segment)
          {
            IS2Loader loader = segment.GetLoader() as IS2Loader;
            IIRTemperatureData tempData = IIRDataServices.GetIRTSensorData(true, loader);
            if(null == tempData)
            {
              tempData = IIRDataServices.GetIRTSensorData(false, loader);
            }
            if(null == tempData)
            {
              tempData = segment as IIRTemperatureData;
            }

            if(null != tempData)
            {
              // The reference values come from the chosen source, because its stored values are
              // the ones its pixels were computed with.
              dataEm                = tempData.GetEmissivity();
              dataBgTempC           = tempData.GetBgTempC();
              dataTransmissionCoeff = tempData.GetTransmissionCorrectionCoefficient();

              if(!getPIPScaledData && areaOfInterest.Width <= _sensorWidth && areaOfInterest.Height <= _sensorHeight)
              {
                hResult.reset(GetPixelDataMapUnscaled(tempData, frameIndex, valueByteAlignment, areaOfInterest, ref err));
              }
              else
              {
                hResult.reset(GetPixelDataMapScaled(tempData, frameIndex, areaOfInterest.Width, areaOfInterest.Height,
                                                    valueByteAlignment, ref err));
              }
            }
          }

          // re-apply the requested emissivity, background temperature and transmission
          if(hResult.GetBlock() == null) { return hResult.release(); }
          // numBytes shifted by 2 or 3 gives the value count for float or double blocks; for
          // example, a 400-byte float block holds 100 values.
          uint numBytes = hResult.op_MemberSelection().GetNumAllocatedBytes();
          if(valueByteAlignment == 4)
          {
            int count = (int)(numBytes >> 2);
            float* pValues = (float*)hResult.op_MemberSelection().GetMemoryPtrDirect();
            if(pValues != null)
            {
              for(int k = 0; k < count; k++)
              {
                // Each value is taken back to a sensor value using the data's own emissivity,
                // background and transmission, then forward to a temperature using the requested
                // ones, and written back in place.
                ConvertTempC2SensorValue(frameIndex, pValues[k], dataEm, dataBgTempC, dataTransmissionCoeff, ref sensorValue);
                ConvertSensorValue2TempC(frameIndex, sensorValue, em, bgTempC, transmissionCoeff, ref tempC);
                pValues[k] = tempC;
              }
            }
          }
          else if(valueByteAlignment == 8)
          {
            int count = (int)(numBytes >> 3);
            double* pValues = (double*)hResult.op_MemberSelection().GetMemoryPtrDirect();
            if(pValues != null)
            {
              for(int k = 0; k < count; k++)
              {
                // Double values are narrowed to float for the conversion, and the float result is
                // widened again on store.
                ConvertTempC2SensorValue(frameIndex, (float)pValues[k], dataEm, dataBgTempC, dataTransmissionCoeff, ref sensorValue);
                ConvertSensorValue2TempC(frameIndex, sensorValue, em, bgTempC, transmissionCoeff, ref tempC);
                pValues[k] = tempC;
              }
            }
          }
        }

        return hResult.release();
      }
    }

    //=============================================================
    public override MemoryBlock GetPixelDataMap(
      int                    frameIndex, 
      int                    valueByteAlignment, 
      [MarshalAs(UnmanagedType.U1)] bool getPIPScaledData,
      ref System.Drawing.Rectangle areaOfInterest,
      ref int                err)
    {
      // Passing the data's own stored values makes the equality test in the full overload succeed,
      // so this overload returns the data without reconversion.
      float em               = _sensorData.GetEmissivity();
      float bgTempC          = _sensorData.GetBgTempC();
      float transmissionCoeff= _sensorData.GetTransmissionCorrectionCoefficient();

      return GetPixelDataMap(frameIndex, valueByteAlignment, getPIPScaledData, ref areaOfInterest,
                               em, bgTempC, transmissionCoeff, ref err);
    }

    //=============================================================
    public static IRSensorRomulus
      New(IIRImageInfoBase          radiometryInfo,
          IIRTemperatureData        irSensorData,
          IRomulusCalData           calData,
          ref int                   err)
    {
      // Error codes: 87 for a missing argument; 13 for a zero-sized frame or a calibration whose
      // computation ID is not COLD_WARM; 8 when the instance cannot be allocated.
      if(radiometryInfo == null ||
        irSensorData == null  ||
        calData == null)
        { err = 87; return null; }  //  bad parameters

      if(irSensorData.GetIRDataWidth() == 0  || irSensorData.GetIRDataHeight() == 0)
        { err = 13; return null; }   //  invalid data

      if(calData.GetComputationID() != (int)Selmetra.Thermography.IRData.TemperatureComputationID.COLD_WARM)
      {
        err = 13;
        return null;
      }

      using(SensorRomulusHandle hMyself = new SensorRomulusHandle())
      {
        // An OutOfMemoryException during construction leaves the handle empty, which is reported
        // below as error 8 instead of propagating.
        try { hMyself.reset(new IRSensorRomulus()); }
        catch (System.OutOfMemoryException) { hMyself.reset(null); }
        
        IRSensorRomulus myself = hMyself.get();
        if(myself == null) { err  = 8; return null; }  //  out of memory
        // The sensor size is copied from the sensor data; the crop bounds check and the resampling
        // strides rely on these two fields.
        myself._sensorWidth	 = irSensorData.GetIRDataWidth();
        myself._sensorHeight = irSensorData.GetIRDataHeight();


        myself._radiometryInfo   = radiometryInfo;
        myself._sensorData       = irSensorData;
        myself._calData          = calData;

        // The cast throws InvalidCastException if the radiometry info does not also implement
        // IIRImageInfoV1; the transmission coefficient getter and setter depend on it.
        myself._imageInfo        = (IIRImageInfoV1)radiometryInfo;

        //***************************************************************
        // have to have this stuff in to ensure that the records
        // are updated!
        //***************************************************************
        // The still image's sensor data is frame 0.
        err = myself.IdentifyMinAndMaxOfTheSensor_F32(0,
          radiometryInfo.GetColdpointPixelIndex(),
          radiometryInfo.GetHotpointPixelIndex());
        // On failure the instance stays in the handle instead of being released, so the caller
        // gets null along with the error code.
        if(err != (int)IR_ERROR.IR_ERROR_SUCCESS)
          return null;
        
        // release transfers the instance to the caller; until this point the handle owns it.
        return hMyself.release();
      }
    } //  new

    //=============================================================
    public override IR_SENSOR_DATA_TYPE GetIRSensorDataType()
    {
      return IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_RADIOMETRIC;
    }
    //=============================================================
    [return: MarshalAs(UnmanagedType.U1)]
    public override bool GetIRSensorDataRadiometric()
    {   
      return true;
    }

    //=============================================================
    protected virtual unsafe int GetSensorValueInternal(IIRSensorData sensorData,
                                                  int pixelIndex)
    {
      int blockSize = 0;
      // Always reads frame 0 and treats it as 16-bit values; blockSize is filled in but not used,
      // so the caller must keep pixelIndex inside the frame.
      ushort* pFrame = (ushort*)sensorData.GetIRSensorDataPtrDirect(0,ref blockSize);

      return *(pFrame+pixelIndex);
    }  //  GetSensorValueInternal



    //=============================================================
    [return: MarshalAs(UnmanagedType.U1)]
    protected virtual bool IsTempConversionTableRecalcRequiredDueToEBTChange(
                                float em,
                                float transmissionCoeff, 
                                float bgTempC)
    {
      // A recalculation is needed when EBTMatches reports a change, or when the transmission
      // differs from the table's by 0.001 or more. For example, 0.950 against 0.9505 differs by
      // 0.0005, so the table is kept.
      if(!EBTMatches(em,transmissionCoeff,bgTempC)) {  return true;  }
      if(Math.Abs(transmissionCoeff-_tempConversionTableTransmissionCoefficient) >= (float)0.001) {  return true;  }
      return false;
    }  //  IsTempConversionTableRecalcRequiredDueToEBTChange

   //=============================================================
   protected virtual float ComputeModifiedPValue(
                          float powerValue,
                          float em,
                          float transmissionCoeff, 
                          float bgTempC)
   {
     // The background energy is truncated to int, so any fractional part is dropped before it is
     // used as a float.
     var floatBgC             = (int) _calData.ComputeEnergyFromTemperature(bgTempC);
     // With unit emissivity and transmission the value passes through unchanged; in the one-sided
     // cases below, the denominator is just the factor that is not 1.
     if(1.0 == em && 1.0 == transmissionCoeff)  
     {  
       return powerValue;   
     }
     else
     { 
       float denominator;
       if(1.0  ==  em)                 {  denominator =  transmissionCoeff;  }
       else if(1.0 == transmissionCoeff){  denominator = em;                 }
       else                            {  denominator =  em*transmissionCoeff;   }

       float numerator = (float)floatBgC;
       // The result is (P − Pbg) / (em × tau) + Pbg, clamped at 0. For P = 1000, Pbg = 400, em =
       // 0.5 and tau = 1, it gives 600 / 0.5 + 400 = 1600.
       return Math.Max(
                      ((float)(powerValue -  numerator) / denominator) + floatBgC,
                      (float)0.0);
     }
   }

    //=============================================================
    protected unsafe MemoryBlock GetPixelDataMapUnscaled(
        IIRTemperatureData dataFrame,
        int         frameIndex,
        int         valueByteAlignment,
        System.Drawing.Rectangle  areaOfInterest,
        ref int     err)
    {
      int j, i;
      float* pSensorData = null;
      int newIndex = 0;
      IR_SENSOR_DATA_TYPE  dataType = this.GetIRSensorDataType();

      int left = areaOfInterest.Left;
      int top = areaOfInterest.Top;
      int height = areaOfInterest.Height;
      int width = areaOfInterest.Width;

      // The sums are widened to long so that a large left or top plus width or height cannot
      // overflow past the check; an empty rectangle passes and yields a zero-byte block.
      if(left < 0 || top < 0 || width < 0 || height < 0 ||
         (long)left + width > _sensorWidth || (long)top + height > _sensorHeight)
      {
        err = 87;  //  bad parameters
        return null;
      }

      using(var hUnscaledData = new MemoryBlockHandle())
      {  
        // The block holds width × height values of valueByteAlignment bytes each, packed row after
        // row with no padding.
        hUnscaledData.reset(MemoryBlock.New((uint)((areaOfInterest.Width*areaOfInterest.Height)*valueByteAlignment)));
        if(hUnscaledData.GetBlock() == null) 
        { 
          err = 8;  //  out of memory
        }
        else
        {
          if(dataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_RADIOMETRIC)
          {
            // Only radiometric data is read, which this class always reports; the pointer call
            // also sets err, which decides below whether the block is returned.
            pSensorData = dataFrame.GetIRSensorDataPtrDirect(frameIndex,ref err);
          }

          //  convert energy values to temp c out of this method!!!

          if(valueByteAlignment == 4)
          {
            float* pAreaOfInterest = (float*) hUnscaledData.op_MemberSelection().GetMemoryPtrDirect();
            if(pSensorData != null)
            {
              for(j = 0; j <  height; j++)
              {
                // Source rows are _sensorWidth floats apart. For example, with a 320-wide sensor,
                // top 2 and left 5, row 0 of the crop starts at offset 320 × 2 + 5 = 645.
                float* pS = pSensorData + (_sensorWidth*(j+top)+left);
                for(i = 0; i <  width; i++)
                {
                  pAreaOfInterest[newIndex++] = pS[i];
                }  //  for(i = 0; i < width; i++)
              }  //  for(j = 0; j < height; j++)
            }
          }  //  if(valueByteAlignment == 4)
          else if(valueByteAlignment == 8)
          {
            double* pAreaOfInterest = (double*) hUnscaledData.op_MemberSelection().GetMemoryPtrDirect();
            if(pSensorData != null)
            {
              for(j = 0; j <  height; j++)
              {
                float* pS = pSensorData + (_sensorWidth*(j+top)+left);
                for(i = 0; i <  width; i++)
                {
                  pAreaOfInterest[newIndex++] = (double)pS[i];  
                } 
              }  
            }
          }  //  else if
        }

        // Any error left in err discards the block and returns null.
        if(err == (int)IR_ERROR.IR_ERROR_SUCCESS)  
        {  
          return hUnscaledData.release();  
        }

        if(null != hUnscaledData.GetBlock())
        {
          hUnscaledData.reset((MemoryBlock)null);      
        }
        return null;
      }  //  using
    }     

    //=============================================================
    protected MemoryBlock GetPixelDataMapUnscaled(
            int                    frameIndex,
            int                    valueByteAlignment,
            System.Drawing.Rectangle areaOfInterest,
            ref int                err)
    {
      return GetPixelDataMapUnscaled(_sensorData,frameIndex,valueByteAlignment,areaOfInterest,ref err);
    }     

    //=============================================================
    protected unsafe MemoryBlock GetPixelDataMapScaled(
      IIRTemperatureData    dataFrame, 
      int                   frameIndex,
      int                   width_out_override,
      int                   height_out_override,
      int                   valueByteAlignment,  // = 4 or 8
      ref int               err)
    {
      float powerValue;
      double* pDBuf = null;

      float* pFBuf = null;
      IR_SENSOR_DATA_TYPE dataType = this.GetIRSensorDataType();
      int height_in = _sensorHeight;
      int width_in = _sensorWidth;
      
      // These output sizes apply only when an override is -1; GetPixelDataMap always passes the
      // rectangle's size.
      int width_out = 172;
      int height_out = 228;

      // If the override is used, it takes over all other considerations.
      if(-1  !=  width_out_override)  {  width_out   = width_out_override;  }
      if(-1  !=  height_out_override) {  height_out  = height_out_override;  }

      using(var hScaledData = new MemoryBlockHandle())
      {
        hScaledData.reset(MemoryBlock.New((uint)(height_out*width_out*valueByteAlignment)));
        if(hScaledData.GetBlock() == null) 
        { 
          err = 8;  //  out of memory
        }
        else if(dataType == IR_SENSOR_DATA_TYPE.IR_SENSOR_DATA_TYPE_RADIOMETRIC)
        {
          float* pSensorData = null;
          pSensorData = dataFrame.GetIRSensorDataPtrDirect(
                                                frameIndex,
                                                ref err);
          
          if( ! (pSensorData == null))
          {
            int i,j;
            if(valueByteAlignment == 4)
            {
              pFBuf = (float*)hScaledData.op_MemberSelection().GetMemoryPtrDirect();
            }
            else if(valueByteAlignment == 8)
            {
              pDBuf = (double*)hScaledData.op_MemberSelection().GetMemoryPtrDirect();
            }
            i = 0;
            if(height_out > 0)
            {
              int yStrideIn, rowIdx,yStrideOut,bRowIdx;
              // Nearest-neighbour sampling at pixel centres in integer arithmetic. Output row j
              // reads input row height_in × (2j + 1) / (2 × height_out), and output column j1
              // reads input column width_in × (2j1 + 1) / (2 × width_out). For height_in 240 and
              // height_out 120, rows 0 and 1 read input rows 1 and 3.
              yStrideIn = height_in << 1;
              rowIdx = height_in;
              for(j = 0; j <  height_out; j++)
              {
                if(width_out > 0)
                {
                  int xStrideOut = width_out << 1;
                  int x0Out = rowIdx/(height_out << 1);

                  yStrideOut = width_in << 1;
                  bRowIdx = width_in;
                  for(int j1 = 0; j1 <  width_out; j1++)
                  {
                    int watchx = bRowIdx/xStrideOut;
                    // The row length in the index is _sensorWidth, the same value as width_in.
                    int cix = _sensorWidth*x0Out+watchx;
                    powerValue = pSensorData[cix];

                    if(valueByteAlignment == 4)
                    {
                      pFBuf[i] = powerValue;
                    }
                    else if(valueByteAlignment == 8)
                    {
                      pDBuf[i] = (double)powerValue;
                    }
                    bRowIdx+=yStrideOut;
                    i++;
                  }  //  for j1
                }  //  if width_out...
                rowIdx+=yStrideIn;
              }  //  for j
            }  //  if height_out
          }  //  if not null
        }  //  if((dataType == ...

        // As in the crop path, err, which may have been set by the pointer call, decides whether
        // the filled block is returned or dropped.
        if(err == (int)IR_ERROR.IR_ERROR_SUCCESS)  
        {          
          return hScaledData.release();
        }  //  if err == ...

        if(null != hScaledData.GetBlock())
        {
          hScaledData.reset((MemoryBlock)null);
        }
        return null;  
      }  //  using hScaledData
    }    //  GetPixelDataMapScaled

    //=============================================================
    protected MemoryBlock GetPixelDataMapScaled(
      int                   frameIndex,
      int                   width_out_override,
      int                   height_out_override,
      int                   valueByteAlignment,  // = 4 or 8
      ref int               err)
    {
      return GetPixelDataMapScaled(_sensorData, frameIndex,width_out_override,height_out_override,valueByteAlignment,ref err);
    }    




    //=============================================================
    public virtual double GetCompassBearing()
    {
      return -1.0;  // means "not set"
    }

    //=============================================================
    public virtual double GetCompassPitch()
    {
      return -1.0;  // means "not set"
    }

    //=============================================================
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // With disposing true, the two references are dropped first, and the finally block ensures
      // the base class disposal runs even if that throws; the false path goes straight to the
      // base.
      if(disposing)
      {
        try
        {
          _calData    = null; 
          _imageInfo  = null;
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
      {
        base.Dispose(false);
      }
    }
  }  //  class Romulus...
}  //  namespace
