// Stands in for XNA 3.1's BoundingBox (axis-aligned); the maths are real. Min/Max are fields,
// since the code passes them by ref.
using System;

namespace Microsoft.Xna.Framework
{
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        // Touching boxes intersect.
        public bool Intersects(BoundingBox box)
        {
            if (Max.X < box.Min.X || Min.X > box.Max.X) return false;
            if (Max.Y < box.Min.Y || Min.Y > box.Max.Y) return false;
            if (Max.Z < box.Min.Z || Min.Z > box.Max.Z) return false;
            return true;
        }

        public static BoundingBox CreateMerged(BoundingBox original, BoundingBox additional)
        {
            BoundingBox result;
            result.Min.X = Math.Min(original.Min.X, additional.Min.X);
            result.Min.Y = Math.Min(original.Min.Y, additional.Min.Y);
            result.Min.Z = Math.Min(original.Min.Z, additional.Min.Z);
            result.Max.X = Math.Max(original.Max.X, additional.Max.X);
            result.Max.Y = Math.Max(original.Max.Y, additional.Max.Y);
            result.Max.Z = Math.Max(original.Max.Z, additional.Max.Z);
            return result;
        }
    }
}
