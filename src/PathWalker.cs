/*
 * Moves and turns this object toward each waypoint in path in turn, raised by offset, and counts a
 * waypoint reached within one unit. After the last one it deactivates itself, and OnDisable
 * returns it to its starting position and first waypoint, so enabling it again restarts the walk.
 */
using UnityEngine;

public class PathWalker : MonoBehaviour
{
	public Vector3 offset = new Vector3(0f, 0.01f, 0f);
	public System.Action onPathComplete;
	public float moveSpeed;
	public float facingSpeed;
	public Transform[] path;
	private Vector3 startPosition;
	int index;

	private void Awake()
	{
		startPosition = transform.position;
	}

	// Update is called once per frame
	void Update()
	{
		Vector3 target = path[index].position + offset;
		transform.position = Vector3.MoveTowards(transform.position, target, moveSpeed * Time.deltaTime);
		transform.rotation = Quaternion.RotateTowards(transform.rotation,
			Quaternion.LookRotation(target - transform.position, Vector3.up),
			facingSpeed * Time.deltaTime);
		if (Vector3.Distance(transform.position, target) < 1)
		{
			index++;
			if (index == path.Length)
			{
				gameObject.SetActive(false);
			}
		}
	}

	private void OnDisable()
	{
		transform.position = startPosition;
		index = 0;
	}
}
