/*
 * Pulls incoming packets from the current network session and sorts them by their first byte:
 * event packets are rebuilt through EventFactory and either posted to EventManager or disposed,
 * and all other packets are appended, header byte included, to a byte list for their sender.
 * Initialize builds that dictionary from the session's gamers and adds a list for each gamer who
 * joins later; GetPackageDataBySender hands out the live list for a sender. The receive methods
 * read from NetworkEndPoint.Instance.NetworkSession, not from the session given to the constructor
 * or SwitchSession, and return at once when it is null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using Belvavio.Engine.Core;

namespace Belvavio.Engine.Net
{
    /// <summary>
    /// Receives packages from an XNA Framework session.
    /// </summary>
    public class XNAPackageReceiver : IRecieve
    {
        #region Fields
        /// <summary>
        /// Set by each constructor call, so Instance refers to the most recently built receiver.
        /// </summary>
        private static XNAPackageReceiver instance;
        /// <summary>
        /// One growing byte list per remote gamer; only Initialize empties them, so callers of
        /// GetPackageDataBySender see everything received since then unless they clear the list.
        /// </summary>
        private Dictionary<NetworkGamer, List<byte>> dataDictionary;
        #endregion Fields

        #region Properties
        public static XNAPackageReceiver Instance => XNAPackageReceiver.instance;
        #endregion Properties
        /// <summary>
        /// A single reader reused for every packet; each ReceiveData call loads the next packet
        /// into it.
        /// </summary>
        private PacketReader packetReader = new PacketReader();
        #region Constructor
        public XNAPackageReceiver(NetworkSession session)
        {
            this.Initialize(session);
            XNAPackageReceiver.instance = this;
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// On first use the capacity comes from MaxGamers; on later calls the dictionary is
        /// cleared, dropping all buffered data, and refilled from AllGamers. Each call subscribes
        /// GamerJoined on the given session.
        /// </summary>
        private void Initialize(NetworkSession session)
        {
            if (this.dataDictionary == null)
            {
                this.dataDictionary = new Dictionary<NetworkGamer, List<byte>>(session.MaxGamers);
            }
            else
            {
                this.dataDictionary.Clear();
            }

            foreach (NetworkGamer gamer in session.AllGamers)
            {
                this.dataDictionary.Add(gamer, new List<byte>());
            }

            session.GamerJoined += new System.EventHandler<GamerJoinedEventArgs>(this.GamerJoined);
        }

        /// <summary>
        /// Receives package from NetworkSession based on Session.
        /// </summary>
        public void Recieve()
        {
            NetworkSession session = NetworkEndPoint.Instance.NetworkSession;
            if (session == null)
            {
                return;
            }
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                // Drains every packet queued for each local gamer before moving on to the next.
                while (gamer.IsDataAvailable)
                {
                    gamer.ReceiveData(this.packetReader, out NetworkGamer sender);
                    // Packets with no sender or from a local gamer are skipped without reading
                    // their contents.
                    if ((sender != null) && !sender.IsLocal)
                    {
                        byte header = this.packetReader.ReadByte();
                        if (header == (byte)PackageType.EVENT)
                        {
                            // Construct reads the event body from the packet reader; the event is
                            // posted with false, then its header is read, given the sender's
                            // machine and assigned back through Header.
                            Event evt = EventFactory.Construct(this.packetReader);
                            EventManager.Instance.PostEvent(evt, false);
                            EventHeader eventHeader = evt.Header;
                            eventHeader.Sender = sender.Machine;
                            evt.Header = eventHeader;
                        }
                        else
                        {
                            // The indexer throws KeyNotFoundException for a sender with no entry.
                            // The header byte goes in first, then the unread remainder, so the
                            // list holds whole packets back to back with nothing marking where one
                            // ends.
                            List<byte> buffer = this.dataDictionary[sender];
                            buffer.Add(header);
                            buffer.AddRange(this.packetReader.ReadBytes(this.packetReader.Length - this.packetReader.Position));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives package from NetworkSession based on Session.
        /// </summary>
        public void ReceiveNoPosting()
        {
            // The same loop as Recieve, but event packets are built, given the sender's machine
            // and then disposed instead of posted; non-event data is still buffered per sender.
            NetworkSession session = NetworkEndPoint.Instance.NetworkSession;
            if (session == null)
            {
                return;
            }
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    gamer.ReceiveData(this.packetReader, out NetworkGamer sender);
                    if ((sender != null) && !sender.IsLocal)
                    {
                        byte header = this.packetReader.ReadByte();
                        if (header == (byte)PackageType.EVENT)
                        {
                            Event evt = EventFactory.Construct(this.packetReader);
                            EventHeader eventHeader = evt.Header;
                            eventHeader.Sender = sender.Machine;
                            evt.Header = eventHeader;
                            evt.Dispose();
                        }
                        else
                        {
                            List<byte> buffer = this.dataDictionary[sender];
                            buffer.Add(header);
                            buffer.AddRange(this.packetReader.ReadBytes(this.packetReader.Length - this.packetReader.Position));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Receives package from NetworkSession based on Session.
        /// </summary>
        public void ReceiveNoDeserialise()
        {
            // Like ReceiveNoPosting, except events are built with ConstructNoDeserialise before
            // being disposed.
            NetworkSession session = NetworkEndPoint.Instance.NetworkSession;
            if (session == null)
            {
                return;
            }
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    gamer.ReceiveData(this.packetReader, out NetworkGamer sender);
                    if ((sender != null) && !sender.IsLocal)
                    {
                        byte header = this.packetReader.ReadByte();
                        if (header == (byte)PackageType.EVENT)
                        {
                            Event evt = EventFactory.ConstructNoDeserialise(this.packetReader);
                            EventHeader eventHeader = evt.Header;
                            eventHeader.Sender = sender.Machine;
                            evt.Header = eventHeader;
                            evt.Dispose();
                        }
                        else
                        {
                            List<byte> buffer = this.dataDictionary[sender];
                            buffer.Add(header);
                            buffer.AddRange(this.packetReader.ReadBytes(this.packetReader.Length - this.packetReader.Position));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the queues of all local gamers, reading every byte of every packet whatever its
        /// sender, so nothing reaches events or the per-sender buffers.
        /// </summary>
        public void ReceiveDiscard()
        {
            NetworkSession session = NetworkEndPoint.Instance.NetworkSession;
            if (session == null)
            {
                return;
            }
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    gamer.ReceiveData(this.packetReader, out NetworkGamer sender);

                    while (this.packetReader.Position < this.packetReader.Length)
                    {
                        this.packetReader.ReadByte();
                    }
                }
            }
        }


        /// <summary>
        /// Re-runs Initialize, which clears all buffered data and rebuilds the lists from the new
        /// session's gamers.
        /// </summary>
        public void SwitchSession(NetworkSession session)
        {
            this.Initialize(session);
        }

        /// <summary>
        /// Returns the live list, not a copy; a sender with no entry throws KeyNotFoundException.
        /// </summary>
        public List<byte> GetPackageDataBySender(NetworkGamer sender)
        {
            return this.dataDictionary[sender];
        }
        #endregion Public Methods

        #region Event Handlers
        private void GamerJoined(object sender, GamerJoinedEventArgs arguments)
        {
            // Indexer assignment adds or replaces, so a gamer already present gets a fresh empty
            // list and loses any buffered bytes.
            this.dataDictionary[arguments.Gamer] = new List<byte>();
        }

        private void GamerLeft(object sender, GamerLeftEventArgs arguments)
        {
            // Removes the gamer's list together with any bytes still in it.
            this.dataDictionary.Remove(arguments.Gamer);
        }
        #endregion Event Handlers
    }
}
