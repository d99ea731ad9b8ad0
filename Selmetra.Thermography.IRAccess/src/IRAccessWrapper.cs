using Selmetra.Thermography.IRAccess.ProtocolBuffers;
using Selmetra.Thermography.IRAccess.LegacyIS2;
using System.Windows;
using Selmetra.Thermography.IRAccess.OAImageImplementation;
using Selmetra.Thermography.IRAccess.Streaming;
using Selmetra.Thermography.IRAccess.Phantom;

namespace Selmetra.Thermography.IRAccess
{
}
