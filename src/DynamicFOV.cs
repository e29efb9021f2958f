/*
 * Keeps fovHeight units framed at the target's depth along the view axis, clamped to minFov and
 * maxFov; the cockpit camera carries it together with Lookat.
 */
using UnityEngine;

public class DynamicFOV : MonoBehaviour
{
	Camera myCamera;
	Lookat lookAt;

	public Transform target;

	Transform xForm;

	public float fovHeight = 2;
	public float minFov = 35;
	public float maxFov = 65;

   void Awake()
   {
		xForm = transform;

      myCamera = GetComponent<Camera>();

      // With no target assigned, it borrows the target of a Lookat on the same object as it stands
      // at Awake.
      if (target == null)
		{
			lookAt = GetComponent<Lookat>();

			if (lookAt != null)
			{
				target = lookAt.target;
			}
      }
   }

   void LateUpdate()
   {
      UpdatFieldOfView();
   }

   void UpdatFieldOfView()
   {
		Vector3 vectorToTarget = target.position - xForm.position;

		float distanceToTarget = Vector3.Dot(vectorToTarget, xForm.forward);

		float angle = Mathf.Atan(fovHeight * 0.5f / distanceToTarget);

		myCamera.fieldOfView = angle * 2 * Mathf.Rad2Deg;

		if (myCamera.fieldOfView > maxFov)
		{
			myCamera.fieldOfView = maxFov;
		}
      
      else if (myCamera.fieldOfView < minFov)
		{
			myCamera.fieldOfView = minFov;
		}
   }
}
