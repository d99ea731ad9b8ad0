using System;
using System.Collections.Generic;

namespace Selmetra.Thermography.SmartView.GeminiPlugIn
{
    /// <summary>
    /// Gathers the numbered packets of one split frame and joins them into a single byte array.
    /// </summary>
    public class Frame
    {
        private int _frameNumber = -1;
        private bool _frameIsCompleteAndValid = false;

        private Dictionary<int, byte[]> _reconstructFrameBuffer = new Dictionary<int, byte[]>();

        private int _expectedFrameCount = 0;
        private int _frameType = -1;
        private string _receivedSha1 = null;

        
        private int _numberBadFrames = 0; // incremented if validation fails somehow.

        

        public int FrameNumber
        {
            get { return _frameNumber; }
            set { _frameNumber = value; }
        }

        public bool FrameIsCompleteAndValid
        {
            get { return _frameIsCompleteAndValid; }
            set { _frameIsCompleteAndValid = value; }
        }

        public Dictionary<int, byte[]> ReconstructFrameBuffer
        {
            get { return _reconstructFrameBuffer; }
        }

        public int ExpectedFrameCount
        {
            get { return _expectedFrameCount; }
            set { _expectedFrameCount = value; }
        }

        public int FrameType
        {
            get { return _frameType; }
            set { _frameType = value; }
        }

        public string ReceivedSha1
        {
            get { return _receivedSha1; }
            set { _receivedSha1 = value; }
        }

        public int NumberBadFrames
        {
            get { return _numberBadFrames; }
        }

        int _shaMismatchCount = 0;
        public int ShaMismatchCount
        {
            get { return _shaMismatchCount; }
        }

        /// <summary>
        /// Returns the joined bytes, or null if the buffer is incomplete or empty. Every null
        /// return adds one to NumberBadFrames.
        /// </summary>
        public byte[] checkDataIntegrityAndSaveFrame(int frameNumber)
        {
            byte[] returnBytes = null;

            // The following only works if all frames before the last have the same size
            // this wasn't validated prior to this quick performance fix. (probably should be!)

            // We want to reassemble the frame so ExpectedFrameCount + 2 (Command + Command Overflow)  
            // should equal the number of frames we've received so far.
            if (_reconstructFrameBuffer.Count != _expectedFrameCount + 2)
            {
                _numberBadFrames++;
                return returnBytes;
            }

            // Then make sure we have all the frames. Start at 1 because Command frame (the one that identifies ExpectedFrameCount)
            // isn't part of the ReconstructFrameBuffer
            for (int index = 1; index <= _expectedFrameCount; index++)
            {
                if (!_reconstructFrameBuffer.ContainsKey(index))
                {
                    _numberBadFrames++;
                    return returnBytes;
                }
            }

            // If we got this far, make sure nothing bad gets intersperesed in here while
            // we're doing our work.
            _frameIsCompleteAndValid = true;

            int fullFrameByteCount = 0;

            for (int index = 1; index <= _expectedFrameCount; index++)
            {
                fullFrameByteCount += _reconstructFrameBuffer[index].Length;
            }

            byte[] composedBytes = new byte[fullFrameByteCount];

            // Packets are copied in key order, so packet 1's bytes come first.
            int currentLocation = 0;
            for (int index = 1; index <= _expectedFrameCount; index++)
            {
                byte[] tempBytes = _reconstructFrameBuffer[index];
                tempBytes.CopyTo(composedBytes, currentLocation);
                currentLocation += tempBytes.Length;
            }

            // Never retain complete zero byte packages because they don't actually get flushed out
            // with the GC and ultimately contribute to a memory leak.
            if (composedBytes.Length == 0)
            {
                _numberBadFrames++;
                return returnBytes;
            }

            returnBytes = composedBytes;
            return returnBytes;
        }
    }
}
