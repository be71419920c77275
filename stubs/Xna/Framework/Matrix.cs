// Stands in for XNA 3.1's Matrix; the maths are real (XNA 3.1 semantics: row vectors, v' = v * M,
// translation in M41..M43, Right = row 1, Up = row 2, Backward = row 3, Forward = -row 3).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Stores a 4x4 float matrix in sixteen public fields and builds, combines, inverts and
    /// decomposes transforms with it. Unlike XNA's Matrix, it overrides neither Equals nor
    /// GetHashCode. It also lacks members such as CreateRotationX, CreateRotationY, Transpose,
    /// matrix addition and multiplication by a scalar.
    /// </summary>
    public struct Matrix
    {
        public float M11;
        public float M12;
        public float M13;
        public float M14;
        public float M21;
        public float M22;
        public float M23;
        public float M24;
        public float M31;
        public float M32;
        public float M33;
        public float M34;
        public float M41;
        public float M42;
        public float M43;
        public float M44;

        private static readonly Matrix identity = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);

        public static Matrix Identity { get { return identity; } }

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        /// <summary>
        /// These direction properties are read-only here and Down and Left are absent, whereas
        /// XNA's Matrix offers all six directions with setters.
        /// </summary>
        public Vector3 Up { get { return new Vector3(M21, M22, M23); } }
        public Vector3 Right { get { return new Vector3(M11, M12, M13); } }
        public Vector3 Forward { get { return new Vector3(-M31, -M32, -M33); } }
        public Vector3 Backward { get { return new Vector3(M31, M32, M33); } }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        private float Determinant()
        {
            float a = M33 * M44 - M34 * M43;
            float b = M32 * M44 - M34 * M42;
            float c = M32 * M43 - M33 * M42;
            float d = M31 * M44 - M34 * M41;
            float e = M31 * M43 - M33 * M41;
            float f = M31 * M42 - M32 * M41;
            return M11 * (M22 * a - M23 * b + M24 * c)
                 - M12 * (M21 * a - M23 * d + M24 * e)
                 + M13 * (M21 * b - M22 * d + M24 * f)
                 - M14 * (M21 * c - M22 * e + M23 * f);
        }

        // Splits the matrix into scale, rotation and translation the way XNA 3.1 does: scale = row lengths,
        // near-zero axes are rebuilt from the others, a negative determinant negates the largest scale,
        // and false (with Identity rotation) is returned when the rows do not form a rotation.
        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            const float epsilon = 0.0001f;
            translation = new Vector3(M41, M42, M43);

            Span<Vector3> axis = stackalloc Vector3[3];
            axis[0] = new Vector3(M11, M12, M13);
            axis[1] = new Vector3(M21, M22, M23);
            axis[2] = new Vector3(M31, M32, M33);
            Span<Vector3> canonical = stackalloc Vector3[3];
            canonical[0] = Vector3.UnitX;
            canonical[1] = Vector3.UnitY;
            canonical[2] = Vector3.UnitZ;
            Span<float> s = stackalloc float[3];
            s[0] = axis[0].Length();
            s[1] = axis[1].Length();
            s[2] = axis[2].Length();

            // a = largest scale, b = middle, c = smallest.
            int a, b, c;
            if (s[0] < s[1])
            {
                if (s[1] < s[2]) { a = 2; b = 1; c = 0; }
                else
                {
                    a = 1;
                    if (s[0] < s[2]) { b = 2; c = 0; }
                    else { b = 0; c = 2; }
                }
            }
            else if (s[0] < s[2]) { a = 2; b = 0; c = 1; }
            else
            {
                a = 0;
                if (s[1] < s[2]) { b = 2; c = 1; }
                else { b = 1; c = 2; }
            }

            if (s[a] < epsilon)
                axis[a] = canonical[a];
            axis[a].Normalize();

            if (s[b] < epsilon)
            {
                // Cross with the canonical axis least aligned with the largest axis.
                int cc;
                float ax = Math.Abs(axis[a].X);
                float ay = Math.Abs(axis[a].Y);
                float az = Math.Abs(axis[a].Z);
                if (ax < ay) cc = (ax < az) ? 0 : 2;
                else cc = (ay < az) ? 1 : 2;
                axis[b] = Vector3.Cross(axis[a], canonical[cc]);
            }
            axis[b].Normalize();

            if (s[c] < epsilon)
                axis[c] = Vector3.Cross(axis[a], axis[b]);
            axis[c].Normalize();

            Matrix m = Identity;
            m.M11 = axis[0].X; m.M12 = axis[0].Y; m.M13 = axis[0].Z;
            m.M21 = axis[1].X; m.M22 = axis[1].Y; m.M23 = axis[1].Z;
            m.M31 = axis[2].X; m.M32 = axis[2].Y; m.M33 = axis[2].Z;

            float det = m.Determinant();
            if (det < 0f)
            {
                s[a] = -s[a];
                det = -det;
            }
            scale = new Vector3(s[0], s[1], s[2]);

            det -= 1f;
            det *= det;
            if (epsilon < det)
            {
                rotation = Quaternion.Identity;
                return false;
            }
            Quaternion.CreateFromRotationMatrix(ref m, out rotation);
            return true;
        }

        // Spherical billboard: faces the object's Backward axis toward the camera.
        public static Matrix CreateBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3? cameraForwardVector)
        {
            Vector3 z = objectPosition - cameraPosition;
            float lengthSq = z.LengthSquared();
            if (lengthSq < 0.0001f)
                z = cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vector3.Forward;
            else
                z = z * (1f / (float)Math.Sqrt(lengthSq));
            Vector3 x = Vector3.Cross(cameraUpVector, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);

            Matrix result;
            result.M11 = x.X; result.M12 = x.Y; result.M13 = x.Z; result.M14 = 0f;
            result.M21 = y.X; result.M22 = y.Y; result.M23 = y.Z; result.M24 = 0f;
            result.M31 = z.X; result.M32 = z.Y; result.M33 = z.Z; result.M34 = 0f;
            result.M41 = objectPosition.X; result.M42 = objectPosition.Y; result.M43 = objectPosition.Z; result.M44 = 1f;
            return result;
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float x = axis.X, y = axis.Y, z = axis.Z;
            float sin = (float)Math.Sin(angle);
            float cos = (float)Math.Cos(angle);
            float xx = x * x, yy = y * y, zz = z * z;
            float xy = x * y, xz = x * z, yz = y * z;

            Matrix result;
            result.M11 = xx + cos * (1f - xx);
            result.M12 = xy - cos * xy + sin * z;
            result.M13 = xz - cos * xz - sin * y;
            result.M14 = 0f;
            result.M21 = xy - cos * xy - sin * z;
            result.M22 = yy + cos * (1f - yy);
            result.M23 = yz - cos * yz + sin * x;
            result.M24 = 0f;
            result.M31 = xz - cos * xz + sin * y;
            result.M32 = yz - cos * yz - sin * x;
            result.M33 = zz + cos * (1f - zz);
            result.M34 = 0f;
            result.M41 = 0f; result.M42 = 0f; result.M43 = 0f; result.M44 = 1f;
            return result;
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            Matrix result;
            CreateFromQuaternion(ref quaternion, out result);
            return result;
        }

        public static void CreateFromQuaternion(ref Quaternion quaternion, out Matrix result)
        {
            float xx = quaternion.X * quaternion.X;
            float yy = quaternion.Y * quaternion.Y;
            float zz = quaternion.Z * quaternion.Z;
            float xy = quaternion.X * quaternion.Y;
            float zw = quaternion.Z * quaternion.W;
            float zx = quaternion.Z * quaternion.X;
            float yw = quaternion.Y * quaternion.W;
            float yz = quaternion.Y * quaternion.Z;
            float xw = quaternion.X * quaternion.W;

            result.M11 = 1f - 2f * (yy + zz);
            result.M12 = 2f * (xy + zw);
            result.M13 = 2f * (zx - yw);
            result.M14 = 0f;
            result.M21 = 2f * (xy - zw);
            result.M22 = 1f - 2f * (zz + xx);
            result.M23 = 2f * (yz + xw);
            result.M24 = 0f;
            result.M31 = 2f * (zx + yw);
            result.M32 = 2f * (yz - xw);
            result.M33 = 1f - 2f * (yy + xx);
            result.M34 = 0f;
            result.M41 = 0f; result.M42 = 0f; result.M43 = 0f; result.M44 = 1f;
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Matrix result;
            CreateLookAt(ref cameraPosition, ref cameraTarget, ref cameraUpVector, out result);
            return result;
        }

        public static void CreateLookAt(ref Vector3 cameraPosition, ref Vector3 cameraTarget, ref Vector3 cameraUpVector, out Matrix result)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);

            result.M11 = x.X; result.M12 = y.X; result.M13 = z.X; result.M14 = 0f;
            result.M21 = x.Y; result.M22 = y.Y; result.M23 = z.Y; result.M24 = 0f;
            result.M31 = x.Z; result.M32 = y.Z; result.M33 = z.Z; result.M34 = 0f;
            result.M41 = -Vector3.Dot(x, cameraPosition);
            result.M42 = -Vector3.Dot(y, cameraPosition);
            result.M43 = -Vector3.Dot(z, cameraPosition);
            result.M44 = 1f;
        }

        // Depth maps to [0, 1] (Direct3D convention), looking down -Z.
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            Matrix result = new Matrix();
            result.M11 = 2f / width;
            result.M22 = 2f / height;
            result.M33 = 1f / (zNearPlane - zFarPlane);
            result.M43 = zNearPlane / (zNearPlane - zFarPlane);
            result.M44 = 1f;
            return result;
        }

        // Depth maps to [0, 1] (Direct3D convention), looking down -Z.
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            if (fieldOfView <= 0f || fieldOfView >= MathHelper.Pi)
                throw new ArgumentOutOfRangeException("fieldOfView");
            if (nearPlaneDistance <= 0f)
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            if (farPlaneDistance <= 0f)
                throw new ArgumentOutOfRangeException("farPlaneDistance");
            if (nearPlaneDistance >= farPlaneDistance)
                throw new ArgumentOutOfRangeException("nearPlaneDistance");

            float yScale = 1f / (float)Math.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            Matrix result = new Matrix();
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return result;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            Matrix result = Identity;
            result.M11 = cos;
            result.M12 = sin;
            result.M21 = -sin;
            result.M22 = cos;
            return result;
        }

        public static Matrix CreateScale(float scale)
        {
            Matrix result;
            CreateScale(scale, out result);
            return result;
        }

        public static void CreateScale(float scale, out Matrix result)
        {
            result = Identity;
            result.M11 = scale;
            result.M22 = scale;
            result.M33 = scale;
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            Matrix result = Identity;
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = zScale;
            return result;
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix result = Identity;
            result.M41 = position.X;
            result.M42 = position.Y;
            result.M43 = position.Z;
            return result;
        }

        public static Matrix Invert(Matrix matrix)
        {
            Matrix result;
            Invert(ref matrix, out result);
            return result;
        }

        // Cofactor inverse; a singular matrix gives infinities/NaN, as in XNA.
        public static void Invert(ref Matrix matrix, out Matrix result)
        {
            float m11 = matrix.M11, m12 = matrix.M12, m13 = matrix.M13, m14 = matrix.M14;
            float m21 = matrix.M21, m22 = matrix.M22, m23 = matrix.M23, m24 = matrix.M24;
            float m31 = matrix.M31, m32 = matrix.M32, m33 = matrix.M33, m34 = matrix.M34;
            float m41 = matrix.M41, m42 = matrix.M42, m43 = matrix.M43, m44 = matrix.M44;

            float a = m33 * m44 - m34 * m43;
            float b = m32 * m44 - m34 * m42;
            float c = m32 * m43 - m33 * m42;
            float d = m31 * m44 - m34 * m41;
            float e = m31 * m43 - m33 * m41;
            float f = m31 * m42 - m32 * m41;

            float c11 = m22 * a - m23 * b + m24 * c;
            float c12 = -(m21 * a - m23 * d + m24 * e);
            float c13 = m21 * b - m22 * d + m24 * f;
            float c14 = -(m21 * c - m22 * e + m23 * f);
            float inv = 1f / (m11 * c11 + m12 * c12 + m13 * c13 + m14 * c14);

            result.M11 = c11 * inv;
            result.M21 = c12 * inv;
            result.M31 = c13 * inv;
            result.M41 = c14 * inv;
            result.M12 = -(m12 * a - m13 * b + m14 * c) * inv;
            result.M22 = (m11 * a - m13 * d + m14 * e) * inv;
            result.M32 = -(m11 * b - m12 * d + m14 * f) * inv;
            result.M42 = (m11 * c - m12 * e + m13 * f) * inv;

            float g = m23 * m44 - m24 * m43;
            float h = m22 * m44 - m24 * m42;
            float i = m22 * m43 - m23 * m42;
            float j = m21 * m44 - m24 * m41;
            float k = m21 * m43 - m23 * m41;
            float l = m21 * m42 - m22 * m41;
            result.M13 = (m12 * g - m13 * h + m14 * i) * inv;
            result.M23 = -(m11 * g - m13 * j + m14 * k) * inv;
            result.M33 = (m11 * h - m12 * j + m14 * l) * inv;
            result.M43 = -(m11 * i - m12 * k + m13 * l) * inv;

            float n = m23 * m34 - m24 * m33;
            float o = m22 * m34 - m24 * m32;
            float p = m22 * m33 - m23 * m32;
            float q = m21 * m34 - m24 * m31;
            float r = m21 * m33 - m23 * m31;
            float s = m21 * m32 - m22 * m31;
            result.M14 = -(m12 * n - m13 * o + m14 * p) * inv;
            result.M24 = (m11 * n - m13 * q + m14 * r) * inv;
            result.M34 = -(m11 * o - m12 * q + m14 * s) * inv;
            result.M44 = (m11 * p - m12 * r + m13 * s) * inv;
        }

        public static Matrix Multiply(Matrix matrix1, Matrix matrix2)
        {
            Matrix result;
            Multiply(ref matrix1, ref matrix2, out result);
            return result;
        }

        // result may alias either argument.
        public static void Multiply(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            float m11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31 + matrix1.M14 * matrix2.M41;
            float m12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32 + matrix1.M14 * matrix2.M42;
            float m13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33 + matrix1.M14 * matrix2.M43;
            float m14 = matrix1.M11 * matrix2.M14 + matrix1.M12 * matrix2.M24 + matrix1.M13 * matrix2.M34 + matrix1.M14 * matrix2.M44;
            float m21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31 + matrix1.M24 * matrix2.M41;
            float m22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32 + matrix1.M24 * matrix2.M42;
            float m23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33 + matrix1.M24 * matrix2.M43;
            float m24 = matrix1.M21 * matrix2.M14 + matrix1.M22 * matrix2.M24 + matrix1.M23 * matrix2.M34 + matrix1.M24 * matrix2.M44;
            float m31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31 + matrix1.M34 * matrix2.M41;
            float m32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32 + matrix1.M34 * matrix2.M42;
            float m33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33 + matrix1.M34 * matrix2.M43;
            float m34 = matrix1.M31 * matrix2.M14 + matrix1.M32 * matrix2.M24 + matrix1.M33 * matrix2.M34 + matrix1.M34 * matrix2.M44;
            float m41 = matrix1.M41 * matrix2.M11 + matrix1.M42 * matrix2.M21 + matrix1.M43 * matrix2.M31 + matrix1.M44 * matrix2.M41;
            float m42 = matrix1.M41 * matrix2.M12 + matrix1.M42 * matrix2.M22 + matrix1.M43 * matrix2.M32 + matrix1.M44 * matrix2.M42;
            float m43 = matrix1.M41 * matrix2.M13 + matrix1.M42 * matrix2.M23 + matrix1.M43 * matrix2.M33 + matrix1.M44 * matrix2.M43;
            float m44 = matrix1.M41 * matrix2.M14 + matrix1.M42 * matrix2.M24 + matrix1.M43 * matrix2.M34 + matrix1.M44 * matrix2.M44;
            result.M11 = m11; result.M12 = m12; result.M13 = m13; result.M14 = m14;
            result.M21 = m21; result.M22 = m22; result.M23 = m23; result.M24 = m24;
            result.M31 = m31; result.M32 = m32; result.M33 = m33; result.M34 = m34;
            result.M41 = m41; result.M42 = m42; result.M43 = m43; result.M44 = m44;
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            Matrix result;
            Multiply(ref matrix1, ref matrix2, out result);
            return result;
        }

        public static bool operator ==(Matrix matrix1, Matrix matrix2)
        {
            return matrix1.M11 == matrix2.M11 && matrix1.M12 == matrix2.M12 && matrix1.M13 == matrix2.M13 && matrix1.M14 == matrix2.M14
                && matrix1.M21 == matrix2.M21 && matrix1.M22 == matrix2.M22 && matrix1.M23 == matrix2.M23 && matrix1.M24 == matrix2.M24
                && matrix1.M31 == matrix2.M31 && matrix1.M32 == matrix2.M32 && matrix1.M33 == matrix2.M33 && matrix1.M34 == matrix2.M34
                && matrix1.M41 == matrix2.M41 && matrix1.M42 == matrix2.M42 && matrix1.M43 == matrix2.M43 && matrix1.M44 == matrix2.M44;
        }

        public static bool operator !=(Matrix matrix1, Matrix matrix2)
        {
            return !(matrix1 == matrix2);
        }
    }
}
