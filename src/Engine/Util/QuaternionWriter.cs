/*
 * Writes a quaternion to a binary stream as four floats in W, X, Y, Z order, which any reader must
 * follow.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util
{
    public class QuaternionWriter
    {
        private QuaternionWriter() { }

        public static void Write(BinaryWriter bw, ref Quaternion q)
        {
            FloatWriter.Write(bw, q.W);
            FloatWriter.Write(bw, q.X);
            FloatWriter.Write(bw, q.Y);
            FloatWriter.Write(bw, q.Z);
        }
    }
}
