// Stand-in for Crestron's SIMPL# CrestronIO streams: the System.IO ones under Crestron's names.
namespace Crestron.SimplSharp.CrestronIO
{
    public class MemoryStream : System.IO.MemoryStream
    {
        public MemoryStream() { }

        public MemoryStream(byte[] buffer) : base(buffer) { }
    }

    public class StreamReader : System.IO.StreamReader
    {
        public StreamReader(System.IO.Stream stream) : base(stream) { }
    }

    public class StreamWriter : System.IO.StreamWriter
    {
        public StreamWriter(System.IO.Stream stream) : base(stream) { }
    }
}
