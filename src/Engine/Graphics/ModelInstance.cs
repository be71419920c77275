/*
 * Holds one runtime copy of a model: its meshes, cloned shaders, its own copies of the bones,
 * collision boxes and up to four animation tracks, and turns them into skinning data and draw
 * calls. Each frame PrepareForRendering advances the tracks and poses every bone by interpolating
 * keyframes, blending track 0 with track 1 when track 1 is set. It then packs the
 * inverse-bind-times-pose matrices into BoneValues for skinning. Posing marks the collision boxes
 * dirty, and RecalculateOBB (reached through RenderOBB) moves each box with its bone. Render draws
 * each mesh part with the shader at the same running index, the Serialise methods write all or
 * part of this to binary files, and Dispose releases the shaders and tells the creating Model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Belvavio.Engine;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Util;


namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// ModelInstance represents a runtime version of a game model.
    /// A model may have multiple model instances in a scene.
    /// Think of it as an object instance that is different from the blueprint.
    /// </summary>
    public class ModelInstance
    {
        /// <summary>
        /// Specifies the Model that created this ModelInstance.
        /// </summary>
        public Model WhoCreatedMe
        {
            get { return whoCreatedMe; }
            set { whoCreatedMe = value; }
        }

        /// <summary>
        /// Specifies the renderer used to render this ModelInstance.
        /// </summary>
        public Renderer Renderer
        {
            get { return renderer; }
        }

        /// <summary>
        /// Specifies the spatial track index.
        /// </summary>
        public int SpatialTrack
        {
            get { return spatialTrack; }
            set { spatialTrack = value; }
        }

        /// <summary>
        /// Specifies the bone matrices required for skinned animation.
        /// </summary>
        public Matrix[] BoneTransforms
        {
            get { return boneTransforms; }
        }

        /// <summary>
        /// Specifies the bone values required for skinned animation.
        /// </summary>
        public Vector4[] BoneValues
        {
            get { return boneValues; }
        }

        /// <summary>
        /// Specifies the Mesh component objects of this ModelInstance.
        /// </summary>
        public List<Mesh> Meshes
        {
            get { return meshes; }
            set { meshes = value; }
        }

        /// <summary>
        /// Specifies the ModelInstance's non-transformed bounding box.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return boundingBox; }
            set { boundingBox = value; }
        }

        /// <summary>
        /// Specifies the ModelInstance's non-transformed bounding sphere.
        /// </summary>
        public BoundingSphere BoundingSphere
        {
            get { return boundingSphere; }
            set { boundingSphere = value; }
        }

        /// <summary>
        /// Specifies the name of the asset that this ModelInstance was created from.
        /// </summary>
        public string AssetName
        {
            get { return assetName; }
        }

        /// <summary>
        /// Specifies the ModelInstance's most central point. The location about which all meshes and materials are centralised.
        /// </summary>
        public Vector3 CenterPosition
        {
            get { return centerPosition; }
            set { centerPosition = value; }
        }

        /// <summary>
        /// Specifies whether to show the collision boxes of this ModelInstance.
        /// </summary>
        public bool ShowOBB
        {
            get { return showOBB; }
            set { showOBB = value; }
        }

        /// <summary>
        /// Specifies the collection of CollisionBox objects associated with this ModelInstance.
        /// </summary>
        public List<CollisionBox> ObbList
        {
            get { return obbList; }
            set { obbList = value; }
        }

        #region Optimisations

        /// <summary>
        /// Specifies whether the collision boxes need to be updated to match bone configurations.
        /// </summary>
        public bool DirtyOBB
        {
            get { return dirtyOBB; }
            set { dirtyOBB = value; }
        }

        #endregion Optimisations

        /// <summary>
        /// Specifies the bones used for skintned animation.
        /// </summary>
        public Bone[] Bones
        {
            get { return bones; }
            set { bones = value; }
        }

        /// <summary>
        /// Specifies the root bone used for hiearchical animation.
        /// </summary>
        public Bone RootBone
        {
            get { return rootBone; }
            set { rootBone = value; }
        }

        /// <summary>
        /// Specifies the frame rate used for skinned animation.
        /// </summary>
        public static float FrameRate
        {
            get { return frameRate; }
            set { frameRate = value; }
        }

        /// <summary>
        /// Specifies whether this ModelInstance has been disposed.
        /// </summary>
        public bool Disposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Fixed number of animation track slots. Track 0 is the base track that
        /// PrepareForRendering requires, and a non-null track 1 switches UpdateAnimation into
        /// blending.
        /// </summary>
        private const int NUM_TRACKS = 4;

        /// <summary>
        /// Not set by the constructor; it must be assigned before Dispose, which notifies this
        /// Model and then clears the link.
        /// </summary>
        private Model whoCreatedMe;
        private Renderer renderer;
        /// <summary>
        /// Index into tracks of the track whose raw keys drive the root motion at the start of
        /// UpdateAnimation, so that slot must hold a track whenever animation runs. It defaults to
        /// 0.
        /// </summary>
        private int spatialTrack;
        private Matrix[] boneTransforms;
        /// <summary>
        /// Three Vector4 entries per bone, filled by UpdateBoneTransforms, so bone i occupies
        /// indices 3i to 3i+2.
        /// </summary>
        private Vector4[] boneValues;
        private List<Mesh> meshes;
        private BoundingBox boundingBox;
        private BoundingSphere boundingSphere;
        private string assetName;
        private Vector3 centerPosition;
        private List<CollisionBox> obbList = new List<CollisionBox>();
        private bool showOBB;
        /// <summary>
        /// Starts true so the first RecalculateOBB places the boxes, and UpdateBoneTransforms sets
        /// it again after every pose change.
        /// </summary>
        private bool dirtyOBB = true;
        private Bone[] bones;
        private Bone rootBone;
        /// <summary>
        /// One cloned shader per mesh part, in the order Render walks the meshes and their parts.
        /// </summary>
        public Shader[] ShaderInstances;
        private bool disposed;
        private const float DEFAULT_FRAME_RATE = 25.0f;
        /// <summary>
        /// Shared by all instances. SetAnimation copies it into each Track, so a later change only
        /// affects tracks set up after that change.
        /// </summary>
        private static float frameRate = DEFAULT_FRAME_RATE;

        /// <summary>
        /// Scratch values shared by every instance and by the static Interpolate overload that
        /// takes matrices. Their contents only mean something within the call that last wrote them.
        /// </summary>
        private static Quaternion q;
        private static Vector3 t;
        private static Quaternion q0;
        private static Quaternion q1;
        private static Vector3 v0;
        private static Vector3 v1;
        private static Quaternion[] rx0;
        private static Quaternion[] rx1;
        private static Vector3[] vx0;
        private static Vector3[] vx1;
        private static Matrix[] tx0;
        private static Matrix[] tx1;
        private static int key0;
        private static int nextKey0;
        private static int key1;
        private static int nextKey1;
        /// <summary>
        /// Slots are filled by SetAnimation and emptied by KillTrack. Null slots are skipped when
        /// the tracks are advanced.
        /// </summary>
        public Track[] tracks = new Track[NUM_TRACKS];

        #region Constructors
        /// <summary>
        /// Constructs a ModelInstance from its runtime objects.
        /// </summary>
        /// <param name="renderer">The renderer that will be used to render this model.</param> 
        /// <param name="content">The content manager used to load textures.</param> 
        /// <param name="meshes">The mesh representation of this model.</param>
        /// <param name="shaders">The list of shaders describing the model.</param>
        /// <param name="bones">The bone information for skinned animation.</param>
        /// <param name="obbs">The collision boxes used during collision detection.</param>
        /// <param name="device">The graphics device used to render the model.</param>
        /// <param name="assetName">The name of the asset this model instance was created from.</param>
        public ModelInstance(ContentLoader content, List<Mesh> meshes, List<Shader> shaders,
            Bone[] bones, List<CollisionBox> obbs, Renderer renderer, 
            GraphicsDevice device, string assetName, Vector3 centerPosition)
        {
            // The meshes list is kept by reference. Shaders, bones and collision boxes each get
            // per-instance copies, made through Clone or the Bone copy constructor.
            this.assetName = assetName;
            this.renderer = renderer;
            this.meshes = meshes;
            SetMaterial(content, shaders);
            // Both bounds start at zero size at the origin, and CreateMerged keeps whatever its
            // seed bounds, so the merged sphere and box also enclose the origin. With no meshes
            // they stay at zero size.
            boundingSphere = new BoundingSphere();
            boundingBox = new BoundingBox();

            // Find the exact bounding sphere and bounding box by looking at the bounding sphere and bounding box
            // of each mesh in the model. BoundingSphere.CreateMerged() and BoundingBox.CreateMerged() are used
            // to create a single sphere and box from as many spheres and boxes as required, the result is that
            // which bounds them all.
            foreach (Mesh mesh in meshes)
            {
                boundingSphere = BoundingSphere.CreateMerged(boundingSphere, mesh.BoundingSphere);
                boundingBox = BoundingBox.CreateMerged(boundingBox, mesh.BoundingBox);
            }

            // Create the rest of the ModelInstance.
            if (bones != null)
            {
                // Make local copies of the bones.
                this.bones = new Bone[bones.Length];
                for (int i = 0; i < bones.Length; ++i)
                {
                    // All copies are made first so that every index exists before the parent and
                    // child links are remapped in the next loop.
                    Bones[i] = new Bone(bones[i]);
                }

                // Fill in bone heiarchy.
                for (int i = 0; i < bones.Length; ++i)
                {
                    if (bones[i].Parent != null)
                    {
                        // Links are remapped through Index, so each source bone's Index must equal
                        // its position in the array. Otherwise a copy would point at the wrong
                        // bone or outside the array.
                        this.bones[i].Parent = this.bones[bones[i].Parent.Index];
                    }
                    if (this.bones[i].Children != null)
                    {
                        for (int j = 0; j < this.bones[i].Children.Length; j++)
                        {
                            this.bones[i].Children[j] = this.bones[bones[i].Children[j].Index];
                        }
                    }                    
                }

                // Starting from the bind pose and building the skinning arrays here gives
                // BoneTransforms and BoneValues valid contents before any animation track is set.
                SetBindPose();
                boneTransforms = new Matrix[bones.Length];
                // Three Vector4 entries per bone, so for example 20 bones give 60 entries.
                boneValues = new Vector4[boneTransforms.Length * 3];
                UpdateBoneTransforms();
                // The bone at index 0 is treated as the root. Both the spatial-track step of
                // UpdateAnimation and SetAnimation read from it.
                RootBone = this.bones[0];                
            }
            foreach (CollisionBox obb in obbs)
            {
                // A box attached to a bone is repointed to this instance's copy with the same
                // Index, so it follows this instance's pose rather than the source bones.
                CollisionBox cb = obb.Clone();
                if (cb.Bone != null)
                {
                    cb.Bone = this.bones[obb.Bone.Index];
                }
                obbList.Add(cb);
            }

            this.centerPosition = centerPosition;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Updates the bone animation. This must be called before bone information
        /// is applied to any objects.
        /// </summary>
        private void UpdateAnimation(float dt)
        {
            // Update all tracks.
            for (int i = 0; i < NUM_TRACKS; i++)
            {
                // A finished track is disabled instead of advanced, so its KeyFrame and KeyFactor
                // are not moved by this call.
                if (tracks[i] != null)
                {
                    if (!tracks[i].Done)
                    {
                        tracks[i].Update(dt);
                    }
                    else
                    {
                        tracks[i].Enabled = false;
                    }
                }
            }

            // Picks the root motion for the spatial track from its raw key arrays, always
            // interpolating by that track's KeyFactor. On the last key the target is the previous
            // key combined with key 0 (translations added, rotations multiplied); with 10 keys at
            // KeyFrame 9 it goes from key 8 toward key 8 plus key 0. At key 0 it goes from no
            // motion (zero, identity) toward key 0. Otherwise it goes from key KeyFrame-1 toward
            // key NextKeyFrame-1.
            if (tracks[spatialTrack].KeyFrame == tracks[spatialTrack].KeyFrames - 1)
            {
                Vector3 nextKeyTranslate = rootBone.Tracks[spatialTrack].Translations[tracks[spatialTrack].KeyFrame - 1] + rootBone.Tracks[spatialTrack].Translations[0];
                Quaternion nextKeyRotation = rootBone.Tracks[spatialTrack].Rotations[tracks[spatialTrack].KeyFrame - 1] * (rootBone.Tracks[spatialTrack].Rotations[0]);

                Vector3.Lerp(ref rootBone.Tracks[spatialTrack].Translations[tracks[spatialTrack].KeyFrame - 1], ref nextKeyTranslate, tracks[spatialTrack].KeyFactor, out t);
                Quaternion.Slerp(ref rootBone.Tracks[spatialTrack].Rotations[tracks[spatialTrack].KeyFrame - 1], ref nextKeyRotation, tracks[spatialTrack].KeyFactor, out q);
            }
            else if (tracks[spatialTrack].KeyFrame == 0)
            {
                t = Vector3.Lerp(Vector3.Zero, rootBone.Tracks[spatialTrack].Translations[tracks[spatialTrack].KeyFrame], tracks[spatialTrack].KeyFactor);
                q = Quaternion.Slerp(Quaternion.Identity, rootBone.Tracks[spatialTrack].Rotations[tracks[spatialTrack].KeyFrame], tracks[spatialTrack].KeyFactor);
            }
            else
            {
                Vector3.Lerp(ref rootBone.Tracks[spatialTrack].Translations[tracks[spatialTrack].KeyFrame - 1], ref rootBone.Tracks[spatialTrack].Translations[tracks[spatialTrack].NextKeyFrame - 1], tracks[spatialTrack].KeyFactor, out t);
                Quaternion.Slerp(ref rootBone.Tracks[spatialTrack].Rotations[tracks[spatialTrack].KeyFrame - 1], ref rootBone.Tracks[spatialTrack].Rotations[tracks[spatialTrack].NextKeyFrame - 1], tracks[spatialTrack].KeyFactor, out q);
            }

            rootBone.Translation.X = t.X;
            rootBone.Translation.Y = t.Y;
            rootBone.Translation.Z = t.Z;
            rootBone.Rotation.X = q.X;
            rootBone.Rotation.Y = q.Y;
            rootBone.Rotation.Z = q.Z;
            rootBone.Rotation.W = q.W;

            #region Non-Blending
            // With no second track each bone is posed from track 0 alone. Bones are visited in
            // array order and read their parent's q0 and v0, so a parent must come before its
            // children for this frame's parent pose to be used.
            if (tracks[1] == null)
            {
                // Calculate current positions of all bones in all tracks.
                key0 = tracks[0].KeyFrame;
                // The key indices and factor are read once per frame and shared by every bone, so
                // every bone's key arrays for this animation must have entries at both key
                // indices.
                nextKey0 = tracks[0].NextKeyFrame;
                float factor = tracks[0].KeyFactor;

                for (int i = 0; i < bones.Length; ++i)
                {
                    Bone bone = bones[i];
                    vx0 = bone.Tracks[0].Translations;
                    rx0 = bone.Tracks[0].Rotations;

                    if (i == 0)
                    {
                        // The root bone (index 0) is keyed by full matrices. Its rotation is
                        // extracted from each key matrix as a quaternion and slerped, and its
                        // translation is lerped from the M41 to M43 row.
                        tx0 = bone.Tracks[0].Transforms;

                        Quaternion.CreateFromRotationMatrix(ref tx0[key0], out q0);
                        Quaternion.CreateFromRotationMatrix(ref tx0[nextKey0], out q1);
                        Quaternion.Slerp(ref q0, ref q1, factor, out q0);

                        // Per-axis linear interpolation: key X 2, next key X 6 and factor 0.25
                        // give (6 - 2) * 0.25 + 2 = 3.
                        v0.X = (tx0[nextKey0].M41 - tx0[key0].M41) * factor + tx0[key0].M41;
                        v0.Y = (tx0[nextKey0].M42 - tx0[key0].M42) * factor + tx0[key0].M42;
                        v0.Z = (tx0[nextKey0].M43 - tx0[key0].M43) * factor + tx0[key0].M43;
                    }
                    else
                    {
                        // Every other bone stores separate rotation and translation keys, which
                        // are slerped and lerped directly.
                        Quaternion.Slerp(ref rx0[key0], ref rx0[nextKey0], factor, out q0);

                        v0.X = (vx0[nextKey0].X - vx0[key0].X) * factor + vx0[key0].X;
                        v0.Y = (vx0[nextKey0].Y - vx0[key0].Y) * factor + vx0[key0].Y;
                        v0.Z = (vx0[nextKey0].Z - vx0[key0].Z) * factor + vx0[key0].Z;
                    }

                    // A bone without a parent keeps its interpolated local pose as its model-space
                    // pose.
                    if (bone.Parent == null)
                    {
                        bone.q0 = q0;
                        bone.v0 = v0;
                    }
                    else
                    {
                        float a, b, c, d, x, y, z, w, x2, y2, z2, wx, wy, wz, xx, xy, xz, yy, yz, zz;

                        // Composes the parent's model-space rotation with this bone's local
                        // rotation as the Hamilton product parent × local, written out by hand
                        // into bone.q0.
                        a = bone.Parent.q0.X;
                        b = bone.Parent.q0.Y;
                        c = bone.Parent.q0.Z;
                        d = bone.Parent.q0.W;

                        x = b * q0.Z - c * q0.Y;
                        y = c * q0.X - a * q0.Z;
                        z = a * q0.Y - b * q0.X;
                        w = a * q0.X + b * q0.Y + c * q0.Z;

                        bone.q0.X = a * q0.W + q0.X * d + x;
                        bone.q0.Y = b * q0.W + q0.Y * d + y;
                        bone.q0.Z = c * q0.W + q0.Z * d + z;
                        bone.q0.W = d * q0.W - w;

                        // Rotates the local offset by the parent's rotation using the quaternion's
                        // rotation-matrix terms, then adds the parent's position. A parent turned
                        // 90° about Z has q0 = (0, 0, 0.7071, 0.7071), giving z2 = 1.414, wz = 1
                        // and zz = 1, so a local offset (1, 0, 0) becomes (0, 1, 0). An identity
                        // parent leaves the offset unchanged.
                        x2 = bone.Parent.q0.X + bone.Parent.q0.X;
                        y2 = bone.Parent.q0.Y + bone.Parent.q0.Y;
                        z2 = bone.Parent.q0.Z + bone.Parent.q0.Z;
                        wx = bone.Parent.q0.W * x2;
                        wy = bone.Parent.q0.W * y2;
                        wz = bone.Parent.q0.W * z2;
                        xx = bone.Parent.q0.X * x2;
                        xy = bone.Parent.q0.X * y2;
                        xz = bone.Parent.q0.X * z2;
                        yy = bone.Parent.q0.Y * y2;
                        yz = bone.Parent.q0.Y * z2;
                        zz = bone.Parent.q0.Z * z2;

                        bone.v0.X = v0.X * (1f - yy - zz) + v0.Y * (xy - wz) + v0.Z * (xz + wy);
                        bone.v0.Y = v0.X * (xy + wz) + v0.Y * (1f - xx - zz) + v0.Z * (yz - wx);
                        bone.v0.Z = v0.X * (xz - wy) + v0.Y * (yz + wx) + v0.Z * (1f - xx - yy);

                        bone.v0.X += bone.Parent.v0.X;
                        bone.v0.Y += bone.Parent.v0.Y;
                        bone.v0.Z += bone.Parent.v0.Z;
                    }

                    // Build transformation.
                    float xx2 = bone.q0.X * bone.q0.X;
                    // Builds a row-vector rotation matrix from the composed quaternion, in the
                    // same layout as Matrix.CreateFromQuaternion, with the model-space position in
                    // the fourth row. This Transform is what UpdateBoneTransforms and the
                    // collision boxes read.
                    float yy2 = bone.q0.Y * bone.q0.Y;
                    float zz2 = bone.q0.Z * bone.q0.Z;
                    float xy2 = bone.q0.X * bone.q0.Y;
                    float zw = bone.q0.Z * bone.q0.W;
                    float zx = bone.q0.Z * bone.q0.X;
                    float yw = bone.q0.Y * bone.q0.W;
                    float yz2 = bone.q0.Y * bone.q0.Z;
                    float xw = bone.q0.X * bone.q0.W;

                    bone.Transform.M11 = 1.0f - 2.0f * (yy2 + zz2);
                    bone.Transform.M12 = 2.0f * (xy2 + zw);
                    bone.Transform.M13 = 2.0f * (zx - yw);
                    bone.Transform.M14 = 0.0f;
                    bone.Transform.M21 = 2.0f * (xy2 - zw);
                    bone.Transform.M22 = 1.0f - 2.0f * (zz2 + xx2);
                    bone.Transform.M23 = 2.0f * (yz2 + xw);
                    bone.Transform.M24 = 0.0f;
                    bone.Transform.M31 = 2.0f * (zx + yw);
                    bone.Transform.M32 = 2.0f * (yz2 - xw);
                    bone.Transform.M33 = 1.0f - 2.0f * (yy2 + xx2);
                    bone.Transform.M34 = 0.0f;
                    bone.Transform.M41 = bone.v0.X;
                    bone.Transform.M42 = bone.v0.Y;
                    bone.Transform.M43 = bone.v0.Z;
                    bone.Transform.M44 = 1.0f;
                }
            }
            #endregion

            #region Blending
            else
            {
                // With track 1 set, each bone is posed once from each track, at that track's own
                // keys and factor, and the two poses are then blended. Every bone must therefore
                // have animation data in both track slots.
                key0 = tracks[0].KeyFrame;
                nextKey0 = tracks[0].NextKeyFrame;
                key1 = tracks[1].KeyFrame;
                nextKey1 = tracks[1].NextKeyFrame;
                float factor0 = tracks[0].KeyFactor;
                float factor1 = tracks[1].KeyFactor;

                for (int i = 0; i < bones.Length; ++i)
                {
                    Bone bone = bones[i];
                    vx0 = bone.Tracks[0].Translations;
                    rx0 = bone.Tracks[0].Rotations;
                    vx1 = bone.Tracks[1].Translations;
                    rx1 = bone.Tracks[1].Rotations;

                    if (i == 0)
                    {
                        tx0 = bone.Tracks[0].Transforms;
                        tx1 = bone.Tracks[1].Transforms;

                        // As in the single-track branch, the root comes from key matrices. q
                        // serves as scratch for track 1's first key so that q0 keeps track 0's
                        // result.
                        Quaternion.CreateFromRotationMatrix(ref tx0[key0], out q0);
                        Quaternion.CreateFromRotationMatrix(ref tx0[nextKey0], out q1);
                        Quaternion.Slerp(ref q0, ref q1, factor0, out q0);

                        Quaternion.CreateFromRotationMatrix(ref tx1[key1], out q);
                        Quaternion.CreateFromRotationMatrix(ref tx1[nextKey1], out q1);
                        Quaternion.Slerp(ref q, ref q1, factor1, out q1);

                        v0.X = (tx0[nextKey0].M41 - tx0[key0].M41) * factor0 + tx0[key0].M41;
                        v0.Y = (tx0[nextKey0].M42 - tx0[key0].M42) * factor0 + tx0[key0].M42;
                        v0.Z = (tx0[nextKey0].M43 - tx0[key0].M43) * factor0 + tx0[key0].M43;

                        v1.X = (tx1[nextKey1].M41 - tx1[key1].M41) * factor1 + tx1[key1].M41;
                        v1.Y = (tx1[nextKey1].M42 - tx1[key1].M42) * factor1 + tx1[key1].M42;
                        v1.Z = (tx1[nextKey1].M43 - tx1[key1].M43) * factor1 + tx1[key1].M43;
                    }
                    else
                    {
                        Quaternion.Slerp(ref rx0[key0], ref rx0[nextKey0], factor0, out q0);
                        Quaternion.Slerp(ref rx1[key1], ref rx1[nextKey1], factor1, out q1);

                        v0.X = (vx0[nextKey0].X - vx0[key0].X) * factor0 + vx0[key0].X;
                        v0.Y = (vx0[nextKey0].Y - vx0[key0].Y) * factor0 + vx0[key0].Y;
                        v0.Z = (vx0[nextKey0].Z - vx0[key0].Z) * factor0 + vx0[key0].Z;

                        v1.X = (vx1[nextKey1].X - vx1[key1].X) * factor1 + vx1[key1].X;
                        v1.Y = (vx1[nextKey1].Y - vx1[key1].Y) * factor1 + vx1[key1].Y;
                        v1.Z = (vx1[nextKey1].Z - vx1[key1].Z) * factor1 + vx1[key1].Z;
                    }

                    // Track 0's BlendFactor mixes the two poses: 0 keeps track 0 and 1 gives track
                    // 1. For example, 0.5 with translations X 2 and 4 gives 3, and the rotation is
                    // slerped by the same factor.
                    Quaternion.Slerp(ref q0, ref q1, tracks[0].BlendFactor, out q0);
                    v0.X = (v1.X - v0.X) * tracks[0].BlendFactor + v0.X;
                    v0.Y = (v1.Y - v0.Y) * tracks[0].BlendFactor + v0.Y;
                    v0.Z = (v1.Z - v0.Z) * tracks[0].BlendFactor + v0.Z;

                    // The blended local pose is composed with the parent's exactly as in the
                    // single-track branch.
                    if (bone.Parent == null)
                    {
                        bone.q0 = q0;
                        bone.v0 = v0;
                    }
                    else
                    {
                        float a, b, c, d, x, y, z, w, x2, y2, z2, wx, wy, wz, xx, xy, xz, yy, yz, zz;

                        a = bone.Parent.q0.X;
                        b = bone.Parent.q0.Y;
                        c = bone.Parent.q0.Z;
                        d = bone.Parent.q0.W;

                        x = b * q0.Z - c * q0.Y;
                        y = c * q0.X - a * q0.Z;
                        z = a * q0.Y - b * q0.X;
                        w = a * q0.X + b * q0.Y + c * q0.Z;

                        bone.q0.X = a * q0.W + q0.X * d + x;
                        bone.q0.Y = b * q0.W + q0.Y * d + y;
                        bone.q0.Z = c * q0.W + q0.Z * d + z;
                        bone.q0.W = d * q0.W - w;

                        x2 = bone.Parent.q0.X + bone.Parent.q0.X;
                        y2 = bone.Parent.q0.Y + bone.Parent.q0.Y;
                        z2 = bone.Parent.q0.Z + bone.Parent.q0.Z;
                        wx = bone.Parent.q0.W * x2;
                        wy = bone.Parent.q0.W * y2;
                        wz = bone.Parent.q0.W * z2;
                        xx = bone.Parent.q0.X * x2;
                        xy = bone.Parent.q0.X * y2;
                        xz = bone.Parent.q0.X * z2;
                        yy = bone.Parent.q0.Y * y2;
                        yz = bone.Parent.q0.Y * z2;
                        zz = bone.Parent.q0.Z * z2;

                        bone.v0.X = v0.X * (1f - yy - zz) + v0.Y * (xy - wz) + v0.Z * (xz + wy);
                        bone.v0.Y = v0.X * (xy + wz) + v0.Y * (1f - xx - zz) + v0.Z * (yz - wx);
                        bone.v0.Z = v0.X * (xz - wy) + v0.Y * (yz + wx) + v0.Z * (1f - xx - yy);

                        bone.v0.X += bone.Parent.v0.X;
                        bone.v0.Y += bone.Parent.v0.Y;
                        bone.v0.Z += bone.Parent.v0.Z;
                    }

                    // Do blending if specified
                    if (bone.controller != null && bone.controller.Active == true)
                    {
                        bone.controller.Update(dt);
                    }

                    // Build transformation.
                    float xx2 = bone.q0.X * bone.q0.X;
                    // Same quaternion-to-matrix build as the single-track branch.
                    float yy2 = bone.q0.Y * bone.q0.Y;
                    float zz2 = bone.q0.Z * bone.q0.Z;
                    float xy2 = bone.q0.X * bone.q0.Y;
                    float zw = bone.q0.Z * bone.q0.W;
                    float zx = bone.q0.Z * bone.q0.X;
                    float yw = bone.q0.Y * bone.q0.W;
                    float yz2 = bone.q0.Y * bone.q0.Z;
                    float xw = bone.q0.X * bone.q0.W;

                    bone.Transform.M11 = 1f - 2f * (yy2 + zz2);
                    bone.Transform.M12 = 2f * (xy2 + zw);
                    bone.Transform.M13 = 2f * (zx - yw);
                    bone.Transform.M14 = 0f;
                    bone.Transform.M21 = 2f * (xy2 - zw);
                    bone.Transform.M22 = 1f - 2f * (zz2 + xx2);
                    bone.Transform.M23 = 2f * (yz2 + xw);
                    bone.Transform.M24 = 0f;
                    bone.Transform.M31 = 2f * (zx + yw);
                    bone.Transform.M32 = 2f * (yz2 - xw);
                    bone.Transform.M33 = 1f - 2f * (yy2 + xx2);
                    bone.Transform.M34 = 0f;
                    bone.Transform.M41 = bone.v0.X;
                    bone.Transform.M42 = bone.v0.Y;
                    bone.Transform.M43 = bone.v0.Z;
                    bone.Transform.M44 = 1f;
                }
            }
            #endregion
        }

        /// <summary>
        /// Interpolates two rigid transforms: rotations are extracted and slerped, translations are
        /// lerped from the fourth rows, and the result is rebuilt as a matrix, so any scale in the
        /// inputs is not carried over. It works through the shared static fields q0, q1 and v0 and
        /// overwrites what UpdateAnimation left there.
        /// </summary>
        public static void Interpolate(ref Matrix matrix0, ref Matrix matrix1, float factor, out Matrix result)
        {
            Quaternion.CreateFromRotationMatrix(ref matrix0, out q0);
            Quaternion.CreateFromRotationMatrix(ref matrix1, out q1);
            Quaternion.Slerp(ref q0, ref q1, factor, out q0);

            v0.X = (matrix1.M41 - matrix0.M41) * factor + matrix0.M41;
            v0.Y = (matrix1.M42 - matrix0.M42) * factor + matrix0.M42;
            v0.Z = (matrix1.M43 - matrix0.M43) * factor + matrix0.M43;

            Matrix.CreateFromQuaternion(ref q0, out result);
            result.M41 = v0.X;
            result.M42 = v0.Y;
            result.M43 = v0.Z;
        }

        /// <summary>
        /// Same interpolation from separate rotations and translations. Here the parameters hide
        /// the static fields of the same names, so this overload works on its own copies and leaves
        /// the static scratch values untouched.
        /// </summary>
        public static void Interpolate(Quaternion q0, Quaternion q1, Vector3 v0, Vector3 v1, float factor, out Matrix result)
        {
            Quaternion.Slerp(ref q0, ref q1, factor, out q0);
            Vector3.Lerp(ref v0, ref v1, factor, out v0);

            Matrix.CreateFromQuaternion(ref q0, out result);
            result.M41 = v0.X;
            result.M42 = v0.Y;
            result.M43 = v0.Z;
        }

        /// <summary>
        /// Must be called once per frame before any objects render using this model.
        /// Updates bones and collision boxes.
        /// </summary>
        public void PrepareForRendering(float dt)
        {
            // Does nothing for a model without bones or with no track in slot 0. Otherwise the
            // pose must be computed before the skinning arrays are rebuilt from it, so the two
            // calls must stay in this order.
            if (bones != null && tracks[0] != null)
            {
                UpdateAnimation(dt);
                UpdateBoneTransforms();
            }
        }

        /// <summary>
        /// Updates the bone transformations using skinned animations or hierarchical animation data.
        /// </summary>
        public void UpdateBoneTransforms()
        {
            // i2 walks boneValues three entries per bone, so bone i writes entries 3i, 3i+1 and
            // 3i+2.
            int i2 = 0;

            for (int i = 0; i < boneTransforms.Length; ++i)
            {
                // In XNA's row-vector convention the inverse bind matrix applies first and the
                // current pose second.
                Matrix.Multiply(ref bones[i].InverseBoneBindMatrix, ref bones[i].Transform, out boneTransforms[i]);

                // Set values for skinned animation. Three rows per transform, with W as the translation.
                boneValues[i2].X = boneTransforms[i].M11;
                // Each entry holds one column of the transform, with that column's translation in
                // W. Dotting a position (x, y, z, 1) with the three entries therefore gives the
                // transformed x, y and z.
                boneValues[i2].Y = boneTransforms[i].M21;
                boneValues[i2].Z = boneTransforms[i].M31;
                boneValues[i2].W = boneTransforms[i].M41;

                i2++;
                boneValues[i2].X = boneTransforms[i].M12;
                boneValues[i2].Y = boneTransforms[i].M22;
                boneValues[i2].Z = boneTransforms[i].M32;
                boneValues[i2].W = boneTransforms[i].M42;

                i2++;
                boneValues[i2].X = boneTransforms[i].M13;
                boneValues[i2].Y = boneTransforms[i].M23;
                boneValues[i2].Z = boneTransforms[i].M33;
                boneValues[i2].W = boneTransforms[i].M43;

                i2++;
            }
            dirtyOBB = true; // Cleared when recalculatin is done.
        }

        /// <summary>
        /// Recalculates the collision detection boxes.
        /// </summary>
        public void RecalculateOBB()
        {
            // Work is done only after a pose change, so repeated calls within a frame cost little.
            // The boxes stay in model space.
            if (dirtyOBB)
            {
                foreach (CollisionBox obb in obbList)
                {
                    if (obb.Bone == null)
                    {
                        // An unattached box is placed by its offset alone: the offset's
                        // translation becomes the centre, and the offset with its translation
                        // cleared becomes the rotation.
                        obb.Obb.Center = obb.Offset.Translation;
                        Matrix tmp = obb.Offset;
                        tmp.M41 = 0.0f;
                        tmp.M42 = 0.0f;
                        tmp.M43 = 0.0f;
                        obb.Obb.Rotation = tmp;
                    }
                    else
                    {
                        // The position is the offset rotated by the bone and added to the
                        // bone's position, while the rotation is the bone's
                        // rotation times the offset's.
                        obb.Obb.Center = Vector3.Transform(obb.Offset.Translation, obb.Bone.Transform);
                        // Translations are cleared so the product holds rotation only, since the
                        // bone's position already went into the centre. For example, offset
                        // translation (0, 1, 0) on a bone with identity rotation at (2, 0, 0)
                        // gives centre (2, 1, 0).
                        Matrix bt = obb.Bone.Transform, ot = obb.Offset;
                        bt.M41 = 0f;
                        bt.M42 = 0f;
                        bt.M43 = 0f;
                        ot.M41 = 0f;
                        ot.M42 = 0f;
                        ot.M43 = 0f;
                        obb.Obb.Rotation = bt * ot;
                    }
                }
                dirtyOBB = false;
            }
        }

        /// <summary>
        /// Sets the animation on a track.
        /// </summary>
        /// <param name="id">The number of the track to animate (zero based).</param>
        /// <param name="animation">The named animation as specified in the ModelInstance.</param>
        /// <param name="mode">The animation playing mode to use.</param>
        public void SetAnimation(int id, string animation, TrackMode mode)
        {
            // A model without bones has nothing to animate, so the call is ignored.
            if (bones == null)
            {
                return;
            }
            // A null or unknown name falls back to "idle". The check only looks at bone 0, so
            // every bone and the root must then hold an animation under the chosen name for the
            // dictionary lookups below to succeed.
            if (animation == null || bones[0].Animations.ContainsKey(animation) == false)
            {
                animation = "idle";
            }

            for (int i = 0; i < bones.Length; i++)
            {
                // Each bone's key data for slot id is replaced. id must be valid both for the
                // bones' Tracks arrays and for the four track slots.
                bones[i].Tracks[id] = bones[i].Animations[animation];
            }

            // An existing Track object is cleared and reused rather than replaced, so a reference
            // obtained earlier from GetTrack still refers to this slot.
            if (tracks[id] == null)
            {
                tracks[id] = new Track();
            }
            else
            {
                tracks[id].Clear();
            }

            // The key count comes from the root bone's copy of the animation, and the frame rate
            // is the static value at the moment of this call.
            tracks[id].Name = animation;
            tracks[id].KeyFrames = rootBone.Animations[animation].TotalKeyFrames;
            tracks[id].FrameRate = frameRate;
            tracks[id].Mode = mode;
        }

        /// <summary>
        /// Copies a given source track to a given destination track.
        /// </summary>
        /// <param name="sourceId">The track to copy.</param>
        /// <param name="destId">The track to recieve the copy.</param>
        public void CopyTrack(int sourceId, int destId)
        {
            // The destination slot must already hold a Track, because CopyFrom is called on it.
            // Afterwards each bone's destination slot holds what its source slot holds.
            tracks[destId].CopyFrom(tracks[sourceId]);
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i].Tracks[destId] = bones[i].Tracks[sourceId];
            }
        }

        /// <summary>
        /// Removes all data from an animation track.
        /// </summary>
        /// <param name="id">The track to be cleared.</param>
        public void KillTrack(int id)
        {
            // Clearing slot 1 sends UpdateAnimation back to single-track posing, and clearing slot
            // 0 makes PrepareForRendering skip animation. The bones' own per-slot key data is left
            // in place.
            tracks[id] = null;
        }

        /// <summary>
        /// Gets the specified track.
        /// </summary>
        /// <param name="id">The id of the track to return.</param>
        /// <returns>Returns the specified track.</returns>
        public Track GetTrack(int id)
        {
            // Returns null for an empty slot.
            return tracks[id];
        }

        /// <summary>
        /// Renders the collision detection boxes.
        /// </summary>
        /// <param name="toWorld">Transforms the collision boxes from model space to world space.</param>
        public void RenderOBB(Matrix toWorld)
        {
            // Brings the collision boxes up to date with the current pose through RecalculateOBB.
            RecalculateOBB();
        }

        /// <summary>
        /// Gives every collision box the same colour.
        /// </summary>
        public void SetOBBColor(Color color)
        {
            foreach (CollisionBox obb in obbList)
            {
                obb.Color = color;
            }
        }

        /// <summary>
        /// Renders the model instance.
        /// </summary>
        /// <param name="device">The graphics device to use to render this object.</param>
        public void Render(GraphicsDevice device, int technique)
        {
            // Resolves the technique name from the first shader's effect. Every part's effect must
            // have a technique with that name for the string overload to find it.
            Render(device, ShaderInstances[0].Effect.Techniques[technique].Name);
        }

        public void Render(GraphicsDevice device, string technique)
        {
            // Parts are counted across all meshes so each part uses the shader at the same running
            // index. For example, meshes with 2 and 3 parts use shaders 0 to 1 and 2 to 4, so
            // ShaderInstances needs at least as many entries as there are parts.
            int totalParts = 0;

            for (int m = 0; m < Meshes.Count; ++m)
            {
                Mesh mesh = Meshes[m];

                // Set the vertex declaration.
                device.VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                // The vertex declaration and stream come from the first part only, so all parts of
                // a mesh must share its vertex buffer layout.
                device.Vertices[0].SetSource(mesh.VertexBuffer, (int)mesh.MeshParts[0].StreamOffset, mesh.MeshParts[0].VertexStride);

                // Render all parts of this mesh.
                for (int i = 0; i < mesh.MeshParts.Count; ++i)
                {
                    MeshPart part = mesh.MeshParts[i];
                    device.Indices = part.IndexBuffer;
                    Effect effect = ShaderInstances[totalParts].Effect;

                    // Each part's effect is switched to the named technique, and that technique
                    // stays current on the effect after this call.
                    effect.CurrentTechnique = effect.Techniques[technique];
                    effect.Begin();

                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();

                        // Inside each pass, the first three samplers that exist are set to
                        // anisotropic minification at the device's highest supported level before
                        // drawing.
                        for (int j = 0; j < 3; ++j)
                        {
                            if (device.SamplerStates[j] != null)
                            {
                                device.SamplerStates[j].MinFilter = TextureFilter.Anisotropic;
                                device.SamplerStates[j].MaxAnisotropy = device.GraphicsDeviceCapabilities.MaxAnisotropy;
                            }
                        }

                        device.DrawIndexedPrimitives(part.PrimitiveType, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                        pass.End();
                    }
                    effect.End();

                    ++totalParts;
                }
            }
        }

        /// <summary>
        /// Sets the material per-mesh part. Loads the textures required into a shader object specified by the mesh part.
        /// </summary>
        public void SetMaterial(ContentLoader content, List<Shader> shaders)
        {
            // Each shader is cloned through the content loader, so this instance holds its own
            // Shader objects, which Dispose later disposes.
            ShaderInstances = new Shader[shaders.Count];

            for (int i = 0; i < shaders.Count; ++i)
            {
                ShaderInstances[i] = shaders[i].Clone(content, RenderWindow.GraphicsDevice);
            }
        }

        /// <summary>
        /// Sets the renderer used by this model instance.
        /// </summary>
        /// <param name="renderer">The renderer to set.</param>
        public void SetRenderer(Renderer renderer)
        {
            this.renderer = renderer;
        }

        public Renderer GetRenderer()
        {
            return renderer;
        }

        /// <summary>
        /// Renders the specified ModelInstance.
        /// </summary>
        public void Render(GraphicsDevice device)
        {
            // Same part-by-part walk as the overload that takes a technique, but each effect draws
            // with whatever technique is already current on it, and no sampler states are changed.
            int totalParts = 0;

            for (int m = 0; m < Meshes.Count; ++m)
            {
                Mesh mesh = Meshes[m];

                // Set the vertex declaration.
                device.VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                device.Vertices[0].SetSource(mesh.VertexBuffer, (int)mesh.MeshParts[0].StreamOffset, mesh.MeshParts[0].VertexStride);

                // Render all parts of this mesh.
                for (int i = 0; i < mesh.MeshParts.Count; ++i)
                {
                    MeshPart part = mesh.MeshParts[i];
                    device.Indices = part.IndexBuffer;
                    Effect effect = ShaderInstances[totalParts].Effect;
                    effect.Begin();

                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        device.DrawIndexedPrimitives(part.PrimitiveType, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                        pass.End();
                    }
                    effect.End();
                    ++totalParts;
                }
            }
        }

        /// <summary>
        /// Resets every bone's Transform to its bind pose. BoneValues only reflects this once
        /// UpdateBoneTransforms runs again.
        /// </summary>
        public void SetBindPose()
        {
            for (int i = 0; i < bones.Length; ++i)
            {
                bones[i].Transform = bones[i].BindPose;
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. The first match wins, and null is returned
        /// when no bone has that name.
        /// </summary>
        public Bone GetBoneByName(string name)
        {
            for (int i = 0; i < bones.Length; ++i)
            {
                if (bones[i].Name == name)
                {
                    return bones[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Serialises the model instance.
        /// <param name="filename">The file to write to.</param>
        /// </summary>
        public void Serialise(string filename)
        {
            // The file holds, in order: export version, renderer name, bones, mesh count and
            // meshes, shader count and shaders, box count and boxes, then the centre position. The
            // renderer name falls back to "DefaultRenderer" when none is registered, and
            // FileMode.Create replaces an existing file.
            FileStream file = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(file);

            writer.Write(Model.BinVersion.BIN_EXPORT_VERSION);
            string rendererName = RendererManager.GetRendererName(renderer);
            writer.Write(rendererName == null ? "DefaultRenderer" : rendererName);

            // Write bone and animation data if this object has bones.
            if (rootBone != null)
            {
                // Bones are written only when a root bone exists: the count, each bone with its
                // flag set to true, then the hierarchy. Otherwise a count of 0 alone marks a model
                // without bones.
                writer.Write(bones.Length);

                for (int i = 0; i < bones.Length; ++i)
                {
                    bones[i].Serialise(writer, true);
                }
                Bone.SerialiseBoneHiearchy(writer, bones);
            }
            else
            {
                writer.Write(0);
            }

            // Write mesh data.
            writer.Write(meshes.Count);
            foreach (Mesh mesh in meshes)
            {
                mesh.Serialise(writer);
            }

            // Write shader data.
            writer.Write(ShaderInstances.Length);
            foreach (Shader shader in ShaderInstances)
            {
                shader.Serialise(writer);
            }

            // Write collision boxes.
            writer.Write(obbList.Count);
            foreach (CollisionBox collisionBox in obbList)
            {
                collisionBox.Serialise(writer);
            }

            // The centre position is the last item in the file, after the collision boxes.
            VectorWriter.Write3(writer, ref centerPosition);
            file.Close();
        }

        /// <summary>
        /// Serialises the model instance's shaders.
        /// <param name="filename">The file to write to.</param>
        /// </summary>
        public void SerialiseShaders(string filename)
        {
            FileStream file = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(file);

            // Writes the material export version, then the shaders in the same form as the shader
            // block of Serialise.
            writer.Write(Model.BinVersion.BIN_EXPORT_VERSION_MATERIAL);
            writer.Write(ShaderInstances.Length);
            foreach (Shader shader in ShaderInstances)
            {
                shader.Serialise(writer);
            }
            file.Close();
        }

        /// <summary>
        /// Serialises the model instance's collision boxes.
        /// <param name="filename">The file to write to.</param>
        /// </summary>
        public void SerialiseCollisionBoxes(string filename)
        {
            FileStream file = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(file);

            // Writes the collision export version, then the boxes in the same form as the
            // collision block of Serialise.
            writer.Write(Model.BinVersion.BIN_EXPORT_VERSION_COLLISION);
            writer.Write(obbList.Count);
            foreach (CollisionBox collisionBox in obbList)
            {
                collisionBox.Serialise(writer);
            }
            file.Close();
        }

        /// <summary>
        /// Writes the mesh export version, then the mesh count and each mesh in the same form as
        /// the mesh block of Serialise.
        /// </summary>
        public void SerialiseMeshes(string filename)
        {
            FileStream file = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(file);

            writer.Write(Model.BinVersion.BIN_EXPORT_VERSION_MESH);

            // Write mesh data.
            writer.Write(meshes.Count);
            foreach (Mesh mesh in meshes)
            {
                mesh.Serialise(writer);
            }
            file.Close();
        }

        /// <summary>
        /// Write bones.
        /// </summary>
        /// <param name="filename">The file to write to.</param>
        public void SerialiseBones(string filename)
        {
            FileStream file = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(file);

            // Unlike Serialise, each bone is written with the flag false. The hierarchy follows
            // the bones in both files.
            writer.Write(Model.BinVersion.BIN_EXPORT_VERSION_BONE);

            // Write bone data.
            writer.Write(bones.Length);

            foreach (Bone bone in bones)
            {
                bone.Serialise(writer, false);
            }

            Bone.SerialiseBoneHiearchy(writer, bones);
            file.Close();
        }

        /// <summary>
        /// Write animations.
        /// </summary>
        /// <param name="filename">The file to write to.</param>
        public void SerialiseAnimations(string filename)
        {
            FileStream file = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(file);

            // For each bone in array order the file holds its animation count and then every
            // animation, with the flag true only for bone 0, the root.
            writer.Write(Model.BinVersion.BIN_EXPORT_VERSION_ANIM);
            writer.Write(bones.Length);

            for (int i = 0; i < bones.Length; i++)
            {
                writer.Write(bones[i].Animations.Count);

                foreach (KeyValuePair<string, Animation> animation in bones[i].Animations)
                {
                    animation.Value.Serialise(writer, (i == 0) ? true : false);
                }
            }
            file.Close();
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes of this ModelInstance.
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once. Otherwise the cloned shaders are disposed and the
            // per-instance arrays are released.
            if (disposed)
            {
                return;
            }

            for (int i = 0; i < ShaderInstances.Length; ++i)
            {
                ShaderInstances[i].Dispose();
            }

            ShaderInstances = null;
            bones = null;
            boneTransforms = null;
            boneValues = null;
            meshes = null;
            tracks = null;
            disposed = true;
            // disposed is already set, so a call back into Dispose while the Model is being
            // notified returns immediately.
            whoCreatedMe.InstanceDisposed(this);
            whoCreatedMe = null;
        }
        #endregion

        /// <summary>
        /// Same effect as setting CenterPosition.
        /// </summary>
        public void SetCenterPoint(Vector3 position)
        {
            centerPosition = position;
        }
        #endregion
    }
}
