namespace iTor11QALibrary
{
    /// <summary>
    /// One-shot timeout flag: timedout becomes true once the interval passes after Start.
    /// </summary>
    public class CalibrationTimer
    {
        public bool timedout;
        public System.Timers.Timer tmrComm = new System.Timers.Timer();

        public CalibrationTimer()
        {
            // Normally, the timer is stopped and timedout is false.
            timedout = false;
            // AutoReset false makes Elapsed fire only once per Start.
            tmrComm.AutoReset = false;
            tmrComm.Enabled = false;
            tmrComm.Interval = 1000;
            tmrComm.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedCommEvent);
        }

        /// <summary>
        /// Runs on a thread-pool thread, so timedout may change while another thread is reading it.
        /// </summary>
        public void OnTimedCommEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // Got a timeout indicator.
            timedout = true;
            tmrComm.Stop();
        }

        /// <summary>
        /// timeoutperiod is in milliseconds and must be greater than zero, otherwise setting
        /// Interval throws.
        /// </summary>
        public void Start(double timeoutperiod)
        {
            tmrComm.Interval = timeoutperiod;
            tmrComm.Stop(); // If running, stop timer.
            timedout = false;  // We're done with any previous timeout.
            tmrComm.Start();   // Start the countdown timer.
        }
    }
}
