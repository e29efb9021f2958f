/*
 * Points this transform at a named scene object each LateUpdate until the game or a cutscene
 * starts, then restores the original local rotation and turns itself off. It only tracks for
 * driver 0, and it also turns off when no object with the target name exists.
 */
using UnityEngine;

public class DriverHeadLook : MonoBehaviour 
{
    public string targetName = string.Empty;

	Transform target;

	Transform xForm;

	Quaternion startRotation;

	void Awake()
	{
		xForm = transform;
		startRotation = xForm.localRotation;
	}

	private void OnEnable()
	{
		if( GameData.GetDriver() != 0 )
		{
			DisableHeadTracking();
			return;
		}

		// Tracking is skipped if the game has already started when the component is enabled.
		if( GameManager.gameStarted )
		{
			DisableHeadTracking();
			return;
		}

		Cutscene.onCutSceneStarted += DisableHeadTracking;
	}

	private void OnDisable()
	{
		Cutscene.onCutSceneStarted -= DisableHeadTracking;
	}

	void Start()
	{
        // A missing object leaves target null, which disables the component in its first
        // LateUpdate.
        GameObject go = GameObject.Find(targetName);
        if (go != null)
            target = GameObject.Find(targetName).transform;
	}

	void LateUpdate()
	{
		if( GameManager.gameStarted )
			DisableHeadTracking();

		// No target
		if( target == null )
		{ enabled = false; return; }

		xForm.LookAt( target );
	}

	void DisableHeadTracking()
	{
		xForm.localRotation = startRotation;
		enabled = false;
	}
}
