/*
 * Copies a TDataSegment_Romulus into an instance typed as the original-temperature-data segment by
 * saving the source into an in-memory stream and loading those bytes back into this instance.
 */
namespace Selmetra.Thermography.IRAccess.LegacyIS2 {
    using System;
    using System.Linq;


    using Selmetra.Thermography.IRAccess;
    using Selmetra.Thermography.IRAccess.Utilities;
    using System.IO;

    public class TDataSegment_Original_Romulus : TDataSegment_Romulus {
        public TDataSegment_Original_Romulus()
            : base(SegmentTypes.ST_TEMPERATURE_DATA_ROMULUS_ORIGINAL) {
        }

        ~TDataSegment_Original_Romulus() {
        }

        /// <summary>
        /// Loads only when Save wrote at least one byte, and always returns false because
        /// _needsSave is never changed.
        /// </summary>
        public bool Init(TDataSegment_Romulus originalData) {
            Boolean _needsSave = false;

            MemoryStream ms = new MemoryStream();
            EndianBinaryWriter writer = new EndianBinaryWriter(ms);
            ErrorCodes err = ErrorCodes.LIB_NO_ERR;

            int numBytesWritten = originalData.Save(writer, ref err);

            if (numBytesWritten > 0) {
                err = ErrorCodes.LIB_NO_ERR;
                Load(ms.ToArray(), ref err);
            }

            return _needsSave;
        }
    }

}
