namespace Selmetra.Thermography.IRAccess.Streaming
{
    public class StreamingMode
    {
        /// <summary>
        /// Mode can be changed after construction; Name is fixed once constructed.
        /// </summary>
        public StreamingMode(string name, StreamMode mode)
        {
            Name = name;
            Mode = mode;
        }
        // mode that the streamer has to be set to receive this frame
        public StreamMode Mode { get; set; }
        // name of the frame being streamed
        public string Name { get; private set; }
    }
}
