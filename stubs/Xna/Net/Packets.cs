// Stands in for XNA 3.1's PacketWriter and PacketReader: a BinaryWriter and a BinaryReader over a
// growable in-memory buffer.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// XNA's packet writer and reader also handle Vector3, Matrix and Quaternion values; these do
    /// not.
    /// </summary>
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
    }
}
