using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ServerInterface = torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Manages sequences of a board
    /// </summary>
    public class SequenceCollection : ServerInterface.RTSequencesEvents, ICollection<Sequence>
    {
        bool disposed;

        /// <summary>
        /// Seconds; converted with TimeSpan.FromSeconds in CreateAndWait.
        /// </summary>
        double createSequenceTimeout = 10;

        Board parent;
        SequenceList sequences;

        private delegate void SequencesEventOnCreateDelegate(RealTimeTestManagerClient.IRTSequence sequence);
        private delegate void SequencesEventOnErrorDelegate(RealTimeTestManagerClient.IRTSequence sequence);
        private delegate void SequencesEventOnRemoveDelegate(string name);
        private delegate void SequencesEventOnStateChangedDelegate(RealTimeTestManagerClient.IRTSequence sequence, RealTimeTestManagerClient.RTTMSequenceState newState);
        private delegate void SequencesEventOnWriteDelegate(RealTimeTestManagerClient.IRTSequence sequence, string output);
        /// <summary>
        /// Guards isWaiting, currentSequenceHandle and the additions made in OnCreate.
        /// </summary>
        object locker = new object();
        bool isWaiting;
        ulong currentSequenceHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceCollection"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="sequences">The sequences.</param>
        /// <exception cref="ArgumentNullException"></exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "The argument is validated.")]
        public SequenceCollection(Board parent, ServerInterface.IRTSequences sequences)
            : base(sequences)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (sequences == null)
            {
                throw new ArgumentNullException("sequences");
            }
            
            this.parent = parent;

            this.sequences = new SequenceList();

            // Builds the local list from the sequences the server already holds. Each one added
            // fires its own board-changed event.
            foreach (ServerInterface.IRTSequence sequence in sequences)
            {
                try
                {
                    this.sequences.Add(new Sequence(this, sequence));
                    this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Sequences, this.parent));
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    // A COMException whose message contains the invalid-object part skips that one
                    // sequence. Any other COMException aborts construction.
                    if (ex.Message.Contains(RealTimeTestManager.Core.Properties.Resources.ERR_INVALID_OBJECT_MSG_PART))
                    {
                        Debug.WriteLine("Skipping invalid object");
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Runs only after the initial list is filled.
            ConnectUCOMEvents(sequences);
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public Board Parent
        {
            get { return this.parent; }
        }

        #region Methods calling the Parent

        /// <summary>
        /// Continues all sequences.
        /// </summary>
        public void ContinueAll()
        {
            this.parent.Parent.Parent.ContinueAllSequences(parent);
        }

        /// <summary>
        /// Create a sequence on this board.
        /// </summary>
        /// <param name="fileName">Name of the sequence file that is used to create a new sequence.</param>
        /// <param name="pickleData">The variiable value persistence pickle data to be used.</param>
        /// <param name="sequenceChannel">The sequence channel.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="option">The option.</param>
        /// <param name="description">The description.</param>
        public void Create(String fileName, [Optional]Byte[] pickleData, [Optional]SequenceChannel sequenceChannel, [Optional]int priority, [Optional]int option, [Optional]String description)
        {
            // Returns without waiting. The sequence appears in this collection only when the
            // server raises OnCreate; use CreateAndWait to get it back.
            this.parent.Parent.Parent.CreateSequence(this.parent, fileName, pickleData, sequenceChannel, priority, option, description);
        }

        /// <summary>
        /// Create a sequence on this board and waits until the sequence is assigned to a board.
        /// </summary>
        /// <param name="fileName">Name of the sequence file that is used to create a new sequence.</param>
        /// <param name="pickleData">The variiable value persistence pickle data to be used.</param>
        /// <param name="sequenceChannel">The sequence channel.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="option">The option.</param>
        /// <param name="description">The description.</param>
        /// <returns>The sequence that was created.</returns>
        public Sequence CreateAndWait(String fileName, [Optional]Byte[] pickleData, [Optional]SequenceChannel sequenceChannel, [Optional]int priority, [Optional]int option, [Optional]String description)
        {
            // Lock held across CreateSequence, so OnCreate cannot add the sequence or check the
            // handle until Monitor.Wait releases the lock. Even an immediate OnCreate on another
            // thread will find isWaiting and currentSequenceHandle already set.
            lock (locker)
            {
                var ucomSequence = this.parent.Parent.Parent.CreateSequence(this.parent, fileName, pickleData, sequenceChannel, priority, option, description);
                currentSequenceHandle = ucomSequence.Handle;
                isWaiting = true;

                // Wait returns false when createSequenceTimeout seconds pass without a pulse; with
                // the default 10 that is TimeSpan.FromSeconds(10). The server call has already
                // been made, so a late OnCreate still adds the sequence to the list.
                if (!Monitor.Wait(locker, TimeSpan.FromSeconds(createSequenceTimeout)))
                {
                    throw new Exception($"Sequence {ucomSequence.Handle} was not created");
                }
                // Single throws if no sequence, or more than one, carries this handle.
                return sequences.Single(x => x.Handle == ucomSequence.Handle);
            }
        }

        /// <summary>
        /// Pauses all sequences.
        /// </summary>
        public void PauseAll()
        {
            this.parent.Parent.Parent.PauseAllSequences(this.parent);
        }

        /// <summary>
        /// Removes this sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        public void Remove(int index)
        {
            // The index goes to the server. The local list shrinks only when OnRemove arrives.
            this.parent.Parent.Parent.RemoveSequence(this.parent, index);
        }

        /// <summary>
        /// Runs all sequences.
        /// </summary>
        public void RunAll()
        {
            this.parent.Parent.Parent.RunAllSequences(this.parent);
        }

        /// <summary>
        /// Stops all sequences.
        /// </summary>
        public void StopAll()
        {
            this.parent.Parent.Parent.StopAllSequences(this.parent);
        }
        #endregion

        /// <summary>
        /// Gets the Sequences
        /// </summary>
        /// <value>The sequence list.</value>
        internal SequenceList Sequences
        {
            get { return this.sequences; }
        }

        #region List events

        private void sequences_ListChanged(object sender, LockableListChangedEventArgs e)
        {
            this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Sequences, this.parent));
        }

        /// <summary>
        /// Adds the specified sequence.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        public void Add(Sequence sequence)
        {
            // Sequences are created through Create or CreateAndWait, never added directly.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears this sequence collection.
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the specified sequence collection contains the specified sequence.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <returns></returns>
        public bool Contains(Sequence sequence)
        {
            // A null sequence yields false without searching the list.
            return sequence != null && this.sequences.Contains(sequence);
        }

        /// <summary>
        /// Copies the specified sequence collection to an array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(Sequence[] array, int arrayIndex)
        {
            this.sequences.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of sequences in this collection.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return this.sequences.Count; }
        }

        /// <summary>
        /// Gets an enumerator for this sequence.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Sequence> GetEnumerator()
        {
            // The cast selects the generic enumerator of the list.
            return ((IEnumerable<Sequence>)this.sequences).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            // Always read-only. Add, Clear and Remove(Sequence) throw, and the list changes only
            // through server events.
            get { return true; }
        }

        /// <summary>
        /// Removes the specified sequence.
        /// </summary>
        /// <param name="item">The sequence.</param>
        /// <returns></returns>
        public bool Remove(Sequence item)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resource used by this <see cref="SequenceCollection"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SequenceCollection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>        
        protected virtual void Dispose(bool disposing)
        {
            // first call Dispose(bool) of the base class
            base.Dispose(disposing);

            // The flag makes repeated calls a no-op here, but base.Dispose still runs on every
            // call.
            if (!this.disposed)
            {
                // Contained sequences are disposed only on the explicit Dispose path, not from the
                // finalizer.
                if (disposing)
                {
                    foreach (Sequence sequence in sequences)
                    {
                        sequence.Dispose();
                    }
                    this.sequences.Clear();
                }

                DisconnectUCOMEvents();

                // After this, parent is null. FireNewLogMessageEvent checks for that and drops
                // messages.
                this.sequences = null;
                this.parent = null;
                this.disposed = true;
            }
        }
        #endregion

        #region UCOM-Event Handling

        internal void ConnectUCOMEvents(ServerInterface.IRTSequences sequences)
        {
        }

        internal void DisconnectUCOMEvents()
        {
        }

        /// <summary>
        /// Outgoing interface IRTBoard - Event Handling
        /// </summary>
        /// <param name="sender">Object the sent this event.</param>
        /// <param name="e">Event parameter.</param>
        public void Parent_UCOMBoardEvent(object sender, UCOMServerEventArgs e)
        {
            switch (e.EventType)
            {
                case UCOMEventType.Sequences_OnCreate:
                    break;

                case UCOMEventType.Sequences_OnError:
                    break;

                case UCOMEventType.Sequences_OnRemove: 
                    break;

                case UCOMEventType.Sequences_OnResetTestEngine:
                    break;

                case UCOMEventType.Sequences_OnStateChanged:
                    break;

                case UCOMEventType.Sequences_OnWrite:
                    break;

                case UCOMEventType.Sequence_OnHostCall:
                    break;

                case UCOMEventType.Variables_OnAdd:
                    break;
            }
        }
        
        /// <summary>
        /// Outgoing interface IRTSequences - Event Handling - Create
        /// </summary>
        /// <param name="ucomSequence">The created sequence.</param>
        public override void OnCreate(ServerInterface.IRTSequence ucomSequence)
        {
            // A null sequence is ignored, with no board-changed or log event.
            string sequenceName = string.Empty;
            if (ucomSequence != null)
            {
                // The finally block fires the board-changed event and the log entry even if
                // reading the name or building the Sequence throws. If the name was not read, the
                // log shows an empty name.
                try
                {
                    sequenceName = ucomSequence.Name;
                    lock (locker)
                    {
                        sequences.Add(new Sequence(this, ucomSequence));
                        // Only the handle recorded by CreateAndWait wakes the waiter. Sequences
                        // created by other callers are added without a pulse. Clearing isWaiting
                        // here keeps a later event for the same handle from pulsing again.
                        if (isWaiting && ucomSequence.Handle == currentSequenceHandle)
                        {
                            isWaiting = false;
                            Monitor.PulseAll(locker);
                        }
                    }
                }
                finally
                {
                    this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Sequences, this.parent));
                    string logMessageString = string.Format(RealTimeTestManager.Core.Properties.Resources.INFO_SEQ_CREATED, sequenceName);
                    FireNewLogMessageEvent(this, new LogMessageEventArgs(LogLevel.Info, RealTimeTestManager.Core.Properties.Resources.RTTM_SERVER_NORMAL_NAME, DateTime.Now, this.parent.DisplayName, sequenceName, logMessageString));
                }
            }
        }

        /// <summary>
        /// Outgoing interface IRTSequences - Event Handling - Error
        /// </summary>
        /// <param name="ucomSequence">The sequence that reported the error.</param>
        public override void OnError(ServerInterface.IRTSequence ucomSequence)
        {
            // The sequence is matched by name, and only the first match is updated. If none
            // matches, the error text in the log stays empty.
            string sequenceName = string.Empty;
            string executionErrorString = string.Empty;

            try
            {
                sequenceName = ucomSequence.Name;

                // update the last execution error for the relevant sequence
                foreach (Sequence sequence in this.sequences)
                {
                    if (sequence.Name == sequenceName)
                    {
                        sequence.LastExecutionError.Update(ucomSequence.LastExecutionError);

						executionErrorString = ucomSequence.LastExecutionError.Value;

						break;
                    }
                }
            }
            finally
            {
                this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Sequences, this.parent));
				executionErrorString = String.Format(RealTimeTestManager.Core.Properties.Resources.ERR_SEQ_ERROR_OCCURRED, sequenceName, executionErrorString);
				FireNewLogMessageEvent(this, new LogMessageEventArgs(LogLevel.Error, RealTimeTestManager.Core.Properties.Resources.RTTM_SERVER_NORMAL_NAME, DateTime.Now, this.parent.DisplayName, sequenceName, executionErrorString));
            }
        }

        /// <summary>
        /// Outgoing interface IRTSequences - Event Handling - Remove
        /// </summary>
        /// <param name="name">Name of the removed sequence.</param>
        public override void OnRemove(String name)
        {
            Sequence sequence = null;
            
            // A null or empty name is ignored, with no events.
            if (!String.IsNullOrEmpty(name))
            {
                // if the sequence exists, find it
                foreach (Sequence s in this.sequences)
                {
                    if (s.Name == name)
                    {
                        sequence = s;
                        break;
                    }
                }

                // and remove it, but only if found
                try
                {
                    sequences.Remove(sequence);
                }
                finally
                {
                    this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Sequences, this.parent));
                    string logMessageString = String.Format(RealTimeTestManager.Core.Properties.Resources.INFO_SEQ_DELETED, name);
                    FireNewLogMessageEvent(this, new LogMessageEventArgs(LogLevel.Info, RealTimeTestManager.Core.Properties.Resources.RTTM_SERVER_NORMAL_NAME, DateTime.Now, this.parent.DisplayName, name, logMessageString));
                }
            }
        }

        /// <summary>
        /// Propagates UCOM sequence events to parent.
        /// </summary>
        /// <param name="args">CUCOMServerEventArgs as object.</param>
        public void FireUCOMServerEvent(Object args)
        {
            // Arguments that are not UCOMServerEventArgs are ignored.
            UCOMServerEventArgs e = args as UCOMServerEventArgs;
            if (e != null)
            {
                switch (e.EventType)
                {
                    case UCOMEventType.Sequences_OnCreate:
                    case UCOMEventType.Sequences_OnError:
                    case UCOMEventType.Sequences_OnRemove:
                    case UCOMEventType.Sequences_OnResetTestEngine:
                    case UCOMEventType.Sequences_OnStateChanged:
                    case UCOMEventType.Sequences_OnWrite:
                        this.parent.FireUCOMBoardEvent(this, e);
                        break;

                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Outgoing interface IRTSequences - Event Handling - ResetTestEngine
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "UCOM-Method.")]
        public void OnResetTestEngine()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Outgoing interface IRTSequences - Event Handling - StateChanged
        /// </summary>
        /// <param name="ucomSequence">The sequence whose state changed.</param>
        /// <param name="newState">The new state.</param>
        public override void OnStateChanged(ServerInterface.IRTSequence ucomSequence, ServerInterface.RTTMSequenceState newState)
        {
            // newState is not used directly; the state is read again from ucomSequence via Update.
            // The match is by name, first match only.
            try
            {
                // update only in case that sequence exists
                foreach (Sequence sequence in this.sequences)
                {
                    if (sequence.Name == ucomSequence.Name)
                    {
                        sequence.Update(ucomSequence);

                        break;
                    }
                }
            }
            finally
            {
                this.parent.Parent.Parent.Parent.FireBoardChangedEvent(this, new BoardChangedEventArgs(ChangeType.Sequences, this.parent));
            }
        }

        /// <summary>
        /// Outgoing interface IRTSequences - Event Handling - Write
        /// </summary>
        /// <param name="sequence">The sequence that wrote the output.</param>
        /// <param name="output">The output text.</param>
        public override void OnWrite(ServerInterface.IRTSequence sequence, string output)
        {
            // Output from a null sequence, and empty output, is not logged. Everything else is
            // logged at LogLevel.Info.
            if (sequence != null && (!String.IsNullOrEmpty(output)))
            {
                this.FireNewLogMessageEvent(this, new LogMessageEventArgs(LogLevel.Info, RealTimeTestManager.Core.Properties.Resources.RTTM_SERVER_NORMAL_NAME, DateTime.Now, this.parent.DisplayName, sequence.Name, output));
            }        
        }

        private void FireNewLogMessageEvent(object sender, LogMessageEventArgs args)
        {
            // Every link in the parent chain is checked, so a log message raised during or after
            // disposal is dropped rather than throwing.
            if (this.parent != null && this.parent.Parent != null && this.parent.Parent.Parent != null
                && this.parent.Parent.Parent.Parent != null)
            {
                parent.Parent.Parent.Parent.FireNewLogMessageEvent(sender, args);
            }
        }
        #endregion
    }
}
