/*
 * Reads big-endian values one after another from a byte array, using a static cursor, offset,
 * shared by every call and every instance. Each reader reads at offset and advances it by the size
 * it consumed, so values must be requested in the order they were written, and Reset starts the
 * next buffer at byte 0. Multi-byte values are reversed into the static scratch buffer flip before
 * System.BitConverter reads it in host order, which gives the right value on a little-endian
 * machine. Because offset and flip are static, only one buffer can be parsed at a time. A read
 * that runs past the end of the array throws before offset advances.
 */
using Microsoft.Xna.Framework;
using System;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// BitConverter specifically for InputPacket
    /// </summary>
    public class BitConvert
    {
        /// <summary>
        /// Shared scratch space for the reversed bytes: 16-bit reads use the first 2 bytes, 32-bit
        /// reads the first 4, and BitToULong all 8.
        /// </summary>
        static byte[] flip = new byte[8];

        static int calls = 0;

        /// <summary>
        /// Cursor into whichever array is passed; it is not tied to any particular array, so it
        /// carries over from one call to the next until Reset.
        /// </summary>
        private static int offset = 0;

        public BitConvert()
        {
            // Constructing an instance resets the shared cursor, which restarts any parse in
            // progress.
            offset = 0;
        }

        /// <summary>
        /// Returns start position to 0
        /// </summary>
        public static void Reset()
        {
            offset = 0;
        }

        /// <summary>
        /// Converts the bit at the current position to a string
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static string BitToString(byte[] data)
        {
            calls++;
            string ret = System.String.Empty;
            // The string is length-prefixed: the byte at offset gives the count N (0 to 255),
            // followed by N bytes, each widened to a char with the same code. The bytes 3, 'a',
            // 'b', 'c' yield "abc", and a prefix of 0 yields an empty string.
            for (int x = 0; x < data[offset]; x++)
            {
                ret += (char)data[offset + 1 + x];
            }
            // Advances past the prefix and the N characters, so "abc" moves the cursor by 4.
            offset += (data[offset] + 1);
            return ret;
        }

        /// <summary>
        /// Converts the bit at the current position to an Int
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static int BitToInt(byte[] data)
        {
            calls++;
            // The bytes are reversed: 00 00 01 02 becomes 02 01 00 00, which reads as 258 on a
            // little-endian host.
            flip[0] = data[offset + 3];
            flip[1] = data[offset + 2];
            flip[2] = data[offset + 1];
            flip[3] = data[offset];
            offset += 4;
            return System.BitConverter.ToInt32(flip, 0);
        }

        /// <summary>
        /// Returns a byte at the current position
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static byte Byte(byte[] data)
        {
            calls++;
            // A single byte needs no reordering.
            byte val = data[offset];
            offset++;
            return val;
        }

        /// <summary>
        /// Converts the bit at the current position to a short
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static short BitToInt16(byte[] data)
        {
            calls++;
            // Flip bytes for Big Endian conversion
            flip[0] = data[offset + 1];
            flip[1] = data[offset];
            offset += 2;
            return System.BitConverter.ToInt16(flip, 0);
        }

        public static ulong BitToULong(byte[] data)
        {
            calls++;
            // Flip bytes for Big Endian conversion
            flip[0] = data[offset + 7];
            flip[1] = data[offset + 6];
            flip[2] = data[offset + 5];
            flip[3] = data[offset + 4];
            flip[4] = data[offset + 3];
            flip[5] = data[offset + 2];
            flip[6] = data[offset + 1];
            flip[7] = data[offset];
            offset += 8;
            return System.BitConverter.ToUInt64(flip, 0);
        }

        /// <summary>
        /// Converts the bit at the current position to a Float
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static float BitToFloat(byte[] data)
        {
            calls++;
            // Flip bytes for Big Endian conversion
            flip[0] = data[offset + 3];
            flip[1] = data[offset + 2];
            flip[2] = data[offset + 1];
            flip[3] = data[offset];
            offset += 4;
            return System.BitConverter.ToSingle(flip, 0);
        }

        /// <summary>
        /// Converts convert data at the current position up to 12 bytes to a Vector3 by reference
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static void BitToVector3(byte[] data, ref Vector3 result)
        {
            calls++;
            // X, Y and Z are three consecutive 4-byte floats, and all three are read relative to
            // the starting offset.
            flip[0] = data[offset + 3]; //12
            flip[1] = data[offset + 2]; //13
            flip[2] = data[offset + 1]; //14
            flip[3] = data[offset];     //15
            result.X = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3]; //16
            flip[1] = data[offset + 4 + 2]; //17
            flip[2] = data[offset + 4 + 1]; //18
            flip[3] = data[offset + 4];     //19
            result.Y = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 8 + 3]; //20
            flip[1] = data[offset + 8 + 2]; //21
            flip[2] = data[offset + 8 + 1]; //22
            flip[3] = data[offset + 8];     //23
            result.Z = System.BitConverter.ToSingle(flip, 0);
            // The cursor only advances after all three components are read; if the array is too
            // short, result may already hold new X or Y values while offset stays put.
            offset += 12;
        }

        /// <summary>
        /// Converts convert data at the current position up to 8 bytes to a Vector2
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static Vector2 BitToVector2(byte[] data)
        {
            calls++;
            Vector2 result = new Vector2();
            // Two consecutive floats, X then Y, 8 bytes in all.
            flip[0] = data[offset + 3];
            flip[1] = data[offset + 2];
            flip[2] = data[offset + 1];
            flip[3] = data[offset];
            result.X = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3];
            flip[1] = data[offset + 4 + 2];
            flip[2] = data[offset + 4 + 1];
            flip[3] = data[offset + 4];
            result.Y = System.BitConverter.ToSingle(flip, 0);
            offset += 8;
            return result;
        }

        /// <summary>
        /// Converts convert data at the current position up to 12 bytes to a Vector3
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static Vector3 BitToVector3(byte[] data)
        {
            calls++;
            Vector3 result = new Vector3();
            // Same 12-byte layout as the ref overload, but the result is returned by value.
            flip[0] = data[offset + 3]; //12
            flip[1] = data[offset + 2]; //13
            flip[2] = data[offset + 1]; //14
            flip[3] = data[offset];     //15
            result.X = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3]; //16
            flip[1] = data[offset + 4 + 2]; //17
            flip[2] = data[offset + 4 + 1]; //18
            flip[3] = data[offset + 4];     //19
            result.Y = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 8 + 3]; //20
            flip[1] = data[offset + 8 + 2]; //21
            flip[2] = data[offset + 8 + 1]; //22
            flip[3] = data[offset + 8];     //23
            result.Z = System.BitConverter.ToSingle(flip, 0);
            offset += 12;
            return result;
        }

        /// <summary>
        /// Converts convert data at the current position up to 16 bytes to a Vector4
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static Vector4 BitToVector4(byte[] data)
        {
            calls++;
            Vector4 result = new Vector4();
            // Four consecutive floats in the order X, Y, Z, W, 16 bytes in all.
            flip[0] = data[offset + 3];
            flip[1] = data[offset + 2];
            flip[2] = data[offset + 1];
            flip[3] = data[offset];
            result.X = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3];
            flip[1] = data[offset + 4 + 2];
            flip[2] = data[offset + 4 + 1];
            flip[3] = data[offset + 4];
            result.Y = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 8 + 3];
            flip[1] = data[offset + 8 + 2];
            flip[2] = data[offset + 8 + 1];
            flip[3] = data[offset + 8];
            result.Z = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 12 + 3];
            flip[1] = data[offset + 12 + 2];
            flip[2] = data[offset + 12 + 1];
            flip[3] = data[offset + 12];
            result.W = System.BitConverter.ToSingle(flip, 0);
            offset += 16;
            return result;
        }

        /// <summary>
        /// Converts convert data at the current position up to 16 bytes to a ref quaternion
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static void BitToQuaternion(byte[] data, ref Quaternion result)
        {
            calls++;
            // The quaternion is stored with W first, followed by X, Y and Z, unlike the X, Y, Z, W
            // order of BitToVector4.
            flip[0] = data[offset + 3]; //16 + 0
            flip[1] = data[offset + 2]; //17 + 0
            flip[2] = data[offset + 1]; //18 + 0
            flip[3] = data[offset];     //19 + 0
            result.W = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3]; //16 + 4
            flip[1] = data[offset + 4 + 2]; //17 + 4
            flip[2] = data[offset + 4 + 1]; //18 + 4
            flip[3] = data[offset + 4];     //19 + 4
            result.X = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 8 + 3]; //16 + 8
            flip[1] = data[offset + 8 + 2]; //17 + 8
            flip[2] = data[offset + 8 + 1]; //18 + 8
            flip[3] = data[offset + 8];     //19 + 8
            result.Y = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 12 + 3]; //16 + 12
            flip[1] = data[offset + 12 + 2]; //17 + 12
            flip[2] = data[offset + 12 + 1]; //18 + 12
            flip[3] = data[offset + 12];     //19 + 12
            result.Z = System.BitConverter.ToSingle(flip, 0);
            offset += 16;
        }

        /// <summary>
        /// Converts convert data at the current position to a ref Matrix
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static void BitToMatrix(byte[] data, ref Matrix result)
        {
            calls++;
            // Sixteen floats, row by row from M11 to M44, 64 bytes in all; element Mrc starts at
            // offset + ((r-1)·4 + (c-1))·4, so M23 starts at 24 and M41 at 48.
            flip[0] = data[offset + 3];
            flip[1] = data[offset + 2];
            flip[2] = data[offset + 1];
            flip[3] = data[offset];
            result.M11 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3];
            flip[1] = data[offset + 4 + 2];
            flip[2] = data[offset + 4 + 1];
            flip[3] = data[offset + 4];
            result.M12 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 8 + 3];
            flip[1] = data[offset + 8 + 2];
            flip[2] = data[offset + 8 + 1];
            flip[3] = data[offset + 8];
            result.M13 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 12 + 3];
            flip[1] = data[offset + 12 + 2];
            flip[2] = data[offset + 12 + 1];
            flip[3] = data[offset + 12];
            result.M14 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 16 + 3];
            flip[1] = data[offset + 16 + 2];
            flip[2] = data[offset + 16 + 1];
            flip[3] = data[offset + 16];
            result.M21 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 20 + 3];
            flip[1] = data[offset + 20 + 2];
            flip[2] = data[offset + 20 + 1];
            flip[3] = data[offset + 20];
            result.M22 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 24 + 3];
            flip[1] = data[offset + 24 + 2];
            flip[2] = data[offset + 24 + 1];
            flip[3] = data[offset + 24];
            result.M23 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 28 + 3];
            flip[1] = data[offset + 28 + 2];
            flip[2] = data[offset + 28 + 1];
            flip[3] = data[offset + 28];
            result.M24 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 32 + 3];
            flip[1] = data[offset + 32 + 2];
            flip[2] = data[offset + 32 + 1];
            flip[3] = data[offset + 32];
            result.M31 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 36 + 3];
            flip[1] = data[offset + 36 + 2];
            flip[2] = data[offset + 36 + 1];
            flip[3] = data[offset + 36];
            result.M32 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 40 + 3];
            flip[1] = data[offset + 40 + 2];
            flip[2] = data[offset + 40 + 1];
            flip[3] = data[offset + 40];
            result.M33 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 44 + 3];
            flip[1] = data[offset + 44 + 2];
            flip[2] = data[offset + 44 + 1];
            flip[3] = data[offset + 44];
            result.M34 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 48 + 3];
            flip[1] = data[offset + 48 + 2];
            flip[2] = data[offset + 48 + 1];
            flip[3] = data[offset + 48];
            result.M41 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 52 + 3];
            flip[1] = data[offset + 52 + 2];
            flip[2] = data[offset + 52 + 1];
            flip[3] = data[offset + 52];
            result.M42 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 56 + 3];
            flip[1] = data[offset + 56 + 2];
            flip[2] = data[offset + 56 + 1];
            flip[3] = data[offset + 56];
            result.M43 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 60 + 3];
            flip[1] = data[offset + 60 + 2];
            flip[2] = data[offset + 60 + 1];
            flip[3] = data[offset + 60];
            result.M44 = System.BitConverter.ToSingle(flip, 0);
            // If the array is too short, the fields read so far are already written into result
            // but offset is left unchanged.
            offset += 64;
        }

        /// <summary>
        /// Converts convert data at the current position to a Matrix
        /// </summary>
        /// <param name="data">Bit Data</param>
        public static Matrix BitToMatrix(byte[] data)
        {
            calls++;
            Matrix result = new Matrix();
            // Same 64-byte row-major layout as the ref overload, but the result is returned by
            // value.
            flip[0] = data[offset + 3];
            flip[1] = data[offset + 2];
            flip[2] = data[offset + 1];
            flip[3] = data[offset];
            result.M11 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 4 + 3];
            flip[1] = data[offset + 4 + 2];
            flip[2] = data[offset + 4 + 1];
            flip[3] = data[offset + 4];
            result.M12 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 8 + 3];
            flip[1] = data[offset + 8 + 2];
            flip[2] = data[offset + 8 + 1];
            flip[3] = data[offset + 8];
            result.M13 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 12 + 3];
            flip[1] = data[offset + 12 + 2];
            flip[2] = data[offset + 12 + 1];
            flip[3] = data[offset + 12];
            result.M14 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 16 + 3];
            flip[1] = data[offset + 16 + 2];
            flip[2] = data[offset + 16 + 1];
            flip[3] = data[offset + 16];
            result.M21 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 20 + 3];
            flip[1] = data[offset + 20 + 2];
            flip[2] = data[offset + 20 + 1];
            flip[3] = data[offset + 20];
            result.M22 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 24 + 3];
            flip[1] = data[offset + 24 + 2];
            flip[2] = data[offset + 24 + 1];
            flip[3] = data[offset + 24];
            result.M23 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 28 + 3];
            flip[1] = data[offset + 28 + 2];
            flip[2] = data[offset + 28 + 1];
            flip[3] = data[offset + 28];
            result.M24 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 32 + 3];
            flip[1] = data[offset + 32 + 2];
            flip[2] = data[offset + 32 + 1];
            flip[3] = data[offset + 32];
            result.M31 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 36 + 3];
            flip[1] = data[offset + 36 + 2];
            flip[2] = data[offset + 36 + 1];
            flip[3] = data[offset + 36];
            result.M32 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 40 + 3];
            flip[1] = data[offset + 40 + 2];
            flip[2] = data[offset + 40 + 1];
            flip[3] = data[offset + 40];
            result.M33 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 44 + 3];
            flip[1] = data[offset + 44 + 2];
            flip[2] = data[offset + 44 + 1];
            flip[3] = data[offset + 44];
            result.M34 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 48 + 3];
            flip[1] = data[offset + 48 + 2];
            flip[2] = data[offset + 48 + 1];
            flip[3] = data[offset + 48];
            result.M41 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 52 + 3];
            flip[1] = data[offset + 52 + 2];
            flip[2] = data[offset + 52 + 1];
            flip[3] = data[offset + 52];
            result.M42 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 56 + 3];
            flip[1] = data[offset + 56 + 2];
            flip[2] = data[offset + 56 + 1];
            flip[3] = data[offset + 56];
            result.M43 = System.BitConverter.ToSingle(flip, 0);
            flip[0] = data[offset + 60 + 3];
            flip[1] = data[offset + 60 + 2];
            flip[2] = data[offset + 60 + 1];
            flip[3] = data[offset + 60];
            result.M44 = System.BitConverter.ToSingle(flip, 0);
            offset += 64;
            return result;
        }
    }
}
