// Stand-in for the RTT Manager server and its client library, which cannot be had here: the one simulated
// server of this process, shared by every client object. Its setup calls play the real-time application on the boards.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace torneTec.RealTimeTesting.RealTimeTestManagerClient
{
    /// <summary>
    /// The simulated RTT Manager server: its boards, and the thread that delivers its events.
    /// </summary>
    public static class RTTManagerServer
    {
        /// <summary>Guards every state of the server; events are queued while it is held, so they keep their order.</summary>
        internal static readonly object Sync = new object();

        private static readonly Dictionary<string, RTBoard> boards = new Dictionary<string, RTBoard>(StringComparer.OrdinalIgnoreCase);
        private static readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        private static ulong lastHandle;

        static RTTManagerServer()
        {
            Thread eventThread = new Thread(DeliverEvents);
            eventThread.IsBackground = true;
            eventThread.Name = "RTT Manager server events";
            eventThread.Start();
        }

        /// <summary>
        /// Gets or sets the path of the RTT Python tools that the server reports.
        /// </summary>
        public static string PythonToolsPath { get; set; } = string.Empty;

        /// <summary>
        /// Adds a board with a real-time application of the given RTT version loaded.
        /// </summary>
        public static RTBoard AddBoard(string name, string applicationRttVersion)
        {
            lock (Sync)
            {
                RTBoard board = new RTBoard(name, applicationRttVersion);
                boards[name] = board;
                return board;
            }
        }

        internal static RTBoard FindBoard(string name)
        {
            lock (Sync)
            {
                if (name != null && boards.TryGetValue(name, out RTBoard board))
                {
                    return board;
                }
            }
            throw new COMException($"No real-time application is loaded on board '{name}'.");
        }

        internal static ulong NextHandle()
        {
            lock (Sync)
            {
                return ++lastHandle;
            }
        }

        internal static void Queue(Action deliver)
        {
            events.Add(deliver);
        }

        private static void DeliverEvents()
        {
            foreach (Action deliver in events.GetConsumingEnumerable())
            {
                deliver();
            }
        }
    }

    /// <summary>
    /// A list of the server; an enumeration is a snapshot taken under the server's lock.
    /// </summary>
    internal abstract class ServerList<TItem> : IEnumerable<TItem>
    {
        protected readonly List<TItem> items = new List<TItem>();

        public IEnumerator<TItem> GetEnumerator()
        {
            lock (RTTManagerServer.Sync)
            {
                return ((IEnumerable<TItem>)items.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A list of the server whose events go to connected sinks.
    /// </summary>
    internal abstract class EventSource<TItem, TSink> : ServerList<TItem>
    {
        private readonly List<TSink> sinks = new List<TSink>();

        internal void Connect(TSink sink)
        {
            lock (RTTManagerServer.Sync)
            {
                sinks.Add(sink);
            }
        }

        internal void Disconnect(TSink sink)
        {
            lock (RTTManagerServer.Sync)
            {
                sinks.Remove(sink);
            }
        }

        /// <summary>
        /// Queues an event for the sinks connected now; a sink's exception ends only its own call.
        /// </summary>
        internal void Raise(Action<TSink> call)
        {
            lock (RTTManagerServer.Sync)
            {
                TSink[] receivers = sinks.ToArray();
                RTTManagerServer.Queue(() =>
                {
                    foreach (TSink sink in receivers)
                    {
                        try
                        {
                            call(sink);
                        }
                        catch (Exception)
                        {
                            // the server sees only a failed call
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// The event sink of a board's sequences.
    /// </summary>
    public class RTSequencesEvents
    {
        private EventSource<IRTSequence, RTSequencesEvents> source;

        /// <summary>Connects this sink to the given sequences of the server.</summary>
        public RTSequencesEvents(IRTSequences sequences)
        {
            source = sequences as EventSource<IRTSequence, RTSequencesEvents>;
            source?.Connect(this);
        }

        /// <summary>Disconnects this sink.</summary>
        protected virtual void Dispose(bool disposing)
        {
            source?.Disconnect(this);
            source = null;
        }

        public virtual void OnCreate(IRTSequence sequence) { }

        public virtual void OnError(IRTSequence sequence) { }

        public virtual void OnRemove(string name) { }

        public virtual void OnStateChanged(IRTSequence sequence, RTTMSequenceState newState) { }

        public virtual void OnWrite(IRTSequence sequence, string output) { }
    }

    /// <summary>
    /// The event sink of a board's variables.
    /// </summary>
    public class RTVariablesEvents
    {
        private EventSource<IRTVariable, RTVariablesEvents> source;

        /// <summary>Connects this sink to the given variables of the server.</summary>
        public RTVariablesEvents(IRTVariables variables)
        {
            source = variables as EventSource<IRTVariable, RTVariablesEvents>;
            source?.Connect(this);
        }

        /// <summary>Disconnects this sink.</summary>
        protected virtual void Dispose(bool disposing)
        {
            source?.Disconnect(this);
            source = null;
        }

        public virtual void OnAdd(IRTVariable variable) { }
    }
}
