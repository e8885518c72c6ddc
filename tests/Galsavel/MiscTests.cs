/*
 * Checks assorted Galsavel helpers: the loggers and Dev's message routing, the Mersenne Twister
 * and seed and shuffle helpers, bit and flag tests, Pnt and Rect conversions, path and string-byte
 * helpers, and the PerfMon timer. Tests that change Dev's static listener or debug path, or that
 * write temporary files, restore or delete them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Galsavel.Framework;
using Galsavel.Framework.BitOps;
using Galsavel.Framework.Integration;
using Galsavel.Framework.IO;
using Galsavel.Framework.Random;
using Galsavel.Framework.Text;
using Galsavel.Framework.Time;
using Xunit;

namespace Tests.Galsavel
{
    public class MiscTests
    {
        [Fact]
        public void FileLoggerWritesPrefixedLinesAndReopensAfterClose()
        {
            // A GUID in the name keeps parallel runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "galsavel-log-" + Guid.NewGuid().ToString("N") + ".log");
            try
            {
                var log = new FileLogger(file);
                log.WriteLine("plain {0}", 1);
                log.WriteLine(LogType.Warning, "careful");
                log.WriteLine(LogType.Warning, "careful");
                log.Write(LogType.Error, "broken");
                log.Close();
                log.WriteLine("again");
                log.Close();
                // Expected output: the repeated warning appears once and the error is indented
                // eight spaces against the warning's four. Write adds no newline, so "again" joins
                // the error's line. Writing after Close reopens the file and appends rather than
                // overwriting.
                Assert.Equal("plain 1" + Environment.NewLine + "    [WARNING] careful" + Environment.NewLine + "        [ERROR] broken" + "again" + Environment.NewLine,
                    File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DuplicateWarningsAreDroppedOnlyWhileFiltering()
        {
            var filtered = new CaptureLogger(true);
            foreach (string w in new[] { "Missing a", "Missing a", "Missing b" }) filtered.WriteLine(LogType.Warning, w);
            filtered.WriteLine(LogType.Error, "Missing a");
            filtered.WriteLine(LogType.Error, "Missing a");
            // Four lines: the repeated warning is dropped (two of three warnings kept), but both
            // identical errors are written.
            Assert.Equal(4, filtered.Lines.Count);
            filtered.FilterDuplicateWarnings = false;
            filtered.WriteLine(LogType.Warning, "Missing a");
            // With filtering off, a warning already seen is written again.
            Assert.Equal(5, filtered.Lines.Count);
        }

        [Fact]
        public void DevWritesToItsListenerOrThroughDevLoggerToTheDebugLog()
        {
            string file = Path.Combine(Path.GetTempPath(), "galsavel-dev-" + Guid.NewGuid().ToString("N") + ".log");
            var capture = new CaptureLogger();
            Logger old = Dev.Listener;
            try
            {
                Dev.Listener = capture;
                Dev.WriteLine(LogType.Error, "code {0}", 7);
                // Through a listener, Dev writes the same eight-space error indent the loggers
                // use.
                Assert.True(capture.Has("        [ERROR] code 7"));

                Dev.Listener = null;
                Dev.SetDebugPath(file);
                Dev.WriteLine(LogType.Warning, "to the debug log");
                // With no listener, Dev writes to the file set by SetDebugPath, prefixing each
                // line with a date, a time with milliseconds, a '#' and five spaces.
                Assert.Matches(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d\.\d{3}# {5}\[WARNING\] to the debug log", File.ReadAllText(file));
            }
            finally
            {
                Dev.Listener = old;
                Dev.SetDebugPath(string.Empty);
                File.Delete(file);
            }
        }

        [Fact]
        public void MersenneTwisterIsMT19937AndRepeatsBySeed()
        {
            // The first MT19937 outputs for seeds 5489 and 1 are 3499211612 and 1791095845.
            Assert.Equal((int)(3499211612u >> 1), new MersenneTwister(5489).Next());
            Assert.Equal((int)(1791095845u >> 1), new MersenneTwister(1).Next());

            MersenneTwister a = new MersenneTwister(-12345), b = new MersenneTwister(-12345);
            for (int i = 0; i < 2000; i++)
            {
                double d = a.NextDouble();
                Assert.Equal(d, b.NextDouble());
                // NextDouble stays below 1, Next(min, max) excludes max, and Next(n) gives 0 to
                // n-1.
                Assert.InRange(d, 0, 0.9999999999);
                Assert.InRange(a.Next(-5, 5), -5, 4);
                Assert.InRange(a.Next(3), 0, 2);
                // b repeats a's calls so both generators stay on the same sequence; otherwise the
                // next NextDouble comparison would fail.
                b.Next(-5, 5);
                b.Next(3);
            }
            // An empty range returns its minimum, and the full int range neither overflows nor
            // reaches int.MaxValue.
            Assert.Equal(int.MinValue, a.Next(int.MinValue, int.MinValue));
            Assert.InRange(a.Next(int.MinValue, int.MaxValue), int.MinValue, int.MaxValue - 1);
        }

        [Fact]
        public void SeedsAndShufflesAreDeterministic()
        {
            Assert.Equal(SeedGenerator.GetSeed(7, 3), SeedGenerator.GetSeed(7, 3));
            Assert.NotEqual(SeedGenerator.GetSeed(7, 3), SeedGenerator.GetSeed(7, 2));
            Assert.NotEqual(SeedGenerator.GetSeed(7, 0), SeedGenerator.GetSeed(8, 0));
            Assert.NotEqual(0, SeedGenerator.GetSeed(7, 31));
            // Index 31 still gives a nonzero seed, and indexes 0 and 32 differ, so the index is
            // not reduced modulo 32.
            Assert.NotEqual(SeedGenerator.GetSeed(7, 0), SeedGenerator.GetSeed(7, 32));
            Assert.NotEqual(SeedGenerator.GetSeed(7, 5), SeedGenerator.GetSeed(7, 5 | 1L << 32)); // the upper half counts

            List<int> x = Enumerable.Range(0, 50).ToList(), y = Enumerable.Range(0, 50).ToList(), z = Enumerable.Range(0, 50).ToList();
            x.Shuffle(99);
            y.Shuffle(new MersenneTwister(99));
            z.Shuffle();
            // Shuffle with a seed matches Shuffle with a MersenneTwister built from that seed.
            Assert.Equal(x, y);
            Assert.NotEqual(Enumerable.Range(0, 50), x);
            // The unseeded overload still keeps each element exactly once.
            Assert.Equal(Enumerable.Range(0, 50), z.OrderBy(i => i));
        }

        [Fact]
        public void BitsAndFlags()
        {
            byte b = 0x10;
            Bits.Set(ref b, 0x05, true);
            Assert.Equal(0x15, b);
            Bits.Set(ref b, 0x11, false);
            // 0x10 | 0x05 = 0x15; clearing 0x11 from 0x15 leaves 0x04.
            Assert.Equal(0x04, b);
            // IsSet needs every bit of the mask: 6 lacks bit 0 of mask 3, 7 has both, and 0x81
            // lacks the 0x02 of 0x82. The object overload works on enum values, where 6 contains
            // 2.
            Assert.False(Flags.IsSet(6, 3));
            Assert.True(Flags.IsSet(7, 3));
            Assert.True(Flags.IsSet((byte)0x81, 0x80));
            Assert.False(Flags.IsSet((byte)0x81, 0x82));
            Assert.True(Flags.IsSet((object)(DayOfWeek)6, (object)(DayOfWeek)2));
        }

        [Fact]
        public void PntConvertsAndCompares()
        {
            var p = new Pnt(3, 4);
            Assert.Equal(new Pnt(3, 4), (Pnt)new System.Drawing.Point(3, 4));
            Assert.Equal(new Microsoft.Xna.Framework.Point(3, 4), (Microsoft.Xna.Framework.Point)p);
            Assert.True(p == (Pnt)new Microsoft.Xna.Framework.Point(3, 4) && p != new Pnt(3, 5));
            Assert.Equal(new Pnt(5, 2), p + new System.Drawing.Size(2, -2));
            Assert.Equal(new Pnt(2, 1), new Pnt(0x00010002)); // x in the low word
            // 0x00010002 gives X 2 and Y 1; 0xFFFEFFFF splits into signed 16-bit halves -1 (low)
            // and -2 (high).
            Assert.Equal(new Pnt(-1, -2), new Pnt(unchecked((int)0xFFFEFFFF)));
            Assert.True(Pnt.Empty.IsEmpty);
            // Rounds to nearest: 1.6 to 2 and -3.4 to -3.
            Assert.Equal(new Pnt(2, -3), Pnt.Round(new System.Drawing.PointF(1.6f, -3.4f)));
            Assert.Equal("{X=3,Y=4}", p.ToString());
            // Rect equality compares all four fields; here only the height differs.
            Assert.NotEqual(new Rect(1, 2, 3, 4), (Rect)new System.Drawing.Rectangle(1, 2, 3, 5));
        }

        [Fact]
        public void PathHelperAndStringBytes()
        {
            char s = Path.DirectorySeparatorChar;
            // The result uses the platform separator; GetFullPath resolves ".." against the base
            // path.
            Assert.Equal(".." + s + "d" + s + "e.txt", PathHelper.MakeRelativePath("/a/b/c/", "/a/b/d/e.txt"));
            Assert.Equal(s + "a" + s + "c", PathHelper.GetFullPath("/a/b", "../c"));
            Assert.Throws<ArgumentNullException>(() => PathHelper.MakeRelativePath("", "/a"));

            byte[] bytes = "héllo".ToByteArray();
            // é takes two bytes, so five characters give six, and ToText decodes them back.
            Assert.Equal(6, bytes.Length);
            Assert.Equal("héllo", bytes.ToText());
        }

        [Fact]
        public void PerfMonMeasuresElapsedTime()
        {
            var perf = new PerfMon();
            long ns = PerfMon.GetNS();
            perf.Start();
            Thread.Sleep(30);
            double ms = perf.GetElapsedTimeMS();
            // At least 25 ms after a 30 ms sleep, with a wide upper bound for slow machines.
            Assert.InRange(ms, 25, 5000);
            // Read after the millisecond value, so it is at least ms * 1000.
            Assert.InRange(perf.GetElapsedTimeUS(), ms * 1000, 5e6);
            Assert.InRange(PerfMon.GetNS() - ns, 25e6, 5e9);
            // GetUS and GetNS agree: the microsecond reading falls between the earlier nanosecond
            // reading over 1000 and five seconds later.
            Assert.InRange(PerfMon.GetUS(), ns / 1000, ns / 1000 + 5e6);
        }
    }
}
