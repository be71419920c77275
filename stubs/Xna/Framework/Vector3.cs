// Stands in for XNA 3.1's Vector3; the maths are real (XNA 3.1 semantics, row vectors,
// right-handed with Forward = -Z).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Vector3, this stub overrides neither Equals nor GetHashCode, so Equals(object)
    /// and hashing use ValueType's defaults, while == and != compare the components.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        private static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
        private static readonly Vector3 one = new Vector3(1f, 1f, 1f);
        private static readonly Vector3 unitX = new Vector3(1f, 0f, 0f);
        private static readonly Vector3 unitY = new Vector3(0f, 1f, 0f);
        private static readonly Vector3 unitZ = new Vector3(0f, 0f, 1f);
        private static readonly Vector3 up = new Vector3(0f, 1f, 0f);
        private static readonly Vector3 right = new Vector3(1f, 0f, 0f);
        private static readonly Vector3 forward = new Vector3(0f, 0f, -1f);

        public static Vector3 Zero { get { return zero; } }
        public static Vector3 One { get { return one; } }
        public static Vector3 UnitX { get { return unitX; } }
        public static Vector3 UnitY { get { return unitY; } }
        public static Vector3 UnitZ { get { return unitZ; } }
        public static Vector3 Up { get { return up; } }
        public static Vector3 Right { get { return right; } }
        /// <summary>
        /// XNA also has Down, Left and Backward; only these eight directions exist in this stub.
        /// </summary>
        public static Vector3 Forward { get { return forward; } }

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        // As in XNA, a zero vector becomes NaN.
        public void Normalize()
        {
            float inv = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        public static Vector3 Normalize(Vector3 value)
        {
            Vector3 result;
            Normalize(ref value, out result);
            return result;
        }

        public static void Normalize(ref Vector3 value, out Vector3 result)
        {
            float inv = 1f / (float)Math.Sqrt(value.X * value.X + value.Y * value.Y + value.Z * value.Z);
            result.X = value.X * inv;
            result.Y = value.Y * inv;
            result.Z = value.Z * inv;
        }

        public static Vector3 Cross(Vector3 vector1, Vector3 vector2)
        {
            Vector3 result;
            result.X = vector1.Y * vector2.Z - vector1.Z * vector2.Y;
            result.Y = vector1.Z * vector2.X - vector1.X * vector2.Z;
            result.Z = vector1.X * vector2.Y - vector1.Y * vector2.X;
            return result;
        }

        public static float Dot(Vector3 vector1, Vector3 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        public static float Distance(Vector3 value1, Vector3 value2)
        {
            float dx = value1.X - value2.X;
            float dy = value1.Y - value2.Y;
            float dz = value1.Z - value2.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static float DistanceSquared(Vector3 value1, Vector3 value2)
        {
            float dx = value1.X - value2.X;
            float dy = value1.Y - value2.Y;
            float dz = value1.Z - value2.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            Vector3 result;
            Lerp(ref value1, ref value2, amount, out result);
            return result;
        }

        public static void Lerp(ref Vector3 value1, ref Vector3 value2, float amount, out Vector3 result)
        {
            result.X = value1.X + (value2.X - value1.X) * amount;
            result.Y = value1.Y + (value2.Y - value1.Y) * amount;
            result.Z = value1.Z + (value2.Z - value1.Z) * amount;
        }

        // Cubic Hermite spline through value1 (tangent1) and value2 (tangent2).
        public static Vector3 Hermite(Vector3 value1, Vector3 tangent1, Vector3 value2, Vector3 tangent2, float amount)
        {
            float s2 = amount * amount;
            float s3 = amount * s2;
            float h1 = 2f * s3 - 3f * s2 + 1f;
            float h2 = -2f * s3 + 3f * s2;
            float h3 = s3 - 2f * s2 + amount;
            float h4 = s3 - s2;
            Vector3 result;
            result.X = value1.X * h1 + value2.X * h2 + tangent1.X * h3 + tangent2.X * h4;
            result.Y = value1.Y * h1 + value2.Y * h2 + tangent1.Y * h3 + tangent2.Y * h4;
            result.Z = value1.Z * h1 + value2.Z * h2 + tangent1.Z * h3 + tangent2.Z * h4;
            return result;
        }

        // v - 2 (v . n) n; n is expected to be unit length.
        public static Vector3 Reflect(Vector3 vector, Vector3 normal)
        {
            float d = vector.X * normal.X + vector.Y * normal.Y + vector.Z * normal.Z;
            Vector3 result;
            result.X = vector.X - 2f * d * normal.X;
            result.Y = vector.Y - 2f * d * normal.Y;
            result.Z = vector.Z - 2f * d * normal.Z;
            return result;
        }

        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            Vector3 result;
            Transform(ref position, ref matrix, out result);
            return result;
        }

        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x = position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41;
            float y = position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32 + matrix.M42;
            float z = position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33 + matrix.M43;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3 Transform(Vector3 value, Quaternion rotation)
        {
            Vector3 result;
            Transform(ref value, ref rotation, out result);
            return result;
        }

        // Same result as transforming by Matrix.CreateFromQuaternion(rotation).
        public static void Transform(ref Vector3 value, ref Quaternion rotation, out Vector3 result)
        {
            float x2 = rotation.X + rotation.X;
            float y2 = rotation.Y + rotation.Y;
            float z2 = rotation.Z + rotation.Z;
            float wx = rotation.W * x2;
            float wy = rotation.W * y2;
            float wz = rotation.W * z2;
            float xx = rotation.X * x2;
            float xy = rotation.X * y2;
            float xz = rotation.X * z2;
            float yy = rotation.Y * y2;
            float yz = rotation.Y * z2;
            float zz = rotation.Z * z2;
            float x = value.X * (1f - yy - zz) + value.Y * (xy - wz) + value.Z * (xz + wy);
            float y = value.X * (xy + wz) + value.Y * (1f - xx - zz) + value.Z * (yz - wx);
            float z = value.X * (xz - wy) + value.Y * (yz + wx) + value.Z * (1f - xx - yy);
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3 operator +(Vector3 value1, Vector3 value2)
        {
            Vector3 result;
            result.X = value1.X + value2.X;
            result.Y = value1.Y + value2.Y;
            result.Z = value1.Z + value2.Z;
            return result;
        }

        public static Vector3 operator -(Vector3 value1, Vector3 value2)
        {
            Vector3 result;
            result.X = value1.X - value2.X;
            result.Y = value1.Y - value2.Y;
            result.Z = value1.Z - value2.Z;
            return result;
        }

        public static Vector3 operator -(Vector3 value)
        {
            Vector3 result;
            result.X = -value.X;
            result.Y = -value.Y;
            result.Z = -value.Z;
            return result;
        }

        public static Vector3 operator *(Vector3 value, float scaleFactor)
        {
            Vector3 result;
            result.X = value.X * scaleFactor;
            result.Y = value.Y * scaleFactor;
            result.Z = value.Z * scaleFactor;
            return result;
        }

        public static Vector3 operator *(float scaleFactor, Vector3 value)
        {
            Vector3 result;
            result.X = value.X * scaleFactor;
            result.Y = value.Y * scaleFactor;
            result.Z = value.Z * scaleFactor;
            return result;
        }

        // XNA multiplies by the reciprocal.
        public static Vector3 operator /(Vector3 value, float divider)
        {
            float inv = 1f / divider;
            Vector3 result;
            result.X = value.X * inv;
            result.Y = value.Y * inv;
            result.Z = value.Z * inv;
            return result;
        }

        public static bool operator ==(Vector3 value1, Vector3 value2)
        {
            return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z;
        }

        public static bool operator !=(Vector3 value1, Vector3 value2)
        {
            return value1.X != value2.X || value1.Y != value2.Y || value1.Z != value2.Z;
        }
    }
}
