/*
 * Checks that both PerfMon types and HighResolutionTime measure a known sleep in their stated
 * units. Each assertion accepts values from just under the sleep up to a loose bound for slow
 * machines. One test captures Console.Out to read the printed nanosecond counts back.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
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
            // These static readings are taken before the sleep, so their differences afterwards
            // must also match 100 ms in each unit, for example at least 90 000 µs.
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
        public void BothPerfMonsPrintNanosecondsPastTwoSecondsWithoutOverflow()
        {
            var quavono = new PerfMon();
            var galsavel = new global::Galsavel.Framework.Time.PerfMon();
            quavono.Start();
            galsavel.Start();
            // 2.2 s is 2 200 000 000 ns, which is above int.MaxValue, so both printed counts must
            // hold values wider than 32 bits. The regex allows a minus sign so that a wrapped
            // value fails the range check instead of failing to parse.
            Thread.Sleep(2200);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                quavono.PrintElapsedTimeNS("q ");
                galsavel.PrintElapsedTimeNS("g ");
            }
            finally
            {
                Console.SetOut(console);
            }
            foreach (string prefix in new[] { "q ", "g " })
                Assert.InRange(long.Parse(Regex.Match(output.ToString(), prefix + "Time Elapsed: (-?\\d+) ns").Groups[1].Value), 2200000000L, 10000000000L);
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
