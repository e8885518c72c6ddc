/*
 * Keeps a clock aligned with the server by estimating how far local PerfMon nanoseconds run ahead
 * of server time, then subtracting that offset. A ping is stamped with GetPingStart, and the reply
 * goes to SyncTimeTo, which averages the newest ten estimates. Before the first sync the offset is
 * zero.
 */
namespace LudumDare.Server.WorldState
{
    public static class WorldTime
    {
        /// <summary>
        /// Ring buffer of offset samples; its length sets how many are averaged.
        /// </summary>
        private static long[] FTimeOffsets = new long[10];
        private static long FTimeOffset = 0;
        private static int FOffsetIndex = 0;
        private static bool FLooped = false;
        public static long GetTimeNS()
        {
            return PerfMon.GetNS() - FTimeOffset;
        }

        public static double GetTimeS()
        {
            return GetTimeNS() / 1000000000.0;
        }

    	public static double DeltaTimeS(long time)
    	{
    		return (GetTimeNS() - time) / 1000000000.0;
    	}

    	public static long GetPingStart()
        {
            return PerfMon.GetNS();
        }

        public static void SyncTimeTo(long serverTime, long clientPingTime)
        {
            // Add a data point to the list
            long now = PerfMon.GetNS();
            long ping = now - clientPingTime;
            // Assumes the server stamped its time halfway through the round trip: with a 40 ms
            // ping, the server clock at completion is serverTime plus 20 ms.
            long serverTimeAtPingCompletion = serverTime + (ping / 2);
            FTimeOffsets[FOffsetIndex++] = now - serverTimeAtPingCompletion;

            if (FOffsetIndex >= FTimeOffsets.Length)
            {
                FOffsetIndex = 0;
                FLooped = true;
            }

            // We only have x Time offsets
            int entries = FLooped ? FTimeOffsets.Length : FOffsetIndex;

            // Now average it
            long sum = 0;
            for (int i = 0; i < entries; ++i)
            {
                sum += FTimeOffsets[i];
            }
            FTimeOffset = sum / entries;
        }
    }
}
