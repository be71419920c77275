// EventFactory: builds the event a received packet names.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using Belvavio.Engine.Core;

namespace Belvavio.Engine.Net
{
    /// <summary>
    /// Builds the event that a received packet's header names. The header's Type is the hash of
    /// the event's class name, so each event class is registered under the hash of its name with
    /// a function that makes a blank instance.
    /// </summary>
    public static class EventFactory
    {
        private delegate Event Allocator();

        private static Dictionary<int, Allocator> allocators = new Dictionary<int, Allocator>();

        static EventFactory()
        {
            // No event class has a parameterless constructor, so each gets placeholder values
            // that the header and DeSerialise then replace.
            Register(typeof(AssignEntityIndexEvent).Name, delegate { return new AssignEntityIndexEvent(0, string.Empty, -1); });
            Register(typeof(CreateEntityEvent).Name, delegate { return new CreateEntityEvent(0, string.Empty, string.Empty); });
            Register(typeof(GamerIDEvent).Name, delegate { return new GamerIDEvent(new Dictionary<int, string>()); });
        }

        private static void Register(string className, Allocator allocator)
        {
            allocators.Add(Event.GetHashCode(className), allocator);
        }

        /// <summary>
        /// Reads the header and the event's own data. An unknown type throws
        /// KeyNotFoundException.
        /// </summary>
        public static Event Construct(PacketReader reader)
        {
            Event evt = ConstructNoDeserialise(reader);
            evt.DeSerialise(reader);
            return evt;
        }

        /// <summary>
        /// Reads only the header; the event's own data is left unread in the reader.
        /// </summary>
        public static Event ConstructNoDeserialise(PacketReader reader)
        {
            EventHeader header = Event.CreateHeaderFrom(reader);
            Event evt = allocators[header.Type]();
            // The constructor took a header of its own from the pool; the one read from the
            // packet replaces it.
            Event.FreeHeader(evt.Header);
            evt.Header = header;
            return evt;
        }
    }
}
