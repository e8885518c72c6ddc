/*
 * Exposes a 128 by 128 window of world tiles centred on the view point as a grid indexed 0 to 127,
 * for path finding; Translate and TranslateBack convert between world and grid coordinates, and
 * the indexer reads passability from the world's chunks.
 */
using System.Drawing;
using LudumDare.WorldState.Interface;

namespace LudemDare.Client.Protocol
{
    public class PathFindingView
    {
        private ILDWorldState FWorldState;
        
        private int FViewX;
        private int FViewY;

        private int FMinX;
        private int FMinY;
        private int FMaxX;
        private int FMaxY;

        public PathFindingView(ILDWorldState worldstate, int viewX, int viewY)
        {
            FWorldState = worldstate;
            FViewX = viewX;
            FViewY = viewY;
            
            FMinX = FViewX - 64;
            FMinY = FViewY - 64;

            FMaxX = FViewX + 64;
            FMaxY = FViewY + 64;
        }

        public Point Translate(int x, int y)
        {
            return new Point(x - FMinX, y - FMinY);
        }

        public Point TranslateBack(int x, int y)
        {
            return new Point(x + FMinX, y + FMinY);
        }

        public byte this[int x, int y]
        {
            get
            {
                x += FMinX;
                y += FMinY;

                // World positions are shifted by 32 before being split into 64-tile chunks, and
                // negative values that are no exact multiple of 64 are first lowered by 64 so they
                // reach a negative chunk index; for example world x -40 gives -8, then -72, chunk
                // -1 and tile -8 corrected to 56, while world x -96 gives -64, chunk -1 and tile 0.
                int chunkX = x + 32, chunkY = y + 32;
                if (chunkX % 64 < 0)
                    chunkX -= 64;
                if (chunkY % 64 < 0)
                    chunkY -= 64;

                int cx = chunkX / 64;
                int cy = chunkY / 64;
                int tx = chunkX % 64;
                int ty = chunkY % 64;

                if (tx < 0)
                    tx += 64;
                if (ty < 0)
                    ty += 64;

                var chunk = FWorldState.GetChunk(cx, cy);
                // A missing chunk reads as passability 0.
                if (chunk == null)
                    return 0;

                return FWorldState.GetChunk(cx, cy)[tx, ty].Passability;
            }
        }

        public int MaxX
        {
            get { return 128 - 1; }
        }

        public int MaxY
        {
            get { return 128 - 1; }
        }
    }
}
