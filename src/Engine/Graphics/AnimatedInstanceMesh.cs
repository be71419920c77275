#region Using Statements
using System;

using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using System.IO;

using Microsoft.Xna.Framework;
using Belvavio.Engine;
#endregion

namespace Belvavio.Engine.Graphics
{
    public class AnimatedInstanceMesh : IRender
    {
        #region Constants

        /// <summary>
        /// Limits one batch to the size of the shader's instance transform array.
        /// </summary>
        const int MAX_INSTANCE_TRANSFORMS = 56;
        const int SIZE_OF_MATRIX = 64;
        const int SIZE_OF_HALF_MATRIX = 32;


        #endregion

        #region Fields

        Shader shader;
        int numVertices = 0;
        int numIndices = 0;
        int vertexStride;
        VertexDeclaration vertexDeclaration = null;
        VertexBuffer vertices;
        IndexBuffer indices;
        Matrix[] instanceTransforms;
        private Vector4[] boneValues = new Vector4[9]; //3 bones
        Bone[] bones;
        private Track track;
        #endregion
        private float frameRate = 25f;
        public Shader Shader
        {
            get { return shader; }
        }


        public Matrix[] InstanceTransforms
        {
            get { return this.instanceTransforms; }
            set { this.instanceTransforms = value; }
        }

        public Track Track
        {
            get { return this.track; }
        }

        public float FrameRate
        {
            get { return this.frameRate; }
            set { this.frameRate = value; }
        }

        private int maxInstances = 0;
        //temporary array of transforms used to render to the (usually smaller)
        //xBox instance limit
        private Matrix[] tempMatrices;

        #region Initialisation

        private AnimatedInstanceMesh(Shader shader, VertexElement[] elements, float[] vb, int[] ib, int vertexStride, BufferUsage usage, Bone[] bones)
        {
            this.bones = bones;
            this.shader = shader;
            // vb holds floats of 4 bytes each, so 4 * vb.Length is the buffer size in bytes.
            // Dividing by the stride in bytes gives the vertex count, e.g. 1200 floats at stride
            // 48 give 100 vertices.
            numVertices = ((4 * vb.Length) / vertexStride);
            numIndices = ib.Length;
            this.vertexStride = vertexStride;
            vertices = new VertexBuffer(RenderWindow.GraphicsDevice, typeof(float), vb.Length, usage);
            vertices.SetData<float>(vb);
            vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, elements);
            shader.Effect.Parameters["VertexCount"].SetValue(numVertices);
            // Caps the batch so every replicated index stays below 65535. Example: a 1000 vertex
            // mesh allows 65 copies, which MAX_INSTANCE_TRANSFORMS then cuts to 56. A mesh of more
            // than 65535 vertices gives zero instances, and zero vertices divides by zero.
            int maxSupportedInstances = (65535) / numVertices;
            maxInstances = Math.Min(maxSupportedInstances, MAX_INSTANCE_TRANSFORMS);

            indices = CreateReplicatedIndexBuffer(ib, numVertices, maxInstances, usage);
            tempMatrices = new Matrix[maxInstances];
            // Set the Effect Technique
            shader.Effect.CurrentTechnique = shader.Effect.Techniques["DeferredAmbientShader"];

        }

        private AnimatedInstanceMesh() { }

        /// <summary>
        /// Returns a clone that shares the vertex and index buffers of the calling instance.
        /// A new shader is created that shares all the same parameters of the calling instance,
        /// however the texture is changed to the texture provided.
        /// </summary>
        public AnimatedInstanceMesh MakeBatchClone(string texture)
        {
            // The clone shares the vertex buffer, index buffer, declaration and tempMatrices with
            // this mesh, so disposing or resizing them affects both. Only the shader, texture,
            // bones and track belong to the clone.
            AnimatedInstanceMesh clone = new AnimatedInstanceMesh();
            clone.shader = shader.Clone(ContentLoader.Instance, RenderWindow.GraphicsDevice);
            clone.shader.Effect.Parameters["Texture"].SetValue(ContentLoader.Instance.LoadTexture(texture, "Volatile"));
            clone.vertexDeclaration = vertexDeclaration;
            clone.vertices = vertices;
            clone.indices = indices;
            clone.numVertices = numVertices;
            clone.numIndices = numIndices;
            clone.vertexStride = vertexStride;
            clone.bones = new Bone[3];
            clone.track = new Track();
            clone.frameRate = frameRate;
            // The copied bones are not linked into a hierarchy here; the links below are set on
            // this mesh's own bones.
            clone.bones[0] = new Bone(bones[0]);
            clone.bones[1] = new Bone(bones[1]);
            clone.bones[2] = new Bone(bones[2]);

            bones[1].Parent = bones[0];
            bones[2].Parent = bones[0];
            bones[0].Children[0] = bones[1];
            bones[0].Children[1] = bones[2];

            clone.maxInstances = maxInstances;
            // Sharing tempMatrices is only valid while batches render one after another, since
            // each render overwrites it before drawing.
            clone.tempMatrices = tempMatrices;
            return clone;
        }

        public void SetTexture(string texture)
        {
            shader.Effect.Parameters["Texture"].SetValue(ContentLoader.Instance.LoadTexture(texture, "Volatile"));
        }

        private static VertexDeclaration BuildHardwareInstancedVDcl(VertexElement[] elements)
        {
            // Build the instanced Vertex Declaration.  The elements
            // from shader instance are combined into a new array and
            // then a new VertexDeclaration instance is created.

            // start by creating a new VertexElement array.  The existing elements
            // are a stream (packedVertexData) of vertex parameters (position and tex-coords in the case of Sprites).
            // we need to add a new "stream" to the data sent to the shader. We're going to use hardware
            // instancing to create instances with unique world transforms.
            //
            // This means we need to move some of the data in the vertex declaration to a new "stream"
            // of per instance data.

            VertexElement[] instanceStream = new VertexElement[4];
            short offset = 0;
            // Usage indices start at 1 so the per-instance rows do not clash with texture
            // coordinate 0 of the base stream.
            byte usageIndex = 1; //the usage index needs updating as well due to a DX limitation of 8 indices per usage.
            short stream = 1;
            for (int i = 0; i < instanceStream.Length; i++)
            {
                //declare a "stream" of one per instance data
                instanceStream[i] = new VertexElement(stream, offset, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, usageIndex);
                // Each Vector4 row is 16 bytes, so four rows make one 64-byte matrix per instance.
                offset += 16;
                usageIndex++; //update the usage index
            }

            //finally before we create the vertex declaration we copy the instance stream elements to the end of the array
            //so that the declaration is equal in size to our instances array

            int oldSize = elements.Length;
            int newSize = oldSize + instanceStream.Length;

            VertexElement[] instancedElements = new VertexElement[newSize];
            elements.CopyTo(instancedElements, 0);
            instanceStream.CopyTo(instancedElements, elements.Length);

            //and finally create a new vertex declaration from the new instanced elements
            return new VertexDeclaration(RenderWindow.GraphicsDevice, instancedElements);
        }

        /// <summary>
        /// Repeats the source indices maxInstances times, shifting copy i by i * numVertices so
        /// each copy addresses its own block of vertices. Example: ib {0,1,2} with 4 vertices and 2
        /// copies gives {0,1,2,4,5,6}.
        /// </summary>
        private static IndexBuffer CreateReplicatedIndexBuffer(int[] ib, int numVertices, int maxInstances, BufferUsage usage)
        {
            int[] indices = new int[ib.Length * maxInstances];
            int curIndex = 0;
            for (int i = 0; i < maxInstances; i++)
            {
                int curOffset = i * numVertices;
                for (int j = 0; j < ib.Length; j++)
                {
                    indices[curIndex++] = ib[j] + curOffset;
                }
            }
            // The size is given in bytes: four per 32-bit index.
            IndexBuffer indexBuffer = new IndexBuffer(RenderWindow.GraphicsDevice, indices.Length * 4, usage, IndexElementSize.ThirtyTwoBits);
            indexBuffer.SetData<int>(indices);
            return indexBuffer;
        }

        #endregion

        #region DeSerialisation

        public static AnimatedInstanceMesh DeSerialise(string filename, BufferUsage usage)
        {
            FileStream file = File.OpenRead(filename);
            byte[] bytes = new byte[file.Length];
            file.Read(bytes, 0, bytes.Length);
            file.Close();
            MemoryStream stream = new MemoryStream(bytes, false);
            BinaryReader br = new BinaryReader(stream);
            return DeSerialise(br, usage);
        }

        static AnimatedInstanceMesh DeSerialise(BinaryReader br, BufferUsage usage)
        {
            Shader shader = Shader.DeSerialise(br, ContentLoader.Instance, RenderWindow.GraphicsDevice, "Volatile");

            //we've read the shader, now on to the mesh
            int numElements = br.ReadInt32();
            VertexElement[] elements;
            elements = new VertexElement[numElements];
            for (int i = 0; i < numElements; i++)
            {
                // Each element is read as three Int32s, a byte, and two Int16s, in that order. The
                // file must match exactly, since later fields follow straight after.
                elements[i].VertexElementFormat = (VertexElementFormat)br.ReadInt32();
                elements[i].VertexElementMethod = (VertexElementMethod)br.ReadInt32();
                elements[i].VertexElementUsage = (VertexElementUsage)br.ReadInt32();
                elements[i].UsageIndex = br.ReadByte(); //possibly shouldn't be read (padding)
                elements[i].Offset = br.ReadInt16();
                elements[i].Stream = br.ReadInt16();
            }
            //read the vertex stride
            int vertexStride = br.ReadInt32();
            int numIndices = br.ReadInt32();
            int numVertices = br.ReadInt32();
            //read the vertex buffer
            int vertexBufferSize = br.ReadInt32();
            float[] vertexBuffer = new float[vertexBufferSize];
            //spookily, we have to read the floats from the vertex buffer in a weird order,
            //it works fine when we write back out into byte form though.. wierd :)
            byte[] vertexByteBuffer = new byte[vertexBufferSize * 4];
            // The return value is not checked, so a truncated file leaves the tail of the buffer
            // as zeros.
            br.Read(vertexByteBuffer, 0, vertexBufferSize * 4);
            //needs reversing, wierdness!
            byte[] temp = new byte[4];
            // Each float in the file is stored with its four bytes in the reverse order from the
            // one BitConverter reads, so the bytes are swapped before conversion.
            for (int i = 0; i < vertexBufferSize; i++)
            {
                temp[0] = vertexByteBuffer[(i * 4) + 3];
                temp[1] = vertexByteBuffer[(i * 4) + 2];
                temp[2] = vertexByteBuffer[(i * 4) + 1];
                temp[3] = vertexByteBuffer[(i * 4)];
                vertexBuffer[i] = BitConverter.ToSingle(temp, 0);
            }
            //read the index buffer
            int indexBufferSize = br.ReadInt32();
            int[] indexBuffer = new int[indexBufferSize];
            for (int i = 0; i < indexBufferSize; i++)
            {
                indexBuffer[i] = br.ReadInt32();
            }
            //Load bone data
            Bone[] bones = new Bone[3];
            // Only bone 0 is read with the second flag false differently; the three bones are
            // stored in the file in the order root, then two children.
            bones[0] = Bone.DeSerialise(br, true, true);
            bones[1] = Bone.DeSerialise(br, true, false);
            bones[2] = Bone.DeSerialise(br, true, false);

            bones[1].Parent = bones[0];
            bones[2].Parent = bones[0];
            bones[0].Children[0] = bones[1];
            bones[0].Children[1] = bones[2];
            //return the mesh object
            return new AnimatedInstanceMesh(shader, elements, vertexBuffer, indexBuffer, vertexStride, usage, bones);
        }

        #endregion

        #region Modelling

        public static AnimatedInstanceMesh CreateFromModel(ContentLoader content, ModelInstance model, BufferUsage usage)
        {
            int meshCount = model.Meshes.Count;
            // Only the first mesh and its first part are used; meshCount and meshPartCount are not
            // read afterwards.
            int meshPartCount = model.Meshes[0].MeshParts.Count;

            Mesh mesh = model.Meshes[0];
            MeshPart part = mesh.MeshParts[0];

            Material material = new Material("NewMaterial", "DeferredSkinnedInstancing.fx");
            material.AddParameter("Texture", new Material.Param(Material.ParamType.TEXTURE2D, "default"));

            Shader shader = new Shader(ContentLoader.Instance.LoadEffect("DeferredSkinnedInstancing.fx", "Volatile"), material);
            shader.CreateAutoParam("ViewProj", AutoParam.CAMERA_VIEW_PROJ);
            shader.CommitAllParameters(content);

            VertexDeclaration declaration = new VertexDeclaration(RenderWindow.GraphicsDevice, part.VertexElements);

            // Buffer sizes are in bytes. Dividing by 4 reads the vertices as floats and the
            // indices as 32-bit ints, so the model must use 32-bit indices.
            float[] vertexBuffer = new float[mesh.VertexBuffer.SizeInBytes / 4];
            mesh.VertexBuffer.GetData<float>(vertexBuffer);
            int[] indexBuffer = new int[part.IndexBuffer.SizeInBytes / 4];
            part.IndexBuffer.GetData<int>(indexBuffer);
            Bone[] bones = new Bone[3];
            bones[0] = new Bone(model.Bones[0]);
            bones[1] = new Bone(model.Bones[1]);
            bones[2] = new Bone(model.Bones[2]);

            bones[1].Parent = bones[0];
            bones[2].Parent = bones[0];
            bones[0].Children[0] = bones[1];
            bones[0].Children[1] = bones[2];

            return new AnimatedInstanceMesh(shader, part.VertexElements, vertexBuffer, indexBuffer, part.VertexStride, usage, bones);
        }

        public void SetAnimation(string animation, TrackMode mode)
        {
            // The animation name must exist in every bone's Animations dictionary, or the lookup
            // throws.
            bones[0].Tracks[0] = bones[0].Animations[animation];
            bones[1].Tracks[0] = bones[1].Animations[animation];
            bones[2].Tracks[0] = bones[2].Animations[animation];
            track = new Track();
            track.Name = animation;
            // The key frame count is taken from bone 0 alone, so all three bones are expected to
            // have the same number of frames for this animation.
            track.KeyFrames = bones[0].Tracks[0].TotalKeyFrames;
            track.FrameRate = frameRate;
            track.Mode = mode;
        }

        public Dictionary<string, Animation> GetAnimation()
        {
            return bones[0].Animations;
        }

        public void UpdateAnimation(float dt)
        {
            track.Update(dt);

            // track.Update must run first so KeyFrame, NextKeyFrame and KeyFactor refer to this
            // frame. SetAnimation must have been called, or track and Tracks[0] are empty.
            ModelInstance.Interpolate(ref bones[0].Tracks[0].Transforms[track.KeyFrame], ref bones[0].Tracks[0].Transforms[track.NextKeyFrame], track.KeyFactor, out bones[0].Transform);

            Matrix m;
            ModelInstance.Interpolate(ref bones[1].Tracks[0].Transforms[track.KeyFrame], ref bones[1].Tracks[0].Transforms[track.NextKeyFrame], track.KeyFactor, out m);
            // Bones 1 and 2 are children of bone 0, so bone 0's world transform must be computed
            // before them and multiplied onto their local pose.
            Matrix.Multiply(ref m, ref bones[0].Transform, out bones[1].Transform);

            ModelInstance.Interpolate(ref bones[2].Tracks[0].Transforms[track.KeyFrame], ref bones[2].Tracks[0].Transforms[track.NextKeyFrame], track.KeyFactor, out m);
            Matrix.Multiply(ref m, ref bones[0].Transform, out bones[2].Transform);

            //3 matrices in total
            for (int a = 0, cur = 0; a < 3; a++)
            {
                // Each skinning matrix is the inverse bind matrix times the animated bone
                // transform. Its first three columns are stored as three Vector4 rows, so 3 bones
                // fill all 9 slots of boneValues. The fourth column is not sent.
                Matrix.Multiply(ref bones[a].InverseBoneBindMatrix, ref bones[a].Transform, out m);
                boneValues[cur].X = m.M11;
                boneValues[cur].Y = m.M21;
                boneValues[cur].Z = m.M31;
                boneValues[cur].W = m.M41;
                cur++;
                boneValues[cur].X = m.M12;
                boneValues[cur].Y = m.M22;
                boneValues[cur].Z = m.M32;
                boneValues[cur].W = m.M42;
                cur++;
                boneValues[cur].X = m.M13;
                boneValues[cur].Y = m.M23;
                boneValues[cur].Z = m.M33;
                boneValues[cur].W = m.M43;
                cur++;
            }
        }

        #endregion


        #region Rendering

        public void DoRender()
        {
            //Set Vertex Buffer
            RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            // Only stream 0 is bound. Instance transforms reach the shader through the
            // InstanceTransforms parameter, not a vertex stream.
            RenderWindow.GraphicsDevice.Vertices[0].SetSource(vertices, 0, vertexStride);
            RenderWindow.GraphicsDevice.Indices = indices;

            shader.Effect.Parameters["SkinnedMatrices"].SetValue(boneValues);
            //render animation
            shader.Prepare();
            shader.Effect.Begin();

            for (int i = 0; i < shader.Effect.CurrentTechnique.Passes.Count; ++i)
            {
                EffectPass pass = shader.Effect.CurrentTechnique.Passes[i];
                pass.Begin();
                RenderXBox();
                pass.End();
            }
            shader.Effect.End();
        }


        #endregion


        /// <summary>
        /// The technique argument is ignored; the technique set in the constructor is always used.
        /// </summary>
        public void DoRender(int technique)
        {
            DoRender();
        }

        public void DoRender(string technique)
        {
            DoRender();
        }

        private void RenderXBox()
        {

            //because we can't draw more than a limited number of instances at once
            //we have to draw the scene in batches, resetting the transform array
            //each time, and rendering the scene several times over.
            int start = 0;
            // An instanceTransforms of length zero draws nothing. A null array throws here.
            while (start < instanceTransforms.Length)
            {
                //calculate how many to draw this iteration.
                //usually just maxinstances but could be less for the last draw of the data to render

                int count = instanceTransforms.Length - start;
                if (count > maxInstances)
                {
                    count = maxInstances;
                }

                // Only the first count entries are overwritten. On the last, shorter batch the
                // rest of tempMatrices keeps matrices from the previous batch, and the draw call's
                // count limits how many are used.
                Array.Copy(instanceTransforms, start, tempMatrices, 0, count);

                shader.Effect.Parameters["InstanceTransforms"].SetValue(tempMatrices);
                shader.Effect.CommitChanges();
                // Draws a whole batch with one call: the index buffer holds maxInstances copies of
                // the mesh, so count copies use count * numVertices vertices and count *
                // numIndices / 3 triangles. Example: 300 vertices, 900 indices, count 10 gives
                // 3000 vertices and 3000 triangles.
                RenderWindow.GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, count * numVertices, 0, count * numIndices / 3);
                // Steps by maxInstances, not count. Only the last batch can be short, so the loop
                // ends after it.
                start += maxInstances;
            }
        }
        #region IRender Members

        public bool CastShadow()
        {
            return false;
        }

        public bool Visible()
        {
            return true;
        }

        #endregion
    }
}
