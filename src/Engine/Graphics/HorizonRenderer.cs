namespace Belvavio.Engine.Graphics
{
    using Microsoft.Xna.Framework.Graphics;

    using Belvavio.Engine.Core;

    /// <summary>
    /// The horizon renderer renders only at the horizon, meaning the far distance, far distnace into the sky, far into the ground etc.
    /// </summary>
    public class HorizonRenderer : Renderer
    {
        public HorizonRenderer(GraphicsDevice device, ContentLoader content) : base(device, content)
        {
            // This sort value decides where this renderer is ordered among the other renderers.
            this.sortOrder = 500;
        }

        /// <summary>
        /// Ends this renderer by moving each registered object to the camera and rendering it.
        /// </summary>
        public override void End()
        {
            // 1. Draw objects in the sky
            this.renderDevice.RenderState.DepthBufferEnable = true;
            // Depth is tested but not written, so these distant objects never hide anything that
            // is drawn after them.
            this.renderDevice.RenderState.DepthBufferWriteEnable = false; // effects want to be drawn at the horizon
            // Horizon geometry is drawn opaque.
            this.renderDevice.RenderState.AlphaBlendEnable = false;
            // Only faces wound counter-clockwise are culled.
            this.renderDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace; 

            // Every queued object must be an Entity, because the cast that follows throws for
            // anything else.
            foreach (IRender ro in this.renderQueue)
            {
                ((Entity)ro).Position = SceneManager.Instance.ActiveCamera.WorldPosition; // keep the entity centred on the camera
                // Each object is drawn after it has been moved to the camera, so it always
                // surrounds the viewer however far the camera travels.
                ro.DoRender();
            }

            // Depth writes are turned back on, so renderers that run later draw with normal depth.
            this.renderDevice.RenderState.DepthBufferWriteEnable = true;
        }
    }
}
