/* Stand-in for the kernel32 and ws2_32 entry points that Quavono.Framework.WinApi and the
 * PerfMon classes declare, for Mono on Linux. */
#include <time.h>
#include <stdint.h>
int QueryPerformanceCounter(int64_t *value)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*value = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}
int QueryPerformanceFrequency(int64_t *value)
{
	*value = 1000000000;
	return 1;
}
