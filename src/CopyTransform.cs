using UnityEngine;

public class CopyTransform : MonoBehaviour {

	public Transform target;
	public string targetName;
	
	public bool copyRotation = true;
	public bool copyPosition = true;
	
	public Vector3 offset = Vector3.zero;
	
	private Transform xForm;

	void Awake()
	{
		xForm = transform;
	}
	
	void Start()
	{
		// A target set in the inspector wins over a lookup by name.
		if (target == null && !string.IsNullOrEmpty (targetName)) {
			GameObject obj = GameObject.Find (targetName);
			target = (obj != null) ? obj.transform : null;
		}
	}

	// Update is called once per frame
	void LateUpdate () {
		if (target == null) {
			// Keep trying to aquire the target in case we're copying over scenes.
			if (!string.IsNullOrEmpty(targetName)) {
				GameObject obj = GameObject.Find(targetName);
				target = (obj != null) ? obj.transform : null;
			}
			// No copying happens on a frame without a target, so the object stays where it was
			// until the target is found.
			return;
		}
			
		if(copyPosition)
			xForm.position = target.position + offset;
		if (copyRotation)
			xForm.rotation = target.rotation;
	}
}
