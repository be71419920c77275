#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics.PackedVector;

#endregion

namespace Belvavio.Engine.Core
{
    /// <summary>
    /// Defines a network event.
    /// </summary>
    public abstract class Event
    {
        /// <summary>
        /// Shared by every event type; the static constructor sets it up through
        /// InitializeHeaderPool before the first Event is built.
        /// </summary>
        private static MemoryPool<EventHeader> headerPool;

        static Event()
        {
            InitializeHeaderPool(256);
        }

        protected EventHeader header;
        /// <summary>
        /// Gets or sets the event header.
        /// </summary>
        public EventHeader Header
        {
            get { return header; }
            set { header = value; }
        }
        /// <summary>
        /// Gets or sets the event target.
        /// </summary>
        public int Target
        {
            get { return header.Target; }
            set { header.Target = value; }
        }
        protected bool isDisposed = false;
        /// <summary>
        /// Gets the dispose state.
        /// </summary>
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        protected bool disposeAfterExecution = true;
        /// <summary>
        /// Determines whether the Event has to be disposed
        /// after execution.
        /// </summary>
        public bool DisposeAfterExecution
        {
            get { return disposeAfterExecution; }
        }

        /// <summary>
        /// Represents a network event.
        /// </summary>
        public Event()
        {
            header = CreateHeader();
            // The type id is a hash of the class name alone, so two event classes with the same
            // name in different namespaces get the same id.
            header.Type = Event.GetHashCode(this.GetType().Name);
        }

        private static EventHeader HeaderAllocator()
        {
            return new EventHeader();
        }

        /// <summary>
        /// Serialises the Event class to a PacketWriter.
        /// </summary>
        /// <param name="writer">The PacketWriter to serialise to.</param>
        public abstract void Serialise(PacketWriter writer);
        /// <summary>
        /// Deserialises the Event class from a PacketReader.
        /// </summary>
        /// <param name="reader">The PacketReader to deserialise from.</param>
        public abstract void DeSerialise(PacketReader reader);
        /// <summary>
        /// Executes the event.
        /// </summary>
        public abstract void Execute(IEventListener eventListener);

        /// <summary>
        /// Rolling hash over the characters: each step shifts left by one, keeps the old sign bit
        /// and xors in the character. "AB" gives (65 &lt;&lt; 1) ^ 66 = 194. Overflow wraps
        /// silently, since the project is not built checked.
        /// </summary>
        internal static int GetHashCode(string s)
        {
            int hash = 0;
            for (int col = 0; col < s.Length; col++)
                hash = (hash & int.MinValue) ^ (hash << 1) ^ ((int)s[col]);
            return hash;
        }

        /// <summary>
        /// Creates an EventHeader from a PacketReader.
        /// </summary>
        /// <param name="reader">The PacketReader to read from.</param>
        /// <returns>A new EventHeader based on the source PacketReader.</returns>
        public static EventHeader CreateHeaderFrom(PacketReader reader)
        {
            EventHeader header = CreateHeader();
            // Reliability and sender are not carried on the wire, so they are reset here rather
            // than read.
            header.Reliability = SendDataOptions.None;
            header.Sender = null;
            header.Type = reader.ReadInt32();
            // Target travels as two bytes, as EventHeader.Serialise writes it.
            header.Target = reader.ReadUInt16();
            // Both times are packed as half floats, which keeps about three significant digits;
            // large times lose precision.
            HalfSingle conv = new HalfSingle();
            conv.PackedValue = reader.ReadUInt16();
            header.TimeOfCreation = conv.ToSingle();
            conv = new HalfSingle();
            conv.PackedValue = reader.ReadUInt16();
            header.Delay = conv.ToSingle();
            return header;
        }

        /// <summary>
        /// Pooled headers may hold values from earlier use, so every field except Type is reset
        /// here.
        /// </summary>
        private static EventHeader CreateHeader()
        {
            EventHeader header = headerPool.CreateInstance();
            header.Reliability = SendDataOptions.None;
            header.Delay = 0.0f;
            header.Sender = null;
            header.Target = 0;
            header.TimeOfCreation = 0.0f;
            return header;
        }

        public static EventHeader CreateHeader(Event e)
        {
            EventHeader header = CreateHeader();
            header.Type = Event.GetHashCode(e.GetType().Name);
            return header;
        }

        /// <summary>
        /// Frees a reserved header.
        /// </summary>
        /// <param name="header">Header to free.</param>
        public static void FreeHeader(EventHeader header)
        {
            headerPool.FreeInstance(header);
        }

        /// <summary>
        /// Returns the header to the pool and drops this event's reference to it. After this call
        /// Header and Target must not be used.
        /// </summary>
        public virtual void Dispose()
        {
            headerPool.FreeInstance(header);
            header = null;
            isDisposed = true;
        }

        /// <summary>
        /// Replaces any earlier pool, then fills it up front with poolSize fresh headers.
        /// </summary>
        public static void InitializeHeaderPool(int poolSize)
        {
            headerPool = new MemoryPool<EventHeader>();
            headerPool.PoolSize = poolSize;
            headerPool.SetAllocator(new MemoryPool<EventHeader>.Allocator(HeaderAllocator));
            headerPool.PreAllocate();
        }
    }
}
