using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Belvavio.Engine.Graphics.SFX
{
	/// <summary>
	/// A visual effect made of modules that are played, updated and stopped together.
	/// </summary>
	public class SFXBase
	{
		public SFXBase() { }
		/// <summary>
		/// Deep-copies the modules. boundEntity and isDone are not copied.
		/// </summary>
		private SFXBase(SFXBase source)
		{
			foreach (SFXModule mod in source.modules)
			{
				modules.Add(mod.Clone());
			}
		}

		#region Serialisation and Deserialistaion
		public void Serialise(BinaryWriter bw)
		{
			bw.Write(modules.Count);
			foreach (SFXModule mod in modules)
			{
				mod.Serialise(bw);
			}
		}
		/// <summary>
		/// OpenOrCreate does not truncate, so a shorter write leaves the tail of an older file in
		/// place.
		/// </summary>
		public void Serialise(string file)
		{
			FileStream fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write);
			BinaryWriter bw = new BinaryWriter(fs);
			Serialise(bw);
			bw.Close();
		}
		public void DeSerialise(BinaryReader br, string resourceGroup)
		{
			int moduleCount = br.ReadInt32();
			modules = new List<SFXModule>(moduleCount);
			for (int i = 0; i < moduleCount; i++)
			{
				modules.Add(SFXModule.DoDeSerialise(br, resourceGroup));
			}
		}
		public void DeSerialise(string file, string resourceGroup)
		{
			FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			DeSerialise(br, resourceGroup);
			br.Close();
		}

		#endregion

		#region Public Methods
		public SFXBase Clone()
		{
			SFXBase ret = new SFXBase(this);
			return ret;
		}

		public void AddModule(SFXModule module)
		{
			modules.Add(module);
		}

		/// <summary>
		/// Binds all computed properties (such as Rotation, Position, Velocity) to an entity.
		/// </summary>
		/// <param name="entity">the entity to bind to.</param>
		/// <remarks>If null, all entity bindings are cleared.</remarks>
		public void BindToEntity(SceneObject entity)
		{
			boundEntity = entity;

			foreach (SFXModule mod in modules)
			{
				mod.BindToEntity(entity);
			}
		}

		/// <summary>
		/// Begins the SFX module at static location (the modules may not be static, but their home origin is)
		/// </summary>
		public void Play()
		{
			// A replay stops playing modules first. It registers with SFXManager only when the
			// effect was already done, so an effect is never registered twice.
			if (!isDone) Stop();
			foreach (SFXModule mod in modules)
			{
				mod.BeginPlay();
			}
			if (isDone) SFXManager.PlaySFX(this);
			isDone = false;
		}

		public void Play(Vector3 location)
		{
			if (!isDone) Stop();
			foreach (SFXModule mod in modules)
			{
				mod.BeginPlay(location);
			}
			if (isDone) SFXManager.PlaySFX(this);
			isDone = false;
		}

		public void Stop()
		{
			foreach (SFXModule mod in modules)
			{
				if (mod.IsPlaying) mod.EndPlay();
			}
		}

		public void Update(float dt)
		{
			int numPlaying = 0;
			foreach (SFXModule mod in modules)
			{
				if (mod.IsPlaying)
				{
					numPlaying++;
					mod.Update(dt);
					// A module that ends during its update is closed straight away.
					if (!mod.IsPlaying) mod.EndPlay();
				}
			}
			// isDone becomes true only on an update where no module was playing at its start, so
			// the frame a module finishes is not yet counted as done.
			if (numPlaying == 0) isDone = true;
		}

		public void Dispose()
		{
			Stop();
			SFXManager.OnDispose(this);
			foreach (SFXModule mod in modules)
			{
				mod.Dispose();
			}
			modules.Clear();
			boundEntity = null;
		}
		#endregion



		/// <summary>
		/// The individual modules that make up this SFX object
		/// </summary>
		/// <remarks>Modules are tightly coupled with SFXBase object, parent pointers aren't maintained for a reason!</remarks>
		public List<SFXModule> Modules
		{
			get { return modules; }
			set { modules = value; }
		}
		/// <summary>
		/// If true, entire SFX object (and all its modules) has ended due to not all modules playing.
		/// </summary>
		public bool IsDone { get { return isDone; } }


		private List<SFXModule> modules = new List<SFXModule>(); //Individual SFX Modules
		private bool isDone = true;
		private SceneObject boundEntity = null;

	}
}
