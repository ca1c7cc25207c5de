/*
 * Drives the client core against the simulated server. Each test adds a board under its own name
 * to the one server shared by the process, opens a ServerCollection and reaches that board. It
 * then checks that creating, driving and removing sequences, plus their errors, output and data
 * streams, show up in the client objects and in the log. Server events arrive on the server's
 * background thread, so most results are checked through Eventually instead of at once. The last
 * tests call the error-text formatting and the state and channel conversions directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;
using Xunit;
using static torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests.TestSupport;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests
{
    public class SequenceTests
    {
        [Fact]
        public void CreatePutsTheSequenceOnTheBoard()
        {
            // Board names differ per test because the server is static and AddBoard under an
            // existing name replaces that board.
            RTTManagerServer.AddBoard("CreateBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                List<BoardChangedEventArgs> changes = new List<BoardChangedEventArgs>();
                // The handler can run on the server's event thread while the test reads the list
                // below, so both sides lock it.
                servers.BoardChangedEvent += (sender, e) => { lock (changes) changes.Add(e); };
                Board board = servers.AccessBoard("CreateBoard", false);
                string file = SequenceFile("create.py");

                // Create returns before the server's OnCreate event reaches the client, so the
                // sequence is awaited below instead of being read at once.
                board.SequenceCollection.Create(file, null, SequenceChannel.PostComputation, 3, 0, "d");

                Eventually(() => board.Sequences.Count == 1);
                Sequence sequence = (Sequence)board.Sequences[0];
                // FileName is expected to hold only the file's name, while FullPath keeps the path
                // that was passed in.
                Assert.Equal("create.py", sequence.FileName);
                Assert.Equal(file, sequence.FullPath);
                Assert.Equal(SequenceChannel.PostComputation, sequence.Channel);
                Assert.Equal(3, sequence.Priority);
                Assert.Equal("d", sequence.Description);
                Eventually(() => log.Exists(m => m.LogLevel == LogLevel.Info && m.Sequence == sequence.Name && m.Message == "New sequence is created successfully."));
                lock (changes)
                {
                    Assert.Contains(changes, c => c.ChangeType == ChangeType.Sequences && c.Board == board);
                }

                // Unlike Create, CreateAndWait is expected to return only once the sequence is in
                // the board's list, so no polling follows.
                Sequence waited = board.SequenceCollection.CreateAndWait(file, null, SequenceChannel.PreComputation, 1, 0, "e");
                Assert.True(board.Sequences.Contains(waited));
                Assert.Equal("e", waited.Description);

                string missing = Path.Combine(Path.GetDirectoryName(file), "missing.py");
                // The server refuses a file that does not exist with a COMException, which the
                // client is expected to pass on.
                Assert.Throws<COMException>(() => board.SequenceCollection.Create(missing, null, SequenceChannel.PreComputation, 1, 0, "f"));
                // This is checked at once, not through Eventually, so the error entry must be
                // written before the exception reaches the caller.
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Error && m.Message.Contains("missing.py")));
            }
        }

        [Fact]
        public void SequencesFollowRunPauseContinueAndStop()
        {
            RTTManagerServer.AddBoard("DriveBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Board board = servers.AccessBoard("DriveBoard", false);
                string file = SequenceFile("drive.py");
                Sequence first = board.SequenceCollection.CreateAndWait(file, null, SequenceChannel.PreComputation, 1, 0, "first");

                first.Run();
                Eventually(() => first.State == SequenceState.Running);
                first.Pause();
                Eventually(() => first.State == SequenceState.Paused);
                first.Continue();
                Eventually(() => first.State == SequenceState.Running);
                first.Stop();
                Eventually(() => first.State == SequenceState.Stopped);

                foreach (string state in new[] { "Running", "Paused", "Stopped" })
                {
                    // The module text is ServerModule followed by the application RTT version
                    // given to AddBoard, here "3.5".
                    Eventually(() => log.Exists(m => m.LogLevel == LogLevel.Info && m.Sequence == first.Name && m.Module == ServerModule + " 3.5"
                        && m.Message == "Sequence state is changed to " + state + "."));
                }

                Sequence second = board.SequenceCollection.CreateAndWait(file, null, SequenceChannel.PreComputation, 1, 0, "second");
                // RunAll and StopAll act on every sequence of the board, so both the first,
                // stopped sequence and the new one must change state.
                board.SequenceCollection.RunAll();
                Eventually(() => first.State == SequenceState.Running && second.State == SequenceState.Running);
                board.SequenceCollection.StopAll();
                Eventually(() => first.State == SequenceState.Stopped && second.State == SequenceState.Stopped);
            }
        }

        [Fact]
        public void RemoveTakesTheSequenceOffTheBoard()
        {
            RTTManagerServer.AddBoard("RemoveBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Board board = servers.AccessBoard("RemoveBoard", false);
                string file = SequenceFile("remove.py");
                Sequence kept = board.SequenceCollection.CreateAndWait(file, null, SequenceChannel.PreComputation, 1, 0, "kept");
                Sequence removed = board.SequenceCollection.CreateAndWait(file, null, SequenceChannel.PreComputation, 1, 0, "removed");
                string removedName = removed.Name;

                removed.Remove();

                Eventually(() => !board.Sequences.Contains(removed));
                Assert.True(board.Sequences.Contains(kept));
                Eventually(() => log.Exists(m => m.Sequence == removedName && m.Message == "Sequence is deleted successfully."));
            }
        }

        [Fact]
        public void ErrorsAndOutputOfASequenceAreReported()
        {
            RTBoard serverBoard = RTTManagerServer.AddBoard("ErrorBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Board board = servers.AccessBoard("ErrorBoard", false);
                Sequence sequence = board.SequenceCollection.CreateAndWait(SequenceFile("error.py"), null, SequenceChannel.PreComputation, 1, 0, "e");
                // The server names a sequence after its file stem and handle, and the client
                // sequence carries the same name, so Item finds its server side here; an unknown
                // name would throw COMException.
                RTSequence serverSequence = (RTSequence)serverBoard.Sequences.Item(sequence.Name);

                // ReportError queues OnError before the state change to Error. Events are
                // delivered in order on one thread, so once the state below reads Error the error
                // log entry can be checked without polling.
                serverSequence.ReportError("ValueError", "bad value", "line 3 in main");

                Eventually(() => sequence.State == SequenceState.Error);
                // The complete text joins "type: value", the line "RTT Traceback:" and the stack
                // with CRLF; the brief text below stops after the first part.
                Assert.Equal("ValueError: bad value\r\nRTT Traceback:\r\nline 3 in main", sequence.LastExecutionError.GetErrorText(true));
                Assert.Equal("ValueError: bad value", sequence.LastExecutionErrorText);
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Error && m.Sequence == sequence.Name));

                // WriteOutput raises OnWrite, whose text is expected to reach the log as an Info
                // entry of that sequence.
                serverSequence.WriteOutput("hello from the board");

                Eventually(() => log.Exists(m => m.LogLevel == LogLevel.Info && m.Sequence == sequence.Name && m.Message == "hello from the board"));
            }
        }

        [Fact]
        public void DatastreamsOfASequenceAreListed()
        {
            RTBoard serverBoard = RTTManagerServer.AddBoard("DatastreamBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                Board board = servers.AccessBoard("DatastreamBoard", false);
                Sequence sequence = board.SequenceCollection.CreateAndWait(SequenceFile("stream.py"), null, SequenceChannel.PreComputation, 1, 0, "s");
                ((RTSequence)serverBoard.Sequences.Item(sequence.Name)).AddDataStream("speed", "speed.dat");

                // The server's data stream list raises no events, so the client is expected to
                // pick up the stream only after the run; the count is polled.
                sequence.Run();

                Eventually(() => sequence.Datastreams.Count == 1);
                Datastream datastream = (Datastream)sequence.Datastreams[0];
                Assert.Equal("speed", datastream.Name);
                Assert.Equal("speed.dat", datastream.FileName);
            }
        }

        [Fact]
        public void OnlySequenceEventsReachTheBoard()
        {
            RTTManagerServer.AddBoard("EventBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                Board board = servers.AccessBoard("EventBoard", false);
                List<UCOMServerEventArgs> received = new List<UCOMServerEventArgs>();
                board.UCOMBoardEvent += (sender, e) => received.Add(e);
                UCOMServerEventArgs write = new UCOMServerEventArgs(UCOMEventType.Sequences_OnWrite, "x");

                // A variables event sent through the sequence collection must not reach the board;
                // only the sequences event is forwarded, as the same instance and synchronously,
                // since no polling follows.
                board.SequenceCollection.FireUCOMServerEvent(write);
                board.SequenceCollection.FireUCOMServerEvent(new UCOMServerEventArgs(UCOMEventType.Variables_OnAdd, "y"));

                Assert.Same(write, Assert.Single(received));
            }
        }

        /// <summary>
        /// This lets ExecutionError be built with any type, value and stack without the server.
        /// </summary>
        private class Error : IRTSequenceExecutionError
        {
            public string Type { get; set; }

            public string Value { get; set; }

            public string Stack { get; set; }
        }

        [Fact]
        public void ErrorTextsJoinTypeValueAndTraceback()
        {
            RTTManagerServer.AddBoard("ErrorTextBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                // The sequence is built directly, with null as its second argument, and serves
                // only as the owner passed to each ExecutionError.
                Sequence sequence = new Sequence(servers.AccessBoard("ErrorTextBoard", false).SequenceCollection, null);
                // ": " appears only when both type and value are non-empty, and with both empty
                // even a stack gives an empty text.
                string[][] cases =
                {
                    // type, value, brief text, complete text
                    new[] { "T", "V", "T: V", "T: V\r\nRTT Traceback:\r\nS" },
                    new[] { "T", "", "T", "T\r\nRTT Traceback:\r\nS" },
                    new[] { "", "V", "V", "V\r\nRTT Traceback:\r\nS" },
                    new[] { "", "", "", "" },
                };
                foreach (string[] c in cases)
                {
                    ExecutionError error = new ExecutionError(sequence, new Error { Type = c[0], Value = c[1], Stack = "S" });
                    Assert.Equal(c[2], error.GetErrorText(false));
                    Assert.Equal(c[3], error.GetErrorText(true));
                }
                // With no stack the complete text is expected to equal the brief one, without the
                // traceback lines.
                Assert.Equal("T: V", new ExecutionError(sequence, new Error { Type = "T", Value = "V" }).GetErrorText(true));
            }
        }

        [Fact]
        public void ConvertMapsEveryStateAndChannel()
        {
            var states = new (RTTMSequenceState, SequenceState)[]
            {
                (RTTMSequenceState.RTTMSequenceState_New, SequenceState.New),
                (RTTMSequenceState.RTTMSequenceState_Terminated, SequenceState.Terminated),
                (RTTMSequenceState.RTTMSequenceState_Error, SequenceState.Error),
                (RTTMSequenceState.RTTMSequenceState_Stopped, SequenceState.Stopped),
                (RTTMSequenceState.RTTMSequenceState_Running, SequenceState.Running),
                (RTTMSequenceState.RTTMSequenceState_Paused, SequenceState.Paused),
            };
            // Each pair is checked in both directions, so the two conversions must be inverses for
            // every defined value.
            foreach ((RTTMSequenceState server, SequenceState client) in states)
            {
                Assert.Equal(client, Sequence.ConvertSequenceState(server));
                Assert.Equal(server, Sequence.ConvertSequenceState(client));
            }
            // An unknown server value maps to Undefined, but the client's Undefined has no server
            // counterpart and must throw ArgumentException; the channels below follow the same
            // rule.
            Assert.Equal(SequenceState.Undefined, Sequence.ConvertSequenceState((RTTMSequenceState)99));
            Assert.Throws<ArgumentException>(() => Sequence.ConvertSequenceState(SequenceState.Undefined));

            var channels = new (RTTMSequenceChannel, SequenceChannel)[]
            {
                (RTTMSequenceChannel.RTTMSequenceChannel_PreComputation, SequenceChannel.PreComputation),
                (RTTMSequenceChannel.RTTMSequenceChannel_PostComputation, SequenceChannel.PostComputation),
            };
            foreach ((RTTMSequenceChannel server, SequenceChannel client) in channels)
            {
                Assert.Equal(client, Sequence.ConvertSequenceChannel(server));
                Assert.Equal(server, Sequence.ConvertSequenceChannel(client));
            }
            Assert.Equal(SequenceChannel.Undefined, Sequence.ConvertSequenceChannel((RTTMSequenceChannel)99));
            Assert.Throws<ArgumentException>(() => Sequence.ConvertSequenceChannel(SequenceChannel.Undefined));
        }
    }
}
