/*
 * Renders the queued glow objects with depth testing and depth writing on and source-alpha over
 * inverse-source-alpha blending. Each visible object is drawn with the technique index that
 * SetTechnique last stored, so the caller picks the technique before End runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Core;

namespace Belvavio.Engine.Graphics {
    public class GlowRenderer : Renderer {
        private int currentTechnique;

          public GlowRenderer(GraphicsDevice device, ContentLoader content)
            : base(device, content) {

            sortOrder = 101;
        }

        /// <summary>
        /// Sets render states and renders all visible queued objects.
        /// </summary>
        public override void End() {
            // An empty queue returns before any render state is changed.
            if (this.renderQueue.Count == 0) return;

            this.renderDevice.RenderState.DepthBufferEnable = true;
            this.renderDevice.RenderState.DepthBufferWriteEnable = true;

            this.renderDevice.RenderState.AlphaBlendEnable = true;
            this.renderDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            this.renderDevice.RenderState.SourceBlend = Blend.SourceAlpha;

            // The queue stays locked for the whole loop, so code that locks it cannot change it
            // mid-iteration.
            lock (this.renderQueue) {
                foreach (IRender r in this.renderQueue) {
                    if (r.Visible()) r.DoRender(this.currentTechnique);
                }
            }
        }

        internal void SetTechnique(int p) {
            this.currentTechnique = p;
        }
    }
}
