// Stands in for XNA 3.1's Viewport: the screen rectangle and depth range, and Project, which maps a point
// in the world to screen pixels as XNA does (the game places its GUI markers with it).
namespace Microsoft.Xna.Framework.Graphics
{
    public struct Viewport
    {
        private int x;
        private int y;
        private int width;
        private int height;
        private float minDepth;
        private float maxDepth;

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public float MinDepth
        {
            get { return minDepth; }
            set { minDepth = value; }
        }

        public float MaxDepth
        {
            get { return maxDepth; }
            set { maxDepth = value; }
        }

        // world * view * projection, divided by w unless w is exactly 1, then scaled to the viewport
        // (y pointing down) and to the depth range.
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = Matrix.Multiply(Matrix.Multiply(world, view), projection);
            Vector3 vector = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            float d = w - 1f;
            if (!(-float.Epsilon <= d && d <= float.Epsilon))
                vector = vector / w;
            vector.X = (vector.X + 1f) * 0.5f * width + x;
            vector.Y = (-vector.Y + 1f) * 0.5f * height + y;
            vector.Z = vector.Z * (maxDepth - minDepth) + minDepth;
            return vector;
        }
    }
}
