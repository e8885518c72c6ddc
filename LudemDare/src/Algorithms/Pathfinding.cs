/*
 * Defines node states as distinct powers of two, plus a callback signature that reports a node's
 * coordinates, its predecessor, its state and its costs.
 */
namespace Algorithms
{
    public enum PathFinderNodeType
    {
        Start = 1,
        End = 2,
        Open = 4,
        Close = 8,
        Current = 16,
        Path = 32
    }

    public delegate void PathFinderDebugHandler(int fromX, int fromY, int x, int y, PathFinderNodeType type, int totalCost, int cost);
}
