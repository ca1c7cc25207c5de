// Stand-in for the RTT Manager server and its client library, which cannot be had here: a sequence of the
// simulated server. Its setup calls (ReportError, WriteOutput, AddDataStream) play the real-time application.
using System;

namespace torneTec.RealTimeTesting.RealTimeTestManagerClient
{
    /// <summary>
    /// A sequence on a board of the simulated server.
    /// </summary>
    public class RTSequence : IRTSequence
    {
        private readonly EventSource<IRTSequence, RTSequencesEvents> owner;
        private readonly RTDataStreams dataStreams = new RTDataStreams();
        private RTTMSequenceState state = RTTMSequenceState.RTTMSequenceState_New;
        private TimeSpan timeRunningBefore;
        private DateTime runningSince;

        internal RTSequence(EventSource<IRTSequence, RTSequencesEvents> owner, string name, ulong handle, string fileName,
            string description, int priority, RTTMSequenceChannel sequenceChannel)
        {
            this.owner = owner;
            Name = name;
            Handle = handle;
            FileName = fileName;
            Description = description;
            Priority = priority;
            SequenceChannel = sequenceChannel;
        }

        public string Name { get; }

        public ulong Handle { get; }

        public string FileName { get; }

        public string Description { get; }

        public int Priority { get; }

        public RTTMSequenceChannel SequenceChannel { get; }

        public RTTMSequenceState State
        {
            get { return state; }
        }

        /// <summary>The whole seconds that the sequence has been running.</summary>
        public ulong ActiveTime
        {
            get
            {
                lock (RTTManagerServer.Sync)
                {
                    TimeSpan time = timeRunningBefore;
                    if (state == RTTMSequenceState.RTTMSequenceState_Running)
                    {
                        time += DateTime.UtcNow - runningSince;
                    }
                    return (ulong)time.TotalSeconds;
                }
            }
        }

        public ulong RunningTime
        {
            get { return ActiveTime; }
        }

        public ulong StepSize
        {
            get { return 0; }
        }

        public IRTDataStreams DataStreams
        {
            get { return dataStreams; }
        }

        public IRTSequenceExecutionError LastExecutionError { get; private set; }

        public void Run()
        {
            ChangeState(RTTMSequenceState.RTTMSequenceState_Running);
        }

        public void Pause()
        {
            ChangeState(RTTMSequenceState.RTTMSequenceState_Paused);
        }

        public void Continue()
        {
            ChangeState(RTTMSequenceState.RTTMSequenceState_Running);
        }

        public void Stop()
        {
            ChangeState(RTTMSequenceState.RTTMSequenceState_Stopped);
        }

        /// <summary>
        /// The real-time application reports an error: the sequence goes to the state Error.
        /// </summary>
        public void ReportError(string type, string value, string stack)
        {
            lock (RTTManagerServer.Sync)
            {
                LastExecutionError = new RTSequenceExecutionError { Type = type, Value = value, Stack = stack };
                owner.Raise(sink => sink.OnError(this));
                ChangeState(RTTMSequenceState.RTTMSequenceState_Error);
            }
        }

        /// <summary>
        /// The sequence writes output.
        /// </summary>
        public void WriteOutput(string text)
        {
            owner.Raise(sink => sink.OnWrite(this, text));
        }

        /// <summary>
        /// The sequence opens a data stream.
        /// </summary>
        public void AddDataStream(string name, string fileName)
        {
            dataStreams.Add(new RTDataStream { Name = name, FileName = fileName });
        }

        private void ChangeState(RTTMSequenceState newState)
        {
            lock (RTTManagerServer.Sync)
            {
                if (state == RTTMSequenceState.RTTMSequenceState_Running)
                {
                    timeRunningBefore += DateTime.UtcNow - runningSince;
                }
                state = newState;
                runningSince = DateTime.UtcNow;
                owner.Raise(sink => sink.OnStateChanged(this, newState));
            }
        }
    }
}
