/*
 * Polling timer that runs OnTimerTick on a background thread. Start launches Run, which waits
 * Interval milliseconds in 10 ms steps and then ticks, until Stop sets the volatile flag. Stop
 * only signals; the thread exits after its current step or tick. Set Interval and OnTimerTick
 * before Start.
 */
using System.Threading;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core
{
    class Timer
    {
        internal delegate void Tick();

        private int interval;
        private Tick onTimerTick;

        private Thread timerThread;
        /// <summary>
        /// Volatile so the timer thread sees a Stop made on another thread.
        /// </summary>
        private volatile bool stop;

        internal int Interval
        {
            get
            {
                return this.interval;
            }
            set
            {
                this.interval = value;
            }
        }

        internal Tick OnTimerTick
        {
            get
            {
                return this.onTimerTick;
            }
            set
            {
                this.onTimerTick = value;
            }
        }

        internal void Run()
        {
            while (!this.stop)
            {
                SleepIntermittently(this.interval);
                // The flag is checked again after sleeping, so no tick runs once Stop has been
                // called.
                if (!this.stop)
                {
                    this.onTimerTick();
                }
            }
        }

        internal Thread Start()
        {
            if (this.stop && (this.timerThread != null) && (this.timerThread != Thread.CurrentThread))
            {
                this.timerThread.Join(); // let the stopped thread end, else it would tick on beside the new one
            }
            this.stop = false;
            this.timerThread = new Thread(this.Run);
            this.timerThread.IsBackground = true;
            this.timerThread.Start();
            return this.timerThread;
        }

        internal void Stop()
        {
            this.stop = true;
        }

        internal void SleepIntermittently(int totalTime)
        {
            int overallTime = 0;
            // The wait ends on the first multiple of 10 at or above the total: an interval of 25
            // takes 3 steps (30 ms), and an interval of 0 or less does not sleep at all.
            int stepTime = 10; // ms, should be smaller than expected return time of the OnTimerTick invoked method

            while (!this.stop && (overallTime < totalTime))
            {
                Thread.Sleep(stepTime);
                overallTime += stepTime;
            }
        }
    }
}
