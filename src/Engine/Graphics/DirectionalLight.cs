/*
 * Models a directional light that also defines an orthographic shadow volume aimed along its
 * direction. View, Projection, ViewProj and LightFrustum are built lazily and cached. Each has a
 * dirty flag, and the property setters raise the matching flags. Changing the direction or the
 * volume size therefore rebuilds only what depends on it, on the next read. The settings
 * round-trip through DoSerialise and DeSerialise, which must use the same field order.
 */
using System.IO;
using Microsoft.Xna.Framework;

using Belvavio.Engine;
using Belvavio.Engine.Core;
using Belvavio.Engine.Util;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    public class DirectionalLight : LightSource  
    {
        /// <summary>
        /// The constructors normalize this, so the default ends up with each component at
        /// 1/sqrt(3), roughly 0.577.
        /// </summary>
        private Vector3 direction = Vector3.One;

        private Vector3 backLightColor = Vector3.One;
        private Vector3 backLightSpecular = Vector3.Zero;

        private float nearPlane = -74f;
        private float farPlane = 28f;
        private float volumeWidth = 52f;
        private float volumeHeight = 60f;

        /// <summary>
        /// Each cached value below is valid only while its dirty flag is false. All flags start
        /// true, so the first read builds everything.
        /// </summary>
        private BoundingFrustum lightFrustum;
        private Matrix view;
        private Matrix proj;
        private Matrix viewProj;
        private bool frustumDirty = true;
        private bool viewDirty = true;
        private bool projDirty = true;
        private bool viewProjDirty = true;
        private float fudgeFactor = .002f;
        private float shadowBrightness = .4f;
        public bool ShowFrustum = false;

        public Color FrustumColor = Color.White;

        public Vector3 Direction
        {
            get { return direction; }
            set 
            {
                // Normalizing keeps the look-at target at unit distance. A new direction
                // invalidates the view, the view-projection and the frustum, but not the
                // projection, which does not depend on direction.
                direction = value;
                direction.Normalize();
                viewDirty = true;
                viewProjDirty = true;
                frustumDirty = true;
            }
        }

        public Vector3 BackLightColor
        {
            get { return backLightColor; }
            set { backLightColor = value; }
        }

        public Vector3 BackLightSpecular
        {
            get { return backLightSpecular; }
            set { backLightSpecular = value; }
        }

        public float NearPlane
        {
            get { return nearPlane; }
            // Volume settings change only the projection, but the combined matrix and the frustum
            // built from it must be rebuilt too.
            set { nearPlane = value; projDirty = true; viewProjDirty = true; frustumDirty = true; }
        }

        public float FarPlane
        {
            get { return farPlane; }
            set { farPlane = value; projDirty = true; viewProjDirty = true; frustumDirty = true; }
        }

        public float VolumeWidth
        {
            get { return volumeWidth; }
            set { volumeWidth = value; projDirty = true; viewProjDirty = true; frustumDirty = true; }
        }

        public float VolumeHeight
        {
            get { return volumeHeight; }
            set { volumeHeight = value; projDirty = true; viewProjDirty = true; frustumDirty = true; }
        }

        public BoundingFrustum LightFrustum
        {
            get
            {
                if (frustumDirty)
                {
                    // Built from ViewProj, so reading the frustum also refreshes the view and
                    // projection if they are stale.
                    lightFrustum = new BoundingFrustum(ViewProj);
                    frustumDirty = false;
                }
                return lightFrustum;
            }
        }

        public Matrix View
        {
            get
            {
                if (viewDirty)
                {
                    // The view sits at the world origin and looks along the direction. The near
                    // and far planes, width and height place the shadow volume around that line.
                    view = Matrix.CreateLookAt(Vector3.Zero,this.Direction,Vector3.Up);
                    viewDirty = false;
                }
                return view;
            }
        }

        public Matrix Projection
        {
            get
            {
                if (projDirty)
                {
                    // Width and height size the box across the light direction. Near and far give
                    // its depth along it.
                    proj = Matrix.CreateOrthographic(volumeWidth, volumeHeight, nearPlane, farPlane);
                    projDirty = false;
                }
                return proj;
            }
        }

        public Matrix ViewProj
        {
            get
            {
                if (viewProjDirty)
                {
                    // XNA multiplies row vectors, so this applies the view first and the
                    // projection second.
                    viewProj = this.View * this.Projection;
                    viewProjDirty = false;
                }
                return viewProj;
            }
        }

        public float FudgeFactor
        {
            get { return fudgeFactor; }
            set { fudgeFactor = value; }
        }

        public float ShadowBrightness
        {
            get { return shadowBrightness; }
            set { shadowBrightness = value; }
        }

        public DirectionalLight(string name, SceneObject parent)
            : base(name, parent, LightType.DIRECTIONAL)
        {
            direction.Normalize();
        }

        public DirectionalLight(SceneObject parent)
            : base(parent, LightType.DIRECTIONAL)
        {
            direction.Normalize();
        }

        /// <summary>
        /// Used by Clone. The cached matrices are not copied and the dirty flags keep their true
        /// defaults, so the clone rebuilds everything on first use.
        /// </summary>
        private DirectionalLight(DirectionalLight source)
            : base(source)
        {
            this.direction = source.direction;

            this.nearPlane = source.nearPlane;
            this.farPlane = source.farPlane;
            this.volumeWidth = source.volumeWidth;
            this.volumeHeight = source.volumeHeight;

            this.fudgeFactor = source.fudgeFactor;
            this.shadowBrightness = source.shadowBrightness;
        }

        public override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);
            // The read order must match DoSerialise exactly: base data, direction, the four volume
            // floats, fudge factor, shadow brightness, then the two back-light vectors.
            this.direction = VectorReader.Read3(br);
            this.direction.Normalize();

            this.nearPlane = br.ReadSingle();
            this.farPlane = br.ReadSingle();
            this.volumeWidth = br.ReadSingle();
            this.volumeHeight = br.ReadSingle();

            this.fudgeFactor = br.ReadSingle();
            this.shadowBrightness = br.ReadSingle();

            VectorReader.Read3(br, ref this.backLightColor);
            VectorReader.Read3(br, ref this.backLightSpecular);
        }

        public override void DoSerialise(BinaryWriter bw)
        {
            base.DoSerialise(bw);
            // The binary format has no field tags. Any field added here must be read back at the
            // same position in DeSerialise.
            VectorWriter.Write3(bw, ref this.direction);

            bw.Write(this.nearPlane);
            bw.Write(this.farPlane);
            bw.Write(this.volumeWidth);
            bw.Write(this.volumeHeight);

            bw.Write(this.fudgeFactor);
            bw.Write(this.shadowBrightness);

            VectorWriter.Write3(bw, ref this.backLightColor);
            VectorWriter.Write3(bw, ref this.backLightSpecular);
        }

        public override string ToString()
        {
            return Name + " - DirectionalLight";
        }

        public override LightSource Clone()
        {
            return new DirectionalLight(this);
        }

        public override void Render()
        {
            base.Render();
        }
    }
}
