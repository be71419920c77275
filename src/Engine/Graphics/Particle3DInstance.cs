using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Material = Belvavio.Engine.Graphics.Material;
using Belvavio.Engine.Core;
using System.Collections.Generic;
using Belvavio.Engine.Physics;

namespace Belvavio.Engine.Graphics {
	/// <summary>
	/// Each particle is 3d object using hardware instancing
	/// This class will use pre-defined vertices (contained by a shader)
	/// </summary>
	public class Particle3DInstance : IRender
	{
		/// <summary>
		/// Particles to render per draw call
		/// The HLSL shader must use this number for the InstanceTransforms and InstanceColors arrays
		/// </summary>
		private const int MAX_INSTANCE_TRANSFORMS = 48;

		/// <summary>
		/// Size of one instance's data in bytes
		/// </summary>
		private const int SIZE_OF_MATRIX = 80;

		/// <summary>
		/// Shader to use
		/// </summary>
		private Shader shader;
		

		/// <summary>
		/// Number of vertices in model
		/// </summary>
		private int numVertices;

		/// <summary>
		/// Number of indices in model
		/// </summary>
		private int numIndices;

		/// <summary>
		/// Stride of a vertex in bytes
		/// </summary>
		private int vertexStride;

		private VertexDeclaration vertexDeclaration;
		private VertexBuffer vertices;
		private IndexBuffer indices;

		/// <summary>
		/// Buffer to store Data for instance
		/// </summary>
		private InstanceData[] instanceData;

		/// <summary>
		/// Instance data length
		/// </summary>
		private int instanceDataLength;

		/// <summary>
		/// Public Instance Data Stream
		/// </summary>
		public InstanceData[] InstanceDataStream
		{
			// This resets the drawn count to the whole array. Set InstanceDataLength after this
			// property, not before it.
			set { 
				instanceData = value;
				instanceDataLength = instanceData.Length;
			}
		}


		/// <summary>
		/// Allows manual setting of the instance data length
		/// </summary>
		public int InstanceDataLength
		{
			// Must not exceed the array length, because RenderXBox reads instanceData up to this
			// count.
			set { instanceDataLength = value; }
		}

		/// <summary>
		/// Maximum number of instances to draw per call
		/// </summary>
		private int maxInstances;

		private string shaderAsset = string.Empty;
		/// <summary>
		/// The name of the shader asset used
		/// </summary>
		public string ShaderAsset { get { return shaderAsset; } }

		private string modelAsset = string.Empty;
		/// <summary>
		/// The name of the model asset used
		/// </summary>
		public string ModelAsset { get { return modelAsset; } }

		private string textureAsset = string.Empty;
		/// <summary>
		/// The name of the texture asset used
		/// </summary>
		public string TextureAsset { get { return textureAsset; } set { textureAsset = value; } }

		/// <summary>
		/// The shader assigned to this Particle Batch
		/// </summary>
		public Shader Shader { get { return shader; } set { shader = value; } }



		/// <summary>
		/// An array of Matrices used for instancing
		/// Provides GC Cleanless transfer
		/// </summary>
		private Matrix[] tempMatrices;
		/// <summary>
		/// An array of Vector4 used for instancing
		/// Provides GC Cleanless transfer
		/// </summary>
		private Vector4[] tempColors;

		/// <summary>
		/// Default constructor
		/// </summary>
		private Particle3DInstance()
		{
		}


		/// <summary>
		/// Constructor that takes in parsed models and converts them to Particle3DInstance
		/// </summary>
		private Particle3DInstance(Shader shader, VertexElement[] elements, float[] vb, int[] ib, int vertexStride, BufferUsage usage)
		{
			this.shader = shader;

			// This is the index count of one model copy. The replicated index buffer holds
			// maxInstances copies.
			this.numIndices = ib.Length;			
			this.vertexStride = vertexStride;

			// create vertex buffer
			vertices = new VertexBuffer(RenderWindow.GraphicsDevice, typeof(float), vb.Length, usage);
			vertices.SetData<float>(vb);

			// Floats are 4 bytes each, so a 24-vertex model with a 32-byte stride has 192 floats,
			// and 192 * 4 / 32 = 24. maxInstances below is then min(65535 / 24, 48) = 48, while a
			// 2000-vertex model gets 32. A buffer shorter than one stride gives 0, and that later
			// division throws.
			this.numVertices = vb.Length * 4 / vertexStride;


			//Build Vertex Declaration through pre-defined vertices
			vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, elements);

			// select the first technique
			shader.Effect.CurrentTechnique = shader.Effect.Techniques[0];

			// set the number of verts for use by shader
			shader.Effect.Parameters["VertexCount"].SetValue(numVertices);

			// determine how many instances we can draw in a single function
			maxInstances = 65535 / numVertices;

			// but don't exceed the number of transform array items in the shader
			maxInstances = Math.Min(maxInstances, MAX_INSTANCE_TRANSFORMS);

			// create index buffer	
			indices = CreateReplicatedIndexBuffer(ib, numVertices, maxInstances, usage);
			

			//Create temporary matrices and colors stored on the heap
			//Used for cleanless copying to shader memory
			tempMatrices = new Matrix[maxInstances];
			// Sized to maxInstances and refilled on every draw pass, so rendering allocates no
			// arrays.
			tempColors = new Vector4[maxInstances];
		}

		/// <summary>
		/// The clone gets its own shader but shares every buffer and the temp arrays. Instance data
		/// and asset names are not copied: the clone draws nothing until InstanceDataStream is set,
		/// and its asset names stay empty.
		/// </summary>
		public Particle3DInstance MakeBatchClone()
		{
			Particle3DInstance newPart3D = new Particle3DInstance();

			newPart3D.shader = this.shader.Clone(ContentLoader.Instance, RenderWindow.GraphicsDevice);

			//Share the vertex declaration and buffers
			newPart3D.vertexDeclaration = this.vertexDeclaration;
			newPart3D.vertices = this.vertices;
			newPart3D.indices = this.indices;
			newPart3D.numVertices = this.numVertices;
			newPart3D.numIndices = this.numIndices;
			newPart3D.vertexStride = this.vertexStride;
			newPart3D.maxInstances = this.maxInstances;
		
			// Sharing these works while batches render one after another, since each pass fills
			// the arrays right before uploading them.
			newPart3D.tempMatrices = this.tempMatrices;
			newPart3D.tempColors = this.tempColors;
			

			return newPart3D;
		}


		/// <summary>
		/// Sets texture 
		/// </summary>
		/// <param name="texture"></param>
		public void SetTexture(Texture2D texture)
		{
			shader.Effect.Parameters["Texture"].SetValue(texture);
		}

		/// <summary>
		/// Bvilds Vertex declaration for a hardware instanced VD
		/// </summary>
		/// <param name="elements">The existing elements of a vertex</param>
		/// <returns>The newly created vertex declaration containing the transform buffer</returns>
		private static VertexDeclaration BuildHardwareInstancedVDcl(VertexElement[] elements)
		{
			// We need to add 5 additional elements to the vertex transform, representing
			// the per-instance data. Start by creating a new list of VertexElements
			VertexElement[] instanceStreamElements = new VertexElement[5];

			// Each element is a Vector4 texture coordinate in stream 1, with
			// increasing offsets and usage indices
			short offset = 0;
			// Five Vector4 elements in stream 1, at offsets 0, 16, 32, 48 and 64 with usage
			// indices 1 to 5. That is 80 bytes in all, the size of SIZE_OF_MATRIX and of one
			// InstanceData.
			byte j = 1;
			short stream = 1;
			for(int i = 0; i < instanceStreamElements.Length; i++, j++)
			{
				instanceStreamElements[i] = new VertexElement(stream, offset, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, j);
				offset += 16;
			}

			// Finally make a copy of the original vertex declaration, and add
			// our new elements to the end of it.
			int length = elements.Length + instanceStreamElements.Length;
			VertexElement[] vertexElements = new VertexElement[length];
			// The original elements come first so their offsets are unchanged.
			elements.CopyTo(vertexElements, 0);
			instanceStreamElements.CopyTo(vertexElements, elements.Length);

			return new VertexDeclaration(RenderWindow.GraphicsDevice, vertexElements);
		}

		/// <summary>
		/// De-serialize a .part file containing a model and its shader
		/// </summary>
		/// <param name="filename">The specific filename for the .mesh file</param>
		/// <returns>The loaded Particle3D Object</returns>
		public static Particle3DInstance DeSerialise(string filename, BufferUsage usage, string resourceGroup)
		{
			//Read in model data to buffer
			FileStream fs = File.OpenRead(filename);
			byte[] bytes = new byte[fs.Length];
			// The whole file is read into memory so the file is closed before parsing starts.
			fs.Read(bytes, 0, bytes.Length);
			fs.Close();
			//Convert to BinaryReader
			MemoryStream stream = new MemoryStream(bytes, false);
			BinaryReader br = new BinaryReader(stream);

			//Return value read by stream
			return DeSerialise(br, usage, resourceGroup);
		}
		/// <summary>
		/// De-serialize a .part file containing a model and its shader
		/// </summary>
		/// <param name="br">A reader containing the memory for the .part</param>
		/// <returns></returns>
		public static Particle3DInstance DeSerialise(BinaryReader br,BufferUsage usage, string resourceGroup)
		{
			
			//Read in shader
			Shader sha = Shader.DeSerialise(br, ContentLoader.Instance,RenderWindow.GraphicsDevice, "Volatile");

			//Read in model
			string asset = br.ReadString();
			// The stream holds the serialised shader followed by the model asset name. The shader
			// goes into "Volatile", while the model uses the given resource group.
			ModelInstance model = ModelManager.LoadModel(asset, ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.None, resourceGroup);
            
			//Create new Particle3D from the .mesh model and shader
			Particle3DInstance part3D = Particle3DInstance.CreateFromModel(model,sha,BufferUsage.None);
            //Return finished model
			return part3D;
		}

		/// <summary>
		/// Creates a particle batch from a loaded model
		/// </summary>
		/// <param name="model">The model with a mesh to parse</param>
		/// <param name="shader">The shader to use</param>
		/// <param name="usage">The buffer usage for memeory management</param>
		/// <returns></returns>
		internal static Particle3DInstance CreateFromModel(ModelInstance model, Shader shader, BufferUsage usage)
		{


            // get model info
            int modelMeshes = model.Meshes.Count;
            int modelMeshParts = model.Meshes[0].MeshParts.Count;
			
			// Only the first mesh and its first mesh part are used. A model with no meshes or
			// parts throws here.
			Mesh mesh = model.Meshes[0];
			MeshPart meshPart = mesh.MeshParts[0];
			
			
			//Get the vertex information from the Mesh (All vertex buffers of the MeshParts are the same) 
			VertexDeclaration vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, meshPart.VertexElements);

			//Buffers are stored as bytes (4 bytes per float, int)
			//Buffer stride is for default (non-instanced) models

			//Read out vertex buffer of a mesh
			float[] vertexBuffer = new float[mesh.VertexBuffer.SizeInBytes / 4];
			// Each vertex is copied as raw 32-bit words whatever its element formats are, so the
			// bytes reach the new buffer unchanged.
			mesh.VertexBuffer.GetData<float>(vertexBuffer);

			//Read out index buffer of a mesh
			int[] indexBuffer = new int[meshPart.IndexBuffer.SizeInBytes/4];
			// The data is read as int, so this requires a 32-bit index buffer.
			meshPart.IndexBuffer.GetData<int>(indexBuffer);
		

			//Create new Particle3D with existing shader
			Particle3DInstance part3D = new Particle3DInstance(shader, meshPart.VertexElements, vertexBuffer, indexBuffer, meshPart.VertexStride, usage);
			
			// The shader was passed in, so no shader or texture asset name is recorded on this
			// path.
			part3D.shaderAsset = string.Empty;
			part3D.modelAsset = model.AssetName;
			part3D.textureAsset = string.Empty;

			return part3D;
		}



		/// <summary>
		/// Creates a particle batch from a loaded model and hardcodes the shader used
		/// </summary>
		/// <param name="model">The model with a mesh to parse</param>
		/// <param name="shaderFile">The shader to use</param>
		/// <param name="usage">The buffer usage for memeory management</param>
		/// <returns>The newly created particle3d instance</returns>
		public static Particle3DInstance CreateFromModel(ModelInstance model, string shaderFile, string textureAsset, BufferUsage usage)
		{
			//Set default shader
			if(shaderFile == null || shaderFile == string.Empty) {
				// Null and empty both select the defaults, and the chosen names are stored on the
				// result at the end.
				shaderFile = "DeferredStaticInstancing.fx";
			}
			//Set default texture
			if(textureAsset == null || textureAsset == string.Empty) {
				textureAsset = "default";
			}

			// get model info
			int modelMeshes = model.Meshes.Count;
			int modelMeshParts = model.Meshes[0].MeshParts.Count;

			Mesh mesh = model.Meshes[0];
			MeshPart meshPart = mesh.MeshParts[0];

			Material mtr = new Material("NewMaterial", shaderFile);
			// The material receives the texture by asset name, not as a loaded texture.
			mtr.AddParameter("Texture", new Material.Param(Material.ParamType.TEXTURE2D, (object)textureAsset ));

			//Always use static instancing because of instanced shader
			Shader shader = new Shader(ContentLoader.Instance.LoadEffect(shaderFile, "Persistent"),mtr);
			shader.CreateAutoParam("ViewProj",AutoParam.CAMERA_VIEW_PROJ);			
			shader.CommitAllParameters(ContentLoader.Instance);
			
			//Get the vertex information from the Mesh (All vertex buffers of the MeshParts are the same) 
			VertexDeclaration vertexDeclaration = new VertexDeclaration(RenderWindow.GraphicsDevice, meshPart.VertexElements);

			//Buffers are stored as bytes (4 bytes per float, int)
			//Buffer stride is for default (non-instanced) models

			//Read out vertex buffer of a mesh
			float[] vertexBuffer = new float[mesh.VertexBuffer.SizeInBytes / 4];
			mesh.VertexBuffer.GetData<float>(vertexBuffer);

			//Read out index buffer of a mesh
			int[] indexBuffer = new int[meshPart.IndexBuffer.SizeInBytes/4];
			meshPart.IndexBuffer.GetData<int>(indexBuffer);
		

			//Create new Particle3D with existing shader
			Particle3DInstance part3D = new Particle3DInstance(shader, meshPart.VertexElements, vertexBuffer, indexBuffer, meshPart.VertexStride, usage);
			
			part3D.shaderAsset = shaderFile;
			part3D.modelAsset = model.AssetName;
			part3D.textureAsset = textureAsset;

			return part3D;
		}

		/// <summary>
		/// Render from with hardware instancing
		/// </summary>
		public void DoRender()
		{
			// Only stream 0 is bound. Per-instance transforms and colours reach the shader as
			// effect parameters in RenderXBox.
			RenderWindow.GraphicsDevice.VertexDeclaration = vertexDeclaration;
			//Add to start of graphicDevice.Vertices
			RenderWindow.GraphicsDevice.Vertices[0].SetSource(vertices, 0, vertexStride);
			RenderWindow.GraphicsDevice.Indices = indices;

			shader.Prepare();
			shader.Effect.Begin();

			// loop through the passes
			for(int currentPass = 0; currentPass < shader.Effect.CurrentTechnique.Passes.Count; currentPass++)
			{
				EffectPass pass = shader.Effect.CurrentTechnique.Passes[currentPass];
				// draw the primitives
				pass.Begin();
                // Every pass draws all instances, split into chunks of maxInstances.
                RenderXBox();
				pass.End();
			}
			shader.Effect.End();
		}

		/// <summary>
		/// The technique argument is not used; the effect's current technique is drawn.
		/// </summary>
		public void DoRender(int technique)
		{
			DoRender();
		}

		public void DoRender(string technique)
		{
			DoRender();
		}

		/// <summary>
		/// Repeats the model's indices maxInstances times, offsetting copy n by n * numVertices.
		/// Indices {0,1,2} with 3 vertices and 2 copies give {0,1,2,3,4,5}. The 65535 cap on
		/// maxInstances * numVertices keeps every index below 65535.
		/// </summary>
		static IndexBuffer CreateReplicatedIndexBuffer(int[] ib, int numVertices, int maxInstances, BufferUsage usage)
		{
			// create new index array, replicate original index layout for
			// maxInstances, with the right offsets
			int[] instanceIndices = new int[ib.Length * maxInstances];

			int i = 0;
			for(int instance = 0; instance < maxInstances; instance++)
			{
				int offset = instance * numVertices;
				for(int counter = 0; counter < ib.Length; counter++)
				{
					instanceIndices[i++] = ib[counter] + offset;
				}
			}

			// set index buffer
			IndexBuffer indices = new IndexBuffer(RenderWindow.GraphicsDevice, sizeof(int) * instanceIndices.Length, usage, IndexElementSize.ThirtyTwoBits);
			indices.SetData<int>(instanceIndices);

			return indices;
		}

		/// <summary>
		/// Xbox360 (Matrices + Colors + InstanceTransforms = 14512b and 48 matrices allowed)
		/// </summary>
		private void RenderXBox()
		{
			// Instances are drawn in chunks: 100 instances with maxInstances 48 take passes of 48,
			// 48 and 4. A length of 0 draws nothing.
			int passOffset = 0;
			while(passOffset < instanceDataLength)
			{
				int passInstances = instanceDataLength - passOffset;
				if(passInstances > maxInstances) {
					passInstances = maxInstances;
				}

				// Only the first passInstances slots are refreshed. Stale entries beyond them are
				// uploaded but not drawn, because the draw counts cover passInstances only.
				for(int inst = 0; inst < passInstances; inst++) {
					tempMatrices[inst] = instanceData[passOffset + inst].World;
					tempColors[inst] = instanceData[passOffset + inst].Color;
				}

				shader.Effect.Parameters["InstanceTransforms"].SetValue(tempMatrices);
				shader.Effect.Parameters["InstanceColors"].SetValue(tempColors);
				// Parameters change inside an active pass, so CommitChanges is needed for the new
				// arrays to reach this draw.
				shader.Effect.CommitChanges();


				// Uses the first passInstances copies of the replicated indices. For example, 4
				// instances of a 24-vertex, 36-index model draw 96 vertices and 48 triangles.
				RenderWindow.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
				                                                0, 0, passInstances * numVertices,
				                                                0, passInstances * numIndices / 3);

				passOffset += maxInstances;
			}
		}


		/// <summary>
		/// Determines whether the mesh should cast a shadow.
		/// </summary>
		/// <returns>Defaults to false.</returns>
		public bool CastShadow()
		{
			return false;
		}


		/// <summary>
		/// Retrieves visibility. Particles are always
		/// visible.
		/// </summary>
		public bool Visible()
		{
			return true;
		}


		/// <summary>
		/// Struct to store transform and color data for an instance
		/// </summary>
		public struct InstanceData
		{
			/// <summary>
			/// 64 bytes of Matrix plus 16 bytes of Vector4 make the 80 bytes of SIZE_OF_MATRIX.
			/// </summary>
			public Matrix World;
			public Vector4 Color;
		}
		
		/// <summary>
		/// Disposes shader asset
		/// </summary>
		public void Dispose()
		{
			// Only the shader is disposed. The buffers and declaration can be shared with batch
			// clones and are left alone.
			if(shader != null) {
				shader.Dispose();
				shader = null;
			}
		}
	}
}
