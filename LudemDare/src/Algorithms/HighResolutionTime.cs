/*
 * Measures elapsed seconds with the Windows performance counter: the static constructor reads the
 * tick frequency once, Start stores the current tick count, and GetTime divides the ticks passed
 * since then by that frequency.
 */
using System.Runtime.InteropServices;

namespace Algorithms
{
  public static class HighResolutionTime
  {
    private static long mStartCounter;

    private static long mFrequency;

    [DllImport("Kernel32.dll")]
    private static extern bool QueryPerformanceCounter(out long perfcount);

    [DllImport("Kernel32.dll")]
    private static extern bool QueryPerformanceFrequency(out long freq);

    static HighResolutionTime()
    {
      HighResolutionTime.QueryPerformanceFrequency(out HighResolutionTime.mFrequency);
    }

    public static void Start()
    {
      HighResolutionTime.QueryPerformanceCounter(out HighResolutionTime.mStartCounter);
    }

    public static double GetTime()
    {
      long perfcount;
      HighResolutionTime.QueryPerformanceCounter(out perfcount);
      long elapsed = perfcount - HighResolutionTime.mStartCounter;
      // For example, 3,000,000 ticks at a frequency of 10,000,000 per second give 0.3 seconds.
      return (double) elapsed / (double) HighResolutionTime.mFrequency;
    }
  }
}
