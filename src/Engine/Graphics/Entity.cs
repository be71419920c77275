/*
 * A scene object built around a model instance. It moves itself by the root-bone motion of its
 * spatial animation track, prepares the model's shaders before rendering, tests collisions against
 * other entities and writes or reads its state in binary form. Update first advances the model's
 * animation. It then turns the root bone's absolute pose into a per-frame delta and adds that
 * delta to Position and Rotation before base.Update builds WorldTransform. Show and Hide register
 * and unregister the entity with its renderer. DeSerialise reads only the fields DoSerialise
 * writes, not the three leading strings that Serialise puts before them.
 */
#region

using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Core;
using Belvavio.Engine.Util;

#endregion

namespace Belvavio.Engine.Graphics
{
    public class Entity : SceneObject, IRender
    {
        #region Statics

        /// <summary>
        /// Scratch boxes shared by every Entity, so DetectCollision can rebuild world-space boxes
        /// without allocating for each pair; their contents mean something only inside one call.
        /// </summary>
        private static OBB thisObb = new OBB();
        private static OBB otherObb = new OBB();

        #endregion

        #region Private

        private CollisionManager.Collidable collidable;
        private int id; //unique ID for network;
        public ModelInstance Model;

        /// <summary>
        /// Root-bone translation and rotation seen on the previous Update; subtracting them turns
        /// the bone's absolute pose into this frame's movement.
        /// </summary>
        private Vector3 previousRootTranslation = Vector3.Zero;
        private Renderer renderer;
        private Quaternion previousRotation = Quaternion.Identity;
        protected bool centerOffset;
        /// <summary>
        /// Spatial-track keyframe index at the previous Update; SetAnimation resets it to 0.
        /// </summary>
        private int currentKeyframe;
        public bool DoesCastShadow = true;
        /// <summary>
        /// Set by SetAnimation so the next Update skips applying motion, since the stored previous
        /// pose belongs to the old clip.
        /// </summary>
        private bool changedAnimation;
        /// <summary>
        /// Static scratch values for Update, shared by all entities and overwritten on every call.
        /// </summary>
        private static Vector3 localAnimTranslation;
        private static Quaternion interpolatedRotation;
        private List<CollisionPair> collisions = new List<CollisionPair>(); 

        #endregion

        #region Public

        public CollisionManager.Collidable Collidable
        {
            get { return collidable; }
            set { collidable = value; }
        }

        public int NetworkID
        {
            get { return id; }
            set { id = value; }
        }

        public Renderer Renderer
        {
            get { return renderer; }
            // The new value must be non-null because Register is called on it; the old renderer is
            // unregistered first so the entity is never held by two renderers.
            set
            {
                if (renderer != null) //if we already have a renderer, unregister
                {
                    renderer.UnRegister(this);
                }
                renderer = value;
                renderer.Register(this); //register wtih new renderer
                Model.SetRenderer(value); //set the renderer on the model
            }
        }

        public bool CenterOffset
        {
            get { return centerOffset; }
            set { centerOffset = value; }
        }

        protected int CurrentKeyframe
        {
            get { return currentKeyframe; }
        }

        public List<CollisionPair> Collisions
        {
            get { return collisions; }
        }

        #endregion

        /// <summary>
        /// Takes its renderer from the model but does not register with it; Show does that.
        /// </summary>
        public Entity(ModelInstance model)
        {
            Model = model;
            BoundingBox = model.BoundingBox;
            renderer = model.GetRenderer();
        }

        public Entity(ModelInstance model, string name):base(name)
        {
            Model = model;
            BoundingBox = model.BoundingBox;
            renderer = model.GetRenderer();
        }

        protected override void OnScaleChange()
        {
            // Copies the entity scale into each collision box so collision tests match the drawn
            // size.
            if (Model != null)
            {
                foreach (CollisionBox box in Model.ObbList)
                {
                    box.Obb.Scale = Scale;
                }
            }
        }

        public override void Update()
        {
            // Advancing the animation first means the root bone already holds this frame's pose
            // when it is read below.
            Model.PrepareForRendering(DeltaTimeSeconds);
            Track spatial = GetSpatialTrack();
            if (Model != null)
            {
                if (Model.RootBone != null)
                {
                    if (spatial != null)
                    {
                        Bone root = Model.RootBone;

                        if (spatial.Enabled)
                        {
                            #region Local Translation
                            localAnimTranslation.X = root.Translation.X;
                            localAnimTranslation.Y = root.Translation.Y;
                            localAnimTranslation.Z = root.Translation.Z;
                            #endregion

                            #region Rotations
                            interpolatedRotation.X = root.Rotation.X;
                            interpolatedRotation.Y = root.Rotation.Y;
                            interpolatedRotation.Z = root.Rotation.Z;
                            interpolatedRotation.W = root.Rotation.W;
                            #endregion


                            #region Keyframe Negation In Movement - Onto Rotation

                            // While the keyframe index has not dropped, the delta is the current
                            // pose minus the previous one, e.g. previous z 5.0 at keyframe 10 and
                            // now z 5.4 at keyframe 12 move the entity 0.4. After the track loops
                            // (e.g. from keyframe 30 back to 2), the raw pose is used as the delta
                            // from the clip's start.
                            if (currentKeyframe <= spatial.KeyFrame)
                            {
                                localAnimTranslation.X -= previousRootTranslation.X;
                                localAnimTranslation.Y -= previousRootTranslation.Y;
                                localAnimTranslation.Z -= previousRootTranslation.Z;
                                interpolatedRotation *= Quaternion.Inverse(previousRotation);
                            }

                            #endregion

                            #region Local Rotation and Translations
                            // Rotation is applied first, then the translation delta is rotated
                            // into the new orientation, so root motion follows the entity's
                            // facing.
                            if (!changedAnimation)
                            {
                                Rotation *= interpolatedRotation;

                                Vector3.Transform(ref localAnimTranslation, ref Rotation, out localAnimTranslation);

                                Position.X += localAnimTranslation.X;
                                Position.Y += localAnimTranslation.Y;
                                Position.Z += localAnimTranslation.Z;
                            }
                            #endregion

                            #region Set Old Keyframes

                            // Stored even when motion was skipped, so the frame after an animation
                            // change produces a correct delta.
                            previousRootTranslation.X = root.Translation.X;
                            previousRootTranslation.Y = root.Translation.Y;
                            previousRootTranslation.Z = root.Translation.Z;

                            previousRotation.X = root.Rotation.X;
                            previousRotation.Y = root.Rotation.Y;
                            previousRotation.Z = root.Rotation.Z;
                            previousRotation.W = root.Rotation.W;

                            currentKeyframe = spatial.KeyFrame;
                            changedAnimation = false;
                            #endregion
                        }//end isEnabled
                    }//end SPATIAL TRACK
                }//end RootBone not null
            }//end Model not null

            base.Update();

            // Runs after base.Update has built WorldTransform. The center translation is
            // multiplied on the left, so in XNA's row-vector order it shifts the model in its
            // local space before the world transform applies.
            if (centerOffset)
            {
                Matrix centerOffsetMatrix = Matrix.CreateTranslation(Model.CenterPosition);
                WorldTransform = Matrix.Multiply(centerOffsetMatrix, WorldTransform);
            }
        }

        public override void Render()
        {
            // Shaders are prepared only when the active camera can see the entity, and each one
            // receives this entity before base.Render.
            if (Visible(SceneManager.Instance.ActiveCamera))
            {
                int numShaders = Model.ShaderInstances.Length;

                for (int i = 0; i < numShaders; i++)
                {
                    Model.ShaderInstances[i].Prepare(this); //IMPORTANT SET WORLD TRANSFORM ETC TO SHADER/S;
                }

                base.Render();
            }
        }

        public void DoRender()
        {
            Model.Render(RenderWindow.GraphicsDevice);
        }

        /// <summary>
        /// Draws with the technique chosen by index; the next overload chooses it by name.
        /// </summary>
        public void DoRender(int technique)
        {
            Model.Render(RenderWindow.GraphicsDevice, technique);
        }

        public void DoRender(string technique)
        {
            Model.Render(RenderWindow.GraphicsDevice, technique);
        }

        #region Model

        public bool HasAnimation()
        {
            // False when there is no root bone, no animation list, or an empty list.
            if (Model.RootBone == null || Model.RootBone.Animations == null || Model.RootBone.Animations.Count <= 0)
            {
                return false;
            }
            return true;
        }

        public void SetAnimation(int trackId, string animationName, TrackMode trackMode)
        {
            Model.SetAnimation(trackId, animationName, trackMode);
            changedAnimation = true;
            currentKeyframe = 0;
        }

        public void CopyTrack(int sourceTrack, int destinationTrack)
        {
            Model.CopyTrack(sourceTrack, destinationTrack);
        }

        public Track GetTrack(int trackId)
        {
            return Model.GetTrack(trackId);
        }

        /// <summary>
        /// Returns the track whose root motion drives Update.
        /// </summary>
        public Track GetSpatialTrack()
        {
            return Model.GetTrack(Model.SpatialTrack);
        }

        public void KillTrack(int trackId)
        {
            Model.KillTrack(trackId);
        }

        public void SetSpatialTrack(int trackId)
        {
            Model.SpatialTrack = trackId;
        }

        public void AttachObjectToBone(SceneObject sceneObjectToAttach, string boneName)
        {
            AttachChild(sceneObjectToAttach);
            sceneObjectToAttach.AttachedBone = Model.GetBoneByName(boneName);
        }

        /// <summary>
        /// Same as the overload above, but the offsets are handed to AttachChild so the child sits
        /// relative to the bone.
        /// </summary>
        public void AttachObjectToBone(SceneObject objectToAttach, string boneName, Vector3 positionOffset, Quaternion orientationOffset)
        {
            AttachChild(objectToAttach, positionOffset, orientationOffset);
              objectToAttach.AttachedBone = Model.GetBoneByName(boneName);
        }

        /// <summary>
        /// Unlike the constructors, this keeps the current renderer rather than taking the new
        /// model's.
        /// </summary>
        public void SetModel(ModelInstance model)
        {
            Model = model;
            BoundingBox = model.BoundingBox;
        }
        #endregion

        #region Utility
        public virtual bool DetectCollision(Entity other)
        {
            // The cheap world-box test runs first. Only when it passes are the oriented boxes
            // recomputed and every pair tested, e.g. 3 boxes against 2 boxes make at most 6 tests.
            // The method stops at the first hit.
            if (WorldBoundingBox.Intersects(other.WorldBoundingBox))
            {
                Model.RecalculateOBB();
                other.Model.RecalculateOBB();

                foreach (CollisionBox thisCollisionBox in Model.ObbList)
                {
                    thisObb.Construct(thisCollisionBox.Obb, ref WorldTransform);

                    foreach (CollisionBox otherCollisionBox in other.Model.ObbList)
                    {
                        otherObb.Construct(otherCollisionBox.Obb, ref other.WorldTransform);

                        if (thisObb.Intersects(otherObb))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region RenderingHelpers

        public bool CastShadow()
        {
            return DoesCastShadow;
        }

        public bool Visible()
        {
            return IsVisible;
        }
        #endregion

        public override void Show()
        {
            renderer.Register(this);
        }

        public override void Hide()
        {
            renderer.UnRegister(this);
        }

        public virtual void Serialise(BinaryWriter bw)
        {
            // Writes type name, asset name and name before the fields of DoSerialise.
            bw.Write(GetType().FullName);
            bw.Write(Model.AssetName);
            bw.Write(Name);
            DoSerialise(bw);
        }

        public void DoSerialise(BinaryWriter bw)
        {
            VectorWriter.Write3(bw, ref Position);
            VectorWriter.Write3(bw, ref Scale);
            QuaternionWriter.Write(bw, ref Rotation);

            // Only track 0's name is stored, behind a presence flag, followed by a flag for the
            // controller.
            Track track = Model.GetTrack(0);
            if (track == null)
            {
                bw.Write(false);    
            }
            else
            {
                bw.Write(true); 
                bw.Write(track.Name);
            }
            
            if (SceneController != null)
            {
                bw.Write(true);
                SceneController.Serialise(bw);
            }
            else
            {
                bw.Write(false);
            }
        }

        public virtual void DeSerialise(BinaryReader br)
        {
            VectorReader.Read3(br, ref Position);
            VectorReader.Read3(br, ref Scale);
            QuaternionReader.Read(br, ref Rotation);
            bool hasTrack = br.ReadBoolean();
            if (hasTrack)
            {
                string trackName = br.ReadString();
                // The track is always restored in LOOP mode, whatever mode it was saved with.
                Model.SetAnimation(0, trackName, TrackMode.LOOP);
            }

            bool hasController = br.ReadBoolean();
            if (hasController)
            {
                this.SceneController = SceneObjectController.DeSerialise(br);
            }
            
            // Reapplies the read scale through ScaleNoneUniform instead of leaving it as a raw
            // field write.
            ScaleNoneUniform(Scale.X, Scale.Y,Scale.Z);
        }

        public override string ToString()
        {
            return "Entity::" + Name;
        }

        public override void Dispose(bool disposeChildren)
        {
            // Removes the collidable from the collision manager and disposes the model before base
            // disposal.
            if (collidable != null)
            {
                CollisionManager.Instance.RemoveObject(collidable);
            }

            if (Model != null)
            {
                Model.Dispose();
            }

            base.Dispose(disposeChildren);
        }
    }
}
