/*
 * Adds typed access to the control image buffer as 16-bit RGB565 pixels.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IControlImageDataRGB565 : IControlImageDataBase
    {
        unsafe ushort* GetImageDataRGB565Direct(ref int err);
    }
}
