/*
 * Contract for a segment that Load parses from a byte buffer, given a TI_FAMILY and an endianness
 * override, and that Save writes through a BinaryWriter, with status reported via ref ErrorCodes.
 */
using System.IO;
using System.Windows.Forms;
using OA= Selmetra.Thermography.IRAccess.OAImageImplementation;

namespace Selmetra.Thermography.IRAccess.LegacyIS2
{
    public interface IDataSegment
    {
        int Load(byte[] segmentData, TI_FAMILY cameraFamily, bool littleEndianOverride, ref ErrorCodes err);
        int Save(BinaryWriter writer, ref ErrorCodes err);

        uint SegmentSize { get; }
        SegmentTypes SegmentType { get; }

        object NextGenRepresentation { get; set; }
    }
}
