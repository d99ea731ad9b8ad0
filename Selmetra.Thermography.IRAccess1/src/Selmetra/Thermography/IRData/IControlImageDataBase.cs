/*
 * Describes a control image by its width, height and pixel size, with raw unsafe access to its
 * pixel buffer.
 */
namespace Selmetra.Thermography.IRData
{
    internal interface IControlImageDataBase : IIRRelatedData
    {
        ushort GetWidth();
        ushort GetHeight();
        ushort GetPixelSize();
        unsafe void* GetImageDataPtrDirect(ref int err);
    }
}
