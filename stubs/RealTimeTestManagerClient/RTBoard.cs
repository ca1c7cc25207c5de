// Stand-in for the RTT Manager server and its client library, which cannot be had here: a board of the
// simulated server with its sequences and variables. Every AccessBoard of the same name reaches the same ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace torneTec.RealTimeTesting.RealTimeTestManagerClient
{
    /// <summary>
    /// A board of the simulated server, with a real-time application loaded.
    /// </summary>
    public class RTBoard : IRTBoard, IDisposable
    {
        private readonly RTSequences sequences = new RTSequences();
        private readonly RTVariables variables = new RTVariables();
        private ulong lastAddress;

        internal RTBoard(string name, string applicationRttVersion)
        {
            Name = name;
            ApplicationRttVersion = applicationRttVersion;
        }

        public string Name { get; }

        internal string ApplicationRttVersion { get; }

        public IRTSequences Sequences
        {
            get { return sequences; }
        }

        public IRTVariables Variables
        {
            get { return variables; }
        }

        /// <summary>
        /// The real-time application adds a variable; the connected sinks get OnAdd.
        /// </summary>
        public RTVariable AddVariable(string name, double value)
        {
            lock (RTTManagerServer.Sync)
            {
                RTVariable variable = new RTVariable(name, ++lastAddress, value);
                variables.Add(variable);
                return variable;
            }
        }

        /// <summary>
        /// Releases this handle only: the board lives on in the server.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class RTSequences : EventSource<IRTSequence, RTSequencesEvents>, IRTSequences
    {
        public IRTSequence Create(string fileName, byte[] pickleData, RTTMSequenceChannel sequenceChannel, int priority, int option, string description)
        {
            if (!File.Exists(fileName))
            {
                throw new COMException($"The sequence file '{fileName}' does not exist.");
            }
            lock (RTTManagerServer.Sync)
            {
                ulong handle = RTTManagerServer.NextHandle();
                string name = Path.GetFileNameWithoutExtension(fileName) + "_" + handle;
                RTSequence sequence = new RTSequence(this, name, handle, fileName, description, priority, sequenceChannel);
                items.Add(sequence);
                Raise(sink => sink.OnCreate(sequence));
                return sequence;
            }
        }

        public IRTSequence Item(string name)
        {
            lock (RTTManagerServer.Sync)
            {
                IRTSequence sequence = items.Find(s => s.Name == name);
                if (sequence != null)
                {
                    return sequence;
                }
            }
            throw new COMException($"There is no sequence '{name}'.");
        }

        public void Remove(int index)
        {
            lock (RTTManagerServer.Sync)
            {
                string name = items[index].Name;
                items.RemoveAt(index);
                Raise(sink => sink.OnRemove(name));
            }
        }

        public void RunAll()
        {
            ForAll(sequence => sequence.Run());
        }

        public void PauseAll()
        {
            ForAll(sequence => sequence.Pause());
        }

        public void ContinueAll()
        {
            ForAll(sequence => sequence.Continue());
        }

        public void StopAll()
        {
            ForAll(sequence => sequence.Stop());
        }

        private void ForAll(Action<IRTSequence> action)
        {
            lock (RTTManagerServer.Sync)
            {
                items.ForEach(action);
            }
        }
    }

    internal class RTVariables : EventSource<IRTVariable, RTVariablesEvents>, IRTVariables
    {
        internal void Add(IRTVariable variable)
        {
            lock (RTTManagerServer.Sync)
            {
                items.Add(variable);
                Raise(sink => sink.OnAdd(variable));
            }
        }
    }

    internal class RTDataStreams : ServerList<IRTDataStream>, IRTDataStreams
    {
        internal void Add(IRTDataStream dataStream)
        {
            lock (RTTManagerServer.Sync)
            {
                items.Add(dataStream);
            }
        }
    }

    internal class RTDataStream : IRTDataStream
    {
        public string Name { get; set; }

        public string FileName { get; set; }
    }

    internal class RTSequenceExecutionError : IRTSequenceExecutionError
    {
        public string Type { get; set; }

        public string Value { get; set; }

        public string Stack { get; set; }
    }

    /// <summary>
    /// A variable of a board, stored in the server.
    /// </summary>
    public class RTVariable : IRTVariable
    {
        internal RTVariable(string name, ulong address, double value)
        {
            Name = name;
            PathName = name;
            Description = string.Empty;
            _Address = address;
            DataType = (uint)TypeCode.Double;
            Value = value;
            DynamicValue = value;
        }

        public string Name { get; }

        public string PathName { get; }

        public string Description { get; }

        public ulong _Address { get; }

        public uint DataType { get; }

        public uint _Flags
        {
            get { return 0; }
        }

        public double Value { get; set; }

        public object DynamicValue { get; set; }
    }
}
