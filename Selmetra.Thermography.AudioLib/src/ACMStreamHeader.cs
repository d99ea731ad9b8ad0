using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Selmetra.Thermography.AudioLib
{
    //
    // Description:
    //  Helper class which aggregates an ACMSTREAMHEADER object.
    //  It helps the runtime to release the unmanaged memory referenced by 
    //  an ACMSTREAMHEADER object.
    //
    internal class ACMStreamHeader : IDisposable
    {
        /// <summary>
        /// Status bits of fdwStatus as used by the ACM.
        /// </summary>
        private const uint ACMSTREAMHEADER_STATUSF_DONE = 0x00010000;
        private const uint ACMSTREAMHEADER_STATUSF_PREPARED = 0x00020000;
        private const uint ACMSTREAMHEADER_STATUSF_INQUEUE = 0x00100000;

        private IntPtr _streamHandle;
        private AudioAPI.ACMSTREAMHEADER _hdr;

        #region Interface
        /// <summary>
        /// Returns the header struct itself, so that what the ACM writes into it (status, used
        /// lengths) is seen by this object.
        /// </summary>
        internal ref AudioAPI.ACMSTREAMHEADER op_Explicit()
        {
            return ref _hdr;
        }

        /// <summary>
        /// The buffer handles must already be pinned, since their addresses are given to the ACM
        /// and must stay fixed while the header is prepared.
        /// </summary>
        internal ACMStreamHeader(IntPtr streamHandle, int srcBufferSize, 
                int dstBufferSize, GCHandle srcBufferHandle, GCHandle dstBufferHandle)
        {
            _streamHandle = streamHandle;

            // Set up ACMSTREAMHEADER structure
            _hdr.cbStruct = (uint)Marshal.SizeOf(_hdr);
            _hdr.fdwStatus = 0;
            _hdr.dwUser = IntPtr.Zero;

            // Set the source buffer
            _hdr.pbSrc = srcBufferHandle.AddrOfPinnedObject();
            _hdr.cbSrcLength = (uint)srcBufferSize;
            _hdr.cbSrcLengthUsed = 0;
            _hdr.dwSrcUser = IntPtr.Zero;

            // Set the destination buffer
            _hdr.pbDst = dstBufferHandle.AddrOfPinnedObject();
            _hdr.cbDstLength = (uint)dstBufferSize;
            _hdr.cbDstLengthUsed = 0;
            _hdr.dwDstUser = IntPtr.Zero;

            // Reserved driver area allocated to match the struct layout expected by the interop
            // declaration.
            _hdr.dwReservedDriver = new UInt32[15];

            // Prepare the ACMSTREAMHDR to use in ACM functions
            int retVal = AudioAPI.acmStreamPrepareHeader(_streamHandle, ref _hdr, 0);

            if (retVal != 0)
            {
                AudioAPI.ThrowMMException(retVal);
            }
        }
        #endregion

        #region Properties
        internal bool IsPrepared
        {
            get { return (_hdr.fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED) != 0; }
        }

        internal bool IsQueued
        {
            get { return (_hdr.fdwStatus & ACMSTREAMHEADER_STATUSF_INQUEUE) != 0; }
        }

        internal bool IsDone
        {
            get { return (_hdr.fdwStatus & ACMSTREAMHEADER_STATUSF_DONE) != 0; }
        }

        internal int SrcLengthUsed
        {
            // A zero used-length is reported as the full buffer length.
            get { return (_hdr.cbSrcLengthUsed != 0) ? (int)_hdr.cbSrcLengthUsed : (int)_hdr.cbSrcLength; }
        }

        internal int DstLengthUsed
        {
            get { return (_hdr.cbDstLengthUsed != 0) ? (int)_hdr.cbDstLengthUsed : (int)_hdr.cbDstLength; }
        }
        #endregion

        #region Cleanup Code
        /// <summary>
        /// The header must be unprepared on the same stream handle before the pinned buffers are
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                int retValue = AudioAPI.acmStreamUnprepareHeader(_streamHandle, ref _hdr, 0);

                Debug.Assert(retValue == AudioAPI.MMSYSERR_NOERROR);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
} 
