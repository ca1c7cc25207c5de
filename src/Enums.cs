/*
 * Enumerations shared by the core classes; the variable collection uses ChangeType.Variables and
 * LogLevel.Info when it reports newly added variables.
 */
namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    public enum SequenceChannel
    {
        /// <summary>
        /// Undefined is -1, so default(SequenceChannel) is PreComputation, not Undefined.
        /// </summary>
        Undefined = -1,
        PreComputation = 0,
        PostComputation = 1,
    }

    public enum BoardType
    {
        /// <summary>
        /// Undefined is 0, so an unset BoardType field reads as Undefined.
        /// </summary>
        Undefined = 0,

        MABX = 1,
        MABX2 = 2,

        DS1005 = 3,
        DS1005MP = 4,

        DS1006 = 5,
        DS1006MC = 6, 
        DS1006MP = 7,

        Scalexio = 8,
        ScalexioMC = 9,
        ScalexioMP = 10,

        Veos = 11,
        VeosMC = 12,
        VeosMP = 13,

        DS1007 = 14,
        DS1007MC = 15,
        DS1007MP = 16,

        DS1202 = 17,
        DS1202MC = 18,
        DS1202MP = 19,

        DS1203 = 20,
        DS1203MC = 21,
        DS1203MP = 22
    }

    public enum ChangeType
    {
        Unknown = 0,
        Variables = 1,
        Sequences = 2,
        Datastreams = 3
    }

    public enum LogLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    public enum SequenceState
    {
        /// <summary>
        /// Undefined is -1, so default(SequenceState) is New rather than Undefined.
        /// </summary>
        Undefined = -1,
        New = 0,
        Terminated = 1,
        Error = 2,
        Stopped = 3,
        Running = 4,
        Paused = 5
    }

    public enum UCOMEventType
    {
        /// <summary>
        /// No member marks an unknown event, so default(UCOMEventType) is Sequences_OnCreate.
        /// </summary>
        Sequences_OnCreate = 0,
        Sequences_OnError = 1,
        Sequences_OnRemove = 2,
        Sequences_OnResetTestEngine = 3,
        Sequences_OnStateChanged = 4,
        Sequences_OnWrite = 5,
        Sequence_OnHostCall = 6,
        Variables_OnAdd = 7
    }
}
