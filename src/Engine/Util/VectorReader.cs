/*
 * Reads Vector2, Vector3 and Vector4 values as consecutive floats, either from a BinaryReader
 * through FloatReader or, for Vector3, straight from a byte buffer. The ref overloads fill an
 * existing vector; the others return a new one.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util {

	public class VectorReader {
		private VectorReader() { }

        /// <summary>
        /// Scratch buffer that Read reuses to reorder the four bytes of each float.
        /// </summary>
        private static byte[] f = new byte[4];

		public static void Read2(BinaryReader br, ref Vector2 result) {
            result.X = FloatReader.Read(br);
            result.Y = FloatReader.Read(br);
		}
		public static void Read3(BinaryReader br, ref Vector3 result) {
            result.X = FloatReader.Read(br);
            result.Y = FloatReader.Read(br);
            result.Z = FloatReader.Read(br);
		}
		public static void Read4(BinaryReader br, ref Vector4 result) {
            result.X = FloatReader.Read(br);
            result.Y = FloatReader.Read(br);
            result.Z = FloatReader.Read(br);
            result.W = FloatReader.Read(br);
		}

		public static Vector2 Read2(BinaryReader br) {
			Vector2 v = new Vector2();
            v.X = FloatReader.Read(br);
            v.Y = FloatReader.Read(br);
			return v;
		}
		public static Vector3 Read3(BinaryReader br) {
			Vector3 v = new Vector3();
            v.X = FloatReader.Read(br);
			v.Y = FloatReader.Read(br);
			v.Z = FloatReader.Read(br);
			return v;
		}
		public static Vector4 Read4(BinaryReader br) {
			Vector4 v = new Vector4();
            v.X = FloatReader.Read(br);
            v.Y = FloatReader.Read(br);
            v.Z = FloatReader.Read(br);
            v.W = FloatReader.Read(br);
			return v;
		}


        /// <summary>
        /// Reads three 4-byte floats starting at offset and reverses each group's bytes before
        /// BitConverter.ToSingle, which uses the machine's byte order; on a little-endian machine
        /// this decodes big-endian data. The buffer needs 12 bytes from offset.
        /// </summary>
        internal static void Read(byte[] buffer, int offset, ref Vector3 result) {
            f[0] = buffer[offset + 3];
            f[1] = buffer[offset + 2];
            f[2] = buffer[offset + 1];
            f[3] = buffer[offset];
            result.X = BitConverter.ToSingle(f, 0);

            f[0] = buffer[offset + 4 + 3];
            f[1] = buffer[offset + 4 + 2];
            f[2] = buffer[offset + 4 + 1];
            f[3] = buffer[offset + 4];
            result.Y = BitConverter.ToSingle(f, 0);

            f[0] = buffer[offset + 8 + 3];
            f[1] = buffer[offset + 8 + 2];
            f[2] = buffer[offset + 8 + 1];
            f[3] = buffer[offset + 8];
            result.Z = BitConverter.ToSingle(f, 0);
        }
	}
}
