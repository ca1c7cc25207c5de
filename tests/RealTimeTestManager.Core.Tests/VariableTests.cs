/*
 * Tests for how a board's variables follow the server. Variables found at connect are listed, and
 * variables added later on the server show up through a background refresh that also logs them.
 * Writes on the client reach the server at once, while server-side changes come back only through
 * the refresh. Disposing the collection must end these refreshes, and the Timer behind them must
 * fire no tick at Start and must stop its old thread before a new one begins.
 */
using System.Collections.Generic;
using System.Threading;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;
using Xunit;
using Timer = torneTec.RealTimeTesting.RealTimeTestManager.Core.Timer;
using static torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests.TestSupport;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests
{
    public class VariableTests
    {
        [Fact]
        public void VariablesAreListedWrittenAndRefreshed()
        {
            // The returned RTBoard is kept so that the test can change the server side after
            // connecting.
            RTBoard serverBoard = RTTManagerServer.AddBoard("VariableBoard", "3.5");
            RTVariable speed = serverBoard.AddVariable("Model.Speed", 12.5);
            using (ServerCollection servers = new ServerCollection())
            {
                MessageList log = CollectLog(servers);
                Board board = servers.AccessBoard("VariableBoard", false);

                // At connect the board has only Model.Speed, so it is the only entry.
                Variable variable = (Variable)board.Variables[0];
                Assert.Equal("Model.Speed", variable.Name);
                Assert.Equal(12.5, variable.Value);
                List<string> names = new List<string>();
                foreach (Variable v in board.VariableCollection)
                {
                    names.Add(v.Name);
                }
                Assert.Equal(new[] { "Model.Speed" }, names);

                serverBoard.AddVariable("Model.Gear", 3);
                // Model.Gear is added after connect, so only a refresh can bring it in, and
                // Eventually polls because refreshes run on another thread.
                Eventually(() => board.Variables.Exists(v => v.Name == "Model.Gear"));
                Eventually(() => log.Exists(m => m.LogLevel == LogLevel.Info && m.Message == "Variable 'Model.Gear' is created successfully."));

                variable.Value = 20;
                variable.DynamicValue = "fast";
                // Writes reach the server variable at once, with no waiting.
                Assert.Equal(20, speed.Value);
                Assert.Equal("fast", speed.DynamicValue);

                speed.Value = 42;
                // A server-side change reaches the client only through the refresh, hence the
                // wait.
                Eventually(() => variable.Value == 42);

                Variable described = new Variable(board.VariableCollection, 1, 0, string.Empty, 0, "Model.Speed", "Model.Speed", 0);
                described.Update(speed);
                // The variable is built with value 0 and takes 42 from the server variable through
                // Update.
                Assert.Equal(42, described.Value);
            }
        }

        [Fact]
        public void DisposeStopsTheVariableRefresh()
        {
            RTBoard serverBoard = RTTManagerServer.AddBoard("ShutdownBoard", "3.5");
            RTVariable x = serverBoard.AddVariable("Model.X", 1);
            ServerCollection servers = new ServerCollection();
            int refreshes = 0;
            servers.BoardChangedEvent += (sender, e) =>
            {
                if (e.ChangeType == ChangeType.Variables)
                {
                    Interlocked.Increment(ref refreshes);
                }
            };
            servers.AccessBoard("ShutdownBoard", false);
            // Waiting for at least one refresh makes sure the refresh is running when Dispose is
            // called.
            Eventually(() => Volatile.Read(ref refreshes) > 0);

            servers.Dispose();
            // The 100 ms pause lets a refresh already under way finish before the baseline count
            // is read.
            Thread.Sleep(100);
            int refreshesAtDispose = Volatile.Read(ref refreshes);
            x.Value = 2;
            serverBoard.AddVariable("Model.Y", 0);
            // Both a changed value and a new variable give a refresh something to report during
            // the 2.5 s wait.
            Thread.Sleep(2500);

            Assert.Equal(refreshesAtDispose, Volatile.Read(ref refreshes));
        }

        [Fact]
        public void AStoppedRefreshTimerTicksNoMoreAndRestartsAlone()
        {
            int ticks = 0;
            // Interval 1000 with a stop after 50 ms, and the assertion expects no tick, so Start
            // fires no tick at once.
            Timer timer = new Timer { Interval = 1000, OnTimerTick = () => Interlocked.Increment(ref ticks) };

            timer.Start();
            Thread.Sleep(50);
            timer.Stop();
            Thread.Sleep(200);
            Assert.Equal(0, Volatile.Read(ref ticks));

            Thread first = timer.Start();
            timer.Stop();
            timer.Start();
            // The first thread is already dead right after the second Start, so Stop or Start ends
            // the old thread before returning, and two tick threads never overlap.
            Assert.False(first.IsAlive);
            timer.Stop();
        }
    }
}
