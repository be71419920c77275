/*
 * Draws many copies of one static model with few draw calls by shader instancing. Construction
 * uploads one copy of the model's vertices and builds an index buffer that repeats the model's
 * indices up to maxInstances times, shifting each copy by the vertex count; it also sets the
 * shader's VertexCount. DoRender binds those buffers, and for each effect pass RenderXBox copies
 * up to maxInstances transforms into a scratch array, pushes them to the InstanceTransforms
 * parameter and draws that many copies. InstanceTransforms must be assigned before rendering.
 * Meshes come from a serialised file, from a model's first mesh part, or from MakeBatchClone,
 * which shares the buffers and changes only the texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Util;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Graphics
{
    public class StaticInstanceMesh : IRender
    {
        /// <summary>
        /// Caps how many instances one draw call covers, and so how many transforms are pushed to
        /// the shader per batch.
        /// </summary>
        private const int MAX_INSTANCE_TRANSFORMS = 60;
        private const int SIZE_OF_MATRIX = 64;

        // Mesh data
        private Shader shader;
        private int numVertices;
        private int numIndices;
        private int vertexStride;
        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertices;
        private IndexBuffer indices;

        // Per-instance data
        private Matrix[] instanceTransforms;

        /// <summary>
        /// Instances per draw call: the smaller of MAX_INSTANCE_TRANSFORMS and the number of copies
        /// that fit under 65535 vertices.
        /// </summary>
        private int maxInstances;
        /// <summary>
        /// Scratch array of length maxInstances, reused for every batch; clones hold a reference to
        /// the same array.
        /// </summary>
        private Matrix[] tempMatrices;

        public Matrix[] InstanceTransforms { set { instanceTransforms = value; } }

        // Private constructor
        private StaticInstanceMesh()
        {
        }
        
        private StaticInstanceMesh( Shader shader, VertexElement[] elements, float[] vb, int[] ib, int vertexStride, BufferUsage usage)
        {
            this.shader = shader;

            // vb holds floats, so 4 * vb.Length is its size in bytes, and dividing by the stride
            // in bytes gives the vertex count; for example, 800 floats with a 32-byte stride give
            // 3200 / 32 = 100 vertices.
            numVertices = 4 * vb.Length / vertexStride;
            numIndices = ib.Length;
            this.vertexStride = vertexStride;

            // Only one copy of the vertices is uploaded; the replicated index buffer, not the
            // vertex buffer, grows with the instance count.
            vertices = new VertexBuffer(RenderWindow.GraphicsDevice, typeof(float), vb.Length, usage);
            vertices.SetData<float>(vb);

            // Build the vertex declaration from the incoming vertex elements
            vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, elements);

            // (only for the 360, use the fixed vertex shader)
            shader.Effect.CurrentTechnique = shader.Effect.Techniques["XBox"];

            // Remember how many vertices there were in the original model
            shader.Effect.Parameters["VertexCount"].SetValue(numVertices);
            // To render the whole batch in a single DrawIndexedPrimitive call, we need to create a replicated
            // index buffer, such that each batch of vertices uses the correct per-instance data

            // Work out how many instances we want to draw in each batch
            int maxIndexBufferInstances = 65535 / numVertices;
            // For example, 100 vertices allow 65535 / 100 = 655 copies, so the cap of 60 applies,
            // while a 2000-vertex model gets 32.
            maxInstances = System.Math.Min(maxIndexBufferInstances, MAX_INSTANCE_TRANSFORMS);

            // Generate the replicated index buffer, where the only thing which changes between batches is the vertex offset
            indices = CreateReplicatedIndexBuffer(ib, numVertices, maxInstances, usage);    

            // Temporary array holding the instance transforms of one batch
            tempMatrices = new Matrix[maxInstances];
        }

        /// <summary>
        /// Returns a second mesh that draws the same geometry with another texture. Only the shader
        /// is cloned, so the texture set here leaves this mesh unchanged, while buffers,
        /// declaration and scratch array are shared by reference. The clone's instanceTransforms
        /// starts unset.
        /// </summary>
        public StaticInstanceMesh MakeBatchClone(string texture)
        {
            StaticInstanceMesh clone = new StaticInstanceMesh();

            // (everything else can be shared)
            clone.shader = shader.Clone(ContentLoader.Instance, RenderWindow.GraphicsDevice);
            clone.shader.Effect.Parameters["Texture"].SetValue(ContentLoader.Instance.LoadTexture(texture, "Volatile"));

            clone.vertexDeclaration = vertexDeclaration;
            clone.vertices = vertices;
            clone.indices = indices;

            clone.numVertices = numVertices;
            clone.numIndices = numIndices;
            clone.vertexStride = vertexStride;

            clone.maxInstances = maxInstances;
            clone.tempMatrices = tempMatrices;

            return clone;
        }

        // Mesh setup and modification
        public void SetTexture(Texture2D texture)
        {
            shader.Effect.Parameters["Texture"].SetValue(texture);
        }

        public void SetTexture(string texture, string resourceGroup)
        {
            shader.Effect.Parameters["Texture"].SetValue(ContentLoader.Instance.LoadTexture(texture, resourceGroup));
        }

        /// <summary>
        /// Extends a vertex layout with a second stream that carries one matrix per instance as
        /// four Vector4 texture coordinates, with usage indices 1 to 4 at offsets 0, 16, 32 and 48,
        /// which is 64 bytes per instance.
        /// </summary>
        private static VertexDeclaration BuildHardwareInstancedVDcl(VertexElement[] elements)
        {
            VertexElement[] instanceStreamElements = new VertexElement[4];
            short offset = 0;
            byte usageIndex = 1;
            short stream = 1;

            for (int i = 0; i < instanceStreamElements.Length; i++)
            {
                instanceStreamElements[i] = new VertexElement(stream, offset, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, usageIndex);
                offset += 4 * 4;
                usageIndex++;
            }

            VertexElement[] combined = new VertexElement[elements.Length + instanceStreamElements.Length];
            elements.CopyTo(combined, 0);
            instanceStreamElements.CopyTo(combined, elements.Length);

            return new VertexDeclaration(RenderWindow.GraphicsDevice, combined);
        }

        /// <summary>
        /// Reads the whole file into memory first, then parses it from a read-only MemoryStream.
        /// </summary>
        public static StaticInstanceMesh DeSerialise(string filename, BufferUsage usage)
        {
            FileStream file = System.IO.File.OpenRead(filename);
            byte[] data = new byte[file.Length];
            file.Read(data, 0, data.Length);
            file.Close();

            MemoryStream stream = new MemoryStream(data, false);          
            BinaryReader br = new BinaryReader(stream);

            return DeSerialise(br, usage);
        }

        /// <summary>
        /// File order: the shader, vertex elements in MeshPart's element layout, the stride, two
        /// ints that are read and discarded, a float count with the raw float bytes, then an index
        /// count with 32-bit indices.
        /// </summary>
        private static StaticInstanceMesh DeSerialise(BinaryReader br, BufferUsage usage)
        {
            
            // Need effect
            Shader shader = Shader.DeSerialise(br, ContentLoader.Instance, RenderWindow.GraphicsDevice, "Volatile");

            int nVertexElements = br.ReadInt32();
            VertexElement[] vertexElements = new VertexElement[nVertexElements];

            for (int i = 0; i < nVertexElements; i++)
            {
                // VertexElement is a struct, so assigning through the array index changes the
                // stored element in place.
                vertexElements[i].VertexElementFormat = (VertexElementFormat)(byte)br.ReadInt32();
                vertexElements[i].VertexElementMethod = (VertexElementMethod)(byte)br.ReadInt32();
                vertexElements[i].VertexElementUsage = (VertexElementUsage)(byte)br.ReadInt32();
                vertexElements[i].UsageIndex = br.ReadByte();
                vertexElements[i].Offset = br.ReadInt16();
                vertexElements[i].Stream = br.ReadInt16();
            }

            // Need vertex data
            int vertexStride = br.ReadInt32();

            br.ReadInt32();
            br.ReadInt32();

            int nbVertices = br.ReadInt32();

            float[] vertices = new float[nbVertices];
            byte[] temp = new byte[nbVertices * 4];
            // The float bytes are read in one block and converted below; nbVertices counts floats
            // here, not vertices.
            br.Read(temp, 0, nbVertices * 4);
            byte[] endian = new byte[4];
            for (int i = 0; i < nbVertices; i++)
            {
                // Each group of four bytes is reversed before conversion, so b0 b1 b2 b3 becomes
                // b3 b2 b1 b0. The floats are therefore stored in the reverse of the byte order
                // BitConverter uses, unlike the ints read through br.
                endian[0] = temp[i * 4 + 3];
                endian[1 ] = temp[i * 4 + 2 ];
                endian[2 ] = temp[i * 4 + 1 ];
                endian[3] = temp[i * 4];
                vertices[i] = BitConverter.ToSingle(endian, 0);
            }

            int nbIndices = br.ReadInt32();
                int[] indices = new int[nbIndices];
                for (int i = 0; i < nbIndices; i++)
                {
                    indices[i] = br.ReadInt32();
                }

            return new StaticInstanceMesh(shader, vertexElements , vertices, indices, vertexStride, usage);
        }

        /// <summary>
        /// Builds an instancing mesh from the first part of the model's first mesh, substituting a
        /// default shader and texture name when either argument is null or empty.
        /// </summary>
        public static StaticInstanceMesh CreateFromModel(ContentLoader content, ModelInstance model, string shaderFile, string textureAsset, BufferUsage usage)
        {
            if (shaderFile == null || shaderFile == string.Empty)
                shaderFile = "DeferredStaticInstancing.fx";

            if (textureAsset == null || textureAsset == string.Empty)
                textureAsset = "default";

            int nbMesh = model.Meshes.Count;
            int nbi = model.Meshes[0].MeshParts.Count;
            Mesh modelMesh = model.Meshes[0];
            MeshPart part = modelMesh.MeshParts[0];

            Material material = new Material("NewMaterial", shaderFile);
            material.AddParameter("Texture", new Material.Param(Material.ParamType.TEXTURE2D, textureAsset));

            // The material's texture parameter and the ViewProj automatic parameter are committed
            // before the mesh is built.
            Shader shader = new Shader(ContentLoader.Instance.LoadEffect(shaderFile, "Volatile"), material);
            shader.CreateAutoParam("ViewProj", AutoParam.CAMERA_VIEW_PROJ);

            shader.CommitAllParameters(content);

            // Get vertexdecl
            VertexDeclaration maindcl = new VertexDeclaration(RenderWindow.GraphicsDevice, part.VertexElements);

            // Get data of vertex
            float[] vertices = new float[modelMesh.VertexBuffer.SizeInBytes / 4];
            // The whole mesh vertex buffer is read as floats, not only the range the part uses,
            // and the part's index buffer is read as 32-bit ints, matching how MeshPart creates
            // it.
            modelMesh.VertexBuffer.GetData<float>(vertices);

            int[] indices = new int[part.IndexBuffer.SizeInBytes / 4];
            part.IndexBuffer.GetData<int>(indices);

            StaticInstanceMesh im = new StaticInstanceMesh(shader, part.VertexElements, vertices, indices, part.VertexStride, usage);
            return im;
        }

        // Render this mesh a bunch of times
        public void DoRender()
        {
            // Binds the declaration, the single-copy vertex stream and the replicated indices
            // once; every pass then draws all batches through RenderXBox.
            RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            RenderWindow.GraphicsDevice.Vertices[0].SetSource(vertices, 0, vertexStride);
            RenderWindow.GraphicsDevice.Indices = indices;

            shader.Prepare();

            shader.Effect.Begin();
            for(int i = 0; i < shader.Effect.CurrentTechnique.Passes.Count; i ++)
            {
                // begin pass
                EffectPass pass = shader.Effect.CurrentTechnique.Passes[i];
                pass.Begin();

                RenderXBox();

                // end pass
                pass.End();
            }

            shader.Effect.End();
        }

        /// <summary>
        /// The technique argument is ignored; this overload and the string overload draw exactly as
        /// DoRender() does.
        /// </summary>
        public void DoRender(int technique)
        {
            DoRender();
        }

        public void DoRender(string technique)
        {
            DoRender();
        }

        // Create an index buffer that is just N copies of the source model with a vertex offset
        private static IndexBuffer CreateReplicatedIndexBuffer(int[] ib, int numVertices, int maxInstances, BufferUsage usage)
        {
            // Copy i of the source indices is shifted by i * numVertices; for example, source
            // {0,1,2} with 3 vertices and 2 copies becomes {0,1,2,3,4,5}.
            int[] indices = new int[ib.Length * maxInstances];
            int arrayPos = 0;

            for (int i = 0; i < maxInstances; i++)
            {
                int vertexOffset = i * numVertices;
                for (int j = 0; j < ib.Length; j++)
                {
                    indices[arrayPos++] = ib[j] + vertexOffset;
                }
            }

            // Four bytes per 32-bit index gives the buffer size in bytes.
            IndexBuffer iBuffer = new IndexBuffer(RenderWindow.GraphicsDevice, 4 * indices.Length, usage ,IndexElementSize.ThirtyTwoBits);
            iBuffer.SetData<int>(indices);
            return iBuffer;
        }

        /// <summary>
        /// Walks instanceTransforms in blocks of maxInstances; for example, 130 transforms with
        /// maxInstances 60 draw 60, 60 and then 10 copies.
        /// </summary>
        private void RenderXBox()
        {
            // Issue as few DrawIndexedPrimitives calls as we can
            for(int i = 0; i < instanceTransforms.Length;)
            {
                // Work out how many instances we can draw in a batch
                int batchInstances = instanceTransforms.Length - i;
                if (batchInstances > maxInstances)
                    batchInstances = maxInstances;

                // Move this batch of transforms into the separate temp array
                System.Array.Copy(instanceTransforms, i, tempMatrices, 0, batchInstances);

                // Set the transforms of this batch
                shader.Effect.Parameters["InstanceTransforms"].SetValue(tempMatrices);
                // The whole scratch array is sent, so in a short final batch the entries past
                // batchInstances still hold the previous batch's matrices, but only batchInstances
                // copies are drawn. CommitChanges pushes the new value while a pass is active.
                shader.Effect.CommitChanges();
                // Draws batchInstances consecutive copies from the start of the replicated index
                // buffer as a triangle list; for example, 10 copies of a 36-index model give 360 /
                // 3 = 120 triangles.
                RenderWindow.GraphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    0,                              // baseVertex
                    0,                              // minVertexIndex
                    batchInstances * numVertices,   // numVertices
                    0,                              // startIndex
                    (batchInstances * numIndices) / 3);      // primitiveCount

                // Advancing by maxInstances ends the loop after a partial batch, because i then
                // reaches or passes the array length.
                i += maxInstances;
            }
        }

        /// <summary>
        /// Reports to the IRender caller that the mesh casts no shadow and is always visible.
        /// </summary>
        public bool CastShadow()
        {
            return false;
        }

        public bool Visible()
        {
            return true;
        }
    }
}
