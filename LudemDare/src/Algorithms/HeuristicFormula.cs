/*
 * Lists selectable distance heuristics for pathfinding, with fixed values from 1 to 6.
 */
namespace Algorithms
{
    public enum HeuristicFormula
    {
        Manhattan = 1,
        MaxDXDY = 2,
        DiagonalShortCut = 3,
        Euclidean = 4,
        EuclideanNoSQR = 5,
        Custom1 = 6
    }
}
