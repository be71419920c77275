// Stands in for XNA 3.1's network session event arguments; no session raises them here.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public class GamerJoinedEventArgs : EventArgs
    {
        private readonly NetworkGamer gamer;

        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            this.gamer = gamer;
        }

        public NetworkGamer Gamer
        {
            get { return this.gamer; }
        }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        private readonly NetworkGamer gamer;

        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            this.gamer = gamer;
        }

        public NetworkGamer Gamer
        {
            get { return this.gamer; }
        }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// XNA's version carries OldHost and NewHost, and NetworkSessionEndedEventArgs there carries
    /// EndReason; both are empty here.
    /// </summary>
    public class HostChangedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }
}
