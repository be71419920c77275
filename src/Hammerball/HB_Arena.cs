/*
 * A game entity that carries an elliptical collision boundary and a separate camera-rail ellipse
 * alongside its model. The two full constructors build the boundary from a centre and two radii
 * and cache the first radius squared. The model-only constructors leave the boundary unset until
 * DeSerialise fills it. Serialise and DeSerialise append the ellipse data after the base entity
 * data in a fixed order.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;

namespace Belvavio.Hammerball {
    /// <summary>
    /// Custom Arena class for Hammerball.
    /// </summary>
    public class HB_Arena : Entity {

        // Fields
        private Belvavio.Engine.Collision.Ellipse ellipse;
        /// <summary>
        /// Starts as a unit ellipse, and only DeSerialise replaces it with stored radii and a
        /// stored centre.
        /// </summary>
        private Belvavio.Engine.Collision.Ellipse cameraRail = new Ellipse(1, 1);
        private Vector3 elipseTranslation = Vector3.Zero;
        /// <summary>
        /// Square of the boundary's X radius, e.g. radius1 4 gives 16, recomputed whenever the
        /// boundary is rebuilt.
        /// </summary>
        public float RadiusX2 = 0;

        // Properties
        public Ellipse CameraRail {
            get { return cameraRail; }
        }
        /// <summary>
        ///  Gets the Collision Bounds for the Arena.
        /// </summary>
        public Ellipse Bounds {
            get { return ellipse; }
        }

        #region Constructors
        private HB_Arena(String name, ModelInstance model, Vector3 elipsePosition,
            float radius1, float radius2) : base(model, name) {
            elipseTranslation = elipsePosition;
            ellipse = new Ellipse(radius1, radius2);
            ellipse.Center = elipsePosition;
            RadiusX2 = radius1 * radius1;
            cameraRail.Name = "CameraRail";
            ellipse.Name = "ArenaCollision";
        }

        public HB_Arena(ModelInstance model, Vector3 elipsePosition,
            float radius1, float radius2) : base(model) {
            elipseTranslation = elipsePosition;
            ellipse = new Ellipse(radius1, radius2);
            ellipse.Center = elipsePosition;
            RadiusX2 = radius1 * radius1;
            cameraRail.Name = "CameraRail";
            ellipse.Name = "ArenaCollision";
        }

        public HB_Arena(ModelInstance model, String name) : base(model, name) {

        }

        public HB_Arena(ModelInstance model) : base(model) {
        }
        #endregion

        #region SceneObject overrides
        public override void Dispose(bool disposeChildren) {
            base.Dispose(disposeChildren);
        }

        public override void Render() {
            base.Render();
        }

        public override void Serialise(BinaryWriter bw) {
            base.Serialise(bw);
            // Writes the translation, boundary centre, boundary X and Z radii, rail radii and rail
            // centre; DeSerialise must read them in this order.
            VectorWriter.Write3(bw, ref elipseTranslation);
            Vector3 elipseCenter = ellipse.Center;
            VectorWriter.Write3(bw, ref elipseCenter);
            bw.Write(ellipse.RadiusX);
            bw.Write(ellipse.RadiusZ);
            bw.Write(cameraRail.RadiusX);
            bw.Write(cameraRail.RadiusZ);
            VectorWriter.Write3(bw, ref cameraRail.Center);
        }

        public override void DeSerialise(BinaryReader br) {
            base.DeSerialise(br);
            VectorReader.Read3(br, ref elipseTranslation);
            Vector3 elipseCenter = new Vector3();
            VectorReader.Read3(br, ref elipseCenter);
            // C# evaluates arguments left to right, so the first float read becomes RadiusX and
            // the second RadiusZ, matching the write order.
            ellipse = new Ellipse(br.ReadSingle(), br.ReadSingle());
            ellipse.Center = elipseCenter;
            RadiusX2 = ellipse.RadiusX * ellipse.RadiusX;
            cameraRail = new Ellipse(br.ReadSingle(), br.ReadSingle());
            cameraRail.Center = VectorReader.Read3(br);
            // Names are applied again because both ellipses were newly constructed above.
            cameraRail.Name = "CameraRail";
            ellipse.Name = "ArenaCollision";
        }

        #endregion
        public override string ToString() {
            return "Arena::" + Name;
        }
    }
}
