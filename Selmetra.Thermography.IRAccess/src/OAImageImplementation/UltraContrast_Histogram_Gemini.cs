/*
 * Builds a histogram of integer infrared samples, shifting each value right so one bin spans
 * 2^shift consecutive values, and records the smallest and largest counted value. The constructor
 * does all the work and the properties expose the result.
 */
using System;
namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
  public class UltraContrast_Histogram_Gemini
  {
    
    #region Constants
    public const int BIN_COUNT_PRODUCING_MIN_SHIFT = 3; // 8192 bins
    public const int BIN_COUNT_PRODUCING_MAX_SHIFT = 8;
    public const int MAX_BIN_COUNT = 8192;    
    #endregion
    
    #region Construction
    public UltraContrast_Histogram_Gemini( int[] irData, int binCountProducingShift )
    {
      _binCountProducingShift = binCountProducingShift;
      _firstBinWithData = -1;
      _lastBinWithData = -1;
      // If no sample is counted, these stay at int.MaxValue and int.MinValue.
      _minEncounteredValue = int.MaxValue;
      _maxEncounteredValue = int.MinValue;
      // The bin count is 65535 shifted right, so a shift of 8 gives 255 bins.
      _counts = new int[ ComputeBinCount(_binCountProducingShift)];
      for (int i = 0; i < irData.Length; i++)
      {
        int value = irData[i];
        int index = value >> binCountProducingShift;
        // The last bin and anything beyond it are skipped and do not affect min or max. With shift
        // 8, 64000 lands in bin 250, but 65024 maps to bin 254 and is dropped.
        if (index < _counts.Length-1)
        {
          _counts[index]++;
          _minEncounteredValue = Math.Min(_minEncounteredValue, value);
          _maxEncounteredValue = Math.Max(_maxEncounteredValue, value);
        }
      }
    }
    #endregion
    
    #region Private methods
    private static int ComputeBinCount(int binProducingShift)
    {
      return UInt16.MaxValue >> binProducingShift;
    }
    #endregion

    #region Properties    
    public int  BinCountProducingShift
    {
      get { return _binCountProducingShift; }
    }
    
    public int  BinCount
    {
      get { return _counts != null ? _counts.Length : 0;}
    }
    
    public int MinEncounteredValue
    {
      get { return _minEncounteredValue; }
    }
    
    public int MaxEncounteredValue
    {
      get {return _maxEncounteredValue; }
    }
    
    /// <summary>
    /// Returns the internal array itself, so changes made by callers alter this histogram.
    /// </summary>
    public int[] Counts
    {
      get{ return _counts; }
    }

    #endregion
    
    #region Private Fields
    private int   _binCountProducingShift;
    
    private int   _minEncounteredValue;
    
    private int   _maxEncounteredValue;
    
    private int[] _counts;

    private int _firstBinWithData = -1;
    
    private int _lastBinWithData = -1;
    #endregion
  }
}
