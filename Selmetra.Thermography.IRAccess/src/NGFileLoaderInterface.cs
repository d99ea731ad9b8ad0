/*
 * Contract for file loaders. Serialize writes an IRLoadable to a path, while Deserialize and
 * ImportIRBFile return string-keyed dictionaries of state. ImportIRBFile may also replace the
 * destination name through its ref parameter, and DisposeThis takes such a dictionary back.
 */
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

namespace Selmetra.Thermography.IRAccess
{
    interface NGFileLoaderInterface
    {
        bool Serialize(string fileName, IRLoadable loadableData, IDebuggingLogger log, bool showProgressBar);
        Dictionary<string, object> Deserialize(string fileName, IDebuggingLogger log, bool showProgressBar);
        Dictionary<string, object> ImportIRBFile(string sourceFileName, ref string destinationFileName, IDebuggingLogger log, bool showProgressBar);
        IRLoadable SaveAsRAMFile(IRFileExObject rootObject, IDebuggingLogger log, bool showProgressBar);
        void DisposeThis(Dictionary<string, object> state);
    }
}
