/*
 * Turns raw energy counts or temperatures into packed ARGB colour values through two lookup
 * tables. Each input becomes a table index that is clamped to the table's bounds. For energy, the
 * index is the input minus the minimum energy; for temperature, it is the offset from the minimum
 * temperature times the scaling factor, truncated to an int. Single values come back as
 * System.Drawing.Color, while arrays and grids come back as raw int ARGB values. The tables are
 * set only through New, so an instance built any other way has null tables.
 */
using System;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    public class ColorMapper_Implementation : ColorMapper
    {
        private int _minEnergy;
        private int _maxEnergy = 65534;
        private int[] _energyToColorTable;

        private float _minTemperature = -274.15f;
        private float _maxTemperature = 2000.0f;
        private int[] _temperatureToColorTable;
        private float _temperatureScalingFactor = 1.0f;

        /// <summary>
        /// Every field is assigned from its argument, and the two table arrays are kept by
        /// reference. The scaling factor sets the temperature table's resolution: with a factor of
        /// 10, each table entry covers a tenth of a degree.
        /// </summary>
        public static ColorMapper_Implementation New(int minEnergy, int maxEnergy, float minTemperature, float maxTemperature, float temperatureScalingFactor, int[] energyToColorTable, int[] temperatureToColorTable)
        {
            return new ColorMapper_Implementation
            {
                _minEnergy = minEnergy, _maxEnergy = maxEnergy, _minTemperature = minTemperature, _maxTemperature = maxTemperature, _temperatureScalingFactor = temperatureScalingFactor, _energyToColorTable = energyToColorTable, _temperatureToColorTable = temperatureToColorTable
            };
        }

        public System.Drawing.Color MapEnergy(int input)
        {
            // Out-of-range energies are clamped to the first or last colour rather than failing.
            int i = GetIndex(input);
            return System.Drawing.Color.FromArgb(_energyToColorTable[i]);
        }
        public int[] MapEnergy(int[] input)
        {
            int[] result = new int[input.Length];
            for (int idx = 0; idx < result.Length; idx++)
            {
                int i = GetIndex(input[idx]);
                result[idx] = _energyToColorTable[i];
            }
            return result;
        }
        /// <summary>
        /// Dimension 0 is treated as width and dimension 1 as height, so pixels are addressed [x,
        /// y] and the result has the same shape as the input. The clamp repeats GetIndex inline. If
        /// any step throws for a pixel, the exception is caught and that pixel keeps its default 0.
        /// </summary>
        public int[,] MapEnergyGrid(int [,] input)
        {
            int height, width;
            width = input.GetLength(0);
            height = input.GetLength(1);
            int[,] result = new int[width, height];
            int idx;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    try
                    {
                        idx = input[x, y] - this._minEnergy;
                        if (idx < 0) idx = 0;
                        else if (idx >= _energyToColorTable.Length) idx = _energyToColorTable.Length - 1;
                        result[x,y] = _energyToColorTable[idx];
                    }
                    catch(Exception t)
                    { }
                }
            }
            return result;
        }
        /// <summary>
        /// Each energy in the caller's array is overwritten with its colour, so the original
        /// energies are lost. The same array reference is returned. The table length is read once,
        /// before the loops.
        /// </summary>
        public int[,] MapEnergyGridInPlace(ref int[,] input)
        {
            int height, width;
            width = input.GetLength(0);
            height = input.GetLength(1);
            int energyToColorTableLength = _energyToColorTable.Length;
            int idx;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    try
                    {
                        idx = input[x, y] - this._minEnergy;
                        if (idx < 0) idx = 0;
                        else if (idx >= energyToColorTableLength) idx = energyToColorTableLength - 1;
                        input[x, y] = _energyToColorTable[idx];
                    }
                    catch (Exception t)
                    { }
                }
            }
            return input;
        }
        /// <summary>
        /// Example with a minimum energy of 1000 and a 500-entry table: 900 gives 0, 1200 gives
        /// 200, and 1600 is clamped to 499.
        /// </summary>
        protected int GetIndex(int inputEnergy)
        {
            int i = inputEnergy - this._minEnergy;
            if (i < 0) i = 0;
            else if (i >= _energyToColorTable.Length) i = _energyToColorTable.Length - 1;
            return i;
        }
        /// <summary>
        /// Example with a minimum temperature of -20 and a factor of 10: an input of 25.37 gives
        /// (int)(10 * 45.37) = 453. Anything below -20 gives a negative value that is clamped to 0,
        /// and the cast truncates toward zero.
        /// </summary>
        protected int GetIndex(float inputTemperature)
        {
            int i = (int)(_temperatureScalingFactor * (inputTemperature - this._minTemperature));
            if (i < 0) i = 0;
            else if (i >= _temperatureToColorTable.Length) i = _temperatureToColorTable.Length - 1;
            return i;
        }
        public System.Drawing.Color MapTemperature(float input)
        {
            int i = GetIndex(input);
            return System.Drawing.Color.FromArgb(_temperatureToColorTable[i]);
        }
        public int[] MapTemperatures(float[] input)
        {
            int[] result = new int[input.Length];
            for (int i = 0; i < result.Length; i++)
            {
                int idx = GetIndex(input[i]);
                result[i] = _temperatureToColorTable[idx];
            }
            return result;
        }
        /// <summary>
        /// Each pixel goes through GetIndex(float). A pixel whose lookup throws stays 0 in the
        /// result.
        /// </summary>
        public int[,] MapTemperatureGrid(float [,] input)
        {
            int width, height;
            width = input.GetLength(0);
            height = input.GetLength(1);
            int[,] result = new int[width, height];
            int idx;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    try
                    {
                        idx = GetIndex(input[x, y]);
                        result[x,y] = this._temperatureToColorTable[idx];
                    }
                    catch (Exception t)
                    { }
                }
            }
            return result;
        }
    }
}
