using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;
using Belvavio.Engine.Graphics;
namespace Belvavio.Engine.Graphics {
    /// <summary>
    /// A quad render component
    /// Provides access to rendering 1 quad to the screen
    /// </summary>
    public class QuadRenderComponent
    {
        VertexDeclaration vertexDecl;
        VertexPositionTexture[] verts;
        short[] indices;
        GraphicsDevice graphicsDevice;
        /// <summary>
        /// Default constructor
        /// Creates vertex and index array
        /// </summary>
        /// <param name="device">Graphics device used to render</param>
        public QuadRenderComponent(GraphicsDevice device) {
            OnDeviceReset(device);
        }

        /// <summary>
        /// Rebuilds the declaration for the given device and disposes the previous one, so call
        /// this after every device reset.
        /// </summary>
        public void OnDeviceReset(GraphicsDevice device) {
            graphicsDevice = device;
            LoadContent();
        }

        void LoadContent() {
            if (vertexDecl != null)
                vertexDecl.Dispose();

            vertexDecl = new VertexDeclaration( graphicsDevice, VertexPositionTexture.VertexElements );

            // Render fills in the positions. The texture coordinates are fixed: (1,1) at corner
            // (v2.X, v1.Y), (0,1) at v1, (0,0) at (v1.X, v2.Y) and (1,0) at v2.
            verts = new VertexPositionTexture[] {
                        new VertexPositionTexture(new Vector3(0,0,0),
                                      new Vector2(1,1)),
                        new VertexPositionTexture(new Vector3(0,0,0),
                                      new Vector2(0,1)),
                        new VertexPositionTexture(new Vector3(0,0,0),
                                      new Vector2(0,0)),
                        new VertexPositionTexture(new Vector3(0,0,0),
                                      new Vector2(1,0)),
                };

            // Two triangles, 0-1-2 and 2-3-0, share the diagonal from vertex 0 to vertex 2.
            indices = new short[]{ 0,1,2,2,3,0 };
        }


        /// <summary>
        /// Renders a quad on the current render projection
        /// </summary>
        /// <param name="v1">Upper Left corner coordinate of quad</param>
        /// <param name="v2">Lower Right corner coordinate of quad</param>
        public void Render(Vector2 v1, Vector2 v2) {
            graphicsDevice.VertexDeclaration = vertexDecl;
            // Only X and Y are written; Z stays 0 from LoadContent.
            verts[0].Position.X = v2.X;
            verts[0].Position.Y = v1.Y;
            verts[1].Position.X = v1.X;
            verts[1].Position.Y = v1.Y;
            verts[2].Position.X = v1.X;
            verts[2].Position.Y = v2.Y;
            verts[3].Position.X = v2.X;
            verts[3].Position.Y = v2.Y;

            graphicsDevice.
            DrawUserIndexedPrimitives<VertexPositionTexture>(
            PrimitiveType.TriangleList,
            verts, 0, 4,
            indices, 0, 2);

            // This is set after the draw, so the quad uses whatever cull mode was already active.
            // Later draws get CullCounterClockwiseFace.
            graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
    }
}
