/*
 * Base for timed effect modules. Update turns the time since BeginPlay into a progress value in
 * normalTime, caps it at 1, and clears isPlaying once progress passes 1; subclasses set isPlaying
 * and act when play starts and ends. Serialise writes the concrete type's full name first.
 * DoDeSerialise reads that name to construct the same type, then calls its DeSerialise to read the
 * rest.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Graphics.SFX
{
	public abstract class SFXModule
	{
		protected SceneObject boundEntity = null;
		
		private float moduleTime = 0f;
		private float elapsedTime = 0f;
		
		protected float normalTime = 0;
		
		protected bool isPlaying = false;
		
		#region Properties
		
		public float ModuleTime
		{
			get
			{
				return this.moduleTime;
			}
			set
			{
				this.moduleTime = value;
			}
		}
		
		public bool IsPlaying
		{
			get
			{
				return this.isPlaying;
			}
		}
		
		#endregion
		
		public SFXModule()
		{
		}
		
		public SFXModule(SFXModule source)
		{
			this.moduleTime = source.moduleTime;
		}
		
		public virtual void Serialise(BinaryWriter bw)
		{
			bw.Write(this.GetType().FullName);
			bw.Write(this.moduleTime);
		}
		
		public virtual void DeSerialise(BinaryReader br, string resourceGroup)
		{
			this.moduleTime = br.ReadSingle();
		}
		
		/// <summary>
		/// The type name is consumed here, so every DeSerialise override starts reading at
		/// moduleTime. The type is looked up in this assembly and built with its parameterless
		/// constructor.
		/// </summary>
		public static SFXModule DoDeSerialise(BinaryReader br, string resourceGroup)
		{
			string type = br.ReadString();
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Type effectType = assembly.GetType(type);
			SFXModule effect = (SFXModule)Activator.CreateInstance(effectType);
			
			effect.DeSerialise(br, resourceGroup);
			
			return effect;
		}
		
		public abstract SFXModule Clone();
		
		public virtual void BindToEntity(SceneObject entity)
		{
			this.boundEntity = entity;
		}
		
		public virtual void BeginPlay()
		{
			if (this.isPlaying)
			{
				this.EndPlay();
			}
			
			this.elapsedTime = 0f;
		}
		
		public virtual void BeginPlay(Vector3 location)
		{
			this.elapsedTime = 0f;
		}
		
		public virtual void EndPlay()
		{
			this.isPlaying = false;
		}
		
		public virtual void Update(float dt)
		{
			this.elapsedTime += dt;
			
			// For example, moduleTime 2 and elapsedTime 2.5 give 1.25, which is clamped to 1 and
			// ends play.
			this.normalTime = (this.elapsedTime / this.moduleTime);
			
			if (this.normalTime > 1f)
			{
				this.normalTime = 1f;
				this.isPlaying = false;
			}
		}
		
		public virtual void Dispose()
		{
			boundEntity = null;
		}
	}
}
