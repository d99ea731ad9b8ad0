/*
 * Declares how energy integers and Celsius-style float temperatures are turned into colours,
 * either one value at a time as a Color or as whole arrays and grids returned as ints.
 */
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using System.Drawing;

namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
    /// <summary>
    /// An interface to convert 'Properties' and radiometric values into Color.
    /// </summary>
    public interface ColorMapper
    {
        #region Energy-related color maps
        Color MapEnergy(int input);
        int[] MapEnergy(int[] input);
        int[,] MapEnergyGrid(int[,] input);
        /// <summary>
        /// Takes the grid by ref, so an implementation can replace or overwrite the caller's array
        /// rather than allocate a new one.
        /// </summary>
        int[,] MapEnergyGridInPlace(ref int[,] input);
        #endregion

        #region Temperature-related color maps
        Color MapTemperature(float input);
        int[] MapTemperatures(float[] input);
        int[,] MapTemperatureGrid(float[,] input);
        #endregion
    }
}
