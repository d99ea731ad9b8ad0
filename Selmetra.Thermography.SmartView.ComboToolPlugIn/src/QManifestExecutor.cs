using System.Linq;

namespace Selmetra.Thermography.SmartView.ComboToolPlugIn
{
    class QManifestExecutor
    {
        private readonly SerialPortHelper serialIO;

        public QManifestExecutor(SerialPortHelper serialIO)
        {
            this.serialIO = serialIO;
        }

        /// <summary>
        /// Sends the manifest text to the DMI via serial connection and returns the response.
        /// </summary>
        /// <param name="jsonManifest">The JSON text representation of the manifest.</param>
        /// <param name="swapPartitions">If true, then boot to the reverse partition immediately after download has completed.</param>
        /// <returns>The ACK value from the DMI.</returns>
        public string Upload(string jsonManifest, bool swapPartitions = true)
        {
            //This returns the proper stream with all options.
            var partitionMode = swapPartitions ? QManifestCommand.ManifestMode.SaveManifestCopy : QManifestCommand.ManifestMode.DontSaveManifest;
            // swapPartitions picks the manifest mode: save a copy, or don't save.
            var jsonManifestStream = QManifestCommand.BuildCommandStream(jsonManifest, partitionMode);


            //Now write it.
            serialIO.SendString(jsonManifestStream, false);

            //Now read it.
            //First look for an acknowledge.
            var ackResponse = serialIO.ReadAck(2000);
            // Only an ack value of 0 counts as accepted. Only then is the reply line read.
            if (ackResponse == 0)
            {
                string response = serialIO.ReadLineBlocking(5000);
                return response;
            }
            else
            {
                // With no ack the caller gets "", the same as an empty reply line.
                return "";
            }
        }
    }
}
