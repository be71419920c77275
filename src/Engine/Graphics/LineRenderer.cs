/*
 * Collects coloured line segments and draws them as one batch, and also draws coloured quads
 * straight to the screen. The single instance is built by the static initializer. DrawLine and the
 * shape helpers transform their points by World and append them in pairs to a vertex list. End
 * then sets render state, loads the active camera's view-projection into the effect, draws the
 * list as a line list and empties it. Begin(Matrix) replaces World for lines queued after it. The
 * two quad methods bypass the queue: they draw at once with an identity matrix and share a
 * four-vertex scratch array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    public class LineRenderer
    {
        private const Int32 BATCH_SIZE = 1024;

        /// <summary>
        /// The static initializer runs the constructor, which needs ContentLoader.Instance and
        /// RenderWindow.GraphicsDevice to exist before the class is first used. It loads the effect
        /// from the "Persistent" group.
        /// </summary>
        private static LineRenderer instance = new LineRenderer(ContentLoader.Instance);
        public static LineRenderer Instance
        {
            get
            {
                return instance;
            }
        }

        private VertexDeclaration vertexDeclaration;

        /// <summary>
        /// Pending segments, stored as consecutive vertex pairs whose positions already have World
        /// applied. End draws Count / 2 lines from it and then clears it.
        /// </summary>
        private List<VertexPositionColor> vertices = new List<VertexPositionColor>();

        /// <summary>
        /// Applied to each point at the moment DrawLine is called. Changing it affects only lines
        /// queued afterwards, not lines already in the list.
        /// </summary>
        private Matrix world = Matrix.Identity;
        public Matrix World
        {
            get
            {
                return world;
            }
            set
            {
                world = value;
            }
        }

        private Effect effect;
        private EffectParameter paramWorldViewProjection;

        /// <summary>
        /// Scratch triangle strip of four vertices, overwritten by both quad methods on each call.
        /// Its Z values are never set, so they stay 0.
        /// </summary>
        VertexPositionColor[] quadVertices = new VertexPositionColor[4];

        private LineRenderer(ContentLoader loader)
        {
            this.vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, VertexPositionColor.VertexElements);
            this.effect = loader.LoadEffect("LineRenderer.fx", "Persistent");
            // The handle is cached once so End and the quad methods can set the matrix without
            // looking it up by name each time.
            this.paramWorldViewProjection = this.effect.Parameters["WorldViewProjection"];
        }

        /// <summary>
        /// Disposes the effect and declaration and nulls them, so a second call does nothing. After
        /// this the renderer cannot draw, because End and the quad methods use the effect.
        /// </summary>
        public void Destroy()
        {
            if(this.effect != null)
            {
                this.effect.Dispose();
                this.effect = null;
            }

            if (this.vertexDeclaration != null)
            {
                this.vertexDeclaration.Dispose();
                this.vertexDeclaration = null;
            }
        }

        /// <summary>
        /// Points are baked into the current World transform here, so End applies only the
        /// camera's view-projection to queued lines.
        /// </summary>
        public void DrawLine(VertexPositionColor vertex1, VertexPositionColor vertex2)
        {
            // The vertices are passed by value, so the transform writes into local copies and the
            // caller's structs are unchanged.
            Vector3.Transform(ref vertex1.Position, ref this.world, out vertex1.Position);
            Vector3.Transform(ref vertex2.Position, ref this.world, out vertex2.Position);
            this.vertices.Add(vertex1);
            this.vertices.Add(vertex2);
        }

        public void DrawEllipse(Belvavio.Engine.Collision.Ellipse elipse, Color color)
        {
            // RadiusX spans the X axis and RadiusZ spans the Z axis, so the ellipse lies flat in
            // the XZ plane at Center's height.
            this.DrawEllipse(elipse.Center, elipse.RadiusX, elipse.RadiusZ, color);
        }

        public void DrawEllipse(Vector3 center, float radius1, float radius2, Color color)
        {
            // 360 / 80 = 4.5 degrees, about 0.0785 radians, per segment.
            float step = MathHelper.ToRadians(360.0f / 80.0f); //2PI / number of line segments we want
            Vector3 right = Vector3.Zero, temp = Vector3.Zero;
            right.X = radius1 * (float)Math.Cos(0);
            right.Z = radius2 * (float)Math.Sin(0);
            // Starting from (radius1, 0, 0), each pass joins the previous point to the next point
            // on the curve. The bound of 2π + step lets the last pass reach angle 2π, which is
            // back at the start point, giving about 80 segments.
            for (float angle = step; angle < MathHelper.TwoPi + step; angle += step)
            {
                temp.X = right.X;
                temp.Z = right.Z;
                right.X = (float)(radius1 * Math.Cos(angle));
                right.Z = (float)(radius2 * Math.Sin(angle));
                this.DrawLine(right + center, temp + center, color);
            }
        }

        /// <summary>
        /// Traces one quarter of the circle in steps of π/10, which is 18 degrees, or about five
        /// segments. It mirrors each segment into the other three quadrants. Negating r gives the
        /// opposite quadrant, flipping X gives the adjacent one, and negating the flipped copy
        /// gives the last. Y stays 0 throughout, so the circle lies at center's height.
        /// </summary>
        public void DrawCircleXZ(Vector3 center, float radius, Color color)
        {
            Vector3 r = Vector3.Zero, r2 = Vector3.Zero, t1 = Vector3.Zero, t2 = Vector3.Zero;
            const float angleStep = (float)Math.PI / 10f;
            r.X = radius;
            r.Z = 0;
            for (float angle = angleStep; angle < MathHelper.PiOver2 + angleStep; angle += angleStep)
            {
                r2.X = r.X;
                r2.Z = r.Z;
                r.X = (float)Math.Cos(angle) * radius;
                r.Z = (float)Math.Sin(angle) * radius;
                this.DrawLine(r + center, r2 + center, color);
                this.DrawLine((-r) + center, (-r2) + center, color);
                t1 = r;
                t2 = r2;
                t1.X = -t1.X;
                t2.X = -t2.X;
                this.DrawLine(t1 + center, t2 + center, color);
                this.DrawLine((-t1) + center, (-t2) + center, color);
            }
        }

        /// <summary>
        /// Same four-quadrant mirroring as DrawCircleXZ, but the arc is built in X and Y, so the
        /// circle stands in the XY plane at center's Z.
        /// </summary>
        public void DrawCircleXY(Vector3 center, float radius, Color color)
        {
            Vector3 r = Vector3.Zero, r2 = Vector3.Zero, t1 = Vector3.Zero, t2 = Vector3.Zero;
            const float angleStep = (float)Math.PI / 10f;
            r.X = radius;
            r.Y = 0;
            for (float angle = angleStep; angle < MathHelper.PiOver2 + angleStep; angle += angleStep)
            {
                r2.X = r.X;
                r2.Y = r.Y;
                r.X = (float)Math.Cos(angle) * radius;
                r.Y = (float)Math.Sin(angle) * radius;
                this.DrawLine(r + center, r2 + center, color);
                this.DrawLine((-r) + center, (-r2) + center, color);
                t1 = r;
                t2 = r2;
                t1.X = -t1.X;
                t2.X = -t2.X;
                this.DrawLine(t1 + center, t2 + center, color);
                this.DrawLine((-t1) + center, (-t2) + center, color);
            }
        }

        /// <summary>
        /// Needs at least eight points. Points 0–3 must go around one face in order and points 4–7
        /// around the opposite face in the same order. The twelve edges are the two face loops plus
        /// the four joins 1–5, 2–6, 3–7 and 4–8.
        /// </summary>
        public void DrawBox(Vector3[] points, Color color)
        {
            Vector3 point1 = points[0];
            Vector3 point2 = points[1];
            Vector3 point3 = points[2];
            Vector3 point4 = points[3];
            Vector3 point5 = points[4];
            Vector3 point6 = points[5];
            Vector3 point7 = points[6];
            Vector3 point8 = points[7];
            this.DrawLine(point1, point4, color);
            this.DrawLine(point1, point5, color);
            this.DrawLine(point1, point2, color);
            this.DrawLine(point2, point3, color);
            this.DrawLine(point2, point6, color);
            this.DrawLine(point4, point3, color);
            this.DrawLine(point4, point8, color);
            this.DrawLine(point3, point7, color);
            this.DrawLine(point5, point6, color);
            this.DrawLine(point6, point7, color);
            this.DrawLine(point8, point5, color);
            this.DrawLine(point8, point7, color);
        }

        public void DrawBox(Vector3 center, float size, Color color)
        {
            // size is a half-extent, since corners sit at center ± size. A size of 1 therefore
            // draws a cube 2 units wide.
            this.DrawBox(center, Vector3.One * size, color);
        }

        public void DrawBox(Vector3 center, Vector3 size, Color color)
        {
            // Corners are numbered across each face (1,2 top; 3,4 bottom) rather than around it.
            // That is why the edge pairs below differ from those in the array overload.
            Vector3 point1 = new Vector3(center.X - size.X, center.Y + size.Y, center.Z + size.Z);
            Vector3 point2 = new Vector3(center.X + size.X, center.Y + size.Y, center.Z + size.Z);
            Vector3 point3 = new Vector3(center.X - size.X, center.Y - size.Y, center.Z + size.Z);
            Vector3 point4 = new Vector3(center.X + size.X, center.Y - size.Y, center.Z + size.Z);
            Vector3 point5 = new Vector3(center.X - size.X, center.Y + size.Y, center.Z - size.Z);
            Vector3 point6 = new Vector3(center.X + size.X, center.Y + size.Y, center.Z - size.Z);
            Vector3 point7 = new Vector3(center.X - size.X, center.Y - size.Y, center.Z - size.Z);
            Vector3 point8 = new Vector3(center.X + size.X, center.Y - size.Y, center.Z - size.Z);
            this.DrawLine(point1, point3, color);
            this.DrawLine(point1, point5, color);
            this.DrawLine(point1, point2, color);
            this.DrawLine(point2, point4, color);
            this.DrawLine(point2, point6, color);
            this.DrawLine(point3, point4, color);
            this.DrawLine(point3, point7, color);
            this.DrawLine(point4, point8, color);
            this.DrawLine(point5, point6, color);
            this.DrawLine(point6, point8, color);
            this.DrawLine(point7, point5, color);
            this.DrawLine(point7, point8, color);
        }

        public void DrawLine(Vector3 point1, Vector3 point2, Color color)
        {
            this.DrawLine(new VertexPositionColor(point1, color), new VertexPositionColor(point2, color));
        }

        /// <summary>
        /// Leaves World untouched, so whatever transform was last set keeps applying.
        /// </summary>
        public void Begin()
        {

        }

        public void Begin(Matrix worldTransform)
        {
            // Does not clear lines already queued; those keep the transform that was in force when
            // they were added.
            this.world = worldTransform;
        }

        public void End()
        {
            // With nothing queued, the method changes neither render state nor effect parameters.
            if (this.vertices.Count > 0)
            {
                RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;
                RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = true;
                RenderWindow.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                RenderWindow.GraphicsDevice.RenderState.CullMode = CullMode.None;
                // World is not included because DrawLine has already baked it into the positions.
                // The active camera must exist whenever lines are pending.
                this.paramWorldViewProjection.SetValue(SceneManager.Instance.ActiveCamera.ViewProjection);
                this.effect.Begin();
                foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // Every pass redraws the whole list from a fresh array copy. The pair-wise
                    // adds in DrawLine keep the count even, so Count / 2 is exact.
                    RenderWindow.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, this.vertices.ToArray(), 0, this.vertices.Count / 2);
                    pass.End();
                }
                this.effect.End();
                // Clearing after all passes makes each End draw only the segments queued since the
                // previous End.
                this.vertices.Clear();
            }
        }

        public void DrawFullscreenQuad(Color color)
        {
            RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = false;
            RenderWindow.GraphicsDevice.RenderState.CullMode = CullMode.None;
            // With an identity matrix, positions are taken directly as clip coordinates from -1 to
            // 1. Depth testing is off, so the quad overlays the whole viewport regardless of
            // depth.
            this.paramWorldViewProjection.SetValue(Matrix.Identity);

            // v is a struct, so each assignment into quadVertices stores a separate copy. The
            // corner order (-1,-1), (-1,1), (1,-1), (1,1) forms two triangles in the strip.
            VertexPositionColor v = new VertexPositionColor();
            v.Position.X = -1;
            v.Position.Y = -1;
            v.Color = color;
            this.quadVertices[0] = v;

            v.Position.X = -1;
            v.Position.Y = 1;
            v.Color = color;
            this.quadVertices[1] = v;

            v.Position.X = 1;
            v.Position.Y = -1;
            v.Color = color;
            this.quadVertices[2] = v;

            v.Position.X = 1;
            v.Position.Y = 1;
            v.Color = color;
            this.quadVertices[3] = v;

            this.effect.Begin();
            foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                RenderWindow.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, this.quadVertices, 0, 2);
                pass.End();
            }
            this.effect.End();
        }

        /// <summary>
        /// Takes pixel positions and draws them at once as a triangle strip: p1, p2, p3 form the
        /// first triangle and p2, p3, p4 the second. The Z of each input is ignored.
        /// </summary>
        public void DrawScreenQuad(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Color color)
        {
            RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = false;
            RenderWindow.GraphicsDevice.RenderState.CullMode = CullMode.None;
            this.paramWorldViewProjection.SetValue(Matrix.Identity);

            //convert screen coordinates to -1 1
            
            p1.X = p1.X / RenderWindow.Width;
            // X is divided by the width and then mapped from 0..1 onto -1..1. Y is mapped onto
            // 1..-1 because pixel rows grow downward. For example, on an 800 × 600 window, x = 200
            // gives 0.25 and then -0.5, and y = 150 gives 0.25 and then 0.5.
            p1.X = MathHelper.Lerp(-1 , 1, p1.X);
            p1.Y = p1.Y / RenderWindow.Height;
            p1.Y = MathHelper.Lerp(1, -1, p1.Y);

            p2.X = p2.X / RenderWindow.Width;
            p2.X = MathHelper.Lerp(-1, 1, p2.X);
            p2.Y = p2.Y / RenderWindow.Height;
            p2.Y = MathHelper.Lerp(1, -1, p2.Y);

            p3.X = p3.X / RenderWindow.Width;
            p3.X = MathHelper.Lerp(-1, 1, p3.X);
            p3.Y = p3.Y / RenderWindow.Height;
            p3.Y = MathHelper.Lerp(1, -1, p3.Y);

            p4.X = p4.X / RenderWindow.Width;
            p4.X = MathHelper.Lerp(-1, 1, p4.X);
            p4.Y = p4.Y / RenderWindow.Height;
            p4.Y = MathHelper.Lerp(1, -1, p4.Y);
            

            // Only X, Y and Color are written, so Z keeps the 0 left in the shared array.
            quadVertices[0].Position.X = p1.X;
            quadVertices[0].Position.Y = p1.Y;
            quadVertices[0].Color = color;

            quadVertices[1].Position.X = p2.X;
            quadVertices[1].Position.Y = p2.Y;
            quadVertices[1].Color = color;

            quadVertices[2].Position.X = p3.X;
            quadVertices[2].Position.Y = p3.Y;
            quadVertices[2].Color = color;

            quadVertices[3].Position.X = p4.X;
            quadVertices[3].Position.Y = p4.Y;
            quadVertices[3].Color = color;

            this.effect.Begin();
            foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                RenderWindow.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, this.quadVertices, 0, 2);
                pass.End();
            }
            this.effect.End();
        }
    }
}
