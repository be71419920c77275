// Stands in for XNA 3.1's GraphicsDeviceManager: keeps the back-buffer preferences and creates the
// stand-in GraphicsDevice with that size when the game starts.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager
    {
        private GraphicsDevice graphicsDevice;

        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            game.Services.AddService(typeof(GraphicsDeviceManager), this);
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return this.graphicsDevice; }
        }

        public int PreferredBackBufferWidth { get; set; } = 800;

        public int PreferredBackBufferHeight { get; set; } = 600;

        public DepthFormat PreferredDepthStencilFormat { get; set; }

        public bool SynchronizeWithVerticalRetrace { get; set; }

        public bool IsFullScreen { get; set; }

        public bool PreferMultiSampling { get; set; }

        internal void CreateDevice()
        {
            this.graphicsDevice = new GraphicsDevice(this.PreferredBackBufferWidth, this.PreferredBackBufferHeight);
        }
    }
}
