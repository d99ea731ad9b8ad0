/*
 * Uploads a byte array to the device over a SerialPortHelper as a series of PUTFILE commands, each
 * framed with the protocol header from PutFileCommand. The first chunk is sent with truncate mode
 * and later chunks with append mode, so the chunks rebuild the file in order. After each chunk it
 * waits for a reply line and goes on only when that reply parses to 0.
 */
using System.Threading.Tasks;
using System;
using System.Threading;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    public class PutFileExecutor
    {
        SerialPortHelper serialIO;

        public PutFileExecutor(SerialPortHelper serialIO)
        {
            this.serialIO = serialIO;
        }

        /// <summary>
        /// Frames just this chunk, so the byte counts describe bufferSize rather than the whole
        /// file. It returns the reply parsed as an integer, or -1 when no line arrives within 5000
        /// ms or the line does not parse.
        /// </summary>
        private int sendBuffer(string destPath, byte[] buffer, int bufferOffset, int bufferSize, PutFileCommand.WriteMode writeMode)
        {
            //Header
            var commandHeader = PutFileCommand.BuildCommandHeader(destPath, bufferSize, writeMode);
            //Footer
            var commandFooter = PutFileCommand.BuildCommandFooter();
            //The entire total number of bytes... header+footer+filesize
            var protocolHeader = PutFileCommand.BuildProtocolHeader(commandHeader, bufferSize, commandFooter);

            serialIO.SendBytes(protocolHeader);
            serialIO.SendBytes(commandHeader);
            serialIO.SendBytes(buffer, bufferOffset, bufferSize);
            serialIO.SendBytes(commandFooter);

            int size = -1;
            try
                {
                size = Convert.ToInt32(serialIO.ReadLineBlocking(5000));
                }
            catch
                {
                }
            return size;
         }

        /// <summary>
        /// Uploads a file in chunks.  Uploading a file of large size can be time consuming,
        /// so the file is sent asynchronously using this method.
        /// </summary>
        /// <param name="fileData">The raw data to upload as a byte array.</param>
        /// <param name="destPath">Destination path and filename.</param>
        /// <returns></returns>
        public Task<int> UploadAsync(byte[] fileData, string destPath, InProgressHandler progress, int chunkSizeBytes, CancellationToken cancelToken)
        {
            int offset = 0;
            var task = new Task<int>(() =>
               {
                   bool firstMessage = true;
                   var writeMode = PutFileCommand.WriteMode.Truncate;
                   long remainingBytes = fileData.Length;
                   while (remainingBytes > 0)
                       {
                       // For example, 2,500 bytes with 1,000-byte chunks are sent as 1,000
                       // truncate, 1,000 append and 500 append, reporting progress at 1,000, 2,000
                       // and 2,500 and returning 2,500.
                       int transmitSize = (int)System.Math.Min(chunkSizeBytes, remainingBytes);
                       int receiveBytes = sendBuffer(destPath, fileData, offset, transmitSize, writeMode);
                       offset += transmitSize;
                       remainingBytes -= transmitSize;
                       // Any nonzero reply, including -1 from a timeout, stops the upload.
                       // Cancellation is checked only after a chunk succeeds, so at least one
                       // chunk is always sent. An empty array returns 0.
                       if(receiveBytes != 0)
                           {
                           return -1;
                           }
                       progress?.Invoke(this, new UpdateEventArgs(true, offset));
                       if(firstMessage)
                           {
                           firstMessage = false;
                           writeMode = PutFileCommand.WriteMode.Append;
                           }
                       if (cancelToken.IsCancellationRequested)
                           {
                           return -1;
                           }
                       }
                   return offset;
               });
            task.Start();
            return task;
        }
    }
}
