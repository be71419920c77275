namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// Transparent pass drawn with sortOrder 200. The queue is rebuilt every frame, because Begin
    /// clears it.
    /// </summary>
    public class AlphaRenderer : Renderer
    {
        public AlphaRenderer(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ContentLoader content)
            : base(device, content)
        {
            this.sortOrder = 200;
        }

        public override void Begin()
        {
            renderQueue.Clear();
            visibleobjects.Clear();
            
        }

        /// <summary>
        /// Draws the actual models
        /// Uses tansform and texture
        /// to draw the model at the correct position
        /// and with the correct texture
        /// Because this itterates through renderQueue, you must have called renderer.Register for
        /// something to have it drawn.
        /// </summary>
        public override void End()
        {
            this.renderDevice.RenderState.DepthBufferEnable = true;
            // Depth is tested but not written, so transparent models do not hide what lies behind
            // them.
            this.renderDevice.RenderState.DepthBufferWriteEnable = false;

            // Back faces are kept so that the inside of transparent models shows.
            RenderWindow.GraphicsDevice.RenderState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.None;
            RenderWindow.GraphicsDevice.RenderState.AlphaTestEnable = true;
            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha;   //1 - a
            RenderWindow.GraphicsDevice.RenderState.SourceBlend = Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha;                  // a

            // Every queued item is cast to Entity, so registering any other IRender throws here.
            // Visible is not checked.
            foreach (Entity entity in renderQueue)
            {
                entity.Model.Render(renderDevice);
            }

            // Revert back to defaults
            this.renderDevice.RenderState.DepthBufferWriteEnable = true;
            RenderWindow.GraphicsDevice.RenderState.CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace;

        }

        /// <summary>
        /// No lock and no duplicate check, unlike the base class; registering an item twice draws
        /// it twice.
        /// </summary>
        public override void Register(IRender renderable)
        {
            renderQueue.Add(renderable);
        }

        public override void OnDeviceReset(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            this.renderDevice = device;
        }
    }
}
