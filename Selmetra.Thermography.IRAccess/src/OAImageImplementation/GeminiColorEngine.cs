using System.Drawing.Imaging;
using System.Windows;

using Selmetra.Thermography.IRAccess;
using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;

using System.Runtime.CompilerServices;  
using Selmetra.Thermography.IRAccess.Streaming;


namespace Selmetra.Thermography.IRAccess.OAImageImplementation
{
}
