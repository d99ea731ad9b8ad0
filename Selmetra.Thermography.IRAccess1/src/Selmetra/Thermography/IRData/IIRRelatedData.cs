/*
 * Root interface whose one check tells whether a data object is initialized.
 */
namespace Selmetra.Thermography.IRData
{
    using System.Runtime.InteropServices;

    public interface IIRRelatedData
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool IsInitialized();
    }
}
