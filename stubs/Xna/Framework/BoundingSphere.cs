// Stands in for XNA 3.1's BoundingSphere; the maths are real. Center is a field, since the code
// passes it by ref.
using System;

namespace Microsoft.Xna.Framework
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        // Smallest sphere holding both; if one already holds the other, that one is returned.
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            float radius1 = original.Radius;
            float radius2 = additional.Radius;
            if (radius1 + radius2 >= distance)
            {
                if (radius1 - radius2 >= distance) return original;
                if (radius2 - radius1 >= distance) return additional;
            }
            Vector3 direction = offset * (1f / distance);
            float low = Math.Min(-radius1, distance - radius2);
            float radius = (Math.Max(radius1, distance + radius2) - low) * 0.5f;
            BoundingSphere result;
            result.Center = original.Center + direction * (radius + low);
            result.Radius = radius;
            return result;
        }
    }
}
