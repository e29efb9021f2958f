using UnityEngine;

/// <summary>
/// Turns this object to face target every frame; with damping above zero it turns there smoothly.
/// </summary>
public class Lookat : MonoBehaviour
{
    public Transform target;
    public float damping;

    void LateUpdate()
    {
        if (target == null)
            return;

        if (damping <= 0f)
        {
            transform.LookAt(target);
            return;
        }

        Quaternion wanted = Quaternion.LookRotation(target.position - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, wanted, damping * Time.deltaTime);
    }
}
