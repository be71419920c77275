namespace Belvavio.Engine.Net
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Net;

    using Belvavio.Engine.Core;
    using Belvavio.Engine.Graphics;

    /// <summary>
    /// This class acts as the main endpoint to communicate with the network. It "discovers" a session and registers 
    /// itself as the package listener.
    /// The singleton pattern is applied as there should be only one instance.
    /// </summary>
    public class NetworkEndPoint : IEventListener
    {
        #region Delegates

        /// <summary>
        /// The delegate to handle a discovery of available sessions.
        /// </summary>
        /// <param name="collection">
        /// The collection.
        /// </param>
        public delegate void HandleAvailableSessions(AvailableNetworkSessionCollection collection);

        /// <summary>
        /// The delegate to handle entering a session.
        /// </summary>
        public delegate void HandleEnteredSessionCallback();

        /// <summary>
        /// The delegate to handle the removal of an entity from the session.
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        public delegate void HandleNetworkEntityRemovedCallback(Entity entity);

        #endregion

        #region Static Fields

        /// <summary>
        /// The singleton instance
        /// </summary>
        private static NetworkEndPoint instance = new NetworkEndPoint();

        /// <summary>
        /// The instance id of the next entity that will be created. This is set by the host during creation of an entitiy using an AssignEntityIndexEvent.
        /// </summary>
        private static int instanceId = 2;

        #endregion

        #region Constants

        /// <summary>
        /// The id under which a NetworkEndPoint instance will be registered to the EvenManager    
        /// </summary>
        private const int listenerId = 1;

        #endregion

        #region Fields

        /// <summary>
        /// The xna network session
        /// </summary>
        private NetworkSession session;

        /// <summary>
        /// The callback to invoke when available sessions are found
        /// </summary>
        public HandleAvailableSessions AvalableSessionsCallback;

        /// <summary>
        /// The callback to be invoked when entering a session.
        /// </summary>
        public HandleEnteredSessionCallback EnteredSessionCallback;

        /// <summary>
        /// The callback to be executed when a network entity was removed.
        /// </summary>
        public HandleNetworkEntityRemovedCallback NetworkEntityRemovedCallback;

        #endregion

        #region Private Constructors and Destructors

        /// <summary>
        /// Empty private constructor.
        /// </summary>
        private NetworkEndPoint()
        {
            // EventManager needs to know about me in order to process remote incoming nonbyte package events 
            EventManager.Instance.RegisterListener(listenerId, this);
            // Until a caller replaces this callback, a successful search goes straight into
            // joining the first session that was found.
            this.AvalableSessionsCallback = this.JoinFirstSession; // just join the first session automatically
            // The handler attached here has an empty body, so signing in has no effect beyond what
            // the platform itself does.
            SignedInGamer.SignedIn += this.GamerSignedIn; // just for debugging purposes
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Singleton.  
        /// </summary>
        public static NetworkEndPoint Instance
        {
            get
            {
                // The instance is built by the static field initializer, so the constructor, and
                // with it the registration to the EventManager, runs the first time the class is
                // used.
                return instance;
            }
        }

        /// <summary>
        /// Gets the xna network session.
        /// </summary>
        public NetworkSession NetworkSession
        {
            get
            {
                return this.session;
            }

            protected set
            {
                this.session = value;
            }
        }

        /// <summary>
        /// Gets the machine of the current computer.
        /// </summary>
        public NetworkMachine LocalMachine
        {
            get
            {
                // Both checks are needed. Without a session there is no machine, and a session
                // with no local gamers has no gamer to read a machine from.
                if (this.session != null && this.session.LocalGamers.Count > 0)
                {
                    // Every local gamer shares one machine, so the first local gamer is enough to
                    // identify it.
                    return this.session.LocalGamers[0].Machine;
                }

                return null;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The dictionary that maps network indices to entities.
        /// </summary>
        private Dictionary<int, Entity> indexEntityDictionary = new Dictionary<int, Entity>();

        /// <summary>
        /// The dictionary that maps from network index to the machine that created the entity
        /// </summary>
        private Dictionary<int, NetworkMachine> entityIndexToCreatorMachine = new Dictionary<int, NetworkMachine>();

        /// <summary>
        /// The list of all entities that where created by YOUR machine.
        /// </summary>
        private List<int> localEntities = new List<int>();

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Creates a new session without any session properties.
        /// </summary>
        /// <param name="type">
        /// The type of the session.
        /// </param>
        /// <param name="localGamers">
        /// The number of local gamers that can participate in the session.
        /// </param>
        /// <param name="maxGamers">
        /// The maximum number of gamers that can participate in the session.
        /// </param>
        public void CreateSession(NetworkSessionType type, int localGamers, int maxGamers)
        {
            // Without a signed-in gamer, NetworkSession cannot create a session. The call only
            // brings up the sign-in guide and returns, so the caller has to request the session
            // again once someone has signed in.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count == 0)
            {
                this.SignIn();
                return;
            }

            // The old session is disposed before the new one is requested, so this endpoint holds
            // at most one session at a time.
            this.LeaveSession(); // leave previous session if you have one
            // Creation is asynchronous. The session field stays null until SessionCreated runs, so
            // code that runs straight after this call must not expect a session.
            NetworkSession.BeginCreate(type, localGamers, maxGamers, this.SessionCreated, null);
        }

        /// <summary>
        /// Creates a new session.
        /// </summary>
        /// <param name="type">
        /// The type of the session.
        /// </param>
        /// <param name="localGamers">
        /// The number of local gamers that can participate in the session.
        /// </param>
        /// <param name="maxGamers">
        /// The maximum number of gamers that can participate in the session.
        /// </param>
        /// <param name="properties">
        /// The properties of the session, sessions with different properties can not see each other.
        /// </param>
        public void CreateSession(
            NetworkSessionType type, int localGamers, int maxGamers, NetworkSessionProperties properties)
        {
            // Without a signed-in gamer, the sign-in guide is shown and no session is created. The
            // caller must call again after sign-in.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count == 0)
            {
                this.SignIn();
                return;
            }

            // The previous session is torn down first, so the endpoint never holds two sessions.
            this.LeaveSession(); // leave previous session if you have one
            // The 0 is the private gamer slot count, so every slot is public. Only searches whose
            // properties match these can find the session.
            NetworkSession.BeginCreate(type, localGamers, maxGamers, 0, properties, this.SessionCreated, null);
        }

        /// <summary>
        /// Joins a given session.
        /// </summary>
        /// <param name="availibleSession">
        /// A session that is currently available.
        /// </param>
        public void JoinSession(AvailableNetworkSession availibleSession)
        {
            // Joining also needs a signed-in gamer. Without one, the sign-in guide is shown and
            // this call does nothing else.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count == 0)
            {
                this.SignIn();
                return;
            }

            // This disposes the current session before the join. The available-session description
            // is separate from it and stays usable.
            this.LeaveSession(); // leave current session if you have one
            // The join completes asynchronously in SessionJoined. If the join fails there, the
            // session field is left null.
            NetworkSession.BeginJoin(availibleSession, this.SessionJoined, null);
        }

        /// <summary>
        /// Brings up the sign-in guide unless it is already visible.
        /// </summary>
        private void SignIn()
        {
            // ShowSignIn throws if the guide is already open, so asking twice while the guide is
            // visible must be a no-op.
            if (!Guide.IsVisible)
            {
                // This allows up to 4 panes, and only online profiles may sign in.
                Guide.ShowSignIn(4, true);
            }
        }

        /// <summary>
        /// Finds all available sessions and brings up a gamer input screen if no player is signed in.
        /// </summary>
        /// <param name="sessionType">
        /// The type of the session.
        /// </param>
        /// <param name="localPlayers">
        /// The number of local gamers that can participate in the session.
        /// </param>
        public void FindAllSessions(NetworkSessionType sessionType, int localPlayers)
        {
            // A search also needs a signed-in gamer. Without one, only the sign-in guide appears.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count == 0)
            {
                this.SignIn();
                return;
            }

            // Leaving first means a search always starts from a state with no session.
            this.LeaveSession(); // leave current session if you have one
            // With null properties, sessions are not filtered by property. Results arrive in
            // SessionsFound, which hands them to AvalableSessionsCallback.
            NetworkSession.BeginFind(sessionType, localPlayers, null, this.SessionsFound, null);
            this.LogMessage("Searching for sessions...");
        }

        /// <summary>
        /// Finds all available sessions and brings up a gamer input screen if no player is signed in.
        /// </summary>
        /// <param name="sessionType">
        /// The type of the session.
        /// </param>
        /// <param name="localPlayers">
        /// The number of local gamers that can participate in the session.
        /// </param>
        /// <param name="properties">
        /// The properties of the session, a session is only found if it matches the given parameters.
        /// </param>
        public void FindAllSessions(
            NetworkSessionType sessionType, int localPlayers, NetworkSessionProperties properties)
        {
            // If you don’t have any signed-in gamers, display GamerInputScreen
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count == 0)
            {
                // Without a signed-in gamer, the search is not started and only the guide is
                // shown.
                this.SignIn();
                return;
            }

            this.LeaveSession(); // leave current session if you have one
            // Only sessions whose properties match are returned, because sessions with different
            // properties cannot see each other.
            NetworkSession.BeginFind(sessionType, localPlayers, properties, this.SessionsFound, null);
            this.LogMessage("Searching for sessions...");
        }

        /// <summary>
        /// Logs a message. Presently does nothing.
        /// </summary>
        /// <param name="message">
        /// A message to be logged.
        /// </param>
        private void LogMessage(string message)
        {
        }

        /// <summary>
        /// Leaves the current session if you are currently part of one.
        /// </summary>
        public void LeaveSession()
        {
            // When there is no session, calling this is harmless. Every create, join and find
            // relies on that.
            if (this.session != null)
            {
                // Don't leave the session if another local gamer is still participating.
                // Dispose() would do this automatically, but we want to log the message.
                if (this.session.AllGamers.Count == 1 && this.session.SessionState == NetworkSessionState.Playing)
                {
                    // When the last gamer leaves a session that is still in play, the game is
                    // ended explicitly before disposal.
                    this.session.EndGame();
                }

                // After disposal the object must not be used, so the field is cleared right after
                // it.
                this.session.Dispose();
                this.session = null;

                this.LogMessage("Left session");
            }
        }

        /// <summary>
        /// Retrieves the <see cref="NetworkMachine"/> that created the entity with the given networkindex.
        /// </summary>
        /// <param name="index">
        /// The network index.
        /// </param>
        /// <returns>
        /// The creator of the entity with the given network index.
        /// </returns>
        public NetworkMachine GetOwningMachineFromNetworkIndex(int index)
        {
            // This returns null instead of throwing for an unknown index. That covers entities
            // whose creator machine was never recorded or has already left.
            if (!this.entityIndexToCreatorMachine.ContainsKey(index))
            {
                return null;
            }

            return this.entityIndexToCreatorMachine[index];
        }

        /// <summary>
        /// Retrieves the entity with the given network index.
        /// </summary>
        /// <param name="index">
        /// The network index.
        /// </param>
        /// <returns>
        /// The entity with the given index.
        /// </returns>
        public Entity GetEntityFromNetworkIndex(int index)
        {
            // This returns null for an index that has no entity registered, including one removed
            // when its creator left.
            if (!this.indexEntityDictionary.ContainsKey(index))
            {
                return null;
            }

            return this.indexEntityDictionary[index];
        }

        /// <summary>
        /// Gets the next highest instance id and increments the instance by one. This method is important for 
        /// situations when you want to create a new entity AND then assign a network index for it as this method 
        /// garuantees that you get a unqiue network index.
        /// </summary>
        /// <returns>
        /// The next highest instance id.
        /// </returns>
        public int GetAndReservNextNetworkIndex()
        {
            // This is a post-increment. The caller gets the current value and the shared counter
            // moves on by one. For example, with the counter at 2 the call returns 2 and leaves 3.
            return instanceId++;
        }

        /// <summary>
        /// Registers an entity that was just created under a certain network index.This is called when a remote 
        /// machine requies to create an entity and assigns this packet a fixed network index. Therefore this is 
        /// called on all instances on the network.
        /// </summary>
        /// <param name="instanceName">
        /// The name of the entity in the scenemanager.
        /// </param>
        /// <param name="entityIndex">
        /// The new network index of the entity.
        /// </param>
        public void RegisterEntityNetworkIndex(string instanceName, int entityIndex)
        {
            // register the entity for the given id
            var entity = SceneManager.Instance.GetSceneObject(instanceName) as Entity;
            // The entity's old index is dropped first, so that one entity is never reachable under
            // two indices.
            this.indexEntityDictionary.Remove(entity.NetworkID);

            // re-register the entity network index to the machine
            if (this.entityIndexToCreatorMachine.ContainsKey(entity.NetworkID))
            {
                // The owning machine goes along with the entity to its new index, so ownership
                // survives re-indexing.
                var machine = this.entityIndexToCreatorMachine[entity.NetworkID];
                this.entityIndexToCreatorMachine.Remove(entity.NetworkID);
                this.entityIndexToCreatorMachine.Add(entityIndex, machine);
            }

            // Dictionary.Add throws if entityIndex is already taken, so the new index must not
            // belong to another entity.
            this.indexEntityDictionary.Add(entityIndex, entity);

            // The entity's own NetworkID is kept equal to its key in the dictionary.
            entity.NetworkID = entityIndex;

            this.indexEntityDictionary.Remove(entity.NetworkID);
            this.indexEntityDictionary.Add(entityIndex, entity);
            entity.NetworkID = entityIndex;
        }

        /// <summary>
        /// Called when a machine asigns an entity to the network entitiy id and owning machine using an 
        /// <see cref="AssignEntityIndexEvent"/>.
        /// </summary>
        /// <param name="instanceName">
        /// The name of the instance.
        /// </param>
        /// <param name="ownerMachine">
        /// The owner of the entity.
        /// </param>
        /// <returns>
        /// The current instance id.
        /// </returns>
        public int RegisterEntityToNextInstanceID(string instanceName, NetworkMachine ownerMachine)
        {
            // Register the entity under the next instance id        
            this.RegisterEntityNetworkIndex(instanceName, instanceId);

            // associate the networkinstanceId with the owner
            this.RegisterEntityIndexToMachine(instanceId, ownerMachine);

            // increment the counter
            return instanceId++;
        }

        /// <summary>
        /// Registers a new entity to a certain machine.
        /// </summary>
        /// <param name="index">
        /// The index of the entity.
        /// </param>
        /// <param name="machine">
        /// The machine that owns the entity.
        /// </param>
        public void RegisterEntityIndexToMachine(int index, NetworkMachine machine)
        {
            // Each index can be bound to a machine only once, because Add throws on a duplicate
            // key.
            this.entityIndexToCreatorMachine.Add(index, machine);
            // The machine is judged by its first gamer, so it must have at least one gamer. Local
            // entities are listed separately from remote ones.
            if (machine.Gamers[0].IsLocal)
            {
                this.localEntities.Add(index);
            }
        }

        /// <summary>
        /// Registers this instance to all network events that are triggered by the current session.
        /// </summary>
        private void SetSessionCallbackFunctions()
        {
            // Each session gets these handlers once, when it is created or joined. A disposed
            // session needs no detaching.
            this.session.GamerJoined += this.GamerJoined;
            this.session.GamerLeft += this.GamerLeft;
            this.session.GameStarted += this.GameStarted;
            this.session.GameEnded += this.GameEnded;
            this.session.HostChanged += this.HostChanged;
            this.session.SessionEnded += this.SessionEnded;
        }

        #endregion

        #region Implemented Interfaces

        #region IEventListener

        /// <summary>
        /// Receives an event from the event manager.
        /// </summary>
        /// <param name="e">
        /// The event from the event manager.
        /// </param>
        public void PostEvent(Event e)
        {
            // Check if this is a creation event, creation events need special attention
            if (e is CreateEntityEvent)
            {
                // Register to the network instanceid and remote calls
                var createEvent = e as CreateEntityEvent;

                // Execute first which increments the max entity id
                createEvent.Execute(this);

                // Only the host machine should assign the id to the entity
                if (this.session != null && this.session.IsHost)
                {
                    // Host sets the init id
                    var assignId = new AssignEntityIndexEvent(listenerId, createEvent.InstanceName, instanceId);
                    // The assignment is posted to remote machines only. The host itself registers
                    // the entity just below, through RegisterEntityToNextInstanceID.
                    EventManager.Instance.PostRemoteEvent(assignId);
                }

                // Register entity   
                this.RegisterEntityToNextInstanceID(createEvent.InstanceName, createEvent.Header.Sender);
            }
            else
            {
                // Dont' use this my myself or else infinite loop
                e.Execute(this);
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Marks all local gamers as ready if they have joined the session. You need to call this every update and 
        /// unmark the local gamers as ready for as long as you want your game to be paused. This behavior is default 
        /// in XNA networks.
        /// </summary>
        public void MarkLocalPlayersAsReady()
        {
            // Set all players to ready once you have joined a session
            if (this.session.SessionState == NetworkSessionState.Lobby)
            {
                // Gamers are marked only while the session is in the lobby, and marking is
                // repeated on every call. The session must not be null here.
                foreach (LocalNetworkGamer gamer in this.session.LocalGamers)
                {
                    gamer.IsReady = true;
                }
            }
        }

        /// <summary>
        /// Gets called once a session has presumably been joined.
        /// </summary>
        /// <param name="result">
        /// The asynchronous result.
        /// </param>
        private void SessionJoined(System.IAsyncResult result)
        {
            // EndJoin throws when the join fails, for example because the session is full or has
            // gone away. The endpoint then stays without a session and no callbacks are
            // registered.
            try
            {
                this.session = NetworkSession.EndJoin(result);
            }
            catch
            {
                // Can not join
                this.session = null;
                // Returning here means EnteredSessionCallback is never raised for a failed join.
                return;
            }

            // The handlers are attached before the dispatcher and receiver are switched, so no
            // session event is missed while they are being set up.
            this.SetSessionCallbackFunctions(); // register the network callbacks

            // init event dispatcher
            if (EventManager.Instance.Dispatcher == null)
            {
                // The first session creates the dispatcher. Later sessions reuse it and point it
                // at the new session.
                EventManager.Instance.Dispatcher = new XNAEventDispatcher(); // sets the NetworkSession in EventManager
            }
            else
            {
                (EventManager.Instance.Dispatcher as XNAEventDispatcher).SwitchSession(this.session);
            }

            // init reciever
            if (EventManager.Instance.Reciever == null)
            {
                // The receiver is handled the same way. It is created once and switched for every
                // later session.
                EventManager.Instance.Reciever = new XNAPackageReceiver(this.session); // sets the NetworkSession in Reciever
            }
            else
            {
                (EventManager.Instance.Reciever as XNAPackageReceiver).SwitchSession(this.session);
            }

            // messages
            this.LogMessage("A new session was joined");

            // callback
            if (this.EnteredSessionCallback != null)
            {
                // The caller is told only after the session, the dispatcher and the receiver are
                // all in place.
                this.EnteredSessionCallback();
            }
        }

        /// <summary>
        /// Called when a gamer joins the joined session.
        /// </summary>
        /// <param name="sender">
        /// The object sending this event.
        /// </param>
        /// <param name="arguments">
        /// The event arguments.
        /// </param>
        private void GamerJoined(object sender, GamerJoinedEventArgs arguments)
        {
        }

        /// <summary>
        /// Called when a gamer leaves the current session.
        /// </summary>
        /// <param name="sender">
        /// The object sending this event.
        /// </param>
        /// <param name="arguments">
        /// The event arguments.
        /// </param>
        private void GamerLeft(object sender, GamerLeftEventArgs arguments)
        {
            // Keys are collected first because a dictionary cannot be changed while it is being
            // enumerated.
            var keysToRemove = new List<int>();
            foreach (var pair in this.entityIndexToCreatorMachine)
            {
                // Every entity created by the machine of the departing gamer is removed, not just
                // that gamer's own entities.
                if (pair.Value == arguments.Gamer.Machine)
                {
                    keysToRemove.Add(pair.Key);
                }
            }

            foreach (int i in keysToRemove)
            {
                // The machine mapping is removed before the callback runs, so the callback already
                // sees the entity as having no owner.
                this.entityIndexToCreatorMachine.Remove(i);

                if (this.NetworkEntityRemovedCallback != null)
                {
                    this.NetworkEntityRemovedCallback(this.indexEntityDictionary[i]);
                }

                // The entity is removed from the index map only after the callback, so the
                // callback still receives the entity.
                this.indexEntityDictionary.Remove(i);
            }
        }

        /// <summary>
        /// Not presently used.
        /// </summary>
        /// <param name="sender">
        /// The object sending this event.
        /// </param>
        /// <param name="arguments">
        /// The event arguments.
        /// </param>
        private void GameStarted(object sender, GameStartedEventArgs arguments)
        {
        }

        /// <summary>
        /// Not presently used.
        /// </summary>
        /// <param name="sender">
        /// The object sending this event.
        /// </param>
        /// <param name="arguments">
        /// The event arguments.
        /// </param>
        private void GameEnded(object sender, GameEndedEventArgs arguments)
        {
        }

        /// <summary>
        /// Not presently used.
        /// </summary>
        /// <param name="sender">
        /// Not presently used.
        /// </param>
        /// <param name="arguments">
        /// Not presently used.
        /// </param>
        private void HostChanged(object sender, HostChangedEventArgs arguments)
        {
        }

        /// <summary>
        /// Called when a session has ended.
        /// </summary>
        /// <param name="sender">
        /// The object sending this event.
        /// </param>
        /// <param name="arguments">
        /// The event arguments.
        /// </param>
        private void SessionEnded(object sender, NetworkSessionEndedEventArgs arguments)
        {
            // remove all entities that are registered to a machine
            foreach (int key in new List<int>(this.entityIndexToCreatorMachine.Keys))
            {
                // The keys are enumerated from a copy, so removing entries inside the loop is
                // allowed.
                this.entityIndexToCreatorMachine.Remove(key);

                if (this.NetworkEntityRemovedCallback != null)
                {
                    // Each entity that had a recorded owner is reported to the callback before it
                    // is dropped from the index map.
                    this.NetworkEntityRemovedCallback(this.indexEntityDictionary[key]);
                }

                // Entities without a recorded owner are not part of this loop and stay in the
                // index map.
                this.indexEntityDictionary.Remove(key);
            }
        }

        /// <summary>
        /// Not presently used.
        /// </summary>
        /// <param name="sender">
        /// Not presently used.
        /// </param>
        /// <param name="arguments">
        /// Not presently used.
        /// </param>
        private void GamerSignedIn(object sender, SignedInEventArgs arguments)
        {
        }

        /// <summary>
        /// Gets called when available sessions are found.
        /// </summary>
        /// <param name="result">
        /// The asynchronous result.
        /// </param>
        private void SessionsFound(IAsyncResult result)
        {
            // EndFind rethrows any error from the search, and the result goes to whichever
            // callback is currently set.
            this.AvalableSessionsCallback(NetworkSession.EndFind(result));
        }

        /// <summary>
        /// Called when available sessions were found and my callback was invoked.
        /// </summary>
        /// <param name="collection">
        /// The collection of available sessions.
        /// </param>
        private void JoinFirstSession(AvailableNetworkSessionCollection collection)
        {
            // The first session in the collection is joined, and no ranking is applied.
            if (collection.Count > 0)
            {
                this.JoinSession(collection[0]);
            }
        }

        /// <summary>
        /// Gets called when a new session is created.
        /// </summary>
        /// <param name="result">
        /// The asynchronous result.
        /// </param>
        private void SessionCreated(IAsyncResult result)
        {
            // EndCreate rethrows a failed creation. Unlike a join, a failure here is not caught.
            this.session = NetworkSession.EndCreate(result);

            // for now, don't accept joins in progress or new hosts
            this.session.AllowHostMigration = false;
            // Because migration and late joining are off, the host stays the one machine that
            // assigns network indices.
            this.session.AllowJoinInProgress = false;

            // Session events are attached before the dispatcher and receiver are switched to this
            // session.
            this.SetSessionCallbackFunctions();

            // init event dispatcher
            if (EventManager.Instance.Dispatcher == null)
            {
                // The dispatcher is created on the first session and only switched on later ones.
                EventManager.Instance.Dispatcher = new XNAEventDispatcher(); // sets the NetworkSession in EventManager
            }
            else
            {
                (EventManager.Instance.Dispatcher as XNAEventDispatcher).SwitchSession(this.session);
            }

            // init reciever
            if (EventManager.Instance.Reciever == null)
            {
                // The receiver is created once and switched for every later session.
                EventManager.Instance.Reciever = new XNAPackageReceiver(this.session); // sets the NetworkSession in Reciever
            }
            else
            {
                (EventManager.Instance.Reciever as XNAPackageReceiver).SwitchSession(this.session);
            }

            // messages
            this.LogMessage("A new session was created");

            // callback
            if (this.EnteredSessionCallback != null)
            {
                // The callback runs only after networking has been fully set up for the new
                // session.
                this.EnteredSessionCallback();
            }
        }

        #endregion
    }
}
