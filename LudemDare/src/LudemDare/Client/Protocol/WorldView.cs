/*
 * Presents the world around one entity as a view for game code, with coordinates relative to the
 * view origin FX, FY. Tile lookups turn a relative position into a chunk and a tile within that
 * 64-tile chunk from the ClientWorldState. Entity queries, moves and attacks add the origin and
 * delegate to the same world state. Position, size, colours, chat text and fractions are fixed at
 * construction. Hit points, attack and state timing, and client data are read live from the world
 * state.
 */
using System;
using System.Collections.Generic;
using LudumDare.WorldState.Interface;

namespace LudemDare.Client.Protocol
{
    public class WorldView : IWorldView
    {
        private ClientWorldState FWorldState;
        private Direction FDirection;
        private int FID;
        private int FX;
        private int FY;
        private int FWidth;
        private int FHeight;
        private float FFractionX;
        private float FFractionY;

        private int FRed;
        private int FGreen;
        private int FBlue;

        private long FChatMessageTime;
        private string FChatMessage;
        private bool FActive;

        /// <summary>
        /// One shared instance, returned for every tile in a chunk the world state does not have.
        /// </summary>
        private static TileState FMissingTile = new TileState(TileType.None);

        public WorldView(ClientWorldState worldstate, int id, int x, int y, int width, int height, float fractionX, float fractionY, Direction direction, bool active, int red, int green, int blue, long chatMessageTime, string chatMessage)
        {
            FWorldState = worldstate;
            FID = id;
            FX = x;
            FY = y;
            FWidth = width;
            FHeight = height;
            FFractionX = fractionX;
            FFractionY = fractionY;
            FDirection = direction;

            FActive = active;

            FRed = red;
            FGreen = green;
            FBlue = blue;

            FChatMessageTime = chatMessageTime;
            FChatMessage = chatMessage;
        }

        public IEnumerable<IEntity> GetEntities(int x, int y)
        {
            // Relative (x, y) becomes world (FX + x, FY + y).
            return FWorldState.GetEntities(FX + x, FY + y);
        }

        public TileState this[int x, int y]
        {
            get 
            {
                // The +32 shift makes chunk 0 span coordinates -32 to 31. C# division and
                // remainder truncate toward zero, so a negative value with a nonzero remainder is
                // first moved down by 64 to make the division land in the lower chunk. The
                // remainder is then wrapped into 0 to 63. Example: x + FX = -40 gives lx = -8,
                // shifted to -72, so cx = -1 and tx = -8 + 64 = 56.
                int lx = x + FX + 32;
                int ly = y + FY + 32;

                if (lx % 64 < 0)
                {
                    lx -= 64;
                }

                if (ly % 64 < 0)
                {
                    ly -= 64;
                }

                int cx = lx / 64;
				int cy = ly / 64;

                int tx = lx % 64;
				int ty = ly % 64;

                if (tx < 0)
                {
                    tx += 64;
                }

                if (ty < 0)
                {
                    ty += 64;
                }

			    Chunk chunk = FWorldState.GetChunk(cx, cy);

				// A missing chunk yields the shared empty tile rather than null.
				if (chunk == null)
				{
                    return FMissingTile;
				}

                return chunk[tx, ty];

            }
        }

        public double TimeSinceLastAttack
        {
            get { return FWorldState.TimeSinceLastAttack; }
        }

        public double TimeSinceLastStateChange
        {
            get { return FWorldState.TimeSinceLastStateChange; }
        }

        public double TimeSinceLastMating
        {
            get { return FWorldState.TimeSinceLastMating; }
        }

        public AttackType AttackType
        {
            get { return FWorldState.AttackType; }
        }

        public EntityState EntityState
        {
            get { return FWorldState.EntityState; }
        }

        public void MoveTo(int x, int y)
        {
            // The relative target is converted to world coordinates before the world state handles
            // it; Attack below does the same.
            FWorldState.MoveTo(FX + x, FY + y);
        }

        public void Attack(int x, int y)
        {
            FWorldState.Attack(FX + x, FY + y);
        }

        public void SendChatMessage(string message)
        {
            FWorldState.SendChatMessage(message);
        }

        public bool IsEnemy
        {
            get { return false; }
        }

        public int WorldX
        {
            get { return FX; }
        }

        public int WorldY
        {
            get { return FY; }
        }

        public int Width
        {
            get { return FWidth; }
        }

        public int Height
        {
            get { return FHeight; }
        }

        public int HitPoints
        {
            get { return FWorldState.HitPoints; }
        }

        public int MaxHitPoints
        {
            get { return FWorldState.MaxHitPoints; }
        }

        public float FractionX
        {
            get { return FFractionX; }
        }

        public float FractionY
        {
            get { return FFractionY; }
        }

        public Direction Direction
        {
            get { return FDirection; }
        }

        public Direction ShootingDirection
        {
            get { return FWorldState.AttackDirection; }
        }

        public int Red
        {
            get { return FRed; }
        }

        public int Green
        {
            get { return FGreen; }
        }

        public int Blue
        {
            get { return FBlue; }
        }

        public System.Drawing.Color Color
        {
            get { return System.Drawing.Color.FromArgb(FRed, FGreen, FBlue); }
        }

        public string ChatMessage
        {
            get
            {
                return FChatMessage;
            }
        }

        public bool ShowChatMessage
        {
            get
            {
                // Same truncating 20-second test as in Entity, applied to the time captured when
                // this view was built.
                long delta = (LudumDare.Server.WorldState.WorldTime.GetTimeNS() - FChatMessageTime) / 1000000000;
                return delta < 20;
            }
        }

        public bool Active
        {
            get { return FActive; }
        }

        /// <summary>
        /// X and Y give the view origin, so the view acts as an entity located at its origin.
        /// </summary>
        public int X
        {
            get { return WorldX; }
        }

        public int Y
        {
            get { return WorldY; }
        }

        /// <summary>
        /// Reads and writes go straight to the world state, so the value lives there rather than in
        /// the view.
        /// </summary>
        public object ClientData
        {
            get
            {
                return FWorldState.ClientData;
            }
            set
            {
                FWorldState.ClientData = value;
            }
        }

        /// <summary>
        /// Always reports the player type and, through IsEnemy, never an enemy.
        /// </summary>
        public int Type
        {
            get { return (int)EntityTypes.PLAYER; }
        }

        public int ID
        {
            get { return FID; }
        }
    }
}
