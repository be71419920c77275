// Stands in for XNA 3.1's gamer profiles: nobody is signed in, so Gamer.SignedInGamers is empty, its
// indexer by PlayerIndex answers null and no SignedInGamer is ever made.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());
        private readonly string gamertag;

        internal Gamer(string gamertag)
        {
            this.gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag
        {
            get { return this.gamertag; }
        }

        public bool IsDisposed { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        private readonly PlayerIndex playerIndex;
        private readonly GamerPrivileges privileges = new GamerPrivileges();

        // Never raised: nobody signs in.
        public static event EventHandler<SignedInEventArgs> SignedIn;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            this.playerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex
        {
            get { return this.playerIndex; }
        }

        public bool IsSignedInToLive
        {
            // Fixed at false here, where XNA reports whether the profile is signed in online.
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return this.privileges; }
        }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        // As in XNA, an empty slot answers null rather than throwing.
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    public class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowPurchaseContent
        {
            // Fixed at false here, where XNA reads this from the profile's privileges.
            get { return false; }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
    }
}
