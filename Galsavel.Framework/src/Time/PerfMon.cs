/*
 * Measures time with the Windows high-resolution performance counter, called through P/Invoke.
 * Start stores a counter reading in FStart. Each GetElapsedTime method reads the counter again
 * into FStop and divides the tick difference by the counter frequency, scaled to milliseconds,
 * microseconds or nanoseconds. FStart is never reset, so repeated reads all measure from the last
 * Start. The Print methods write those values to the console, and GetNS and GetUS convert the
 * current counter reading itself.
 */
using System;
using System.Runtime.InteropServices;

namespace Galsavel.Framework.Time
{
    ///
    ///    High performance timer
    ///
    public class PerfMon
    {
        //DllImport : Used to invoke functions in DLL.
        //QueryPerformanceCounter : High resolution time stamps.
        [DllImport( "kernel32.dll" )]
        static extern short QueryPerformanceCounter( ref long x );

        //QueryPerfomanceFrequency : Used to find the frequency of the clock.
        [DllImport( "kernel32.dll" )]
        static extern short QueryPerformanceFrequency( ref long x );

        private long FStart;
        private long FStop;

        public void Start()
        {
            FStart = 0;
            QueryPerformanceCounter( ref FStart );
        }

        // Get current time in Nano
        public static long GetNS()
        {
            long l_Time = 0;
            long l_Frequency = 0;
            QueryPerformanceCounter( ref l_Time );
            QueryPerformanceFrequency( ref l_Frequency );
            // Multiplying as a double before dividing keeps fractions of a tick; for example,
            // 20,000,000 ticks at 10,000,000 Hz gives 2,000,000,000 ns.
            return (long)( ( ( l_Time * 1000000000.0 ) / l_Frequency ) );
        }

        // Get current time in Micro
        public static long GetUS()
        {
            long l_Time = 0;
            long l_Frequency = 0;
            QueryPerformanceCounter( ref l_Time );
            QueryPerformanceFrequency( ref l_Frequency );
            return (long)( ( ( l_Time * 1000000.0 ) / l_Frequency ) );
        }

        public void PrintElapsedTimeMS( string prefix = "" )
        {
            // The cast truncates, so 12.9 ms prints as 12.
            int t = (int)this.GetElapsedTimeMS();
            System.Console.WriteLine( prefix + "Time Elapsed: " + t + " ms" );
        }

        public void PrintElapsedTimeUS( string prefix = "" )
        {
            int t = (int)this.GetElapsedTimeUS();
            System.Console.WriteLine( prefix + "Time Elapsed: " + t + " us" );
        }

        public void PrintElapsedTimeNS( string prefix = "" )
        {
            long t = (long)this.GetElapsedTimeNS();
            System.Console.WriteLine( prefix + "Time Elapsed: " + t + " ns" );
        }

        public double GetElapsedTimeMS()
        {
            FStop = 0;
            QueryPerformanceCounter( ref FStop );
            long rate = 0;
            QueryPerformanceFrequency( ref rate );
            // For example, a difference of 3,000,000 ticks at 10,000,000 Hz gives 300 ms.
            return ( ( ( FStop - FStart ) * 1000d ) / rate );
        }

        public double GetElapsedTimeUS()
        {
            FStop = 0;
            QueryPerformanceCounter( ref FStop );
            long rate = 0;
            QueryPerformanceFrequency( ref rate );
            return ( ( ( FStop - FStart ) * 1000000d ) / rate );
        }

        public double GetElapsedTimeNS()
        {
            FStop = 0;
            QueryPerformanceCounter( ref FStop );
            long rate = 0;
            QueryPerformanceFrequency( ref rate );
            return ( ( ( FStop - FStart ) * 1000000000d ) / rate );
        }
    }
}
