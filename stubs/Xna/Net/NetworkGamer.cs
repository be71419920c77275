// Stands in for XNA 3.1's network gamers and machines. No session ever exists, so none is made by the
// game; there is no network behind it: what is sent is dropped and nothing is received.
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
        internal LocalNetworkGamer(string gamertag, NetworkMachine machine)
            : base(gamertag, machine)
        {
        }

        public bool IsReady { get; set; }

        // No network is behind the stand-in, so nothing ever arrives.
        public bool IsDataAvailable
        {
            get { return false; }
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            sender = null;
            return 0;
        }

        // As in XNA, the writer is emptied once its packet is sent; the packet goes nowhere.
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            data.BaseStream.SetLength(0);
        }
    }
}
