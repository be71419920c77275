using System;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Reflection;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Core
{
	/// <summary>
	/// The logic that could be attached to a SceneObject.  Contains basic behavior (such as moving to a waypoint)
	/// without causing unnecessary states within the engine.  Each instance is unique per entity.
	/// </summary>
	public abstract class SceneObjectController
	{
		#region Serialization

		/// <summary>
		/// Writes the type name first, then the subclass data, which is the same layout the stream
		/// overload uses.
		/// </summary>
		public virtual void Serialise(String filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);
			bw.Write(this.GetType().FullName);
			DoSerialise(bw);
			fs.Close();
		}

		public virtual void Serialise(BinaryWriter bw)
		{
			bw.Write(this.GetType().FullName);
			DoSerialise(bw);
		}

		/// <summary>
		/// The type name must resolve in the executing assembly to a type with a parameterless
		/// constructor, which may be non-public.
		/// </summary>
		public static SceneObjectController DeSerialise(BinaryReader br)
		{
			string classname = br.ReadString();
			Assembly assembly = Assembly.GetExecutingAssembly();
			Type type = assembly.GetType(classname);
			SceneObjectController ret = (SceneObjectController)System.Activator.CreateInstance(type, true);
			ret.DoDeSerialise(br);
			return ret;
		}
		/// <summary>
		/// The whole file is buffered into memory before it is parsed.
		/// </summary>
		public static SceneObjectController DeSerialise(String filename)
		{
			FileStream fs = System.IO.File.OpenRead(filename);
			byte[] data = new byte[fs.Length];
			fs.Read(data, 0, data.Length);
			fs.Close();
			MemoryStream ms = new MemoryStream(data, false);
			BinaryReader br = new BinaryReader(ms);
            
			string classname = br.ReadString();
			Assembly assembly = Assembly.GetExecutingAssembly();
			Type type = assembly.GetType(classname);
			SceneObjectController ret = (SceneObjectController)System.Activator.CreateInstance(type, true);
			ret.DoDeSerialise(br);
			return ret;
		}

		public virtual void DoSerialise(BinaryWriter bw) { } //Not  Abstract.  No data is safe to assume
		protected virtual void DoDeSerialise(BinaryReader br) { }

        #endregion

        public abstract void Update(SceneObject sceneObject, float dt);
        protected SceneObjectController(){ }
	}
}
