/*
 * Holds one drawable slice of a mesh: draw parameters, the vertex element layout and a 32-bit
 * index buffer on the GPU. Serialise writes the parameters, the element list and the indices
 * copied back from the GPU. Both DeSerialise overloads read that same sequence and finish through
 * CreateIndexBuffer, which builds the vertex declaration and uploads the indices. NumIndices is
 * never written; it is recovered from the stored index count. Dispose releases both GPU objects
 * and marks the part as disposed.
 */
using System;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Util;
namespace Belvavio.Engine.Graphics
{
    public class MeshPart
    {
        #region Fields

        private bool disposed;
        public int BaseVertex;
        public int NumVertices;
        public int NumIndices;
        public int PrimitiveCount;
        public int StartIndex;
        /// <summary>
        /// Stored and read back as a 16-bit value, unlike the other header numbers, which take four
        /// bytes each.
        /// </summary>
        public short StreamOffset;
        public VertexDeclaration VertexDeclaration;
        public int VertexStride;
        public PrimitiveType PrimitiveType;
        public IndexBuffer IndexBuffer;
        /// <summary>
        /// Describes the vertex layout; it must be filled in before CreateIndexBuffer runs, because
        /// that method builds VertexDeclaration from it.
        /// </summary>
        public VertexElement[] VertexElements;

        public bool Disposed
        {
            get { return disposed; }
        }

        #endregion Fields

        #region Constructor

        public MeshPart() {}
        #endregion Constructor

        #region I/O

        /// <summary>
        /// Uploads the indices as 32-bit ints, one buffer element per array entry, and rebuilds
        /// VertexDeclaration from the current VertexElements.
        /// </summary>
        public void CreateIndexBuffer(int[] indexData, GraphicsDevice device, BufferUsage resourceUsage)
        {
            VertexDeclaration = new VertexDeclaration(device, VertexElements);
            IndexBuffer = new IndexBuffer(device, typeof(int), indexData.Length, resourceUsage);
            IndexBuffer.SetData<int>(indexData);
        }
        #region Serialization
        public void Serialise(BinaryWriter bw)
        {
            // The header order here is the file format: six ints with a two-byte StreamOffset in
            // fourth place, 26 bytes in all, so both DeSerialise overloads must read the same
            // widths in the same order.
            bw.Write(BaseVertex);
            bw.Write(NumVertices);
            bw.Write(StartIndex);
            bw.Write(StreamOffset);
            bw.Write((int)PrimitiveType);
            bw.Write(PrimitiveCount);
            bw.Write(VertexStride);

            bw.Write(VertexElements.Length);
            foreach (VertexElement element in VertexElements)
            {
                // Each element takes three four-byte enum values, a one-byte usage index and two
                // shorts, 17 bytes per element.
                bw.Write((int)element.VertexElementFormat);
                bw.Write((int)element.VertexElementMethod);
                bw.Write((int)element.VertexElementUsage);
                bw.Write(element.UsageIndex);
                bw.Write(element.Offset);
                bw.Write(element.Stream);
            }

            // The buffer holds 4-byte indices, so its size divided by four is the index count; for
            // example, 1200 bytes give 300 indices, which GetData copies back for writing.
            int[] indexData = new int[IndexBuffer.SizeInBytes / 4];
            IndexBuffer.GetData<int>(indexData); 
            bw.Write(indexData.Length);
            for (int i = 0; i < indexData.Length; i++)
            {
                bw.Write(indexData[i]);
            }
            
        }

        /// <summary>
        /// Reads exactly what Serialise wrote and needs the device because the index buffer and
        /// declaration are created on it before returning.
        /// </summary>
        public static MeshPart DeSerialise(BinaryReader br, GraphicsDevice device, BufferUsage resourceUsage)
        {
        

            MeshPart part = new MeshPart();
            part.BaseVertex = br.ReadInt32();
            part.NumVertices = br.ReadInt32();
            part.StartIndex = br.ReadInt32();
            part.StreamOffset = br.ReadInt16();
            part.PrimitiveType = (PrimitiveType)br.ReadInt32();
            part.PrimitiveCount = br.ReadInt32();
            part.VertexStride = br.ReadInt32();
            
            int nVertexElements = br.ReadInt32();
            part.VertexElements = new VertexElement[nVertexElements];

            for (int i = 0; i < nVertexElements; i ++)
			{
			// Each enum was written as an int; the cast through byte keeps only its low eight bits
			// before the enum conversion.
			VertexElementFormat vertexElementFormat = (VertexElementFormat)(byte)br.ReadInt32();
			VertexElementMethod vertexElementMethod = (VertexElementMethod)(byte)br.ReadInt32();
			VertexElementUsage vertexElementUsage = (VertexElementUsage)(byte)br.ReadInt32();
			byte usageIndex	= br.ReadByte();
			short offset	= br.ReadInt16();
			short stream	= br.ReadInt16();

			VertexElement element = new VertexElement(stream, offset, vertexElementFormat, vertexElementMethod, vertexElementUsage, usageIndex);

            part.VertexElements[i] = element;
            }

            // NumIndices is taken from this stored count because Serialise never writes the field
            // itself.
            int nbIndices				= br.ReadInt32();
            part.NumIndices	            = nbIndices;
            int[] indices = new int[nbIndices];

		    for (int i = 0; i < nbIndices; i ++)
		    {
		        indices[i]	= br.ReadInt32();
		    }
            // Runs last because it needs VertexElements, filled in above, to build the
            // declaration.
            part.CreateIndexBuffer(indices, device, resourceUsage);
            return part;
        }

        /// <summary>
        /// Decodes the same field sequence from a byte array, handing the whole array to every
        /// BitConvert call with no offset, so the reads must follow Serialise's order exactly.
        /// </summary>
        public static MeshPart DeSerialise(byte[] data, GraphicsDevice device, BufferUsage resourceUsage)
        {


            MeshPart part = new MeshPart();
            part.BaseVertex = BitConvert.BitToInt(data);
            part.NumVertices =  BitConvert.BitToInt(data);
            part.StartIndex = BitConvert.BitToInt(data);
            part.StreamOffset = BitConvert.BitToInt16(data);
            part.PrimitiveType = (PrimitiveType)BitConvert.BitToInt(data);
            part.PrimitiveCount =BitConvert.BitToInt(data);
            part.VertexStride = BitConvert.BitToInt(data);

            int nVertexElements = BitConvert.BitToInt(data);
            part.VertexElements = new VertexElement[nVertexElements];

            for (int i = 0; i < nVertexElements; i++)
            {
                VertexElementFormat vertexElementFormat = (VertexElementFormat)(byte)BitConvert.BitToInt(data);
                VertexElementMethod vertexElementMethod = (VertexElementMethod)(byte)BitConvert.BitToInt(data);
                VertexElementUsage vertexElementUsage = (VertexElementUsage)(byte)BitConvert.BitToInt(data);
                byte usageIndex = BitConvert.Byte(data);
                short offset = BitConvert.BitToInt16(data);
                short stream = BitConvert.BitToInt16(data);

                VertexElement element = new VertexElement(stream, offset, vertexElementFormat, vertexElementMethod, vertexElementUsage, usageIndex);

                part.VertexElements[i] = element;
            }

            int nbIndices = BitConvert.BitToInt(data);
            part.NumIndices = nbIndices;
            int[] indices = new int[nbIndices];

            for (int i = 0; i < nbIndices; i++)
            {
                indices[i] = BitConvert.BitToInt(data);
            }
            part.CreateIndexBuffer(indices, device, resourceUsage);
            return part;
        }
        #endregion
        #endregion I/O

        #region Clean up

        /// <summary>
        /// Releases the index buffer and vertex declaration and clears the references; the
        /// assertion reports a second call.
        /// </summary>
        public void Dispose()
        {
            Trace.Assert(disposed == false, "MeshPart already disposed");
            IndexBuffer.Dispose();
            IndexBuffer = null;

            VertexDeclaration.Dispose();
            VertexDeclaration = null;

            VertexElements = null;
            disposed = true;
        }

        #endregion Clean up
    }
}
