/*
 * Keeps this object at a fixed offset from another object found by name, searching again each
 * frame until that object exists.
 */
using UnityEngine;

public class OffsetFromOtherTransform : MonoBehaviour
{
    public Vector3 offset;
    public string otherName = string.Empty;

    Transform target;
    bool targetFound;

    Transform xform;

    void Awake()
    {
        xform = transform;
    }

    void Start()
    {
        GameObject gO = GameObject.Find(otherName);

        if (gO != null)
        {
            target = gO.transform;
            targetFound = true;
        }
    }

    void Update()
    {
        if (!targetFound)
        {
            GameObject gO = GameObject.Find(otherName);

            if (gO != null)
            {
                target = gO.transform;
                targetFound = true;
            }

            // The first frame a target is found only records it, and following starts on the next
            // frame.
            return;
        }

        xform.position = target.position + offset;
    }
}
