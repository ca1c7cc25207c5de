/*
 * Tests on the Server object, reached from a board through two Parent steps. It turns a Python
 * sequence into a .bcg file whose imports must resolve against library paths unless both flags are
 * set, and it encodes objects to bytes and decodes them back. The tests also look up a board's
 * application version and pass log messages through FireNewLogMessageEvent. There, messages from
 * the server's module names get the server version appended, and messages from other modules reach
 * the log as the same object. Payload is the object type that the encode and decode round trip
 * uses.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;
using Xunit;
using static torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests.TestSupport;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests
{
    /// <summary>
    /// An XML-serializable object of a caller.
    /// </summary>
    public class Payload
    {
        public string Name { get; set; }

        /// <summary>
        /// An array property, so the round trip must also rebuild the elements in order.
        /// </summary>
        public int[] Values { get; set; }
    }

    public class ServerTests
    {
        [Fact]
        public void GenerateBCGFileChecksImportsAndSigns()
        {
            RTTManagerServer.AddBoard("BcgBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                // The board's parent is its collection, and that collection's parent is the
                // Server.
                Server server = servers.AccessBoard("BcgBoard", false).Parent.Parent;
                // helpers.py gets its own temp directory, and that directory is the library path
                // through which main.py's import of helpers resolves.
                string library = Path.GetDirectoryName(SequenceFile("helpers.py", "def step():\n    pass\n"));
                string source = "from helpers import step\n\ndef main():\n    step()\n";
                string file = SequenceFile("main.py", source);

                string bcgFile = server.GenerateBCGFile(file, new[] { library }, false, false);

                // The output sits next to the input with only the extension changed, and with both
                // flags false its text is the source unchanged.
                Assert.Equal(Path.ChangeExtension(file, ".bcg"), bcgFile);
                Assert.Equal(source, File.ReadAllText(bcgFile));

                // Without the library path the helpers import cannot be resolved, so with both
                // flags false the call throws.
                Assert.ThrowsAny<Exception>(() => server.GenerateBCGFile(file, new string[0], false, false));
                // With both flags set, the same call passes without the library and rewrites the
                // same .bcg file.
                server.GenerateBCGFile(file, new string[0], true, true);
                string[] lines = File.ReadAllLines(bcgFile);
                // The last line holds the SHA-256 of the UTF-8 source as upper-case hex, which is
                // what Convert.ToHexString yields.
                Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source))), lines[lines.Length - 1]);
            }
        }

        [Fact]
        public void EncodedObjectsDecodeToEqualObjects()
        {
            RTTManagerServer.AddBoard("EncodeBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                Server server = servers.AccessBoard("EncodeBoard", false).Parent.Parent;

                // The round trip goes through EncodeToByteStream and then DecodeFromByteStream,
                // which returns an object that must be cast back.
                Payload decoded = (Payload)server.DecodeFromByteStream(server.EncodeToByteStream(new Payload { Name = "gear", Values = new[] { 1, 2, 3 } }));

                Assert.Equal("gear", decoded.Name);
                Assert.Equal(new[] { 1, 2, 3 }, decoded.Values);
            }
        }

        [Fact]
        public void ApplicationRttVersionIsTheBoardsOne()
        {
            RTTManagerServer.AddBoard("VersionBoard", "3.4.1");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Server server = servers.AccessBoard("VersionBoard", false).Parent.Parent;

                // The string "3.4.1" registered for the board comes back as Version(3, 4, 1), the
                // board's own version rather than the server's.
                Assert.Equal(new Version(3, 4, 1), server.GetApplicationRttVersion("VersionBoard"));
                Assert.Throws<COMException>(() => server.GetApplicationRttVersion("NoSuchVersionBoard"));
                // The error for an unknown board names the server version 3.5, not a board
                // version.
                Assert.True(log.Exists(m => m.LogLevel == LogLevel.Error && m.Board == "NoSuchVersionBoard" && m.Module == ServerModule + " 3.5"));
            }
        }

        [Fact]
        public void ServerMessagesGetTheVersionOfTheirSender()
        {
            RTTManagerServer.AddBoard("LogBoard", "3.5");
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Board board = servers.AccessBoard("LogBoard", false);
                // Clearing drops the connect messages, so the log indices below start at the fired
                // messages.
                log.Clear();
                // The senders are the server, the board's collection, the board and its two
                // collections, so every level of the tree is covered.
                object[] senders = { board.Parent.Parent, board.Parent, board, board.SequenceCollection, board.VariableCollection };
                foreach (object sender in senders)
                {
                    // The message text is the sender's type name, so each log entry can be matched
                    // back to its sender by index.
                    servers.FireNewLogMessageEvent(sender, new LogMessageEventArgs(LogLevel.Warning, ServerModule, DateTime.Now, "LogBoard", "seq", sender.GetType().Name));
                }
                // The module "RTT. Manager server" also gets " 3.5" appended, as the check after
                // the loop shows.
                servers.FireNewLogMessageEvent(board, new LogMessageEventArgs(LogLevel.Info, "RTT. Manager server", DateTime.Now, "LogBoard", "seq", "short"));
                LogMessageEventArgs other = new LogMessageEventArgs(LogLevel.Error, "Test tool", DateTime.Now, "LogBoard", "seq", "other");
                servers.FireNewLogMessageEvent(board, other);

                // Five senders plus two more messages give seven entries, one for each fired event
                // and none dropped.
                Assert.Equal(senders.Length + 2, log.Count);
                for (int i = 0; i < senders.Length; i++)
                {
                    LogMessageEventArgs message = (LogMessageEventArgs)log[i];
                    Assert.Equal(ServerModule + " 3.5", message.Module);
                    Assert.Equal(LogLevel.Warning, message.LogLevel);
                    Assert.Equal("LogBoard", message.Board);
                    Assert.Equal("seq", message.Sequence);
                    Assert.Equal(senders[i].GetType().Name, message.Message);
                }
                Assert.Equal("RTT. Manager server 3.5", ((LogMessageEventArgs)log[senders.Length]).Module);
                // A module not from the server passes through as the very same object, not a copy.
                Assert.Same(other, log[senders.Length + 1]);
            }
        }
    }
}
