using System;

namespace LudumDare.WorldState.Interface
{
	public enum TileType
	{
		Dirt,
		Grass,
		StoneFloor,
		StoneWall,
		Table,
		Shelves,
		None
	};

	public struct TileState
	{
		private TileType FIndex;
		private int FVariation;

		public TileState(int index)
		{
			FIndex = (TileType)index;
			FVariation = 0;
		}
		public TileState(TileType tileType)
		{
			FIndex = tileType;
			FVariation = 0;
		}
		/// <summary>
		/// 0 if no passing tiles, otherwise 1 or greater
		/// 1 is normal, 3 is may not diagonal pass, etc
		/// </summary>
		public byte Passability
		{
			get
			{
				if(FIndex == TileType.Table || FIndex == TileType.Shelves || FIndex == TileType.StoneWall)
				{
					return 0;
				}
				else
				{
					return 1;
				}
			}
		}

		public int Index
		{
			get
			{
				return (int)FIndex;
			}
		}

		public TileType Type
		{
			get
			{
				return FIndex;
			}
		}
		/// <summary>
		/// Used to make tiles less dull, such as different ground textures
		/// </summary>
		public int Variation
		{
			get
			{
				return FVariation;
			}
			set
			{
				FVariation = value;
			}
		}
	}
}
