/*
 * Checks that CalibrationTimer sets its timedout flag once a 50 ms interval has passed, and that
 * calling Start again clears the flag.
 */
using System.Threading;
using Xunit;

namespace iTor11QALibrary.Tests
{
    public class CalibrationTimerTests
    {
        [Fact]
        public void TimesOutOnceAfterItsIntervalAndRestartClearsIt()
        {
            CalibrationTimer timer = new CalibrationTimer();

            timer.Start(50);
            Assert.False(timer.timedout);
            // SpinUntil polls for up to 5000 ms, so the test fails instead of hanging if the flag
            // never gets set.
            Assert.True(SpinWait.SpinUntil(() => timer.timedout, 5000));

            timer.Start(60000);
            Assert.False(timer.timedout);
        }
    }
}
