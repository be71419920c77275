using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Resource;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// Mesh made of one float vertex buffer and parts, with bounds; refCount is kept by callers,
    /// and Dispose does not check it.
    /// </summary>
    public class Mesh
    {
        private int refCount;
        private bool disposed;
        private BoundingBox boundingBox;
        private BoundingSphere boundingSphere;
        private List<MeshPart> meshParts;
        private VertexBuffer vertexBuffer;

        #region Properties

        public int RefCount
        {
            get
            {
                return refCount;
            }
            set
            {
                refCount = value;
            }
        }

        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        public BoundingBox BoundingBox
        {
            get
            {
                return boundingBox;
            }
            set
            {
                boundingBox = value;
            }
        }

        public BoundingSphere BoundingSphere
        {
            get
            {
                return boundingSphere;
            }
            set
            {
                boundingSphere = value;
            }
        }

        public List<MeshPart> MeshParts
        {
            get
            {
                return meshParts;
            }
            set
            {
                meshParts = value;
            }
        }

        public VertexBuffer VertexBuffer
        {
            get
            {
                return vertexBuffer;
            }
            set
            {
                vertexBuffer = value;
            }
        }
        #endregion

        public Mesh()
        {
        }


        public void CreateVertexBuffer(float[] vertexData, GraphicsDevice device, BufferUsage resourceUsage)
        {
            // The buffer holds raw floats, one element per float, rather than a typed vertex
            // layout.
            vertexBuffer = new VertexBuffer(device, typeof(float), vertexData.Length, resourceUsage);
            vertexBuffer.SetData<float>(vertexData);
        }

        public void Serialise(BinaryWriter bw)
        {
            VectorWriter.Write3(bw, ref boundingBox.Min);
            VectorWriter.Write3(bw, ref boundingBox.Max);

            VectorWriter.Write3(bw, ref boundingSphere.Center);
            bw.Write(boundingSphere.Radius);

            // Four bytes per float, so the count written equals the float count.
            float[] _vertexData = new float[vertexBuffer.SizeInBytes / 4];
            vertexBuffer.GetData<float>(_vertexData);

            bw.Write(_vertexData.Length);
            for (int i = 0; i < _vertexData.Length; i++)
            {
                // Stored big-endian, the byte order both DeSerialise overloads read.
                bw.Write(FloatConverter.FloatToInt(_vertexData[i]));
            }

            bw.Write(meshParts.Count);
            foreach (MeshPart m in meshParts)
            {
                m.Serialise(bw);
            }
        }


        private static Timer timer = new Timer();


        public static Mesh DeSerialise(BinaryReader br, GraphicsDevice device, BufferUsage resourceUsage)
        {
            Mesh mesh = new Mesh();

            VectorReader.Read3(br, ref mesh.boundingBox.Min);
            VectorReader.Read3(br, ref mesh.boundingBox.Max);

            VectorReader.Read3(br, ref mesh.boundingSphere.Center);
            mesh.boundingSphere.Radius = br.ReadSingle();

            int vertexCount = br.ReadInt32();

            // Initially creating an array <float>(dataLength / 4) as 
            // the data length must be a multiple of sizeof(float).
            // It isn't permitted to sort this out in the VertexBuffer
            // constructor - the size of the vertex buffer must be calculated
            // and stored so that the value can be serialised.

            float[] _vertexData = new float[vertexCount];

            timer.Start();
            // Whole vertex block is read in one call rather than float by float.
            byte[] _data = new byte[vertexCount * 4];
            br.Read(_data, 0, vertexCount * 4);
            byte[] _quad = new byte[4];

            for (int i = 0; i < vertexCount; i++)
            {
                // Byte order is reversed within each group of four: these floats are stored
                // big-endian, as Serialise writes them.
                _quad[0] = _data[i * 4 + 3];
                _quad[1] = _data[i * 4 + 2];
                _quad[2] = _data[i * 4 + 1];
                _quad[3] = _data[i * 4];
                _vertexData[i] = BitConverter.ToSingle(_quad, 0);
            }

            mesh.CreateVertexBuffer(_vertexData, device, resourceUsage);

            int meshPartCount = br.ReadInt32();
            mesh.MeshParts = new List<MeshPart>(meshPartCount);
            for (int i = 0; i < meshPartCount; i++)
            {
                mesh.MeshParts.Add(MeshPart.DeSerialise(br, device, resourceUsage));
            }
            return mesh;
        }

        public static Mesh DeSerialise(byte[] data, GraphicsDevice device, BufferUsage resourceUsage)
        {
            Mesh mesh = new Mesh();

            // BitConvert advances its own read position through data, so these calls must follow
            // the file order.
            BitConvert.BitToVector3(data, ref mesh.boundingBox.Min);
            BitConvert.BitToVector3(data, ref mesh.boundingBox.Max);

            BitConvert.BitToVector3(data, ref mesh.boundingSphere.Center);
            mesh.boundingSphere.Radius = BitConvert.BitToFloat(data);

            int vertexCount = BitConvert.BitToInt(data);

            float[] _vertexData = new float[vertexCount];

            timer.Start();
            
            for (int i = 0; i < vertexCount; i++)
            {
                _vertexData[i] = BitConvert.BitToFloat(data);
            }

            mesh.CreateVertexBuffer(_vertexData, device, resourceUsage);

            int meshPartCount = BitConvert.BitToInt(data);
            mesh.MeshParts = new List<MeshPart>(meshPartCount);
            for (int i = 0; i < meshPartCount; i++)
            {
                mesh.MeshParts.Add(MeshPart.DeSerialise(data, device, resourceUsage));
            }
            return mesh;
        }

        /// <summary>
        /// Load a model from a resource file.  A master model file is expected to contain
        /// all resources.
        /// </summary>
        /// <param name="resource">Name of the resource to load.</param>
        /// <returns>A list of Meshes contained in the single resource</returns>
        public static List<Mesh> DeSerialise_NEW(string resource, GraphicsDevice device, BufferUsage resourceUsage)
        {
            using (BinaryReader br = MasterModelFile.GetResource(resource))
            {
                ulong token = br.ReadUInt64();
                // Wrong file header gives null rather than an exception; callers must check.
                if (token != Model.BinVersion.BIN_IMPORT_VERSION_MESH)
                    return null;

                int meshCount = br.ReadInt32();

                List<Mesh> meshList = new List<Mesh>(meshCount);
                for (int i = 0; i < meshCount; i++)
                {
                    meshList.Add(Mesh.DeSerialise(br, device, resourceUsage));
                }
                return meshList;
            }
        }



        /// <summary>
        /// Load a model from a file.
        /// </summary>
        /// <param name="filename">Filename of the file containing required resource.</param>
        /// <returns>A list of Meshes contained in the single resource</returns>
        public static List<Mesh> DeSerialise(string filename, GraphicsDevice device, BufferUsage resourceUsage)
        {
            // The whole file is read into memory and then parsed from there.
            FileStream fs = File.OpenRead(filename);
            byte[] intermediateBuffer = new byte[fs.Length];
            fs.Read(intermediateBuffer, 0, intermediateBuffer.Length);
            fs.Close();

            MemoryStream ms = new MemoryStream(intermediateBuffer, false);
            BinaryReader br = new BinaryReader(ms);

            ulong token = br.ReadUInt64();
            if (token != Model.BinVersion.BIN_IMPORT_VERSION_MESH)
                return null;

            int meshCount = br.ReadInt32();

            List<Mesh> meshList = new List<Mesh>(meshCount);
            for (int i = 0; i < meshCount; i++)
            {
                meshList.Add(DeSerialise(br, device, resourceUsage));
            }

            return meshList;
        }

        /// <summary>
        /// Dispose of a model's vertices.  Faces and texture identifiers remain accessible.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            for (int i = 0; i < meshParts.Count; i++)
            {
                meshParts[i].Dispose();
            }
            meshParts = null;

            vertexBuffer.Dispose();
            vertexBuffer = null;

            disposed = true;
        }
    }
}
