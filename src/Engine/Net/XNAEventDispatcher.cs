using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Belvavio.Engine.Core;

namespace Belvavio.Engine.Net
{
    /// <summary>
    /// Keeps one entry per remote machine in the session and sends each event to one gamer on each
    /// machine.
    /// </summary>
    public class XNAEventDispatcher : IDispatch
    {
        PacketWriter packetWriter = new PacketWriter();
        List<NetworkMachine> machines = new List<NetworkMachine>();

        public XNAEventDispatcher()
        {
            Initialize(NetworkEndPoint.Instance.NetworkSession);
        }

        private void Initialize(NetworkSession networkSession)
        {
            // Each call adds handlers to the session it is given; handlers added to an earlier
            // session stay attached.
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeft);

            // The list is rebuilt from the new session's remote gamers, so local machines are
            // never added here.
            machines.Clear();

            foreach (NetworkGamer gamer in networkSession.RemoteGamers)
            {
                // A machine can host several gamers but is listed once, so each event goes to it
                // once.
                if (!machines.Contains(gamer.Machine))
                {
                    machines.Add(gamer.Machine);
                }
            }
        }

        private void GamerJoined(object sender, GamerJoinedEventArgs arguments)
        {
            if (!machines.Contains(arguments.Gamer.Machine))
            {
                machines.Add(arguments.Gamer.Machine);
            }
        }

        private void GamerLeft(object sender, GamerLeftEventArgs arguments)
        {
            NetworkSession ns = NetworkEndPoint.Instance.NetworkSession;
            // A machine that still has other gamers stays in the list; it is removed only when
            // none of its gamers remain in AllGamers.
            if (machines.Contains(arguments.Gamer.Machine))
            {
                bool stillInSession = false;
                // Only remove if machine is no longer in AllGamers
                foreach (NetworkGamer g in ns.AllGamers)
                {
                    if (g.Machine == arguments.Gamer.Machine)
                    {
                        stillInSession = true;
                    }
                }

                if (!stillInSession)
                {
                    machines.Remove(arguments.Gamer.Machine);
                }
            }
        }

        public void SwitchSession(NetworkSession session)
        {
            Initialize(session);
        }

        /// <summary>
        /// Dispatch an event to all gamers and handle the sending and receiving packets.
        /// </summary>
        /// <param name="eventToDispatch"></param>
        public void Dispatch(Event eventToDispatch)
        {
            NetworkSession ns = NetworkEndPoint.Instance.NetworkSession;
            // Check to see if we have any gamers
            if (ns != null && ns.LocalGamers.Count > 0)
            {
                // Everything is sent from the first local gamer, whichever local player raised the
                // event.
                LocalNetworkGamer lng = ns.LocalGamers[0];
                for (int i = 0; i < machines.Count; i++)
                {
                    NetworkMachine machine = machines[i];
                    // Check to see if there are any gamers in this machine
                    if (machine.Gamers.Count > 0)
                    {
                        // Start of packet
                        packetWriter.Write((byte)PackageType.EVENT);

                        // Serialise event into byte packet
                        eventToDispatch.Serialise(packetWriter);

                        // Select first gamer
                        NetworkGamer firstGamer = FindFirstGamer(machine);

                        // Send packet, but ignore rules if local
                        SendDataOptions packetReliability = new SendDataOptions();
                        // The options created above are replaced at once by the event header's
                        // reliability.
                        packetReliability = eventToDispatch.Header.Reliability;
                        if (firstGamer != null)
                        {
                            // SendData to one gamer reaches that gamer's whole machine, so one
                            // send covers every gamer on it.
                            lng.SendData(
                                packetWriter,
                                packetReliability,
                                firstGamer
                                );
                        }
                        else
                        {
                            // Nothing was sent, so drop the serialised bytes before the next machine.
                            packetWriter.Close();
                            packetWriter = new PacketWriter();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is for direct use by the Event Library class. It serialises
        /// the event for each machine but does not send it over the network.
        /// </summary>
        /// <param name="eventToDispatch"></param>
        public void DispatchNoSend(Event eventToDispatch)
        {
            NetworkSession ns = NetworkEndPoint.Instance.NetworkSession;
            // Check to see if we have any gamers
            if (ns != null && ns.LocalGamers.Count > 0)
            {
                LocalNetworkGamer lng = ns.LocalGamers[0];
                for (int i = 0; i < machines.Count; i++)
                {
                    NetworkMachine machine = machines[i];
                    // Check to see if there are any gamers in this machine
                    if (machine.Gamers.Count > 0)
                    {
                        // Start of packet
                        packetWriter.Write((byte)PackageType.EVENT);

                        // Serialise event into byte packet
                        eventToDispatch.Serialise(packetWriter);
                        // This throws away the serialised bytes and starts a fresh writer for the
                        // next machine.
                        packetWriter.Close();
                        packetWriter = new PacketWriter();
                    }
                }
            }
        }

        /// <summary>
        /// Utility method for pickiong the first available gamer from the specified machine.
        /// </summary>
        /// <param name="machine">Ссылка на машину</param>
        /// <returns>Ссылка на игрока</returns>
        private NetworkGamer FindFirstGamer(NetworkMachine machine)
        {
            // Check that the machine exists
            if (machine == null)
            {
                return null;
            }
            // Returns the first gamer that is neither null nor disposed, or null when there is
            // none, in which case no packet is sent.
            for (int i = 0; i < machine.Gamers.Count; i++)
            {
                NetworkGamer gamer = machine.Gamers[i];

                // might be disposed already
                if (gamer != null && !gamer.IsDisposed)
                {
                    return gamer;
                }
            }

            return null;
        }
    }
}
