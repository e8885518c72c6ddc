namespace LudumDare.WorldState.Interface
{
	/// <summary>
	/// Values of IEntity.Type: players are 0, an enemy is 1 plus its own type.
	/// </summary>
	public enum EntityTypes
	{
		PLAYER = 0
	}

	public interface IPlayer : IEntity
	{
	}

	public interface IEnemy : IEntity
	{
	}
}
