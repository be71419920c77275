// Stands in for XNA 3.1's Vector4; the maths are real (XNA 3.1 semantics).
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Vector4, this stub has no == or != operators and does not override Equals.
    /// </summary>
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        private static readonly Vector4 zero = new Vector4(0f, 0f, 0f, 0f);
        private static readonly Vector4 one = new Vector4(1f, 1f, 1f, 1f);

        public static Vector4 Zero { get { return zero; } }
        public static Vector4 One { get { return one; } }

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4 Lerp(Vector4 value1, Vector4 value2, float amount)
        {
            Vector4 result;
            Lerp(ref value1, ref value2, amount, out result);
            return result;
        }

        public static void Lerp(ref Vector4 value1, ref Vector4 value2, float amount, out Vector4 result)
        {
            result.X = value1.X + (value2.X - value1.X) * amount;
            result.Y = value1.Y + (value2.Y - value1.Y) * amount;
            result.Z = value1.Z + (value2.Z - value1.Z) * amount;
            result.W = value1.W + (value2.W - value1.W) * amount;
        }
    }
}
