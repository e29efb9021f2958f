/*
 * Lazily creates a single DebugGraph on its own GameObject; GetInstance relies on AddComponent
 * running Awake at once, which sets instance before it is returned.
 */
using UnityEngine;

public class DebugGraph : MonoBehaviour
{
	private static DebugGraph instance;
	public float shadowOffset = 1f;
	private static Material lineMaterial;
	public float SHADE_SCALE = 5f;

	public static DebugGraph GetInstance ()
	{
		if (!instance) {
			GameObject gameObject = new GameObject ("DebugGraph");
			gameObject.AddComponent<DebugGraph> ();
		}
		return instance;
	}

	public void AddData (float sample, int dataSet = 0)
	{
	}

	private void Awake ()
	{
		instance = this;
	}

	private void OnDestroy ()
	{
		// Clears the reference only if it still points to this object.
		if (instance == this) {
			instance = null;
		}
	}
}
