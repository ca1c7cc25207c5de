/*
 * Wraps one server-side test sequence as a local snapshot. The constructor and Update copy the
 * sequence's name, paths, handle, priority, channel, state, timings, datastreams and last
 * execution error into fields, and the read-only properties return those fields.
 * SequenceCollection builds these objects and calls Update when the server reports a state change;
 * Update also writes a log message naming the new state. Run, Pause, Continue, Stop and Remove
 * hold no logic of their own and forward through the parent chain, so the parent must still be set
 * when they are called. Static converters translate state and channel values in both directions
 * between the server interface and this library.
 */
using System;
using System.IO;
using ServerInterface = torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    /// <summary>
    /// Represents a test sequence in RTT
    /// </summary>
    public class Sequence : IDisposable
    {
        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose call does nothing.
        /// </summary>
        bool disposed;
        /// <summary>
        /// Owning collection. Every outward call walks up from here: the version check, logging,
        /// run/pause/continue/stop and removal. Dispose sets it to null.
        /// </summary>
        SequenceCollection parent;

        /// <summary>
        /// Server-reported timings; they and stepSize stay at zero when the server version is below
        /// the version held in the resources, because the constructor and Update then skip reading
        /// them.
        /// </summary>
        private ulong activeTime;
        private DatastreamCollection datastreams;
        private string description;
        /// <summary>
        /// Path exactly as reported by the server's FileName property; fileName below is only its
        /// last segment, e.g. C:\seq\a.py gives a.py.
        /// </summary>
        private string fullPath;
        private string fileName;
        /// <summary>
        /// Server handle; SequenceCollection.CreateAndWait matches on it to pick the new object out
        /// of the list after OnCreate has added it.
        /// </summary>
        private ulong handle;
        private ExecutionError lastExecutionError;
        /// <summary>
        /// Cached results of GetErrorText(false) and GetErrorText(true), recomputed only in the
        /// constructor and Update. SequenceCollection.OnError updates LastExecutionError directly
        /// and leaves these two strings as they were.
        /// </summary>
        private string lastExecutionErrorText;
        private string lastExecutionErrorCompleteText;
        /// <summary>
        /// SequenceCollection's OnError, OnRemove and OnStateChanged find the matching object by
        /// comparing this name, not the handle, and stop at the first match.
        /// </summary>
        private string name;
        private int priority;
        private ulong runningTime;
        private SequenceChannel sequenceChannel;
        private SequenceState state;
        private ulong stepSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="Sequence"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="sequence">The sequence.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public Sequence(SequenceCollection parent, ServerInterface.IRTSequence sequence)
        {
            // Checked first because the non-null branch below walks parent.Parent.Parent.Parent
            // for the version, and every later operation depends on the parent.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            this.parent = parent;

            // A null server object yields a placeholder with empty strings, zero numbers, the
            // PreComputation channel and the New state. The datastream and error wrappers are
            // still created, with null, so their properties return objects rather than null.
            if (sequence == null)
            {
                // default initialization
                this.activeTime = 0;
                this.description = string.Empty;
                this.fullPath = string.Empty;
                this.fileName = string.Empty;
                this.handle = 0;
                this.lastExecutionErrorText = string.Empty;
                this.lastExecutionErrorCompleteText = string.Empty;
                this.name = string.Empty;
                this.priority = 0;
                this.runningTime = 0;
                this.sequenceChannel = SequenceChannel.PreComputation;
                this.state = SequenceState.New;
                this.stepSize = 0;

                this.datastreams = new DatastreamCollection(this, null);
                this.lastExecutionError = new ExecutionError(this, null);
            }
            else
            {
                this.description = sequence.Description;
                this.fullPath = sequence.FileName;
                // If Path.GetFileName throws for the reported string, the raw string is kept as
                // the file name and construction still succeeds.
                try
                {
                    this.fileName = Path.GetFileName(fullPath);
                }
                catch (Exception)
                {
                    this.fileName = fullPath;
                }
                this.handle = sequence.Handle;
                this.name = sequence.Name;
                this.priority = sequence.Priority;
                // Server values without a mapping become Undefined here instead of throwing; see
                // the converters below.
                this.sequenceChannel = ConvertSequenceChannel(sequence.SequenceChannel);
                this.state = ConvertSequenceState(sequence.State);

                // 1.8.1 changes
                Version versionWhenChanged = new Version(RealTimeTestManager.Core.Properties.Resources.VERSION_1_8_1);

                // The object three Parent steps above the collection supplies the server version.
                // Version compares component by component, so 1.10 counts as above 1.9. A server
                // below the resource version leaves all three timing fields at zero, and its
                // ActiveTime, RunningTime and StepSize are never read.
                if (parent.Parent.Parent.Parent.Version < versionWhenChanged)
                {
                    this.activeTime = 0;
                    this.runningTime = 0;
                    this.stepSize = 0;
                }
                else
                {
                    this.activeTime = sequence.ActiveTime;
                    this.runningTime = sequence.RunningTime;
                    this.stepSize = sequence.StepSize;
                }

                // Both wrappers receive this sequence as owner, and the two error texts are then
                // derived from the wrapper just built.
                this.datastreams = new DatastreamCollection(this, sequence.DataStreams);
                this.lastExecutionError = new ExecutionError(this, sequence.LastExecutionError);

                if (lastExecutionError != null)
                {
                    this.lastExecutionErrorText = lastExecutionError.GetErrorText(false);
                    this.lastExecutionErrorCompleteText = lastExecutionError.GetErrorText(true);
                }
                else
                {
                    this.lastExecutionErrorText = string.Empty;
                    this.lastExecutionErrorCompleteText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public SequenceCollection Parent
        {
            get { return this.parent; }
        }

        /// <summary>
        /// Gets the time (in seconds) the sequence is unpaused (Running and PreComputation).
        /// </summary>
        /// <value>The active time.</value>
        public ulong ActiveTime
        {
            get { return this.activeTime; }
        }

        /// <summary>
        /// Gets the datastream collection.
        /// </summary>
        /// <value>The datastream collection.</value>
        public DatastreamCollection DatastreamCollection
        {
            get { return this.datastreams; }
        }
        /// <summary>
        /// Shortcut to the list inside DatastreamCollection, so callers need not go through the
        /// collection object.
        /// </summary>
        public DatastreamList Datastreams { get { return datastreams.Datastreams; } }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// Gets the name of the sequence file including path.
        /// </summary>
        /// <value>The name of the full path.</value>
        public string FullPath
        {
            get { return this.fullPath; }
        }

        /// <summary>
        /// Gets the name of the sequence file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return this.fileName; }
        }

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>The handle.</value>
        public ulong Handle
        {
            get { return this.handle; }
        }

        /// <summary>
        /// Gets the last execution error.
        /// </summary>
        /// <value>The last execution error.</value>
        public ExecutionError LastExecutionError
        {
            get { return this.lastExecutionError; }
        }

        /// <summary>
        /// Gets the last execution error text.
        /// </summary>
        /// <value>The last execution error text.</value>
        public string LastExecutionErrorText
        {
            get { return this.lastExecutionErrorText; }
        }

        /// <summary>
        /// Gets the last execution error complete text.
        /// </summary>
        /// <value>The last execution error text (complete).</value>
        public string LastExecutionErrorCompleteText
        {
            get { return this.lastExecutionErrorCompleteText; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority
        {
            get { return this.priority; }
        }

        /// <summary>
        /// Gets the time (in seconds) the processor is used to run the sequence (pre- and post-computation, sequence steps)
        /// </summary>
        /// <value>The running time.</value>
        public ulong RunningTime
        {
            get { return this.runningTime; }
        }

        /// <summary>
        /// Gets the sequence channel.
        /// </summary>
        /// <value>The sequence channel.</value>
        public SequenceChannel Channel
        {
            get { return this.sequenceChannel; }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public SequenceState State
        {
            get { return this.state; }
        }

        /// <summary>
        /// Gets the size of the step size.
        /// </summary>
        /// <value>The size of the step.</value>
        public ulong StepSize
        {
            get { return this.stepSize; }
        }

        /// <summary>
        /// Convert the torneTec.RealTimeTesting.RealTimeTestManagerClient.RTTMSequenceState to SequenceState.
        /// </summary>
        /// <param name="rttmSequenceState">The RT sequence state.</param>
        /// <returns>Sequence state for RTTM</returns>
        public static SequenceState ConvertSequenceState(ServerInterface.RTTMSequenceState rttmSequenceState)
        {
            // Starts as Undefined, so any server value without a case maps to Undefined and the
            // method never throws.
            SequenceState sequenceState = SequenceState.Undefined;

            switch (rttmSequenceState)
            {
                case ServerInterface.RTTMSequenceState.RTTMSequenceState_Error:
                    sequenceState = SequenceState.Error;
                    break;
                case ServerInterface.RTTMSequenceState.RTTMSequenceState_New:
                    sequenceState = SequenceState.New;
                    break;
                case ServerInterface.RTTMSequenceState.RTTMSequenceState_Paused:
                    sequenceState = SequenceState.Paused;
                    break;
                case ServerInterface.RTTMSequenceState.RTTMSequenceState_Running:
                    sequenceState = SequenceState.Running;
                    break;
                case ServerInterface.RTTMSequenceState.RTTMSequenceState_Stopped:
                    sequenceState = SequenceState.Stopped;
                    break;
                case ServerInterface.RTTMSequenceState.RTTMSequenceState_Terminated:
                    sequenceState = SequenceState.Terminated;
                    break;
            }

            return sequenceState;
        }

        /// <summary>
        /// Convert the SequenceState to RTTMSequenceState.
        /// </summary>
        /// <param name="sequenceState">The SequenceState.</param>
        /// <returns>RTTMSequenceState</returns>
        public static ServerInterface.RTTMSequenceState ConvertSequenceState(SequenceState sequenceState)
        {
            // Has no initial value because the default branch throws; Undefined, or any value
            // without a case, cannot be sent to the server. For example,
            // ConvertSequenceState(SequenceState.Undefined) raises ArgumentException.
            ServerInterface.RTTMSequenceState rttmSequenceState;

            switch (sequenceState)
            {
                case SequenceState.Error:
                    rttmSequenceState = ServerInterface.RTTMSequenceState.RTTMSequenceState_Error;
                    break;
                case SequenceState.New:
                    rttmSequenceState = ServerInterface.RTTMSequenceState.RTTMSequenceState_New;
                    break;
                case SequenceState.Paused:
                    rttmSequenceState = ServerInterface.RTTMSequenceState.RTTMSequenceState_Paused;
                    break;
                case SequenceState.Running:
                    rttmSequenceState = ServerInterface.RTTMSequenceState.RTTMSequenceState_Running;
                    break;
                case SequenceState.Stopped:
                    rttmSequenceState = ServerInterface.RTTMSequenceState.RTTMSequenceState_Stopped;
                    break;
                case SequenceState.Terminated:
                    rttmSequenceState = ServerInterface.RTTMSequenceState.RTTMSequenceState_Terminated;
                    break;
                default:
                    throw new ArgumentException();
            }

            return rttmSequenceState;
        }

        /// <summary>
        /// Convert the torneTec.RealTimeTesting.RealTimeTestManagerClient.RTTMSequenceChannel to SequenceChannel.
        /// </summary>
        /// <param name="rttmSequenceChannel">The RT sequence channel.</param>
        /// <returns>Sequence channel for RTTM</returns>
        public static SequenceChannel ConvertSequenceChannel(ServerInterface.RTTMSequenceChannel rttmSequenceChannel)
        {
            // Starts as Undefined, so any server channel other than pre- or post-computation maps
            // to Undefined instead of throwing.
            SequenceChannel sequenceChannel = SequenceChannel.Undefined;

            switch (rttmSequenceChannel)
            {
                case ServerInterface.RTTMSequenceChannel.RTTMSequenceChannel_PreComputation:
                    sequenceChannel = SequenceChannel.PreComputation;
                    break;
                case ServerInterface.RTTMSequenceChannel.RTTMSequenceChannel_PostComputation:
                    sequenceChannel = SequenceChannel.PostComputation;
                    break;
            }

            return sequenceChannel;
        }

        /// <summary>
        /// Convert the SequenceChannel to RTTMSequenceChannel.
        /// </summary>
        /// <param name="sequenceChannel">The SequenceChannel.</param>
        /// <returns>RTTMSequenceChannel</returns>
        public static ServerInterface.RTTMSequenceChannel ConvertSequenceChannel(SequenceChannel sequenceChannel)
        {
            // Only PreComputation and PostComputation are accepted. A channel that was read from
            // the server as Undefined therefore raises ArgumentException if it is passed back
            // through here.
            ServerInterface.RTTMSequenceChannel rttmSequenceChannel;

            switch (sequenceChannel)
            {
                case SequenceChannel.PreComputation:
                    rttmSequenceChannel = ServerInterface.RTTMSequenceChannel.RTTMSequenceChannel_PreComputation;
                    break;
                case SequenceChannel.PostComputation:
                    rttmSequenceChannel = ServerInterface.RTTMSequenceChannel.RTTMSequenceChannel_PostComputation;
                    break;
                default:
                    throw new ArgumentException();
            }

            return rttmSequenceChannel;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resource used by this <see cref="Sequence"/>.
        /// </summary>
        public void Dispose()
        {
            // Managed cleanup happens in this call, so the finalizer is suppressed afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }        

        ~Sequence()
        {
            // From the finalizer only the parent reference is dropped. Other managed objects such
            // as the datastream collection are left alone because they may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>        
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Runs only on explicit disposal; this sequence created the datastream
                    // collection in its constructor.
                    this.datastreams.Dispose();
                }

                // From here on Run, Pause, Continue, Stop, Remove and Update dereference a null
                // parent, so none of them may be called on a disposed sequence.
                this.parent = null;
                this.disposed = true;
            }
        }

        #endregion

        #region UCOM Event Handling

        internal void ConnectUCOMEvents(ServerInterface.IRTSequence sequence)
        {
        }

        internal void DisconnectUCOMEvents()
        {
        }

        /// <summary>
        /// Updates the specified RT sequence.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        public void Update(ServerInterface.IRTSequence sequence)
        {
            // A null argument leaves every field unchanged and logs nothing.
            if (sequence != null)
            {
                this.datastreams.Update(sequence.DataStreams);
                this.description = sequence.Description;
                this.fullPath = sequence.FileName;
                // Unlike the constructor, there is no fallback here. An exception from
                // Path.GetFileName propagates out of Update after the datastreams, description and
                // full path have already been changed.
                this.fileName = Path.GetFileName(this.fullPath);
                this.handle = sequence.Handle;
                // The existing error wrapper is updated in place, not replaced, so references
                // obtained earlier from LastExecutionError see the new values.
                this.lastExecutionError.Update(sequence.LastExecutionError);

                if (this.lastExecutionError != null)
                {
                    this.lastExecutionErrorText = this.lastExecutionError.GetErrorText(false);
                    this.lastExecutionErrorCompleteText = this.lastExecutionError.GetErrorText(true);
                }
                else
                {
                    this.lastExecutionErrorText = string.Empty;
                    this.lastExecutionErrorCompleteText = string.Empty;
                }

                this.name = sequence.Name;
                this.priority = sequence.Priority;
                this.sequenceChannel = ConvertSequenceChannel(sequence.SequenceChannel);
                this.state = ConvertSequenceState(sequence.State);
                
                // Resource text for the new state, used as the argument of the log message below.
                // Values without a case, such as Undefined, use the undefined-state text.
                string newStateString = string.Empty;
                switch (this.state)
                {
                    case SequenceState.Error:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_ERROR;
                        break;
                    case SequenceState.New:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_NEW;
                        break;
                    case SequenceState.Paused:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_PAUSED;
                        break;
                    case SequenceState.Running:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_RUNNING;
                        break;
                    case SequenceState.Stopped:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_STOPPED;
                        break;
                    case SequenceState.Terminated:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_TERMINATED;
                        break;
                    default:
                        newStateString = RealTimeTestManager.Core.Properties.Resources.SEQ_STATE_UNDEFINED;
                        break;
                }

                // 1.8.1 changes
                Version versionWhenChanged = new Version(RealTimeTestManager.Core.Properties.Resources.VERSION_1_8_1);

                // Same version gate as in the constructor, evaluated again on every update.
                if (this.parent.Parent.Parent.Parent.Version < versionWhenChanged)
                {
                    this.activeTime = 0;
                    this.runningTime = 0;
                    this.stepSize = 0;
                }
                else
                {
                    this.activeTime = sequence.ActiveTime;
                    this.runningTime = sequence.RunningTime;
                    this.stepSize = sequence.StepSize;
                }

                // INFO_SEQ_STATE_CHANGED is formatted with the state text as its first argument.
                // The message is produced on every Update with a non-null sequence, whether or not
                // the state differs from before.
                string logMessageString = string.Format(RealTimeTestManager.Core.Properties.Resources.INFO_SEQ_STATE_CHANGED, newStateString);

                // Sent through the same object that SequenceCollection uses for its own log
                // messages, with the board's display name and this sequence's name as source
                // fields. Every object along this parent chain must be non-null here, since no
                // check is made.
                this.parent.Parent.Parent.Parent.Parent.FireNewLogMessageEvent(this, new LogMessageEventArgs(LogLevel.Info, RealTimeTestManager.Core.Properties.Resources.RTTM_SERVER_NORMAL_NAME, DateTime.Now, this.parent.Parent.DisplayName, this.name, logMessageString));
            }
        }

        #endregion

        /// <summary>
        /// Runs this sequence.
        /// </summary>
        public void Run()
        {
            // Forwards to the same object that SequenceCollection calls for RunAll and
            // CreateSequence, passing this sequence. State is not changed here; it changes through
            // Update, which SequenceCollection.OnStateChanged calls.
            this.parent.Parent.Parent.Parent.RunSequence(this);
        }

        /// <summary>
        /// Pauses this sequence.
        /// </summary>
        public void Pause()
        {
            // Forwards like Run; the local State changes only through a later Update.
            this.parent.Parent.Parent.Parent.PauseSequence(this);
        }

        /// <summary>
        /// Continues this sequence.
        /// </summary>
        public void Continue()
        {
            // Forwards like Run; the local State changes only through a later Update.
            this.parent.Parent.Parent.Parent.ContinueSequence(this);
        }

        /// <summary>
        /// Stops this sequence.
        /// </summary>
        public void Stop()
        {
            // Forwards like Run; the local State changes only through a later Update.
            this.parent.Parent.Parent.Parent.StopSequence(this);
        }

        /// <summary>
        /// Deletes this sequence.
        /// </summary>
        public void Remove()
        {
            // Looks this object up by reference and removes it by position; if it is not in the
            // list, IndexOf gives -1 and that value is passed on. SequenceCollection.Remove(int)
            // only forwards the index, and the local entry disappears when OnRemove later reports
            // the name.
            int index = this.parent.Sequences.IndexOf(this);
            this.parent.Remove(index);
        }
    }
}
