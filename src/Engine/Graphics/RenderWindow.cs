/*
 * Static holder for the graphics device and back-buffer size, from which the aspect ratio is
 * derived.
 */
using Microsoft.Xna.Framework.Graphics;


namespace Belvavio.Engine.Graphics{
    public class RenderWindow{
        public static GraphicsDevice GraphicsDevice;
        private static int width;
        private static int height;

        private RenderWindow(){
        }

        public static int Width { get { return width; } set{ width = value; } }
        public static int Height { get { return height; } set{ height = value; } }

        /// <summary>
        /// Float division: a height of 0 gives infinity, or NaN when width is also 0, instead of an
        /// exception.
        /// </summary>
        public static float AspectRatio { get { return (float)width / (float)height; } }
    }
}
