/*
 * Only stores an integer touchID on its GameObject; it has no behaviour.
 */
using UnityEngine;

public class Touchable : MonoBehaviour {
	public int touchID;



}
