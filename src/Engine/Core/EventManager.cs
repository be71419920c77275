/*
 * Singleton event queue. PostEvent stamps the local machine as sender and stores the event:
 * targeted events (Target > 0) are kept sorted by due time, meaning creation time plus delay, and
 * others are appended. It can also queue the event for remote dispatch. HandleEvents lets the
 * receiver pull incoming events, sends and frees the dispatch buffer, then drains the local list,
 * running untargeted events directly and passing targeted ones to the registered listener. One
 * event can sit in both collections, so each disposal checks the other collection first.
 */
using System;
using System.Collections.Generic;
using Belvavio.Engine.Net;


namespace Belvavio.Engine.Core {
    public class EventManager{

        /// <summary>
        /// Keyed by target id; Add throws on a duplicate id.
        /// </summary>
        private Dictionary<int, IEventListener> eventListeners = new Dictionary<int, IEventListener>();
        private List<Event> events = new List<Event>();
        private Queue<Event> dispatchBuffer = new Queue<Event>();

        private IDispatch dispatcher;
        private IRecieve reciever;
        private static EventManager instance = new EventManager();

        public static EventManager Instance { get { return instance; } }
        public int NumEvents { get { return events.Count; } }
        public IDispatch Dispatcher { get { return dispatcher; } set { dispatcher = value; } }
        public IRecieve Reciever { get { return reciever; } set { reciever = value; } }

        private EventManager() {
          
        }

        public void RegisterListener(int id, IEventListener listener) {
            eventListeners.Add(id, listener);
        }

        /// <summary>
        /// Also removes pending local events addressed to id, without disposing them; copies
        /// already in the dispatch buffer are still sent.
        /// </summary>
        public void RemoveListener(int id) {
            eventListeners.Remove(id);
            lock (events) {
                for (int i = 0; i < events.Count; i++)
                    if (events[i].Header.Target == id) {
                        events.Remove(events[i]);
                        i--;
                    }
            }
        }

        /// <summary>
        /// Queued for sending only and never stored locally. With no dispatcher, the event is
        /// disposed at once.
        /// </summary>
        public void PostRemoteEvent(Event newEvent) {
            if (dispatcher != null) {
                lock (dispatchBuffer) {
                    dispatchBuffer.Enqueue(newEvent);
                }
            } else
                newEvent.Dispose();
        }

		public void PostEvent(Event newEvent, bool dispatch) {

            // The header is read into a local, changed and assigned back, which is required if
            // EventHeader is a value type.
            EventHeader header = newEvent.Header;
            header.Sender = NetworkEndPoint.Instance.LocalMachine;
            newEvent.Header = header;

            
            if(newEvent.Header.Target > 0) {
                // index counts the events due at or before the new one, so equal due times keep
                // posting order. Example: due times 10, 20, 20, 30 and a new event due at 20 give
                // index 3, so it goes in before 30.
                int index = 0;
                lock (events) { 
                    for(int i = 0; i < events.Count; i++)
                        if(newEvent.Header.TimeOfCreation + newEvent.Header.Delay >= events[i].Header.TimeOfCreation + events[i].Header.Delay)
                            index++;
                    if(index == events.Count)
                        events.Add(newEvent);
                    else
                        events.Insert(index, newEvent);
	            }
            }
		    else {
                lock (events) {
                    events.Add(newEvent);
                }
            }
            // The same object can now be in both events and dispatchBuffer.
            if (dispatch && dispatcher != null) {
                lock(dispatchBuffer) {
                    dispatchBuffer.Enqueue(newEvent);
                } 
            }
		}
		
		public void HandleEvents() {

            if (reciever != null) 
				reciever.Recieve();
			
            // The dispatch buffer is emptied first; an event still in the local list is left
            // undisposed for the loop below.
            lock(dispatchBuffer) {
			    while (dispatchBuffer.Count > 0) {
                    Event evt = dispatchBuffer.Dequeue();
				    if (dispatcher != null)
					    dispatcher.Dispatch(evt);
                    lock (events) { 
				        if(!events.Contains(evt))
					        evt.Dispose();
                    }
			    }
            }
			
			// Every stored event runs in this call whatever its delay. Monitor locks are
			// reentrant, so an event posted by a handler on this thread joins the list and runs in
			// the same pass. An event whose target has no listener is dropped.
			lock (events) {
                int i = 0;
                while(i < events.Count) {
                    Event evt = events[i];
                    if(evt.Header.Target == 0)
                        evt.Execute(null);
                    else{
						IEventListener listener = null;
							if(eventListeners.TryGetValue(evt.Header.Target, out listener)){
                                listener.PostEvent(evt);
                            }
                    }
                    // i never changes, so this removes evt, the front entry.
                    events.RemoveAt(0);
                    lock (dispatchBuffer) {
                        // Disposed only if the event asks for it and is not still awaiting
                        // dispatch.
                        if (evt.DisposeAfterExecution && !dispatchBuffer.Contains(evt))
                            evt.Dispose();
                    }
                }
            }
		}

		
		public bool ContainsEvent(Event p){
			return events.Contains(p) || dispatchBuffer.Contains(p);
		}
        
	}
}
