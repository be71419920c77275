/*
 * Converts XNA matrices to and from a flat 64-byte form: sixteen 4-byte floats in row order, M11,
 * M12, M13, M14, then M21 through M44. MatrixWriter hands each element to FloatWriter in that
 * order. MatrixReader rebuilds a Matrix from a BinaryReader or from a byte array at an offset.
 * Every reader path reverses the four bytes of each element before calling BitConverter.ToSingle,
 * so the stored byte order is the reverse of the machine's, which is big-endian on little-endian
 * hardware. A matrix only round-trips if FloatWriter emits bytes in that reversed order and the
 * writer and readers keep the same element order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// Writes matrices to a BinaryWriter.
    /// </summary>
    public class MatrixWriter // Now only writes Matrices, and not floats, vectors and quaternions.
    {
        /// <summary>
        /// The private constructor stops outside code from creating an instance, so the class is
        /// used only through its static Write overloads.
        /// </summary>
        private MatrixWriter()
        {
        }

        /// <summary>
        /// Writes a matrix in row order to the stream (big endian!!!)
        /// </summary>
        /// <param name="bw">Stream to which Matrix will be written</param>
        /// <param name="m">Matrix to write</param>
        public static void Write(BinaryWriter bw, Matrix m)
        {
            // Matrix is a struct, so m is already a copy here. Passing it on by reference means
            // both overloads share one element order and one byte format.
            Write(bw, ref m);
        }

        /// <summary>
        /// Writes a matrix in row order to the stream (big endian!!!)
        /// </summary>
        /// <param name="bw">Stream to which Matrix will be written</param>
        /// <param name="m">Matrix to write</param>
        public static void Write(BinaryWriter bw, ref Matrix m)
        {
            // The sixteen writes below must stay in the same order as the reader's field
            // assignments, M11 first and M44 last, row by row. Swapping any two would transpose or
            // scramble the matrix on the reading side without any error. Each element takes 4
            // bytes, so a full matrix occupies 64.
            FloatWriter.Write(bw, m.M11);
            FloatWriter.Write(bw, m.M12);
            FloatWriter.Write(bw, m.M13);
            FloatWriter.Write(bw, m.M14);
            FloatWriter.Write(bw, m.M21);
            FloatWriter.Write(bw, m.M22);
            FloatWriter.Write(bw, m.M23);
            FloatWriter.Write(bw, m.M24);
            FloatWriter.Write(bw, m.M31);
            FloatWriter.Write(bw, m.M32);
            FloatWriter.Write(bw, m.M33);
            FloatWriter.Write(bw, m.M34);
            FloatWriter.Write(bw, m.M41);
            FloatWriter.Write(bw, m.M42);
            FloatWriter.Write(bw, m.M43);
            FloatWriter.Write(bw, m.M44);
        }
    }

    /// <summary>
    /// Reads matrices from a BinaryReader or a byte buffer.
    /// </summary>
    public class MatrixReader // Now only reads Matrices and not floats, vectors or quaternions.
    {
        #region private members

        /// <summary>
        /// As with MatrixWriter, the private constructor leaves only the static Read overloads
        /// usable.
        /// </summary>
        private MatrixReader()
        {
        }

        /// <summary>
        /// Scratch buffer shared by every call to the byte-array overload. Each element conversion
        /// overwrites all four bytes before BitConverter reads them, so no value carries over from
        /// the previous element or the previous call.
        /// </summary>
        private static byte[] fourBytes = new byte[4];

        #endregion private members

        #region public methods

        /// <summary>
        /// Reads a Matrix from the stream (MUST be written in row-order) also converts from
        /// big endian byte order to little endian
        /// </summary>
        /// <param name="br">Stream working with us, used to read the Matrix from it</param>
        public static void Read(BinaryReader br, ref Matrix result)
        {
            // Sixteen elements of 4 bytes each make up the 64 bytes of one matrix.
            byte[] buffer = new byte[64];
            // ReadBytes reads until 64 bytes arrive or the stream ends; on a short stream the unread
            // bytes stay zero and the matching elements read as 0.
            br.ReadBytes(64).CopyTo(buffer, 0);

            // Holds one element with its bytes reversed, so that BitConverter.ToSingle reads it in
            // the machine's byte order.
            byte[] tmp = new byte[4];
            // i is the element index, running from 0 to 15, and i * 4 is that element's first byte
            // in buffer. It is incremented after each field so every block reads the next element.
            int i = 0;

            // Example: for i = 0, buffer bytes 0, 1, 2, 3 go to tmp positions 3, 2, 1, 0. If the
            // stream held 3F 80 00 00, tmp becomes 00 00 80 3F, which a little-endian BitConverter
            // reads as 1.0f.
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // ToSingle reads the four bytes starting at index 0 of tmp as one IEEE 754 single.
            result.M11 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M12 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M13 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M14 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // Index 4 starts the second row, so bytes 16 to 19 become M21.
            result.M21 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M22 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M23 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M24 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // The third row begins at i = 8, with bytes 32 to 35.
            result.M31 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M32 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M33 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M34 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // The fourth row begins at i = 12, with bytes 48 to 51. In an XNA matrix, M41 to M43
            // of this row hold the translation.
            result.M41 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M42 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            result.M43 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // Last element, i = 15, from bytes 60 to 63. Every field of result has now been
            // replaced, so nothing from the caller's incoming value survives.
            result.M44 = BitConverter.ToSingle(tmp, 0);
        }

        /// <summary>
        /// Reads a Matrix from the stream (MUST be written in row-order) also converts from
        /// big endian byte order to little endian
        /// </summary>
        /// <param name="br">Stream working with us, used to read the Matrix from it</param>
        public static Matrix Read(BinaryReader br)
        {
            // Each of the sixteen fields is overwritten below, so the returned value depends only
            // on the bytes read.
            Matrix m = new Matrix();

            // This overload uses the same 64-byte layout and element order as the ref overload.
            // The two bodies must stay in step, or a matrix written once would read back
            // differently depending on which overload the caller picks.
            byte[] buffer = new byte[64];
            // As in the ref overload, a stream that ends early leaves zeros instead of throwing.
            br.ReadBytes(64).CopyTo(buffer, 0);

            // A fresh 4-byte buffer is created per call here, unlike the shared fourBytes used by
            // the byte-array overload.
            byte[] tmp = new byte[4];
            int i = 0;

            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // M11 comes from bytes 0 to 3, decoded exactly as in the ref overload.
            m.M11 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M12 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M13 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M14 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // i = 4, the start of the second row.
            m.M21 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M22 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M23 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M24 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            // i = 8, the start of the third row.
            m.M31 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M32 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M33 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M34 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M41 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M42 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M43 = BitConverter.ToSingle(tmp, 0);
            i++;
            tmp[0] = buffer[i * 4 + 3];
            tmp[1] = buffer[i * 4 + 2];
            tmp[2] = buffer[i * 4 + 1];
            tmp[3] = buffer[i * 4];
            m.M44 = BitConverter.ToSingle(tmp, 0);

            // Matrix is a struct, so the caller receives a copy of m.
            return m;
        }

        /// <summary>
        /// Decodes one matrix from buffer starting at offset and touches no stream position. The
        /// caller must supply at least offset + 64 bytes; otherwise an index past the end throws
        /// IndexOutOfRangeException. To read consecutive matrices, advance offset by 64 each time.
        /// </summary>
        internal static void Read(byte[] buffer, int offset, ref Matrix result)
        {
            // Element k sits at offset + 4k, and its bytes are reversed into fourBytes the same
            // way as in the stream overloads. Example: with offset 128, M11 uses bytes 128 to 131
            // and M44 uses bytes 188 to 191.
            fourBytes[0] = buffer[offset + 3];
            fourBytes[1] = buffer[offset + 2];
            fourBytes[2] = buffer[offset + 1];
            fourBytes[3] = buffer[offset];
            result.M11 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 4 + 3];
            fourBytes[1] = buffer[offset + 4 + 2];
            fourBytes[2] = buffer[offset + 4 + 1];
            fourBytes[3] = buffer[offset + 4];
            result.M12 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 8 + 3];
            fourBytes[1] = buffer[offset + 8 + 2];
            fourBytes[2] = buffer[offset + 8 + 1];
            fourBytes[3] = buffer[offset + 8];
            result.M13 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 12 + 3];
            fourBytes[1] = buffer[offset + 12 + 2];
            fourBytes[2] = buffer[offset + 12 + 1];
            fourBytes[3] = buffer[offset + 12];
            result.M14 = BitConverter.ToSingle(fourBytes, 0);

            // offset + 16 opens the second row, M21 to M24.
            fourBytes[0] = buffer[offset + 16 + 3];
            fourBytes[1] = buffer[offset + 16 + 2];
            fourBytes[2] = buffer[offset + 16 + 1];
            fourBytes[3] = buffer[offset + 16];
            result.M21 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 20 + 3];
            fourBytes[1] = buffer[offset + 20 + 2];
            fourBytes[2] = buffer[offset + 20 + 1];
            fourBytes[3] = buffer[offset + 20];
            result.M22 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 24 + 3];
            fourBytes[1] = buffer[offset + 24 + 2];
            fourBytes[2] = buffer[offset + 24 + 1];
            fourBytes[3] = buffer[offset + 24];
            result.M23 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 28 + 3];
            fourBytes[1] = buffer[offset + 28 + 2];
            fourBytes[2] = buffer[offset + 28 + 1];
            fourBytes[3] = buffer[offset + 28];
            result.M24 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 32 + 3];
            fourBytes[1] = buffer[offset + 32 + 2];
            fourBytes[2] = buffer[offset + 32 + 1];
            fourBytes[3] = buffer[offset + 32];
            result.M31 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 36 + 3];
            fourBytes[1] = buffer[offset + 36 + 2];
            fourBytes[2] = buffer[offset + 36 + 1];
            fourBytes[3] = buffer[offset + 36];
            result.M32 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 40 + 3];
            fourBytes[1] = buffer[offset + 40 + 2];
            fourBytes[2] = buffer[offset + 40 + 1];
            fourBytes[3] = buffer[offset + 40];
            result.M33 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 44 + 3];
            fourBytes[1] = buffer[offset + 44 + 2];
            fourBytes[2] = buffer[offset + 44 + 1];
            fourBytes[3] = buffer[offset + 44];
            result.M34 = BitConverter.ToSingle(fourBytes, 0);

            // offset + 48 opens the fourth row, M41 to M44.
            fourBytes[0] = buffer[offset + 48 + 3];
            fourBytes[1] = buffer[offset + 48 + 2];
            fourBytes[2] = buffer[offset + 48 + 1];
            fourBytes[3] = buffer[offset + 48];
            result.M41 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 52 + 3];
            fourBytes[1] = buffer[offset + 52 + 2];
            fourBytes[2] = buffer[offset + 52 + 1];
            fourBytes[3] = buffer[offset + 52];
            result.M42 = BitConverter.ToSingle(fourBytes, 0);

            fourBytes[0] = buffer[offset + 56 + 3];
            fourBytes[1] = buffer[offset + 56 + 2];
            fourBytes[2] = buffer[offset + 56 + 1];
            fourBytes[3] = buffer[offset + 56];
            result.M43 = BitConverter.ToSingle(fourBytes, 0);

            // The last element starts at offset + 60, so the read ends at byte offset + 63.
            fourBytes[0] = buffer[offset + 60 + 3];
            fourBytes[1] = buffer[offset + 60 + 2];
            fourBytes[2] = buffer[offset + 60 + 1];
            fourBytes[3] = buffer[offset + 60];
            result.M44 = BitConverter.ToSingle(fourBytes, 0);
        }

        #endregion public methods
    }
}
