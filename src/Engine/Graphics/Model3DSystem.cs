/*
 * Draws a particle system in which each live particle becomes one hardware instance of a single
 * mesh. Update moves every live particle, builds its world matrix and color into the working
 * buffer instances, and then, inside Lock, copies the packed results and their count into
 * _instances. Render takes the same Lock and hands only that copy to the mesh, so it does not read
 * the buffer Update is still filling. Expired particles return their index to the free stack for
 * reuse. A mesh must be set through SetModel, DeSerialise or cloning before Render has instances
 * to draw.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine;
using Belvavio.Engine.Physics;
using Belvavio.Engine.Util;
using System.Threading;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    ///  Cheap implementation of Instance Rendering. Using this to draw one type of particle that remains in the same mesh is the cheapest way to draw particles with most runtime features.
    /// </summary>
    public class Model3DSystem : ParticleSystem
    {
        /// <summary>
        /// Number of instances written by the running Update, and also the next write index into
        /// instances, so live particles end up packed at the front whatever slot they occupy in
        /// particles.
        /// </summary>
        int activeParticles = 0;
        /// <summary>
        /// Count published for Render; Resize, the kill path, Update's publishing step and Render
        /// all touch it only inside Lock.
        /// </summary>
        int _activeParticles = 0;
        /// <summary>
        /// Working buffer that Update fills without holding Lock.
        /// </summary>
        Particle3DInstance.InstanceData[] instances;
        /// <summary>
        /// Published copy that Render passes to the mesh; Update writes it and Render reads it only
        /// inside Lock.
        /// </summary>
        Particle3DInstance.InstanceData[] _instances;
        /// <summary>
        /// The one mesh drawn once per instance; it stays null until SetModel, DeSerialise or the
        /// clone constructor assigns it.
        /// </summary>
        Particle3DInstance instanceMesh;

        public Particle3DInstance InstanceMesh
        {
            get { return instanceMesh; }
        }

        //--- Clone (private)
        private Model3DSystem(Model3DSystem source)
            : base(source)
        {
            // The clone gets its own batch clone of the mesh and new empty buffers of the same
            // length, so the two systems never share instance arrays; its counts start at zero, so
            // it draws nothing until its own Update publishes.
            this.instanceMesh = source.InstanceMesh.MakeBatchClone();
            this.instances = new Particle3DInstance.InstanceData[source.instances.Length];
            this._instances = new Particle3DInstance.InstanceData[source.instances.Length];
            this.assetName = source.assetName;
        }

        //--- Constructor (public)
        public Model3DSystem()
        {

        }
        /// <summary>
        /// One instance slot per particle, because at most every particle is alive at once.
        /// </summary>
        public Model3DSystem(int maxParticles, Shader shader)
            : base(maxParticles, shader)
        {
            this.instances = new Particle3DInstance.InstanceData[maxParticles];
            this._instances = new Particle3DInstance.InstanceData[maxParticles];
        }

        //--- Methods (public)
        public void SetModel(ModelInstance model, string shaderAsset, string textureAsset, Microsoft.Xna.Framework.Graphics.BufferUsage usage)
        {
            // Builds the mesh from a named shader and texture asset.
            this.instanceMesh = Particle3DInstance.CreateFromModel(model, shaderAsset, textureAsset, usage);
        }
        public void SetModel(ModelInstance model, Microsoft.Xna.Framework.Graphics.BufferUsage usage)
        {
            // Builds the mesh with the system's current particleShader.
            this.instanceMesh = Particle3DInstance.CreateFromModel(model, this.particleShader, usage);
        }

        override public void Resize(int maxParticles)
        {
            lock (Lock)
            {
                // Everything happens under Lock so Render cannot run between reallocating the
                // buffers and zeroing the counts; nothing is drawn until the next Update
                // publishes.
                base.Resize(maxParticles);
                this.instances = new Particle3DInstance.InstanceData[maxParticles];
                this._instances = new Particle3DInstance.InstanceData[maxParticles];
                this.activeParticles = 0;
                this._activeParticles = 0;
            }
        }
        override public void Update(float dt)
        {
            if (killParticles)
            {
                // The stack is cleared before every index is pushed, so each slot appears on it
                // exactly once.
                this.free.Clear();
                for (int i = 0; i < this.particles.Length; i++)
                {
                    particles[i].Alive = false;
                    this.free.Push(i);
                }
                this.activeParticles = 0;
                this.killParticles = false;
                // Only the published count needs Lock here, because Render reads it.
                lock (Lock) _activeParticles = 0;
                // Returning early skips generation and the affectors, so the frame that kills
                // particles emits nothing new.
                return;
            }
            // New particles are generated before the affectors run, so they are affected in the
            // same frame.
            this.GenerateParticles(dt);
            lock (affectors)
            {
                foreach (ParticleAffector pa in affectors)
                {
                    pa.Apply(this.particles, dt, this);
                }
            }
            // Reset the write index; the loop below packs this frame's live particles starting at
            // slot 0.
            this.activeParticles = 0;

            //Transform variables
            Matrix scale = Matrix.Identity;
            Matrix rot = Matrix.Identity;
            Quaternion startRotation = Quaternion.Identity;
            Quaternion rotation = Quaternion.Identity;
            Vector3 position = Vector3.Zero;

            Camera camera = SceneManager.Instance.ActiveCamera;

            // With no live particles the per-particle loop and the publishing step are both
            // skipped.
            if (hasAlive)
            {
                for (int i = 0; i < this.particles.Length; i++)
                {
                    if (this.particles[i].Alive)
                    {
                        // Age is checked before it is advanced, so with Age 0.95, LifeTime 1 and
                        // dt 0.1 the particle is still drawn this frame at age 1.05 and released
                        // on the next one.
                        if (particles[i].Age < particles[i].LifeTime)
                        {
                            //Basic movement
                            particles[i].Age += dt;
                            // Velocity is advanced before it is used for position, so with Force.Y
                            // = -10, dt = 0.1 and Velocity.Y = 0, Velocity.Y becomes -1 and
                            // Position.Y moves by -0.1 in the same frame.
                            particles[i].Velocity.X += (particles[i].Force.X * dt);
                            particles[i].Velocity.Y += (particles[i].Force.Y * dt);
                            particles[i].Velocity.Z += (particles[i].Force.Z * dt);
                            particles[i].Position.X += particles[i].Velocity.X * dt;
                            particles[i].Position.Y += particles[i].Velocity.Y * dt;
                            particles[i].Position.Z += particles[i].Velocity.Z * dt;
                            particles[i].Rotation += particles[i].RotationSpeed * dt;

                            //Scaling
                            Matrix.CreateScale(this.particles[i].Size.X, out scale);

                            //Build Transform Matrix
                            if (particles[i].Emitter != null)
                            {
                               // A moving particle is oriented along its travel direction; a
                               // stationary one falls back to the emitter's orientation.
                               float lengthSquared = particles[i].Velocity.LengthSquared();

                               if (lengthSquared > 0)
                               {
                                  //Orient particles to to their velocity directions
                                  Vector3.Normalize(ref particles[i].Velocity, out position);
                                  // Here position temporarily holds the normalized direction; it
                                  // is overwritten with the translation only after the rotation
                                  // has been built from it.
                                  startRotation = SpecialMath.GetRotationTo(Vector3.UnitZ, position);
                                  Quaternion.CreateFromAxisAngle(ref position, particles[i].Rotation, out rotation);
                               }
                               else
                               {
                                  //Orient particles based on emitter rotation
                                  startRotation = particles[i].Emitter.DerivedRotation;
                                  // The particle takes the emitter's orientation and spins about
                                  // the emitter's forward axis.
                                  rotation = Quaternion.CreateFromAxisAngle(particles[i].Emitter.WorldTransform.Forward, particles[i].Rotation);
                               }

                               // Combines the spin about the axis with the base orientation into
                               // one quaternion.
                               Quaternion.Multiply(ref rotation, ref startRotation, out rotation);
                               Matrix.CreateFromQuaternion(ref rotation, out rot);
                               // The scale comes from Size.X alone, so scaling is uniform; scale
                               // times rotation carries no translation, which lets the next lines
                               // write M41 to M43 directly.
                               Matrix.Multiply(ref scale, ref rot, out instances[activeParticles].World);

                               // In this branch Position is relative to the emitter, so the
                               // particles follow a moving emitter.
                               position.X = particles[i].Position.X + particles[i].Emitter.WorldPosition.X;
                               position.Y = particles[i].Position.Y + particles[i].Emitter.WorldPosition.Y;
                               position.Z = particles[i].Position.Z + particles[i].Emitter.WorldPosition.Z;


                                //Add World-Force
                                float ageSq = (particles[i].Age * particles[i].Age);
                                // The WorldForce offset is recomputed from age every frame and
                                // never stored; with WorldForce.Y = -2 and Age = 0.5 the offset is
                                // -2 × 0.25 = -0.5.
                                position.X += particles[i].WorldForce.X * ageSq;
                                position.Y += particles[i].WorldForce.Y * ageSq;
                                position.Z += particles[i].WorldForce.Z * ageSq;
                                instances[activeParticles].World.M41 = position.X;
                                instances[activeParticles].World.M42 = position.Y;
                                instances[activeParticles].World.M43 = position.Z;
                            }
                            else
                            {
                                // Without an emitter, Position is in world space.
                                float lengthSquared = particles[i].Velocity.LengthSquared();
                                if (lengthSquared > 0)
                                {
                                   //Orient particles to to their velocity directions
                                   Vector3.Normalize(ref particles[i].Velocity, out position);
                                   startRotation = SpecialMath.GetRotationTo(Vector3.UnitZ, position);
                                   Quaternion.CreateFromAxisAngle(ref position, particles[i].Rotation, out rotation);
                                   Quaternion.Multiply(ref rotation, ref startRotation, out rotation);
                                   Matrix.CreateFromQuaternion(ref rotation, out rot);
                                }
                                else
                                {
                                   // A stationary particle only spins about Z.
                                   rot = Matrix.CreateFromAxisAngle(Vector3.UnitZ, particles[i].Rotation);
                                }
                                Matrix.Multiply(ref scale, ref rot, out instances[activeParticles].World);

                               //Add World-Force
                               particles[i].Position.X += particles[i].WorldForce.X * dt;
                               particles[i].Position.Y += particles[i].WorldForce.Y * dt;
                               particles[i].Position.Z += particles[i].WorldForce.Z * dt;
                               instances[activeParticles].World.M41 = particles[i].Position.X;
                               instances[activeParticles].World.M42 = particles[i].Position.Y;
                               instances[activeParticles].World.M43 = particles[i].Position.Z;
                            }
                            instances[activeParticles].Color = particles[i].Color;

                            this.activeParticles++;
                        }
                        else
                        {
                            // Rotation is reset so a reused slot starts unspun, and the index goes
                            // back onto the free stack.
                            particles[i].Alive = false;
                            particles[i].Rotation = 0;
                            free.Push(i);
                        }
                    }
                }
                //AssignParticleState
                lock (Lock)
                {
                    // Only the packed front of the buffer, the first activeParticles entries, is
                    // copied.
                    if (activeParticles > 0)
                    {
                        for (int i = 0; i < activeParticles; ++i)
                        {
                            _instances[i].Color.X = instances[i].Color.X;
                            _instances[i].Color.Y = instances[i].Color.Y;
                            _instances[i].Color.Z = instances[i].Color.Z;
                            _instances[i].Color.W = instances[i].Color.W;
                            _instances[i].World.M11 = instances[i].World.M11;
                            _instances[i].World.M12 = instances[i].World.M12;
                            _instances[i].World.M13 = instances[i].World.M13;
                            _instances[i].World.M14 = instances[i].World.M14;
                            _instances[i].World.M21 = instances[i].World.M21;
                            _instances[i].World.M22 = instances[i].World.M22;
                            _instances[i].World.M23 = instances[i].World.M23;
                            _instances[i].World.M24 = instances[i].World.M24;
                            _instances[i].World.M31 = instances[i].World.M31;
                            _instances[i].World.M32 = instances[i].World.M32;
                            _instances[i].World.M33 = instances[i].World.M33;
                            _instances[i].World.M34 = instances[i].World.M34;
                            _instances[i].World.M41 = instances[i].World.M41;
                            _instances[i].World.M42 = instances[i].World.M42;
                            _instances[i].World.M43 = instances[i].World.M43;
                            _instances[i].World.M44 = instances[i].World.M44;
                        }
                    }
                    _activeParticles = activeParticles;
                    // When this is false, later Update calls skip the loop for as long as it stays
                    // false.
                    hasAlive = (activeParticles > 0);
                }
            }
        }

        public override void Render(float dt, int technique)
        {
            lock (Lock)
            {
                // With no instances nothing is drawn and the render state is left as it was.
                if (_activeParticles > 0)
                {
                    RenderWindow.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                    RenderWindow.GraphicsDevice.RenderState.DepthBufferEnable = true;
                    // Depth testing stays on, so instances behind opaque geometry are hidden, but
                    // without depth writes the blended instances do not hide each other.
                    RenderWindow.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
                    // Standard alpha blending: with a source alpha of 0.25, the result is 0.25 of
                    // the instance color plus 0.75 of the existing pixel.
                    RenderWindow.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                    RenderWindow.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                    instanceMesh.InstanceDataStream = this._instances;
                    // Only the first _activeParticles entries of the longer buffer are used.
                    instanceMesh.InstanceDataLength = this._activeParticles;
                    instanceMesh.DoRender(technique);
                }
            }
        }

        public override string ToString()
        {
            return "Model3DSystem";
        }

        protected override void Serialise(BinaryWriter bw)
        {
        }

        protected override void DeSerialise(BinaryReader br, string resourceGroup)
        {
            this.instanceMesh = Particle3DInstance.DeSerialise(br, BufferUsage.WriteOnly, resourceGroup);
            // Sized from the particle array restored by the base class. Both instance buffers are
            // reallocated here.
            this.instances = new Particle3DInstance.InstanceData[particles.Length];
            this._instances = new Particle3DInstance.InstanceData[particles.Length];
            // The system's shader is taken from the loaded mesh.
            this.particleShader = instanceMesh.Shader;
        }

        override public ParticleSystem Clone()
        {
            return new Model3DSystem(this);
        }

        protected override void ChangeShader()
        {
            // A shader can be assigned before any mesh exists.
            if (this.instanceMesh == null)
                return;
            this.instanceMesh.Shader = this.particleShader;
        }

        override public void Dispose()
        {
            base.Dispose();
            if (this.instanceMesh != null)
            {
                this.instanceMesh.Dispose();
                // Nulling the field makes a later Dispose or ChangeShader skip the mesh.
                this.instanceMesh = null;
            }
        }
    }
}
