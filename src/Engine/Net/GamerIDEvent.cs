using System;
using System.Collections.Generic;

using Belvavio.Engine.Core;

namespace Belvavio.Engine.Net
{
    using Color = Microsoft.Xna.Framework.Graphics.Color;
    using SendDataOptions = Microsoft.Xna.Framework.Net.SendDataOptions;
    using PacketWriter = Microsoft.Xna.Framework.Net.PacketWriter;
    using PacketReader = Microsoft.Xna.Framework.Net.PacketReader;
    /// <summary>
    /// Event that carries the gamer tags by index.
    /// </summary>
    public class GamerIDEvent : Event
    {
        private Dictionary<int, string> indexGamerTagDictionary;

        /// <summary>
        /// Gamer IDs
        /// </summary>
        public Dictionary<int, string> IndexGamerTagDictionary
        {
            get { return indexGamerTagDictionary; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GamerIDEvent(Dictionary<int, string> indexGamerTagDictionary)
        {
            // Each event is sent reliably so the receiver always gets the whole tag table.
            header.Target = 1000000;
            header.Reliability = SendDataOptions.Reliable;

            this.indexGamerTagDictionary = indexGamerTagDictionary;
        }

        /// <summary>
        /// Serialise all our data.
        /// </summary>
        /// <param name="writer">Packet Writer</param>
        public override void Serialise(PacketWriter writer)
        {
            header.Serialise(writer);

            // The count goes first because DeSerialise reads it to know how many key/tag pairs
            // follow.
            writer.Write(indexGamerTagDictionary.Count);

            // Loop through the dictionary and send every entry
            foreach (KeyValuePair<int, string> kvp in indexGamerTagDictionary)
            {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value);
            }
        }

        /// <summary>
        /// Takes the data from the event and sets the data members.
        /// </summary>
        /// <param name="reader">Packet Reader</param>
        public override void DeSerialise(PacketReader reader)
        {
            // The header is not read here, so the caller must already have read it.
            int size = reader.ReadInt32();

            // Each entry holds at least a 4 byte key and a 1 byte string length prefix
            int remaining = reader.Length - reader.Position;
            // A count that is negative or too big for the bytes left is rejected before any entry
            // is read. For example, 20 bytes left allow at most 4 entries.
            if (size < 0 || size > remaining / 5)
            {
                return;
            }

            for (int i = 0; i < size; i++)
            {
                int key = reader.ReadInt32();
                string value = reader.ReadString();

                // Indexing instead of Add lets a repeated key overwrite the earlier one without
                // throwing. The dictionary passed to the constructor is filled in place.
                indexGamerTagDictionary[key] = value;
            }
        }

        /// <summary>
        /// Dispatch to listeners.
        /// </summary>
        public override void Execute(IEventListener eventListener)
        {
        }
    }
}
