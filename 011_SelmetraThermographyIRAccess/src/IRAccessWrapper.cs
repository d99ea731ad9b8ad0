using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using System.Windows;
using Selmetra.Thermography.BasicMath;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Phantom;
using Selmetra.Thermography.IRAccess.OAImageImplementation.LUTS.Utilities;

namespace Selmetra.Thermography.IRAccess
{
}
