using System;

using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using Belvavio.Engine.Core;

namespace Belvavio.Engine.Core {
    /// <summary>
    /// Stores all of the Event data that is common for all Events.
    /// Handles serialization.
    /// </summary>
    public class EventHeader {
        int type;
        int target;

        public float TimeOfCreation;
        public float Delay;

        public NetworkMachine Sender;
        public SendDataOptions Reliability;

        /// <summary>
        /// Gets or sets the type of the Event.
        /// </summary>
        public int Type {
            get {
                return this.type;
            }
            set {
                this.type = value;
            }
        }
        /// <summary>
        /// Gets or sets the target of the Event.
        /// </summary>
        public int Target {
            get {
                return this.target;
            }
            set {
                this.target = value;

                // The value is stored before the range check, so an invalid target stays set even
                // though an exception is thrown.
                if (this.target < 0 || this.target > UInt16.MaxValue)
                    throw new Exception("invalid target id range");
            }
        }

        public EventHeader() {

        }

        public void Serialise(PacketWriter writer) {
            writer.Write(this.Type);
            // Sent as two bytes, the whole 0 to 65535 range the check allows.
            writer.Write((UInt16)this.Target);

            // Times are sent as 16-bit half floats, losing precision on larger values.
            HalfSingle packedFloat = new HalfSingle(this.TimeOfCreation);
            writer.Write(packedFloat.PackedValue);

            packedFloat = new HalfSingle(this.Delay);
            writer.Write(packedFloat.PackedValue);
        }
    }
}
