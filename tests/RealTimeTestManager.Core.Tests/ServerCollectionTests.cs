/*
 * Tests that a ServerCollection built after boards are registered on RTTManagerServer connects to
 * them and keeps them by name. The tests check that board lookup ignores case, that a forced
 * access replaces the board, and that an unknown name throws and writes an error log entry. They
 * also check that clearing a board removes it, and that the event argument constructors refuse
 * enum values outside the defined ones. Each test registers its own board name on the type-level
 * RTTManagerServer, so boards from other tests do not show up here.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;
using Xunit;
using static torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests.TestSupport;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests
{
    public class ServerCollectionTests
    {
        [Fact]
        public void ConnectReportsTheServersPythonToolsPath()
        {
            // Set on the server side before the collection exists, and ToolPath must then report
            // exactly this string.
            RTTManagerServer.PythonToolsPath = "/opt/rtt/python-tools";
            using (ServerCollection servers = new ServerCollection())
            {
                Assert.Equal("/opt/rtt/python-tools", servers.ToolPath);
            }
        }

        [Fact]
        public void AccessBoardConnectsOnceAndRefusesAnUnknownBoard()
        {
            RTTManagerServer.AddBoard("AccessBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                // The log handler is attached before AccessBoard so that the connect messages
                // asserted below are already in it.
                MessageList log = CollectLog(servers);
                int collectionChanges = 0;
                // Interlocked is used because the server's events arrive on its own thread, not
                // the test thread.
                servers.BoardCollectionChangedEvent += (sender, e) => Interlocked.Increment(ref collectionChanges);

                // With false an existing board would be reused, but this is the first access, so
                // it connects and logs.
                Board board = servers.AccessBoard("AccessBoard", false);

                Assert.Equal("AccessBoard", board.Name);
                Assert.True(servers.Boards.Contains(board));
                Assert.NotNull(board.Sequences);
                Assert.NotNull(board.Variables);
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Info && m.Board == "AccessBoard" && m.Message.StartsWith("Retrieving Information from the server.")));
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Info && m.Board == "AccessBoard" && m.Message == "Connection is established."));
                Assert.True(collectionChanges > 0);

                // A name in other case with an explicit board type returns the very same instance,
                // so the lookup ignores case and false does not reconnect.
                Assert.Same(board, servers.AccessBoard("ACCESSBOARD", BoardType.Scalexio, false));

                // With true a new Board replaces the old one rather than being added, which leaves
                // exactly one entry.
                Board fresh = servers.AccessBoard("AccessBoard", true);
                Assert.NotSame(board, fresh);
                Assert.Same(fresh, Assert.Single(servers.Boards));

                Assert.Throws<COMException>(() => servers.AccessBoard("NoSuchBoard", false));
                // The error's Module ends in the server version " 3.5", the same suffix that
                // server log modules get elsewhere.
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Error && m.Board == "NoSuchBoard" && m.Module.EndsWith(" 3.5")));
            }
        }

        [Fact]
        public void ClearBoardRemovesTheBoard()
        {
            RTTManagerServer.AddBoard("ClearBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Board board = servers.AccessBoard("ClearBoard", false);

                // A lower-case name removes the board, and the log entry carries the name as it
                // was passed here.
                servers.ClearBoard("clearboard");

                Assert.False(servers.Boards.Contains(board));
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Info && m.Board == "clearboard" && m.Message == "The rbe link was closed, because the device was removed."));
            }
        }

        [Fact]
        public void LogMessagesAndBoardChangesTakeOnlyTheirKnownKinds()
        {
            foreach (LogLevel level in new[] { LogLevel.Info, LogLevel.Warning, LogLevel.Error })
            {
                Assert.Equal(level, new LogMessageEventArgs(level, "module", DateTime.Now, "board", "sequence", "text").LogLevel);
            }
            // 3 lies past the three defined levels, so the constructor refuses it.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LogMessageEventArgs((LogLevel)3, "module", DateTime.Now, "board", "sequence", "text"));

            // A known change type passes the first check and stops at the missing board.
            foreach (ChangeType changeType in new[] { ChangeType.Unknown, ChangeType.Variables, ChangeType.Sequences, ChangeType.Datastreams })
            {
                Assert.Equal("board", Assert.Throws<ArgumentNullException>(() => new BoardChangedEventArgs(changeType, null)).ParamName);
            }
            // Board is null here too, yet ParamName is changeType, so the type check runs before
            // the null check on board.
            Assert.Equal("changeType", Assert.Throws<ArgumentOutOfRangeException>(() => new BoardChangedEventArgs((ChangeType)4, null)).ParamName);

            // The library reports 3.5, the same version the boards register and the log modules
            // carry.
            Assert.Equal(new Version(3, 5), Information.GetVersion());
        }
    }
}
