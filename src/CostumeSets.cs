/*
 * Serialized asset that groups costumes into named sets, each with an icon and its own list of
 * items.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName="Costume Sets")]
public class CostumeSets : ScriptableObject
{
	public Set[] sets;
	
	[Serializable]
	public class Set
	{
		public string ID;
		public Sprite icon;
		
		public CostumeItemInfo[] items;
	}
}
