/*
 * Initializes the base season system with a save delegate that calls GameData.Save(true).
 */
using UnityEngine;

public class Seasons : SeasonsBase
{
	public static void Init()
	{
		SeasonsBase.Init(null, delegate { return GameData.Save(true); });
	}
}
