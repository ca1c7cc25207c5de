/*
 * Runs a sample session: it registers a board with two variables on the server side, then reaches
 * that board through a ServerCollection. It writes a small Python script to a temporary folder,
 * generates a BCG file for it and creates a sequence from the script. The sequence is stepped
 * through run, pause, continue and stop, and after each command the code polls until the sequence
 * reports the expected state. It then sets a variable, lists all variables, removes the sequence,
 * clears the board and shows the error for an unknown board name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using torneTec.RealTimeTesting.RealTimeTestManager.Core;
using torneTec.RealTimeTesting.RealTimeTestManagerClient;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Example
{
    /// <summary>
    /// Plays a test automation tool that drives a board through the RTT Manager server (here its in-process stand-in).
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The real-time application on the board, played by the stand-in server.
            RTBoard serverBoard = RTTManagerServer.AddBoard("DS1006", "3.5");
            serverBoard.AddVariable("Model.Speed", 0);
            serverBoard.AddVariable("Model.Gear", 1);

            using (ServerCollection servers = new ServerCollection())
            {
                // The handler is attached before AccessBoard, so log messages from accessing the
                // board and from all later steps are printed.
                servers.NewLogMessageEvent += (sender, e) =>
                    Console.WriteLine($"[{e.LogLevel}] {e.Module} | {e.Board} {e.Sequence}: {e.Message}");

                Board board = servers.AccessBoard("DS1006", false);

                string folder = Directory.CreateTempSubdirectory("rttm-example-").FullName;
                string file = Path.Combine(folder, "speed_test.py");
                File.WriteAllText(file, "def main():\n    print('speed test')\n");
                Console.WriteLine("BCG file: " + board.Parent.Parent.GenerateBCGFile(file, new string[0]));

                Sequence sequence = board.SequenceCollection.CreateAndWait(file, null, SequenceChannel.PreComputation, 1, 0, "speed test");
                Drive(sequence, sequence.Run, SequenceState.Running);
                Drive(sequence, sequence.Pause, SequenceState.Paused);
                Drive(sequence, sequence.Continue, SequenceState.Running);
                Drive(sequence, sequence.Stop, SequenceState.Stopped);

                ((Variable)board.Variables[0]).Value = 55;
                foreach (Variable variable in board.VariableCollection)
                {
                    Console.WriteLine($"Variable {variable.Name} = {variable.Value}");
                }

                sequence.Remove();
                // The count is polled rather than read once, so the removal is seen before the
                // remaining count is printed.
                WaitFor(() => board.Sequences.Count == 0);
                Console.WriteLine("Sequences left: " + board.Sequences.Count);

                servers.ClearBoard("DS1006");

                try
                {
                    // Only a COMException is caught here; any other exception type ends the
                    // program.
                    servers.AccessBoard("UnknownBoard", false);
                }
                catch (COMException e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Issues one command and then blocks until the expected state is seen or WaitFor gives up.
        /// On a timeout the state that was actually read is still printed, so a mismatch shows up
        /// in the output.
        /// </summary>
        private static void Drive(Sequence sequence, Action command, SequenceState expected)
        {
            command();
            WaitFor(() => sequence.State == expected);
            Console.WriteLine($"Sequence {sequence.Name} is {sequence.State}");
        }

        /// <summary>
        /// The server's events come from its own thread: wait for them, at most 10 s.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            // Only sleep time counts toward the limit, which is 1000 polls of 10 ms each. A
            // timeout ends the loop without any signal to the caller.
            for (int waited = 0; !condition() && waited < 10000; waited += 10)
            {
                Thread.Sleep(10);
            }
        }
    }
}
