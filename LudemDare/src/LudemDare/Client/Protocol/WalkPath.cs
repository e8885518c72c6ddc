/*
 * Moves a position along a list of waypoints at a fixed speed, driven by absolute timestamps
 * divided by 10^9 into seconds. Callers add points, set the start time, then call Progress
 * repeatedly. Progress walks whole segments while time remains and stores the leftover as a
 * sub-point offset in FractionX and FractionY. FUsedTime counts only completed segments, so each
 * call recomputes the partial step from the last reached point. NextWalkPath and ResetStartTime
 * hand a walk in progress to a new path or restart its clock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LudumDare.WorldState.Interface;

namespace LudemDare.Client.Protocol
{
    public class WalkPath
    {
        /// <summary>
        /// Seconds at which walking began.
        /// </summary>
        private double FStartTime = 0;
        /// <summary>
        /// Seconds spent on completed segments since FStartTime.
        /// </summary>
        private double FUsedTime = 0;
        /// <summary>
        /// Time the last waypoint was reached, set to FStartTime + FUsedTime as segments complete.
        /// </summary>
        private double FLastTime = 0;
        private Point FPos;
        /// <summary>
        /// Offset from FPos toward the next point in world units, not a 0 to 1 ratio.
        /// </summary>
        private float FFractionX = 0;
        private float FFractionY = 0;
        /// <summary>
        /// Index of the last waypoint reached. The walk is active while a later point exists.
        /// </summary>
        private int FIndex = 0;
        private List<Point> FPoints = new List<Point>();
        private Point FEndPos;
        private Point FStartPos;
        private Direction FDirection;
        private float FSpeed = 5;

        public WalkPath(float speed)
        {
            FPos = new Point(0, 0);
            FStartPos = FPos;
            FEndPos = FPos;
            FSpeed = speed;
        }

        public WalkPath(float speed, int x, int y)
        {
            FPos = new Point(x, y);
            FStartPos = FPos;
            FEndPos = FPos;
            FSpeed = speed;
        }

        /// <summary>
        /// Builds a path that starts at the current position with the same speed. While still
        /// mid-walk, it carries over the fractional offset and the last-waypoint time and seeds the
        /// new path with the current waypoint. Otherwise the new path starts empty at time.
        /// </summary>
        public WalkPath NextWalkPath(long time)
        {
            double ptime = ((double)time / 1e9);

            WalkPath path = new WalkPath(FSpeed);
            path.FPos = FPos;
            path.FStartPos = FPos;

            if (FIndex + 1 < FPoints.Count)
            {
                path.FFractionX = FFractionX;
                path.FFractionY = FFractionY;
                path.FStartTime = FLastTime;
                path.FLastTime = FLastTime;
                path.AddPoint(FPoints[FIndex]);
            }
            else
            {
                path.FStartTime = ptime;
                path.FLastTime = ptime;
            }

            return path;
        }

        /// <summary>
        /// Restarts the clock at time and discards completed-segment time. FPos is taken from the
        /// point at the old index before the index returns to 0, so the next Progress measures time
        /// from the first point.
        /// </summary>
        public void ResetStartTime(long time)
        {
            double ptime = ((double)time / 1e9);
            FStartTime = ptime;
            FLastTime = ptime;
            FUsedTime = 0;

            if (FIndex < FPoints.Count)
            {
                FPos = FPoints[FIndex];
            }

            FIndex = 0;
        }

        public void AddPoint(Point point)
        {
            FPoints.Add(point);
            // The most recently added point becomes the end position.
            FEndPos = point;
        }

        public long StartTime
        {
            get
            {
                // Converts the stored seconds back to the caller's 10^9-scaled units; any fraction
                // below one unit is truncated.
                return (long)(FStartTime * 1e9);
            }
        }

        public int StartX
        {
            get
            {
                return FStartPos.X;
            }
        }

        public int StartY
        {
            get
            {
                return FStartPos.Y;
            }
        }

        public int EndX
        {
            get
            {
                return FEndPos.X;
            }
        }

        public int EndY
        {
            get
            {
                return FEndPos.Y;
            }
        }

        public int X
        {
            get
            {
                return FPos.X;
            }
        }

        public int Y
        {
            get
            {
                return FPos.Y;
            }
        }

        public float FractionX
        {
            get
            {
                return FFractionX;
            }
        }

        public float FractionY
        {
            get
            {
                return FFractionY;
            }
        }

        private double Dist(Point a, Point b)
        {
            double dx = (b.X - a.X);
            double dy = (b.Y - a.Y);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private double Floor(double value)
        {
            if (value < 0)
            {
                return Math.Ceiling(value);
            }
            else
            {
                return Math.Floor(value);
            }
        }

        /// <summary>
        /// Compares coordinates only, so any slope maps to one of eight directions, and a smaller Y
        /// counts as north. Example: (0,0) to (5,-1) gives NE, and equal points give None.
        /// </summary>
        public static Direction CalcDirection(Point from, Point to)
        {
            if (from.X < to.X)
            {
                if (from.Y > to.Y)
                {
                    return Direction.NE;
                }
                else if (from.Y < to.Y)
                {
                    return Direction.SE;
                }
                else
                {
                    return Direction.E;
                }
            }
            else if (from.X > to.X)
            {
                if (from.Y > to.Y)
                {
                    return Direction.NW;
                }
                else if (from.Y < to.Y)
                {
                    return Direction.SW;
                }
                else
                {
                    return Direction.W;
                }
            }
            else
            {
                if (from.Y > to.Y)
                {
                    return Direction.N;
                }
                else if (from.Y < to.Y)
                {
                    return Direction.S;
                }
            }

            return Direction.None;
        }

        /// <summary>
        /// Direction of the segment now being walked, or None once the last point is reached. This
        /// getter does not read FDirection.
        /// </summary>
        public Direction Direction
        {
            get
            {
                if (FIndex + 1 < FPoints.Count)
                {
                    return CalcDirection(FPoints[FIndex], FPoints[FIndex + 1]);
                }
                else
                {
                    return Direction.None;
                }
            }
        }

        public bool Active
        {
            get
            {
                return FIndex + 1 < FPoints.Count;
            }
        }

        /// <summary>
        /// Example: points (0,0) and (10,0), speed 5, start time 0. At time 1·10^9 one second is
        /// left but the segment needs 2 s, so the else branch stops halfway with FractionX = 5 − 0
        /// = 5. At 3·10^9 the segment fits, FIndex becomes 1, FPos is (10,0) and the fractions
        /// reset.
        /// </summary>
        public void Progress(long time)
        {
            if (FIndex + 1 >= FPoints.Count)
            {
                FDirection = Direction.None;
                return;
            }

            double timeLeft = ((double)time / 1e9) - FStartTime - FUsedTime;

            while (timeLeft > 0 && FIndex + 1 < FPoints.Count)
            {
                Point from = FPoints[FIndex];
                Point to = FPoints[FIndex + 1];

                FDirection = CalcDirection(from, to);

                double dist = Dist(from, to);
                double stepTime = dist / FSpeed;
				
				// Strict comparison: a step that uses exactly the remaining time stays on the
				// segment with the full offset instead of advancing.
				if (stepTime < timeLeft)
				{
					timeLeft -= stepTime;
                    FUsedTime += stepTime;
					
					FPos = FPoints[++FIndex];
					FFractionX = 0;
					FFractionY = 0;
                    FLastTime = FStartTime + FUsedTime;
				}
				else
				{
					double dx = (to.X - from.X);
					double dy = (to.Y - from.Y);
					
					double fraction = timeLeft / stepTime;
					
					double newX = (from.X + dx * fraction);
					double newY = (from.Y + dy * fraction);

                    // Difference of absolute values, with the sign flipped for a negative newX.
                    // Example: from -3 toward 0, halfway gives newX = -1.5, so 1.5 − 3 = -1.5,
                    // flipped to 1.5.
                    FFractionX = (float)(Math.Abs(newX) - Math.Abs(from.X));
                    if (newX < 0)
                    {
                        FFractionX *= -1;
                    }

                    FFractionY = (float)(Math.Abs(newY) - Math.Abs(from.Y));
                    if (newY < 0)
                    {
                        FFractionY *= -1;
                    }
					break;
                }
            }
        }
    }
}
