/*
 * Builds one 64 by 64 tile grid at construction, seeded from the world seed and the chunk ID. Four
 * buildings are laid out, one per 32 by 32 quadrant. Each tile inside a building section then
 * becomes wall, door, box, cupboard or floor, and every other tile is grass or dirt from Perlin
 * noise sampled at world coordinates, so terrain continues across chunk borders.
 */
using System;
using LudumDare.Random;
using Galsavel.Framework.Random;
using LudumDare.WorldState.Interface;
using System.Collections.Generic;
using System.Drawing;

namespace LudemDare.Client.Protocol
{
    public class Chunk
    {
        protected ILDWorldState FWorldState;
        protected long FID;
        protected int FX;
        protected int FY;

        private int FBuildingMinSize = 11;
        private TileState[,] FTiles = new TileState[Constants.ChunkWidth, Constants.ChunkHeight];

        public Chunk(ILDWorldState worldstate, long id, int x, int y)
        {
            FWorldState = worldstate;
            FID = id;
            FX = x;
            FY = y;
            Generate();
        }

        /// <summary>
        /// All choices draw from one generator in a fixed order, buildings first and then tiles row
        /// by row, so reordering any draw changes every chunk's layout for a given seed.
        /// </summary>
        private void Generate()
        {
            var rnd = new MersenneTwister(SeedGenerator.GetSeed(FWorldState.WorldSeed, FID));

            // Generate random number of buildings
            // Generate random size for every building.
            // Generate random "Sections" for every building.
            // Mark the tiles in Section walkable/passable.

            // Generate Perlin Surface
            var perlin = new Perlin();
            perlin.Seed = FWorldState.WorldSeed;

            int buildings = 4;
            List<Building> buildingsList = new List<Building>();

            int left = 0;
            int top = 0;
            for (int i = 0; i < buildings; i++)
            {
                // Each building gets one to three sections; left and top visit (0,0), (32,0),
                // (0,32) and (32,32).
                buildingsList.Add(new Building(rnd, rnd.Next(1, 4), left, top, 32, 32, this.FBuildingMinSize));
                left += 32;
                if (left >= Constants.ChunkWidth)
                {
                    left = 0;
                    top += 32;
                }
            }

            float zoomfactor = 10.302036f;

            for (int y = 0; y < Constants.ChunkHeight; ++y)
            {
                for (int x = 0; x < Constants.ChunkWidth; ++x)
                {
                    TileState? tile = null;
                    // Within a building the first section containing the tile decides it, which
                    // matters on shared wall lines; the breaks leave only the section loop, so
                    // later buildings are still checked.
                    foreach (var building in buildingsList)
                    {
                        foreach (var section in building.Sections)
                        {
                            if (section.Rectangle.Contains(x, y))
                            {
                                // Edge tiles that match any of the building's doors become clear,
                                // including doors on walls shared by two sections.
                                if (PointOnEdge(section.Rectangle, x, y))
                                {
                                    foreach (var door in building.Doors)
                                        if (door.X == x && door.Y == y)
                                        {
                                            tile = new TileState(TileType.StoneFloor);
                                            break;
                                        }
                                    if (tile != null)
                                        break;

                                    tile = new TileState(TileType.StoneWall);
                                    break;
                                }

                                // floor
                                if (PointOnEdge(section.Rectangle, x, y - 1) && rnd.NextDouble() < 0.2)
                                {
                                    tile = new TileState(TileType.Table);
                                    break;
                                }

                                if (rnd.NextDouble() < 0.01)
                                {
                                    tile = new TileState(TileType.Shelves);
                                    break;
                                }

                                tile = new TileState(TileType.StoneFloor);
                                break;
                            }
                        }
                    }

                    if (tile == null)
                    {
                        if (perlin.GetValue((FX * Constants.ChunkWidth + (float)x) / zoomfactor, (FY * Constants.ChunkHeight + (float)y) / zoomfactor, 0) > 0)
                            tile = new TileState(TileType.Grass);
                        else
                            tile = new TileState(TileType.Dirt);
                    }                    

                    TileState ts = tile.Value;
                    // Every tile, grass and dirt included, gets a variation from 0 to 3.
                    ts.Variation = rnd.Next(4);
                    FTiles[x, y] = ts;
                }
            }
        }

        /// <summary>
        /// Converts world to local tile coordinates: in chunk X -1, world x -10 becomes 54.
        /// </summary>
        public Point PositionInChunk(int x, int y)
        {
            return new Point(x - FX * Constants.ChunkWidth, y - FY * Constants.ChunkHeight);
        }

        /// <summary>
        /// Right and Bottom are exclusive, hence the - 1.
        /// </summary>
        private bool PointOnEdge(Rectangle rect, int x, int y)
        {
            if (rect.X == x || rect.Y == y || rect.Right - 1 == x || rect.Bottom - 1 == y)
                return true;
            return false;
        }

        #region Properties

        public TileState this[int x, int y]
        {
            get { return FTiles[x, y]; }
        }

        public long ID
        {
            get { return FID; }
        }

        public int Width
        {
            get { return FTiles == null ? 0 : FTiles.GetLength(0); }
        }

        public int Height
        {
            get { return FTiles == null ? 0 : FTiles.GetLength(1); }
        }

        #endregion
    }
}
