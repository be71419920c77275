/*
 * A reliable event that carries an entity index and instance name to a target and, when executed,
 * registers that name with the index at the network end point.
 */
using Belvavio.Engine.Core;
using Microsoft.Xna.Framework.Net;

namespace Belvavio.Engine.Net {
	public class AssignEntityIndexEvent : Event {

		public AssignEntityIndexEvent(int id, string instance, int entityIndex) {
			header.Target = id;
			header.Reliability = SendDataOptions.Reliable;
			instanceName = instance;
			this.entityIndex = entityIndex;
		}

        /// <summary>
        /// The header comes first, then the index and the name, the order DeSerialise reads them.
        /// </summary>
        public override void Serialise(PacketWriter writer) {
			header.Serialise(writer);
			writer.Write(entityIndex);
			writer.Write(instanceName);

		}
        public override void DeSerialise(PacketReader reader) {
			// The header has been read already (EventFactory); the event's own data follows.
			entityIndex = reader.ReadInt32();
			instanceName = reader.ReadString();

		}

		public override void Execute(IEventListener eventListener) {
			NetworkEndPoint.Instance.RegisterEntityNetworkIndex(instanceName, entityIndex);
		}

		private string instanceName = string.Empty;
		private int entityIndex = -1;
	}
}
