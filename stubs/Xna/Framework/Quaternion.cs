// Stands in for XNA 3.1's Quaternion; the maths are real (XNA 3.1 semantics: q1 * q2 is the
// Hamilton product, q1 / q2 = q1 * Inverse(q2)).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Holds a rotation as four public float fields and provides normalisation, inversion,
    /// construction from an axis and angle or from a rotation matrix, Hamilton products and
    /// spherical blending. Unlike XNA's Quaternion, it overrides neither Equals nor GetHashCode. It
    /// also lacks members such as Conjugate, Dot, Length, Lerp, Concatenate and the addition,
    /// subtraction and negation operators.
    /// </summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        private static readonly Quaternion identity = new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Identity { get { return identity; } }

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public void Normalize()
        {
            float inv = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            X *= inv;
            Y *= inv;
            Z *= inv;
            W *= inv;
        }

        public static Quaternion Inverse(Quaternion quaternion)
        {
            float inv = 1f / (quaternion.X * quaternion.X + quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z + quaternion.W * quaternion.W);
            Quaternion result;
            result.X = -quaternion.X * inv;
            result.Y = -quaternion.Y * inv;
            result.Z = -quaternion.Z * inv;
            result.W = quaternion.W * inv;
            return result;
        }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            Quaternion result;
            CreateFromAxisAngle(ref axis, angle, out result);
            return result;
        }

        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            float half = angle * 0.5f;
            float sin = (float)Math.Sin(half);
            float cos = (float)Math.Cos(half);
            result.X = axis.X * sin;
            result.Y = axis.Y * sin;
            result.Z = axis.Z * sin;
            result.W = cos;
        }

        public static Quaternion CreateFromRotationMatrix(Matrix matrix)
        {
            Quaternion result;
            CreateFromRotationMatrix(ref matrix, out result);
            return result;
        }

        public static void CreateFromRotationMatrix(ref Matrix matrix, out Quaternion result)
        {
            float trace = matrix.M11 + matrix.M22 + matrix.M33;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f);
                result.W = s * 0.5f;
                s = 0.5f / s;
                result.X = (matrix.M23 - matrix.M32) * s;
                result.Y = (matrix.M31 - matrix.M13) * s;
                result.Z = (matrix.M12 - matrix.M21) * s;
            }
            else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
            {
                float s = (float)Math.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
                float inv = 0.5f / s;
                result.X = 0.5f * s;
                result.Y = (matrix.M12 + matrix.M21) * inv;
                result.Z = (matrix.M13 + matrix.M31) * inv;
                result.W = (matrix.M23 - matrix.M32) * inv;
            }
            else if (matrix.M22 > matrix.M33)
            {
                float s = (float)Math.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
                float inv = 0.5f / s;
                result.X = (matrix.M21 + matrix.M12) * inv;
                result.Y = 0.5f * s;
                result.Z = (matrix.M32 + matrix.M23) * inv;
                result.W = (matrix.M31 - matrix.M13) * inv;
            }
            else
            {
                float s = (float)Math.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
                float inv = 0.5f / s;
                result.X = (matrix.M31 + matrix.M13) * inv;
                result.Y = (matrix.M32 + matrix.M23) * inv;
                result.Z = 0.5f * s;
                result.W = (matrix.M12 - matrix.M21) * inv;
            }
        }

        public static void Multiply(ref Quaternion quaternion1, ref Quaternion quaternion2, out Quaternion result)
        {
            float x1 = quaternion1.X, y1 = quaternion1.Y, z1 = quaternion1.Z, w1 = quaternion1.W;
            float x2 = quaternion2.X, y2 = quaternion2.Y, z2 = quaternion2.Z, w2 = quaternion2.W;
            float cx = y1 * z2 - z1 * y2;
            float cy = z1 * x2 - x1 * z2;
            float cz = x1 * y2 - y1 * x2;
            float dot = x1 * x2 + y1 * y2 + z1 * z2;
            result.X = x1 * w2 + x2 * w1 + cx;
            result.Y = y1 * w2 + y2 * w1 + cy;
            result.Z = z1 * w2 + z2 * w1 + cz;
            result.W = w1 * w2 - dot;
        }

        public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            Quaternion result;
            Slerp(ref quaternion1, ref quaternion2, amount, out result);
            return result;
        }

        // Takes the shorter arc; falls back to linear blending when the two are nearly equal.
        public static void Slerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            float w1, w2;
            float cos = quaternion1.X * quaternion2.X + quaternion1.Y * quaternion2.Y + quaternion1.Z * quaternion2.Z + quaternion1.W * quaternion2.W;
            bool flip = false;
            if (cos < 0f)
            {
                flip = true;
                cos = -cos;
            }
            if (cos > 0.999999f)
            {
                w1 = 1f - amount;
                w2 = flip ? -amount : amount;
            }
            else
            {
                float omega = (float)Math.Acos(cos);
                float invSin = (float)(1.0 / Math.Sin(omega));
                w1 = (float)Math.Sin((1f - amount) * omega) * invSin;
                w2 = flip ? (float)-Math.Sin(amount * omega) * invSin : (float)Math.Sin(amount * omega) * invSin;
            }
            result.X = w1 * quaternion1.X + w2 * quaternion2.X;
            result.Y = w1 * quaternion1.Y + w2 * quaternion2.Y;
            result.Z = w1 * quaternion1.Z + w2 * quaternion2.Z;
            result.W = w1 * quaternion1.W + w2 * quaternion2.W;
        }

        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2)
        {
            Quaternion result;
            Multiply(ref quaternion1, ref quaternion2, out result);
            return result;
        }

        public static Quaternion operator /(Quaternion quaternion1, Quaternion quaternion2)
        {
            Quaternion inverse = Inverse(quaternion2);
            Quaternion result;
            Multiply(ref quaternion1, ref inverse, out result);
            return result;
        }
    }
}
