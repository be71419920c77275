using System;
using System.IO;

using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// Reads quaternions stored big-endian in the order W, X, Y, Z, by reversing each 4-byte group
    /// before BitConverter turns it into a float.
    /// </summary>
    public class QuaternionReader
    {
        /// <summary>
        /// These scratch buffers are static and shared, so concurrent calls from several threads
        /// would corrupt each other's results.
        /// </summary>
        private static byte[] f = new byte[4];
        private static byte[] buffer = new byte[16];

        private QuaternionReader()
        {
        }

        /// <summary>
        /// Read a quaternion from the current stream and advances the current position by sixteen bytes.
        /// </summary>
        /// <param name="br">BinaryReader from which to read a quaternion.</param>
        /// <param name="result">The struct to return.</param>
        public static void Read(BinaryReader br, ref Quaternion result)
        {
            // Keeps reading until all 16 bytes have arrived. The loop below runs four times but
            // gives the same result each time.
            byte[] bytes = br.ReadBytes(16);
            if (bytes.Length < 16)
                throw new EndOfStreamException();
            bytes.CopyTo(buffer, 0);
            for (int i = 0; i < 4; i++)
            {
                f[0] = buffer[3];
                f[1] = buffer[2];
                f[2] = buffer[1];
                f[3] = buffer[0];
                result.W = BitConverter.ToSingle(f, 0);
                f[0] = buffer[7];
                f[1] = buffer[6];
                f[2] = buffer[5];
                f[3] = buffer[4];
                result.X = BitConverter.ToSingle(f, 0);
                f[0] = buffer[11];
                f[1] = buffer[10];
                f[2] = buffer[9];
                f[3] = buffer[8];
                result.Y = BitConverter.ToSingle(f, 0);
                f[0] = buffer[15];
                f[1] = buffer[14];
                f[2] = buffer[13];
                f[3] = buffer[12];
                result.Z = BitConverter.ToSingle(f, 0);
            }
            return;
        }

        /// <summary>
        /// Buffered read for keyframes
        /// </summary>
        /// <param name="buffer">The buffer to read from.</param>
        /// <param name="offset">The offset, in array elements, where the read begins.</param>
        /// <param name="result">The quaternion to return.</param>
        internal static void Read(byte[] buffer, int offset, ref Quaternion result)
        {
                // Byte layout at offset: W in 0-3, X in 4-7, Y in 8-11, Z in 12-15, each stored
                // big-endian. The caller must ensure that offset + 16 fits inside buffer.
                f[0] = buffer[offset + 3];
                f[1] = buffer[offset + 2];
                f[2] = buffer[offset + 1];
                f[3] = buffer[offset];
                result.W = BitConverter.ToSingle(f, 0);
                f[0] = buffer[offset + 4 + 3];
                f[1] = buffer[offset + 4 + 2];
                f[2] = buffer[offset + 4 + 1];
                f[3] = buffer[offset + 4];
                result.X = BitConverter.ToSingle(f, 0);
                f[0] = buffer[offset + 8 + 3];
                f[1] = buffer[offset + 8 + 2];
                f[2] = buffer[offset + 8 + 1];
                f[3] = buffer[offset + 8];
                result.Y = BitConverter.ToSingle(f, 0);
                f[0] = buffer[offset + 12 + 3];
                f[1] = buffer[offset + 12 + 2];
                f[2] = buffer[offset + 12 + 1];
                f[3] = buffer[offset + 12];
                result.Z = BitConverter.ToSingle(f, 0);
            return;
        }
    }
}
