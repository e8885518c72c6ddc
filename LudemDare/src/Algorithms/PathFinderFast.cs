/*
 * A* search over the 128 by 128 grid of a PathFindingView, whose values are passabilities: 0
 * blocks, and a higher value costs more to enter. FindPath returns the nodes from end back to
 * start, both included, or null when the end lies outside the grid, no path exists or more than
 * SearchLimit nodes were closed. Formula and HeuristicEstimate pick the estimate and its weight,
 * Diagonals allows the four diagonal steps (HeavyDiagonals makes them cost 2.41 times a straight
 * one), PunishChangeDirection charges a turn one extra step, TieBreaker prefers nodes near the
 * straight line from start to end, ReopenCloseNodes lets a cheaper way reopen a closed node, and
 * DebugProgress and DebugFoundPath report the search and the found path through PathFinderDebug.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using LudemDare.Client.Protocol;

namespace Algorithms
{
    public struct PathFinderNode
    {
        public int X;
        public int Y;
    }

    public class PathFinderFast
    {
        /// <summary>
        /// The first four entries are straight steps and the last four are diagonal, so step &lt; 4
        /// marks a straight step, and looping over only four entries drops the diagonals.
        /// </summary>
        private static readonly int[,] FSteps = { { 0, -1 }, { 1, 0 }, { 0, 1 }, { -1, 0 }, { 1, -1 }, { 1, 1 }, { -1, 1 }, { -1, -1 } };

        private PathFindingView FGrid;

        public PathFinderFast(PathFindingView grid)
        {
            FGrid = grid;
        }

        public event PathFinderDebugHandler PathFinderDebug;

        public HeuristicFormula Formula { get; set; } = HeuristicFormula.Manhattan;
        public bool Diagonals { get; set; } = true;
        public bool HeavyDiagonals { get; set; }
        public int HeuristicEstimate { get; set; } = 2;
        public bool PunishChangeDirection { get; set; }
        public bool TieBreaker { get; set; }
        public int SearchLimit { get; set; } = 2000;
        public bool DebugProgress { get; set; }
        public bool ReopenCloseNodes { get; set; }
        public bool DebugFoundPath { get; set; }

        public List<PathFinderNode> FindPath(Point start, Point end)
        {
            // MaxX and MaxY are the highest indices, so a MaxX of 127 gives a width of 128.
            int width = FGrid.MaxX + 1;
            int height = FGrid.MaxY + 1;
            if (!new Rectangle(0, 0, width, height).Contains(start) || !new Rectangle(0, 0, width, height).Contains(end))
                return null;

            double diagonalCost = HeavyDiagonals ? 2.41 : 1;
            // Every per-cell array is indexed by y * width + x; for example, (3, 2) in a width of
            // 128 is 259.
            double[] g = new double[width * height];
            int[] parent = new int[width * height];
            int[] stepIn = new int[width * height];
            byte[] state = new byte[width * height]; // 0 unseen, 1 open, 2 closed
            // A binary heap of (f, cell) pairs. A cell may sit in it several times, and its stale
            // entries are skipped once the cell is closed.
            List<KeyValuePair<double, int>> open = new List<KeyValuePair<double, int>>();

            int startIndex = start.Y * width + start.X;
            int endIndex = end.Y * width + end.X;
            // The start is its own parent, which is how the path walk recognises the end of the
            // chain.
            parent[startIndex] = startIndex;
            // A value of -1 means there is no incoming direction, so the first move never pays the
            // turn penalty.
            stepIn[startIndex] = -1;
            state[startIndex] = 1;
            Push(open, 0, startIndex);
            Report(DebugProgress, start.X, start.Y, start.X, start.Y, PathFinderNodeType.Start, 0, 0);
            Report(DebugProgress, end.X, end.Y, end.X, end.Y, PathFinderNodeType.End, 0, 0);

            int closed = 0;
            while (open.Count > 0)
            {
                int index = Pop(open);
                // Later entries for a cell that is already closed carry an equal or higher f and
                // are dropped here.
                if (state[index] == 2)
                    continue;
                state[index] = 2;
                int x = index % width, y = index / width;
                Report(DebugProgress, parent[index] % width, parent[index] / width, x, y, PathFinderNodeType.Close, (int)(g[index] + Estimate(x, y, start, end, diagonalCost)), (int)g[index]);

                // The goal is tested when it is closed, not when first opened, so a cheaper route
                // found in the meantime still replaces its parent.
                if (index == endIndex)
                {
                    List<PathFinderNode> path = new List<PathFinderNode>();
                    for (int i = endIndex; ; i = parent[i])
                    {
                        path.Add(new PathFinderNode { X = i % width, Y = i / width });
                        Report(DebugFoundPath, parent[i] % width, parent[i] / width, i % width, i / width, PathFinderNodeType.Path, (int)g[i], (int)g[i]);
                        if (i == startIndex)
                            return path;
                    }
                }

                // Only closed non-end cells count. With a limit of 2000, the 2001st such cell ends
                // the search with null.
                if (++closed > SearchLimit)
                    return null;

                for (int step = 0; step < (Diagonals ? 8 : 4); step++)
                {
                    int nx = x + FSteps[step, 0], ny = y + FSteps[step, 1];
                    if (nx < 0 || ny < 0 || nx >= width || ny >= height)
                        continue;
                    int cost = FGrid[nx, ny];
                    if (cost == 0)
                        continue;

                    // A straight step costs the entered cell's value, and a diagonal costs that
                    // value times diagonalCost; for example, a cell of 3 reached diagonally with
                    // HeavyDiagonals costs 7.23.
                    double newG = g[index] + (step < 4 ? cost : cost * diagonalCost);
                    // A turn adds the entered cell's value again, so turning into a cell of 3
                    // costs 6 instead of 3.
                    if (PunishChangeDirection && stepIn[index] >= 0 && stepIn[index] != step)
                        newG += cost;

                    int next = ny * width + nx;
                    // Skips a cell, open or closed, that is already reached at an equal or lower
                    // cost.
                    if (state[next] != 0 && g[next] <= newG)
                        continue;
                    if (state[next] == 2 && !ReopenCloseNodes)
                        continue;

                    g[next] = newG;
                    parent[next] = index;
                    stepIn[next] = step;
                    // The cell is pushed again with its lower f, and its older heap entry is later
                    // skipped at the closed check.
                    state[next] = 1;
                    double f = newG + Estimate(nx, ny, start, end, diagonalCost);
                    Push(open, f, next);
                    Report(DebugProgress, x, y, nx, ny, PathFinderNodeType.Open, (int)f, (int)newG);
                }
            }
            return null;
        }

        private double Estimate(int x, int y, Point start, Point end, double diagonalCost)
        {
            // Only the distance to the end counts; start is used only by the tie breaker.
            int dx = Math.Abs(x - end.X), dy = Math.Abs(y - end.Y);
            double h;
            switch (Formula)
            {
                case HeuristicFormula.MaxDXDY:
                    h = Math.Max(dx, dy);
                    break;
                case HeuristicFormula.DiagonalShortCut:
                    // For example, dx 5 and dy 2 with diagonalCost 1 give 2 + 3 = 5.
                    h = diagonalCost * Math.Min(dx, dy) + Math.Abs(dx - dy);
                    break;
                case HeuristicFormula.Euclidean:
                    h = Math.Sqrt(dx * dx + dy * dy);
                    break;
                case HeuristicFormula.EuclideanNoSQR:
                    h = dx * dx + dy * dy;
                    break;
                case HeuristicFormula.Custom1:
                    h = Math.Max(dx, dy) + Math.Min(dx, dy) / 2.0;
                    break;
                default:
                    h = dx + dy;
                    break;
            }
            // Manhattan with dx 3, dy 4 and the default weight 2 gives 14. A weight above 1 can
            // overestimate, so the path found may not be the cheapest.
            h *= HeuristicEstimate;

            if (TieBreaker)
            {
                // the cross product grows with the distance from the straight line start to end
                h += Math.Abs((x - end.X) * (start.Y - end.Y) - (start.X - end.X) * (y - end.Y)) * 0.001;
            }
            return h;
        }

        private void Report(bool enabled, int fromX, int fromY, int x, int y, PathFinderNodeType type, int totalCost, int cost)
        {
            // An event is raised only when its flag is set and a handler is attached.
            if (enabled && PathFinderDebug != null)
                PathFinderDebug(fromX, fromY, x, y, type, totalCost, cost);
        }

        // binary heap ordered by the first value
        private static void Push(List<KeyValuePair<double, int>> heap, double f, int index)
        {
            heap.Add(new KeyValuePair<double, int>(f, index));
            // Sifts up: the parent of slot i is slot (i - 1) / 2, and swapping stops once the
            // parent's key is not greater.
            for (int i = heap.Count - 1; i > 0 && heap[(i - 1) / 2].Key > heap[i].Key; i = (i - 1) / 2)
            {
                KeyValuePair<double, int> temp = heap[i];
                heap[i] = heap[(i - 1) / 2];
                heap[(i - 1) / 2] = temp;
            }
        }

        private static int Pop(List<KeyValuePair<double, int>> heap)
        {
            // The caller guarantees a non-empty heap. The last entry moves to the root and sinks
            // to its smaller child until neither child is smaller.
            int result = heap[0].Value;
            heap[0] = heap[heap.Count - 1];
            heap.RemoveAt(heap.Count - 1);
            for (int i = 0; ; )
            {
                int smallest = i;
                if (2 * i + 1 < heap.Count && heap[2 * i + 1].Key < heap[smallest].Key)
                    smallest = 2 * i + 1;
                if (2 * i + 2 < heap.Count && heap[2 * i + 2].Key < heap[smallest].Key)
                    smallest = 2 * i + 2;
                if (smallest == i)
                    return result;
                KeyValuePair<double, int> temp = heap[i];
                heap[i] = heap[smallest];
                heap[smallest] = temp;
                i = smallest;
            }
        }
    }
}
