// Stands in for XNA 3.1's network gamers and machines. No session ever exists, so none is made by the
// game; a local gamer's SendData to another local gamer queues the packet for its ReceiveData, and
// anything sent elsewhere is dropped, as there is no network behind it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    [System.Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    public sealed class NetworkMachine
    {
        private readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        private readonly GamerCollection<NetworkGamer> gamerCollection;

        internal NetworkMachine()
        {
            this.gamerCollection = new GamerCollection<NetworkGamer>(this.gamers);
        }

        public GamerCollection<NetworkGamer> Gamers
        {
            get { return this.gamerCollection; }
        }

        internal void Add(NetworkGamer gamer)
        {
            this.gamers.Add(gamer);
        }
    }

    public class NetworkGamer : Gamer
    {
        private readonly NetworkMachine machine;

        internal NetworkGamer(string gamertag, NetworkMachine machine)
            : base(gamertag)
        {
            this.machine = machine;
            machine.Add(this);
        }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        public NetworkMachine Machine
        {
            get { return this.machine; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(string gamertag, NetworkMachine machine)
            : base(gamertag, machine)
        {
        }

        public bool IsReady { get; set; }

        public bool IsDataAvailable
        {
            get
            {
                lock (this.inbox)
                {
                    return this.inbox.Count > 0;
                }
            }
        }

        // Fills the reader with the next queued packet; with none queued it is left empty and the
        // sender is null.
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = new KeyValuePair<NetworkGamer, byte[]>(null, new byte[0]);
            lock (this.inbox)
            {
                if (this.inbox.Count > 0)
                {
                    packet = this.inbox.Dequeue();
                }
            }
            data.Fill(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        // As in XNA, the writer is emptied once its packet is sent.
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = data.TakeData();
            LocalNetworkGamer local = recipient as LocalNetworkGamer;
            if (local != null)
            {
                lock (local.inbox)
                {
                    local.inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, packet));
                }
            }
        }
    }
}
