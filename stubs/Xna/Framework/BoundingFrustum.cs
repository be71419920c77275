// Stands in for XNA 3.1's BoundingFrustum; the maths are real. The six planes are pulled out of a
// view-projection matrix (row vectors, Direct3D depth 0..1) with their normals pointing outward,
// and the eight corners are where they meet.
using System;

namespace Microsoft.Xna.Framework
{
    public class BoundingFrustum
    {
        private const int NearPlane = 0;
        private const int FarPlane = 1;
        private const int LeftPlane = 2;
        private const int RightPlane = 3;
        private const int TopPlane = 4;
        private const int BottomPlane = 5;

        private Matrix matrix;
        private readonly Vector3[] normals = new Vector3[6];
        private readonly float[] distances = new float[6];
        private readonly Vector3[] corners = new Vector3[8];

        public BoundingFrustum(Matrix value)
        {
            SetMatrix(ref value);
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set { SetMatrix(ref value); }
        }

        // Corners 0..3 lie on the near plane and 4..7 on the far plane, each in the order
        // top-left, top-right, bottom-right, bottom-left (as seen by the camera).
        public Vector3[] GetCorners()
        {
            return (Vector3[])corners.Clone();
        }

        public ContainmentType Contains(BoundingBox box)
        {
            bool intersects = false;
            for (int i = 0; i < 6; i++)
            {
                Vector3 n = normals[i];
                // The box corner farthest along the normal, and the one farthest against it.
                Vector3 nearest = new Vector3(n.X >= 0f ? box.Min.X : box.Max.X, n.Y >= 0f ? box.Min.Y : box.Max.Y, n.Z >= 0f ? box.Min.Z : box.Max.Z);
                Vector3 farthest = new Vector3(n.X >= 0f ? box.Max.X : box.Min.X, n.Y >= 0f ? box.Max.Y : box.Min.Y, n.Z >= 0f ? box.Max.Z : box.Min.Z);
                if (Vector3.Dot(n, nearest) + distances[i] > 0f)
                    return ContainmentType.Disjoint;
                if (Vector3.Dot(n, farthest) + distances[i] >= 0f)
                    intersects = true;
            }
            return intersects ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        private void SetMatrix(ref Matrix value)
        {
            matrix = value;

            SetPlane(NearPlane, -value.M13, -value.M23, -value.M33, -value.M43);
            SetPlane(FarPlane, -value.M14 + value.M13, -value.M24 + value.M23, -value.M34 + value.M33, -value.M44 + value.M43);
            SetPlane(LeftPlane, -value.M14 - value.M11, -value.M24 - value.M21, -value.M34 - value.M31, -value.M44 - value.M41);
            SetPlane(RightPlane, -value.M14 + value.M11, -value.M24 + value.M21, -value.M34 + value.M31, -value.M44 + value.M41);
            SetPlane(TopPlane, -value.M14 + value.M12, -value.M24 + value.M22, -value.M34 + value.M32, -value.M44 + value.M42);
            SetPlane(BottomPlane, -value.M14 - value.M12, -value.M24 - value.M22, -value.M34 - value.M32, -value.M44 - value.M42);

            Vector3 position, direction;
            IntersectPlanes(NearPlane, LeftPlane, out position, out direction);
            corners[0] = IntersectRay(TopPlane, position, direction);
            corners[3] = IntersectRay(BottomPlane, position, direction);
            IntersectPlanes(RightPlane, NearPlane, out position, out direction);
            corners[1] = IntersectRay(TopPlane, position, direction);
            corners[2] = IntersectRay(BottomPlane, position, direction);
            IntersectPlanes(LeftPlane, FarPlane, out position, out direction);
            corners[4] = IntersectRay(TopPlane, position, direction);
            corners[7] = IntersectRay(BottomPlane, position, direction);
            IntersectPlanes(FarPlane, RightPlane, out position, out direction);
            corners[5] = IntersectRay(TopPlane, position, direction);
            corners[6] = IntersectRay(BottomPlane, position, direction);
        }

        // Plane n . p + d = 0, normalised.
        private void SetPlane(int index, float x, float y, float z, float d)
        {
            Vector3 n = new Vector3(x, y, z);
            float inv = 1f / n.Length();
            normals[index] = n * inv;
            distances[index] = d * inv;
        }

        // The line where two planes meet.
        private void IntersectPlanes(int plane1, int plane2, out Vector3 position, out Vector3 direction)
        {
            Vector3 n1 = normals[plane1];
            Vector3 n2 = normals[plane2];
            direction = Vector3.Cross(n1, n2);
            float lengthSq = direction.LengthSquared();
            position = Vector3.Cross(-distances[plane1] * n2 + distances[plane2] * n1, direction) / lengthSq;
        }

        private Vector3 IntersectRay(int plane, Vector3 position, Vector3 direction)
        {
            Vector3 n = normals[plane];
            float t = (-distances[plane] - Vector3.Dot(n, position)) / Vector3.Dot(n, direction);
            return position + direction * t;
        }
    }
}
