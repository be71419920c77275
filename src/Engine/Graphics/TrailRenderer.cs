/*
 * Draws queued trail geometry with the LightTrail effect in a single pass. Begin feeds the effect
 * the scene clock, and Register appends renderables to the queue. End sets depth, culling and
 * alpha-blend state, binds the trail vertex layout, and calls DoRender on every queued item inside
 * the first pass of the current technique. The nested VertexData struct defines that layout: a
 * position, an RGBA color, and one distort value passed to the shader as a texture coordinate.
 * SetSceneTexture hands the shader a scene texture supplied by other engine code.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Belvavio.Engine.Graphics
{
    public class TrailRenderer : Renderer
    {
        Effect trailEffect;
        VertexDeclaration vertexDeclaration;

        public TrailRenderer(GraphicsDevice device, ContentLoader content) 
            : base(device, content)
        {
            this.sortOrder = 190;
            trailEffect = ContentLoader.Instance.LoadEffect("LightTrail.fx", "Persistent");

            // The declaration is built once from VertexData's element table and bound again at
            // each End call.
            vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, TrailRenderer.VertexData.VertexElements);
        }

        public override void Begin()
        {
            // Uploaded once per frame, before End draws any trail with the effect.
            trailEffect.Parameters["Time"].SetValue(SceneObject.TotalTimeSeconds);
        }

        public override void End()
        {
            renderDevice.RenderState.DepthBufferEnable = true;
            renderDevice.RenderState.DepthBufferWriteEnable = true;
            // Culling is switched off so trail strips draw regardless of winding;
            // counter-clockwise culling is restored once the queue is drawn.
            RenderWindow.GraphicsDevice.RenderState.CullMode = CullMode.None;
            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            RenderWindow.GraphicsDevice.RenderState.AlphaTestEnable = false;
            // Standard alpha blending, result = source * alpha + destination * (1 - alpha). For
            // example, alpha 0.25 keeps 75% of what lies behind the trail.
            RenderWindow.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            RenderWindow.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;

            RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;

            trailEffect.Begin();
            trailEffect.CurrentTechnique.Passes[0].Begin();

            foreach (IRender poly in renderQueue)
            {
                // Each item draws inside the pass begun above, so it uses the trail effect, the
                // render states and the vertex declaration just set.
                poly.DoRender();
            }

            trailEffect.CurrentTechnique.Passes[0].End();
            trailEffect.End();
            RenderWindow.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        public override void Register(IRender renderable)
        {
            renderQueue.Add(renderable);
        }

        public override void OnDeviceReset(GraphicsDevice device)
        {
            // Kept so End sets its depth states on the device in use after a reset.
            renderDevice = device;
        }

        internal void SetSceneTexture(Texture2D scene)
        {
            trailEffect.Parameters["SceneTexture"].SetValue(scene);
        }

        /// <summary>
        /// Field order and sizes must match the element offsets below, since those offsets and
        /// SizeInBytes assume the three fields are packed back to back.
        /// </summary>
        public struct VertexData
        {
            /// <summary>
            /// Offsets follow the struct fields: Position is 12 bytes, Color 16, so Distort sits at
            /// 28. Total 28 + 4 = 32 bytes, matching SizeInBytes (8 floats = 32).
            /// </summary>
            public static readonly VertexElement[] VertexElements = new VertexElement[] 
            {
                   new VertexElement(0, 0, VertexElementFormat.Vector3,
                        VertexElementMethod.Default, VertexElementUsage.Position,0), // position
                   new VertexElement(0, 12, VertexElementFormat.Vector4,
                        VertexElementMethod.Default, VertexElementUsage.Color, 0), // color
                   new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default,
                        VertexElementUsage.TextureCoordinate, 0) // distort
            };

            public Vector3 Position;
            public Vector4 Color;
            public float Distort;

            public static int SizeInBytes { get { return (sizeof(float) * 8); } }
        }
    }
}
