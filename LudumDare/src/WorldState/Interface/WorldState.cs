/*
 * Declares the shared contract between the world and its client. Enums cover attacks, directions
 * and entity states, and IEntity is a read-only description of things in the world. IWorldState
 * handles session actions such as login, chat and revive, and IWorldView is the entity the player
 * acts through.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LudumDare.WorldState.Interface
{
	public enum AttackType
	{
		Shoot,
		Mate
	};


public static class Constants
{
	public const int ChunkWidth = 64;
	public const int ChunkHeight = 64;
}
/// <summary>
/// None means no direction; the other eight run clockwise from north.
/// </summary>
public enum Direction
{
	None,
	N,
	NE,
	E,
	SE,
	S,
	SW,
	W,
	NW
};
public enum EntityState
{
	Normal,
	Hit,
	Dying,
	SkillSource
}

public interface IEntity
{
	bool Active
	{
		get;
	}
	int X
	{
		get;
	}
	int Y
	{
		get;
	}
	float FractionX
	{
		get;
	}
	float FractionY
	{
		get;
	}
	Direction Direction
	{
		get;
	}
	Direction ShootingDirection
	{
		get;
	}
	EntityState EntityState
	{
		get;
	}
	AttackType AttackType
	{
		get;
	}
	/// <summary>
	/// The only settable IEntity member, letting a client attach its own per-entity data.
	/// </summary>
	object ClientData
	{
		get;
		set;
	}
	int Red
	{
		get;
	}
	int Green
	{
		get;
	}
	int Blue
	{
		get;
	}
	Color Color
	{
		get;
	}
	/// <summary>
	/// Characters will say things like /e dances, time will control expiration of these messages, so use ShowChatMessage
	/// </summary>
	string ChatMessage
	{
		get;
	}
	bool ShowChatMessage
	{
		get;
	}
	bool IsEnemy
	{
		get;
	}
	/// <summary>
	/// Used to describe images
	/// 0 = eagle
	/// 1 = chipmunk
	/// 2 = icsquirrel
	/// 3 = chippy
	/// 4 = 1fps ic squirrel
	/// </summary>
	int Type
	{
		get;
	}

	double TimeSinceLastAttack
	{
		get;
	}
	double TimeSinceLastStateChange
	{
		get;
	}
	double TimeSinceLastMating
	{
		get;
	}
	int HitPoints
	{
		get;
	}
	int MaxHitPoints
	{
		get;
	}
	int ID
	{
		get;
	}
}

public interface IWorldState
{
	void SetScreenSize(int width, int height);

	void SendChatMessage(string message);

	void Login(Guid id);

	IWorldView CurrentView
	{
		get;
	}

	bool Ready
	{
		get;
	}

	void Revive();
}
/// <summary>
/// Because it extends IEntity, the view is itself an entity, with position, health and state
/// alongside the player's actions.
/// </summary>
public interface IWorldView : IEntity
{
	void MoveTo(int x, int y);
	void Attack(int x, int y);
	void SendChatMessage(string message);

	IEnumerable<IEntity> GetEntities(int x, int y);
	/// <summary>
	/// TileState is a struct, so this hands out a copy; setting its Variation leaves the world's
	/// tile unchanged.
	/// </summary>
	TileState this[int x, int y]
	{
		get;
	}
	int WorldX
	{
		get;
	}
	int WorldY
	{
		get;
	}
}
}
