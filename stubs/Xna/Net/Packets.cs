// Stands in for XNA 3.1's PacketWriter and PacketReader: a BinaryWriter and a BinaryReader over a
// growable in-memory buffer. A writer's bytes go out with LocalNetworkGamer.SendData, which empties
// it; a reader is filled by LocalNetworkGamer.ReceiveData and reads what was sent.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)this.BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)this.BaseStream.Position; }
            set { this.BaseStream.Position = value; }
        }

        // Hands out the packet's bytes and starts the writer afresh.
        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)this.BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)this.BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)this.BaseStream.Position; }
            set { this.BaseStream.Position = value; }
        }

        // Replaces the reader's content with one received packet, read from its start.
        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)this.BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
