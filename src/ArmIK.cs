using UnityEngine;

/// <summary>
/// Keeps a rider's upper arm reaching for a grip (the steering wheel or handlebar) while riding.
/// The rider switches it off when an animation drives the arms or when thrown out.
/// </summary>
public class ArmIK : MonoBehaviour
{
    public Transform target;
    [Tooltip("The bone's local axis that runs down the arm.")]
    public Vector3 armAxis = Vector3.right;

    void LateUpdate()
    {
        if (target == null)
            return;

        Vector3 along = transform.rotation * armAxis;
        transform.rotation = Quaternion.FromToRotation(along, target.position - transform.position) * transform.rotation;
    }
}
