using System.Threading;
using Algorithms;
using Xunit;

namespace Tests.Iocp
{
    public class TimingTests
    {
        [Fact]
        public void PerfMonCountsInItsUnits()
        {
            long ms = PerfMon.GetMS(), us = PerfMon.GetUS(), ns = PerfMon.GetNS();
            var mon = new PerfMon();
            mon.Start();
            Thread.Sleep(100);

            Assert.InRange(mon.GetElapsedTimeMS(), 90, 5000);
            Assert.InRange(mon.GetElapsedTimeUS(), 90e3, 5e6);
            Assert.InRange(mon.GetElapsedTimeNS(), 90e6, 5e9);
            Assert.InRange(PerfMon.GetMS() - ms, 90, 5000);
            Assert.InRange(PerfMon.GetUS() - us, 90000, 5000000);
            Assert.InRange(PerfMon.GetNS() - ns, 90000000, 5000000000);
        }

        [Fact]
        public void HighResolutionTimeGivesSecondsSinceStart()
        {
            HighResolutionTime.Start();
            Thread.Sleep(100);

            Assert.InRange(HighResolutionTime.GetTime(), 0.09, 5.0);
        }
    }
}
