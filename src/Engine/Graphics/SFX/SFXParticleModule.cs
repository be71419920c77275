/*
 * Runs a particle effect. The module owns a particle system loaded by resource name, binders that
 * attach emitters to the bound scene object when play starts, and enablers that are ticked with
 * the module's progress while it plays. DeSerialise must run before play, because it loads the
 * system and records each emitter's loaded position. BeginPlay(Vector3) later adds those positions
 * as offsets. EndPlay takes the system out of the particle manager, detaches its emitters and
 * resets the enablers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics.SFX
{
	public class SFXParticleModule : SFXModule
	{
		private List<SFXEmitterBinder> binders = new List<SFXEmitterBinder>();
		private List<SFXEmitterEnabler> enablers = new List<SFXEmitterEnabler>();
		private bool defaultEnable = true;
		
		private string particleSystemResource = string.Empty;
		
		private Vector3[] exportedPositions = null;
		
		private ParticleSystem particleSystem = null;
		
		#region Properties
		
		public bool DefaultEnable
		{
			get
			{
				return this.defaultEnable;
			}
			set
			{
				this.defaultEnable = value;
			}
		}
		
		public string ParticleSystemResource
		{
			get
			{
				return this.particleSystemResource;
			}
			set
			{
				this.particleSystemResource = value;
			}
		}
		
		public ParticleSystem ParticleSystem
		{
			get
			{
				return this.particleSystem;
			}
		}
		
		#endregion
		
		public SFXParticleModule()
		{
		}
		
		/// <summary>
		/// The particle system, binders and enablers are cloned for each copy. exportedPositions is
		/// the same array as the source's, and DeSerialise replaces it with a new array rather than
		/// writing into it.
		/// </summary>
		public SFXParticleModule(SFXParticleModule source):base(source)
		{
			this.particleSystemResource = source.particleSystemResource;
			this.defaultEnable = source.defaultEnable;
			
			if (source.particleSystem != null)
			{
				this.particleSystem = source.particleSystem.Clone();
			}
			
			foreach (SFXEmitterBinder binder in source.binders)
			{
				this.binders.Add(binder.Clone());
			}
			
			foreach (SFXEmitterEnabler enabler in source.enablers)
			{
				this.enablers.Add(enabler.Clone());
			}
			
			this.exportedPositions = source.exportedPositions;
		}
		
		/// <summary>
		/// The write order must match DeSerialise: after the base's type name and time come the
		/// resource name, the enable flag, then the binder list and the enabler list, each preceded
		/// by its count.
		/// </summary>
		public override void Serialise(BinaryWriter bw)
		{
			base.Serialise(bw);
			
			bw.Write(this.particleSystemResource);
			
			bw.Write(this.defaultEnable);
			
			bw.Write(this.binders.Count);
			
			foreach (SFXEmitterBinder binder in this.binders)
			{
				binder.Serialise(bw);
			}
			
			bw.Write(this.enablers.Count);
			
			foreach (SFXEmitterEnabler enabler in this.enablers)
			{
				enabler.Serialise(bw);
			}
		}
		
		public override void DeSerialise(BinaryReader br, string resourceGroup)
		{
			base.DeSerialise(br, resourceGroup);
			
			this.particleSystemResource = br.ReadString();
			
			this.defaultEnable = br.ReadBoolean();
			
			int binderCount = br.ReadInt32();
			
			this.binders = new List<SFXEmitterBinder>(binderCount);
			
			for (int i = 0; i < binderCount; i++)
			{
				this.binders.Add(SFXEmitterBinder.DoDeSerialise(br));
			}
			
			int enablerCount = br.ReadInt32();
			
			this.enablers = new List<SFXEmitterEnabler>(enablerCount);
			
			for (int i = 0; i < enablerCount; i++)
			{
				this.enablers.Add(SFXEmitterEnabler.DoDeSerialise(br));
			}
			
			// Only the resource name is stored in the stream; the system itself is loaded again
			// from it within the given resource group.
			this.particleSystem = ParticleManager.LoadSystem_NEW(this.particleSystemResource, resourceGroup);
			
			if (this.particleSystem != null)
			{
				// This holds each emitter's position as loaded, indexed like Emitters, and
				// BeginPlay(Vector3) uses these as per-emitter offsets.
				this.exportedPositions = new Vector3[this.particleSystem.Emitters.Count];
				
				for (int i = 0; i < this.exportedPositions.Length; i++)
				{
					this.exportedPositions[i] = this.particleSystem.Emitters[i].Position;
				}
			}
		}
		
		public override SFXModule Clone()
		{
			return new SFXParticleModule(this);
		}
		
		//Default Override
		
		public override void BeginPlay()
		{
			base.BeginPlay();
			
			// Binders run once the system is registered. Each emitter is then marked
			// InterpolationDirty and takes the default enable state, which enablers may change
			// during Update.
			ParticleManager.AddSystem(this.particleSystem);
			
			foreach (SFXEmitterBinder binder in this.binders)
			{
				binder.OnBind(this.particleSystem, this.boundEntity);
			}
			
			foreach (ParticleEmitter em in this.particleSystem.Emitters)
			{
				em.InterpolationDirty = true;
				em.Enable = this.defaultEnable;
			}
			
			this.isPlaying = true;
		}
		
		public override void BeginPlay(Vector3 location)
		{
			base.BeginPlay(location);
			
			ParticleManager.AddSystem(this.particleSystem);
			
			SFXEmitterBinder.BindLocation(this.particleSystem, location);
			
			for (int em = 0; em < this.particleSystem.Emitters.Count; em++)
			{
				ParticleEmitter emitter = this.particleSystem.Emitters[em];
				
				// The loaded position is added as an offset on top of wherever BindLocation put
				// the emitter, and LastSpawnPosition is moved to the result.
				emitter.Position.X += this.exportedPositions[em].X;
				emitter.Position.Y += this.exportedPositions[em].Y;
				emitter.Position.Z += this.exportedPositions[em].Z;
				
				emitter.LastSpawnPosition = emitter.Position;
				
				emitter.Enable = this.defaultEnable;
			}
			
			this.isPlaying = true;
		}
		
		public override void EndPlay()
		{
			base.EndPlay();
			
			this.particleSystem.KillParticles = true;
			ParticleManager.RemoveActiveSystem(this.particleSystem);
			
			foreach (ParticleEmitter emitter in this.particleSystem.Emitters)
			{
				emitter.Detach();
			}
			
			// Clearing Toggled lets Update tick these enablers again on the next play.
			foreach (SFXEmitterEnabler enabler in this.enablers)
			{
				enabler.Toggled = false;
			}
		}
		
		public override void Update(float dt)
		{
			base.Update(dt);
			
			// The base Update runs first, so enablers receive this frame's clamped progress. An
			// enabler that has toggled is skipped until EndPlay resets it.
			foreach (SFXEmitterEnabler enabler in this.enablers)
			{
				if (!enabler.Toggled)
				{
					enabler.OnTick(this.particleSystem, this.boundEntity, this.normalTime);
				}
			}
		}
		
		public void AddBinder(SFXEmitterBinder binder)
		{
			this.binders.Add(binder);
		}
		
		public void AddEnabler(SFXEmitterEnabler enabler)
		{
			this.enablers.Add(enabler);
		}
		
		public override string ToString()
		{
			return "SFXParticleModule";
		}
		
		public override void Dispose()
		{
			base.Dispose();
			
			this.boundEntity = null;
			this.exportedPositions = null;
			this.particleSystemResource = null;
			this.binders.Clear();
			this.binders = null;
			this.enablers.Clear();
			this.enablers = null;
			
			this.particleSystem.Dispose();
			this.particleSystem = null;
		}
		
		//internal
		
		internal ParticleEmitter GetEmitter(int id)
		{
			return this.particleSystem.GetEmitter(id);
		}
	}
}
