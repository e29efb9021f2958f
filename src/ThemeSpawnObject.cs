/*
 * Instantiates a prefab whose Resources path is chosen by the current theme, on enable or through
 * Spawn. It places the prefab under spawnParent or at this object's position.
 */
using UnityEngine;

public class ThemeSpawnObject : ThemeSelectObject
{
	public ThemeSelectString themeLoadPaths;
	public bool spawnOnEnable = false;
	/// <summary>
	/// With spawnOnce set, the spawned flag blocks every Spawn call after the first completed one.
	/// </summary>
	public bool spawnOnce = false;
	private bool spawned = false;
	public Transform spawnParent;

	void OnEnable()
	{
		if (spawnOnEnable)
		{
			Spawn();
		}
	}

	public void Spawn()
	{
		if (spawnOnce && spawned)
			return;
		GameObject spawnedObject = (GameObject) Instantiate(Resources.Load<GameObject>(Global.ResourceRoot + "/" + themeLoadPaths.result));

		Transform spawnObject = spawnedObject.transform;
		if (spawnParent)
		{
			// Setting parent keeps the world position, so localPosition is reset to put the object
			// at the parent's origin.
			spawnObject.parent = spawnParent;
			spawnObject.localPosition = Vector3.zero;
		}
		else
		{
			spawnObject.position = transform.position;
		}
		spawned = true;
	}
}
