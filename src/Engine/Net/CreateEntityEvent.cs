using System;
using Microsoft.Xna.Framework.Net;
using System.IO;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Net {
	/// <summary>
	/// A event specifically for the Create Entity event 
	/// Clients will each run a copy of this event
	/// </summary>
	public class CreateEntityEvent : Event
	{
		private string modelName = string.Empty;
		public string ModelName { get { return modelName; } }

		private string parentName = string.Empty;
		public string ParentName { get { return parentName; } }

		private string instanceName = string.Empty;
		public string InstanceName { get { return instanceName; } } 

		/// <summary>
		/// Constructor for created Create Entity Event with Parent
		/// </summary>
		/// <param name="id">Machine to execute Event on</param>
		/// <param name="model">Entity (Model) Name</param>
		/// <param name="parent">Parent Scene Object</param>
		/// <param name="instance">Entity Instance Name</param>
		public CreateEntityEvent(int id, string model, string parent, string instance)
		{
			header.Target = id;
			// Only this constructor sets Reliable. The parentless one leaves Reliability at the
			// header's default.
			header.Reliability = SendDataOptions.Reliable;
			modelName = model;
			parentName = parent;
			instanceName = instance;
		}

		/// <summary>
		/// Constructor for spawning a Entity without a Parent
		/// </summary>
		/// <param name="id">Machine to execute Event on</param>
		/// <param name="model">Entity (Model) Name</param>
		/// <param name="instance">Entity Instance Name</param>
		public CreateEntityEvent(int id, string model, string instance)
		{
			header.Target = id;
			modelName = model;
			instanceName = instance;
		}

		/// <summary>
		/// Serializes this event
		/// </summary>
		/// <param name="writer">Stream writer for event</param>
		public override void Serialise(PacketWriter writer)
		{
			// An empty parent name means no parent, and no parent field is sent.
			bool hasParent = parentName != string.Empty; 

			// DeSerialise starts at the flag, so the header must already have been read before it
			// is called.
			header.Serialise(writer);
			// The field order must match DeSerialise: the flag, model, instance, then parent if
			// flagged.
			writer.Write(hasParent);							
			writer.Write(modelName);					
			writer.Write(instanceName);						

			if(hasParent)
				writer.Write(parentName);					
		}

		/// <summary>
		/// Deserializes this event
		/// </summary>
		/// <param name="reader">Stream reader for event</param>
		public override void DeSerialise(PacketReader reader)
		{
			bool hasParent = reader.ReadBoolean();			
			modelName = reader.ReadString();				
			instanceName = reader.ReadString();				

			// When the flag is false, parentName keeps its current value, which is string.Empty on
			// a new event.
			if(hasParent)
				parentName = reader.ReadString();			
		}

		/// <summary>
		/// Executes a Create Entity Event
		///		Combination of SceneManager, EntityManager, and EntityFactory
		/// </summary>
		/// <param name="eventListener">Event Listener delegate</param>
		public override void Execute(IEventListener eventListener)
		{
			// Get Parent if applicable
			Entity parent = null;
			if(parentName != string.Empty) {
				// The as cast yields null for an object that is not an Entity, and the entity is
				// then created without a parent.
				parent = SceneManager.Instance.GetSceneObject(parentName) as Entity;
			}

			// load model and create instance
			ModelInstance _inst = null;
			// Any name containing ".bin" goes through LoadModel, and other names load with
			// WriteOnly buffers. Both use the "Volatile" group.
			if (modelName.Contains(".bin"))
				_inst = ModelManager.LoadModel(modelName,ContentLoader.Instance,RenderWindow.GraphicsDevice, "Volatile");
			else
				_inst = ModelManager.Load(modelName, ContentLoader.Instance,RenderWindow.GraphicsDevice, BufferUsage.WriteOnly,"Volatile");
			
			// Attach child only if parent was found
			if(parent != null)
				parent.AttachChild(new Entity(_inst,instanceName));
			else
				new Entity(_inst,instanceName);
		}
	}
}
