using System;
using System.Runtime.InteropServices;

namespace Selmetra.Thermography.IRAccess
{
    /// <summary>
    /// Unlike IRFile, loading here returns the more general IRLoadable.
    /// </summary>
    [Guid("1359CB88-FDE9-488A-B90D-72AF95C6E8FA")]

    // This is the updated version of IRFile object that uses more generic IRLoadable-type object 
    // to represent an object of derived types (e.g. - IRImg, IRVideo)
    // 
    //
    public interface IRFileEx : IRFile_Base, IDisposable
    {
        IRLoadable LoadedObject{ get; }

        IRLoadable Load([In] String fileName, IDebuggingLogger log, bool showProgressBar);

        /// <summary>
        /// openFlags is an int here, unlike the uint in IRFile, which keeps this overload
        /// CLS-compliant.
        /// </summary>
        IRLoadable Load(String fileName, int openFlags, IIRBitmapGenerationSettings bmpGenerationSettings, IDebuggingLogger log, bool showProgressBar);
        
        // Import an IRB file, for which a derived IRImg object will be created and associated 
        // with this object instance upon successful load operation reading the IRB file data 
        // and avoiding an expensive IRB-to-V48 conversion.
        //
        Boolean ImportIRBFile(String sourceFileName, ref String destinationFileName, IDebuggingLogger log, bool showProgressBar);

    }
}
