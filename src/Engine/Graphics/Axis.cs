/*
 * Draws a scene object as three unit-length lines from its local origin, placed by its world
 * transform: red along X, green along Y and blue along Z.
 */
using System;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Graphics
{
    class Axis : SceneObject
    {
        public Axis(String id, SceneObject parent)
            : base(id, parent)
        {
        }

        public Axis(SceneObject parent)
            : base(parent)
        {
        }

        public override void Render()
        {
            LineRenderer.Instance.World = WorldTransform;
            LineRenderer.Instance.DrawLine(Vector3.Zero, Vector3.UnitX * 1.0f, Color.Red);
            LineRenderer.Instance.DrawLine(Vector3.Zero, Vector3.UnitY * 1.0f, Color.Green);
            LineRenderer.Instance.DrawLine(Vector3.Zero, Vector3.UnitZ * 1.0f, Color.Blue);
            // Restores the identity world matrix so lines drawn later by the shared renderer are
            // not placed in this object's space.
            LineRenderer.Instance.World = Matrix.Identity;

            base.Render();
        }
    }
}
