using System;
using System.Linq;
using UnityEngine;

namespace Draranor
{
	/// <summary>
	/// The world map's milestones, loaded from &lt;ResourceRoot&gt;/MapMilestoneSet like the other data sets.
	/// </summary>
	[CreateAssetMenu(fileName = "MapMilestoneSet")]
	public class MapMilestoneInfoSet : ScriptableObject
	{
		private static MapMilestoneInfoSet _instance;

		public static MapMilestoneInfoSet instance
		{
			get
			{
				// Loaded lazily on first access and cached until the asset is destroyed.
				if (_instance == null)
				{
					_instance = Resources.Load<MapMilestoneInfoSet>(Global.ResourceRoot + "/MapMilestoneSet");
				}
				return _instance;
			}
		}

		public MapMilestone[] data = new MapMilestone[0];

		/// <summary>
		/// Kept in distance order (milestones at the same distance keep their order), so the searches
		/// below can take the first match.
		/// </summary>
		private void OnEnable()
		{
			data = data == null ? new MapMilestone[0] : data.OrderBy(milestone => milestone.unlockDistance).ToArray();
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// The milestones of one road: from its start (included) up to its end (excluded), so a
		/// milestone on a location belongs to the road that leaves it.
		/// </summary>
		public MapMilestone[] GetMilestonesInRange(float from, float to)
		{
			return Array.FindAll(data, milestone => milestone.unlockDistance >= from && milestone.unlockDistance < to);
		}

		/// <summary>
		/// The first milestone still ahead of distance, or null when all have been passed. One exactly
		/// at distance counts as passed.
		/// </summary>
		public MapMilestone GetNextMilestone(float distance)
		{
			return Array.Find(data, milestone => milestone.unlockDistance > distance);
		}
	}
}
