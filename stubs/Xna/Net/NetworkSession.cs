// Stands in for XNA 3.1's NetworkSession with no network behind it: finding sessions finds none, and
// creating or joining one throws at BeginCreate/BeginJoin, as XNA does when no gamer is signed in
// (nobody ever is). Nothing in the game starts a session.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local = 0,
        SystemLink = 1,
        PlayerMatch = 2,
        Ranked = 3,
    }

    public enum NetworkSessionState
    {
        Lobby = 0,
        Playing = 1,
        Ended = 2,
    }

    /// <summary>
    /// XNA's NetworkSessionProperties holds eight nullable int values; this one holds none.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    /// <summary>
    /// XNA's AvailableNetworkSession has HostGamertag, gamer counts and open slots; this one has no
    /// members.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession()
        {
        }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        private const string SignInRequired = "A signed-in gamer is required to create or join a network session.";

        // A search that has already finished, finding nothing.
        private class FindResult : IAsyncResult
        {
            private readonly object asyncState;

            public FindResult(object asyncState)
            {
                this.asyncState = asyncState;
            }

            public object AsyncState
            {
                get { return this.asyncState; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return new ManualResetEvent(true); }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }

        private readonly int maxGamers;
        private readonly GamerCollection<NetworkGamer> allGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
        private readonly GamerCollection<LocalNetworkGamer> localGamers = new GamerCollection<LocalNetworkGamer>(new List<LocalNetworkGamer>());
        private readonly GamerCollection<NetworkGamer> remoteGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());

        /// <summary>
        /// None of these events is ever raised here; XNA raises them from Update.
        /// </summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        private NetworkSession(int maxGamers)
        {
            this.maxGamers = maxGamers;
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return this.allGamers; }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return this.localGamers; }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return this.remoteGamers; }
        }

        /// <summary>
        /// Fixed at true, whereas XNA's IsHost is true only when a local gamer hosts the session.
        /// </summary>
        public bool IsHost
        {
            get { return true; }
        }

        public int MaxGamers
        {
            get { return this.maxGamers; }
        }

        public NetworkSessionState SessionState { get; private set; }

        public bool AllowHostMigration { get; set; }

        public bool AllowJoinInProgress { get; set; }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, AsyncCallback callback, object asyncState)
        {
            throw new InvalidOperationException(SignInRequired);
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            throw new InvalidOperationException(SignInRequired);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            throw new InvalidOperationException(SignInRequired);
        }

        // No Begin call ever succeeds, so there is never a session to end with.
        public static NetworkSession EndCreate(IAsyncResult result)
        {
            throw new InvalidOperationException(SignInRequired);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            throw new InvalidOperationException(SignInRequired);
        }

        // The search completes at once and the callback runs before BeginFind returns.
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            IAsyncResult result = new FindResult(asyncState);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return new AvailableNetworkSessionCollection(new List<AvailableNetworkSession>());
        }

        /// <summary>
        /// Empty, whereas XNA's Update sends and receives packets and raises the session events.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Sets Lobby and raises no GameEnded event, unlike XNA.
        /// </summary>
        public void EndGame()
        {
            this.SessionState = NetworkSessionState.Lobby;
        }

        public void Dispose()
        {
        }
    }
}
