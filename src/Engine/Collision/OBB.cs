// OBB: oriented bounding box of a CollisionBox, separating-axis test.
using System;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Collision
{
    /// <summary>
    /// Oriented bounding box: a centre, a rotation (translation zeroed; its rows are the box axes),
    /// half-extents (Bounds) and a scale applied to them.
    /// </summary>
    public class OBB
    {
        private Vector3 center;
        private Matrix rotation = Matrix.Identity;
        private Vector3 bounds;
        private Vector3 scale = Vector3.One;

        public Vector3 Center
        {
            get { return center; }
            set { center = value; }
        }

        public Matrix Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        /// <summary>
        /// Half-extents along the box axes, before Scale.
        /// </summary>
        public Vector3 Bounds
        {
            get { return bounds; }
        }

        /// <summary>
        /// Set from the owning entity's scale (Entity.OnScaleChange).
        /// </summary>
        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public OBB()
        {
        }

        public OBB(Vector3 center, Vector3 bounds)
        {
            this.center = center;
            this.bounds = bounds;
        }

        /// <summary>
        /// Makes this box the world-space copy of a model-space box. The centre goes through the
        /// whole world matrix; only the world's rotation turns the axes, because the entity's
        /// scale reaches the box through Scale.
        /// </summary>
        public void Construct(OBB local, ref Matrix world)
        {
            Vector3 worldScale, worldTranslation;
            Quaternion worldRotation;
            world.Decompose(out worldScale, out worldRotation, out worldTranslation);

            center = Vector3.Transform(local.center, world);
            rotation = local.rotation * Matrix.CreateFromQuaternion(worldRotation);
            bounds = local.bounds;
            scale = local.scale;
        }

        /// <summary>
        /// Separating-axis test: the boxes are apart if their projections on one of the 15
        /// candidate axes (3 face axes of each box, 9 edge cross products) do not overlap.
        /// Touching counts as intersecting.
        /// </summary>
        public bool Intersects(OBB other)
        {
            Vector3 t = other.center - center;

            for (int i = 0; i < 3; i++)
            {
                if (Separates(other, Axis(i), ref t) || Separates(other, other.Axis(i), ref t))
                {
                    return false;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (Separates(other, Vector3.Cross(Axis(i), other.Axis(j)), ref t))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Row i of the rotation, the box's local X, Y or Z axis in world space.
        /// </summary>
        private Vector3 Axis(int i)
        {
            if (i == 0)
                return new Vector3(rotation.M11, rotation.M12, rotation.M13);
            if (i == 1)
                return new Vector3(rotation.M21, rotation.M22, rotation.M23);
            return new Vector3(rotation.M31, rotation.M32, rotation.M33);
        }

        /// <summary>
        /// Half the length of this box's projection on axis (scaled by the axis' length).
        /// </summary>
        private float ProjectedRadius(ref Vector3 axis)
        {
            return Math.Abs(bounds.X * scale.X * Vector3.Dot(Axis(0), axis))
                + Math.Abs(bounds.Y * scale.Y * Vector3.Dot(Axis(1), axis))
                + Math.Abs(bounds.Z * scale.Z * Vector3.Dot(Axis(2), axis));
        }

        private bool Separates(OBB other, Vector3 axis, ref Vector3 t)
        {
            // The cross product of two parallel edges is (near) zero and separates nothing; the
            // face axes already cover that case. The test needs no unit axis: both sides scale
            // with its length.
            if (axis.LengthSquared() < 1e-6f)
            {
                return false;
            }
            return Math.Abs(Vector3.Dot(t, axis)) > ProjectedRadius(ref axis) + other.ProjectedRadius(ref axis);
        }
    }
}
