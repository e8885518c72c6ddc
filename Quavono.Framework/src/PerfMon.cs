/// <summary>
/// Times code with the Windows high-resolution performance counter. Start stores a counter reading
/// in FStart, and each GetElapsedTime call takes a new reading into FStop and divides the tick
/// difference by the counter frequency, scaled to ms, µs or ns; the Print methods write that value
/// to the console. The static GetNS, GetUS and GetMS convert the raw counter reading itself, which
/// means something only as the difference between two calls.
/// </summary>
public class PerfMon
{
    long FStart = 0;
    long FStop;

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    extern static short QueryPerformanceCounter(ref long x);

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    extern static short QueryPerformanceFrequency(ref long x);


    public void Start()
    {
        FStart = 0;
        QueryPerformanceCounter(ref FStart);
    }

    public static long GetNS()
    {
        long ctr = 0;
        long freq = 0;

        PerfMon.QueryPerformanceCounter(ref ctr);
        PerfMon.QueryPerformanceFrequency(ref freq);

        // Example: 30,000,000 ticks at 10,000,000 Hz gives 3,000,000,000 ns; converting to double
        // first keeps ctr × 10^9 from overflowing a long.
        return (long)(((double)ctr * 1000000000.0) / freq);
    }

    public static long GetUS()
    {
        long ctr = 0;
        long freq = 0;

        PerfMon.QueryPerformanceCounter(ref ctr);
        PerfMon.QueryPerformanceFrequency(ref freq);

        return (long)(((double)ctr * 1000000.0) / freq);
    }

    public static long GetMS()
    {
        long ctr = 0;
        long freq = 0;

        PerfMon.QueryPerformanceCounter(ref ctr);
        PerfMon.QueryPerformanceFrequency(ref freq);

        return (long)(((double)ctr * 1000.0) / freq);
    }



    public void PrintElapsedTimeMS(string prefix = "")
    {
        // The cast to int drops the fraction; before any Start, FStart is 0 and the time counts
        // from counter zero.
        int elapsed = (int)GetElapsedTimeMS();
        System.Console.WriteLine(prefix + "Time Elapsed: " + elapsed + " ms");
    }

    public void PrintElapsedTimeUS(string prefix = "")
    {
        int elapsed = (int)GetElapsedTimeUS();
        System.Console.WriteLine(prefix + "Time Elapsed: " + elapsed + " us");
    }

    public void PrintElapsedTimeNS(string prefix = "")
    {
        // Kept as a long, since nanoseconds pass int's limit after about 2.1 seconds.
        long elapsed = (long)GetElapsedTimeNS();
        System.Console.WriteLine(prefix + "Time Elapsed: " + elapsed + " ns");
    }



    public double GetElapsedTimeMS()
    {
        long freq = 0;
        FStop = 0;
        QueryPerformanceCounter(ref FStop);
        QueryPerformanceFrequency(ref freq);
        return ((FStop - FStart) * 1000.0) / freq;
    }

    public double GetElapsedTimeUS()
    {
        long freq = 0;
        FStop = 0;
        QueryPerformanceCounter(ref FStop);
        QueryPerformanceFrequency(ref freq);
        return ((FStop - FStart) * 1000000.0) / freq;
    }

    public double GetElapsedTimeNS()
    {
        long freq = 0;
        FStop = 0;
        QueryPerformanceCounter(ref FStop);
        QueryPerformanceFrequency(ref freq);
        return ((FStop - FStart) * 1000000000.0) / freq;
    }
}
