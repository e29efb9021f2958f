using System;
using UnityEngine;

namespace Draranor
{
	/// <summary>
	/// A reward on the world map, met when the player's total distance passes unlockDistance.
	/// </summary>
	[Serializable]
	public class MapMilestone
	{
		/// <summary>
		/// The map's marker templates are children in this order (WorldMap copies child (int)type).
		/// </summary>
		public enum Type
		{
			Coins,
			Costume,
			Vehicle,
			Armor,
			Shields,
			LMG,
			Rockets,
		}

		[Tooltip("The amount for coins and power-ups, or the id of the vehicle or costume.")]
		public string value;
		public Type type;
		public float unlockDistance;

		private MapMilestone()
		{
		}

		public MapMilestone(string value, Type type, float unlockDistance)
		{
			this.value = value;
			this.type = type;
			this.unlockDistance = unlockDistance;
		}
	}
}
