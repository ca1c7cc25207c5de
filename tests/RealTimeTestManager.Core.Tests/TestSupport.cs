using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests
{
    /// <summary>
    /// What the tests share: a log that a caller would keep, waiting for the server's events, and sequence files.
    /// </summary>
    internal static class TestSupport
    {
        internal const string ServerModule = "Real-Time Test Manager Server";

        internal static MessageList CollectLog(ServerCollection servers)
        {
            MessageList log = new MessageList();
            // Tests subscribe before AccessBoard, so messages logged while the board is being
            // accessed are kept too.
            servers.NewLogMessageEvent += (sender, message) => log.Add(message);
            return log;
        }

        /// <summary>
        /// Waits until the condition holds, as the server's events come from its own thread; fails after 10 s.
        /// </summary>
        internal static void Eventually(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // A condition that already holds returns at once; otherwise this fails at the
                // first check after 10 s.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "The condition did not come true within 10 s.");
                Thread.Sleep(10);
            }
        }

        internal static string SequenceFile(string fileName, string text = "def main():\n    pass\n")
        {
            // A fresh directory per file keeps equal names from colliding and leaves one file per
            // directory.
            string path = Path.Combine(Directory.CreateTempSubdirectory("rttm-tests-").FullName, fileName);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
