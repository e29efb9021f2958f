/*
 * Sets theObject's active state to state when the game starts, while this component is enabled.
 */
using UnityEngine;

public class EnableObjectOnGameStart : MonoBehaviour
{
	public GameObject theObject;

	public bool state = true;

	private void OnEnable()
	{
		GameManager.onGameStarted += EnableObject;
	}

	private void OnDisable()
	{
		GameManager.onGameStarted -= EnableObject;
	}

	void EnableObject()
	{
		theObject.SetActive( state );
	}
}
