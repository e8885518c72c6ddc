/*
 * Holds the client-side copy of one entity as last reported by the server and turns its start
 * point, target and start time into a moving position. Update stores the server fields and marks
 * the path stale. Progress is called with the time and a reference position. It rebuilds the path
 * through the world state and advances it only when the entity's start point is near that
 * reference. Position, direction and activity are read from the WalkPath, with fixed fallbacks
 * before the first Update creates it.
 */
using System;
using LudumDare.WorldState.Interface;
using System.Drawing;
using LudumDare.Server.WorldState;

namespace LudemDare.Client.Protocol
{
    public class Entity : IEntity
    {
        /// <summary>
        /// Half-width of the square around the reference point in Progress. The checks are strict,
        /// so only start points fewer than 40 units away on both axes are advanced.
        /// </summary>
        private const int RANGE = 40;

        private ILDWorldState FWorldState;
        /// <summary>
        /// Null until the first Update. While it is null, the getters below fall back to -1, 0 or
        /// Direction.None.
        /// </summary>
        private WalkPath FPath;

        private int FID;
        private int FRed;
        private int FGreen;
        private int FBlue;

        private long FChunkID;

        private long FStartTime;
        private int FStartX;
        private int FStartY;
        private int FTargetX;
        private int FTargetY;

        /// <summary>
        /// Cleared by every Update so that the next in-range Progress asks the world state for a
        /// new path.
        /// </summary>
        private bool FPathInitialized = false;
        /// <summary>
        /// Set once, so ResetStartTime is applied with the server start time only on the first path
        /// calculation. Later recalculations keep whatever start time CalculatePath leaves on the
        /// path.
        /// </summary>
        private bool FStartTimeReset = false;

        private int FHitPoints = 100;
        private int FMaxHitPoints = 100;

        private object FClientData;

        private long FChatMessageTime;
        private string FChatMessage;

        private long FLastAttackTime;
        private Direction FAttackDirection;
        private AttackType FAttackType;

        private long FLastStateChange;
        private EntityState FEntityState;

        public Entity(ILDWorldState worldstate)
        {
            FWorldState = worldstate;
            FClientData = null;
        }

        /// <summary>
        /// Overwrites every server-reported field. The path object is created only on the first
        /// call, at the reported start point and with this type's Speed. Afterwards it is reused
        /// and only flagged for recalculation; FStartX and FStartY are stored but are not written
        /// into an existing path here.
        /// </summary>
        public void Update(int id, long chunkid, int startX, int startY, int endX, int endY, long startTime, int red, int green, int blue, long chatMessageTime, string chatMessage, long lastAttackTime, Direction attackDirection, AttackType attackType, long lastStateChange, EntityState entityState, int hitpoints, int maxhitpoints)
        {
            FID = id;
            FRed = red;
            FGreen = green;
            FBlue = blue;
            FHitPoints = hitpoints;
            FMaxHitPoints = maxhitpoints;

            FChunkID = chunkid;

            FStartX = startX;
            FStartY = startY;
            FStartTime = startTime;

            FTargetX = endX;
            FTargetY = endY;

            if (FPath == null)
            {
                FPath = new WalkPath(Speed, FStartX, FStartY);
            }

            FPathInitialized = false;

            FChatMessageTime = chatMessageTime;
            FChatMessage = chatMessage;

            FLastAttackTime = lastAttackTime;
            FAttackDirection = attackDirection;
            FAttackType = attackType;

            FLastStateChange = lastStateChange;
            FEntityState = entityState;
        }

        /// <summary>
        /// Advances the path to time, but only for an entity whose reported start lies inside the
        /// RANGE square around (x, y). Example: with x = 100, FStartX from 61 to 139 qualifies,
        /// while 60 or 140 does not, and the entity then keeps its last position. The path is
        /// recalculated lazily here, once per Update, rather than in Update itself.
        /// </summary>
        public void Progress(long time, int x, int y)
        {
            if (FStartX < x + RANGE && FStartX > x - RANGE && FStartY < y + RANGE && FStartY > y - RANGE)
            {
                if (!FPathInitialized)
                {
                    // CalculatePath receives the existing path and may return a different object,
                    // so the field is reassigned.
                    FPath = FWorldState.CalculatePath(FPath, FTargetX, FTargetY);
                    if (!FStartTimeReset)
                    {
                        FPath.ResetStartTime(FStartTime);
                        FStartTimeReset = true;
                    }
                    FPathInitialized = true;
                }

                FPath.Progress(time);
            }
        }

        /// <summary>
        /// Distance per second handed to WalkPath, which divides segment length by it. Subclasses
        /// may override it, but it is read only when the path is first created.
        /// </summary>
        protected virtual float Speed
        {
            get { return 5.0f; }
        }

        public double TimeSinceLastAttack
        {
            get { return WorldTime.DeltaTimeS(FLastAttackTime); }
        }

        public double TimeSinceLastStateChange
        {
            get { return WorldTime.DeltaTimeS(FLastStateChange); }
        }

        public double TimeSinceLastMating
        {
            // No mating time is tracked for this entity, so this always reports zero.
            get { return 0; }
        }

        public AttackType AttackType
        {
            get { return FAttackType; }
        }

        public EntityState EntityState
        {
            get { return FEntityState; }
        }

        public int HitPoints
        {
            get { return FHitPoints; }
        }

        public int MaxHitPoints
        {
            get { return FMaxHitPoints; }
        }

        public virtual int Type
        {
            // Base entities report the player type; subclasses can override Type and IsEnemy.
            get { return (int)EntityTypes.PLAYER; }
        }

        public virtual bool IsEnemy
        {
            get { return false; }
        }

        public int ID
        {
            get { return FID; }
        }

        public bool Active
        {
            get 
            {
                if (FPath == null)
                {
                    return false;
                }
                else
                {
                    return FPath.Active; 
                }
            }
        }

        public int X
        {
            get {
                if (FPath == null)
                {
                    return -1;
                }
                else
                {
                    return FPath.X;
                }
            }
        }

        public int Y
        {
            get
            {
                if (FPath == null)
                {
                    return -1;
                }
                else
                {
                    return FPath.Y;
                }
            }
        }

        public float FractionX
        {
            get
            {
                if (FPath == null)
                {
                    return 0;
                }
                else
                {
                    return FPath.FractionX;
                }
            }
        }

        public float FractionY
        {
            get
            {
                if (FPath == null)
                {
                    return 0;
                }
                else
                {
                    return FPath.FractionY;
                }
            }
        }

        public Direction Direction
        {
            get
            {
                if (FPath == null)
                {
                    return Direction.None;
                }
                else
                {
                    return FPath.Direction;
                }
            }
        }

        public Direction ShootingDirection
        {
            get
            {
                return FAttackDirection;
            }
        }

        public object ClientData
        {
            get
            {
                return FClientData;
            }
            set
            {
                FClientData = value;
            }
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

        public Color Color
        {
            // Color.FromArgb throws ArgumentException if any stored component lies outside 0 to
            // 255.
            get{ return Color.FromArgb(FRed, FGreen, FBlue); }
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
                // Integer division by 10^9 truncates the nanosecond difference to whole seconds,
                // so the message shows until 20 full seconds have passed. Example: 19.9 s
                // truncates to 19, so the message still shows.
                long delta = (WorldTime.GetTimeNS() - FChatMessageTime) / 1000000000;
                return delta < 20;
            }
        }
    }
}
