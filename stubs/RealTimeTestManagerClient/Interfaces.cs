// Stand-in for the RTT Manager server and its client library (torneTec.RealTimeTesting.RealTimeTestManagerClient),
// which cannot be had here: the interfaces and enums that the client core calls, and nothing more.
using System.Collections.Generic;

namespace torneTec.RealTimeTesting.RealTimeTestManagerClient
{
    /// <summary>The state of a sequence on the server.</summary>
    public enum RTTMSequenceState
    {
        RTTMSequenceState_New,
        RTTMSequenceState_Terminated,
        RTTMSequenceState_Error,
        RTTMSequenceState_Stopped,
        RTTMSequenceState_Running,
        RTTMSequenceState_Paused
    }

    /// <summary>The channel a sequence runs in.</summary>
    public enum RTTMSequenceChannel
    {
        RTTMSequenceChannel_PreComputation,
        RTTMSequenceChannel_PostComputation
    }

    /// <summary>The client of the RTT Manager server.</summary>
    public interface IRTTManagerClient
    {
        string PythonToolsPath { get; }
        IRTBoard AccessBoard(string boardName);
        string GetApplicationRTTVersion(string boardName);
        byte[] EncodeToByteStream(object data);
        object DecodeFromByteStream(byte[] bytes);
    }

    /// <summary>The client of the BCG service, which turns sequence files into BCG files.</summary>
    public interface IBCGServiceProviderClient
    {
        string Generate(string fileName, string[] userSearchPaths, bool ignoreMissingModules, bool sign);
    }

    /// <summary>A board of the server.</summary>
    public interface IRTBoard
    {
        string Name { get; }
        IRTSequences Sequences { get; }
        IRTVariables Variables { get; }
    }

    /// <summary>The sequences of a board.</summary>
    public interface IRTSequences : IEnumerable<IRTSequence>
    {
        IRTSequence Create(string fileName, byte[] pickleData, RTTMSequenceChannel sequenceChannel, int priority, int option, string description);
        IRTSequence Item(string name);
        void Remove(int index);
        void RunAll();
        void PauseAll();
        void ContinueAll();
        void StopAll();
    }

    /// <summary>A sequence of a board.</summary>
    public interface IRTSequence
    {
        string Name { get; }
        ulong Handle { get; }
        string FileName { get; }
        string Description { get; }
        int Priority { get; }
        RTTMSequenceChannel SequenceChannel { get; }
        RTTMSequenceState State { get; }
        ulong ActiveTime { get; }
        ulong RunningTime { get; }
        ulong StepSize { get; }
        IRTDataStreams DataStreams { get; }
        IRTSequenceExecutionError LastExecutionError { get; }
        void Run();
        void Pause();
        void Continue();
        void Stop();
    }

    /// <summary>The data streams of a sequence.</summary>
    public interface IRTDataStreams : IEnumerable<IRTDataStream>
    {
    }

    /// <summary>A data stream of a sequence.</summary>
    public interface IRTDataStream
    {
        string Name { get; }
        string FileName { get; }
    }

    /// <summary>The last error a sequence reported.</summary>
    public interface IRTSequenceExecutionError
    {
        string Type { get; }
        string Value { get; }
        string Stack { get; }
    }

    /// <summary>The variables of a board.</summary>
    public interface IRTVariables : IEnumerable<IRTVariable>
    {
    }

    /// <summary>A variable of a board.</summary>
    public interface IRTVariable
    {
        string Name { get; }
        string PathName { get; }
        string Description { get; }
        ulong _Address { get; }
        uint DataType { get; }
        uint _Flags { get; }
        double Value { get; set; }
        object DynamicValue { get; set; }
    }
}
