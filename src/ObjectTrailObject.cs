/*
 * Animates one pooled trail object. Init returns it to the pool if no collider lies below;
 * otherwise it gives the object a random mesh and scale and grows it in. With a lifeTime above -1,
 * it waits that long and then shrinks out before being released, unless the driver is resting.
 */
using System.Collections;
using UnityEngine;

public class ObjectTrailObject : MonoBehaviour
{
    public float scalingSpeed;

    [Range(0.0f, 1.0f)]
    public float scaleVariance;
    public Mesh[] meshVariants;

    Transform xForm;
    Transform meshRoot;

    [Tooltip("The time until the object despawns. A value of -1 denotes no despawn.")]
    public float lifeTime = -1;

    ObjectTrail trail;

    void Awake()
    {
        xForm = transform;
        meshRoot = xForm.Find("Mesh");
    }

    public void Init(ObjectTrail t)
    {
        trail = t;

        if (!Physics.Raycast(xForm.position, Vector3.down))
        {
            trail.pool.ReleaseObject(gameObject);
            return;
        }

        meshRoot.GetComponent<MeshFilter>().mesh = meshVariants[Random.Range(0, meshVariants.Length)];

        if (scaleVariance > 0.0f)
        {
            // A scale of 2 with a variance of 0.25 gives a uniform scale between 1.5 and 2.5.
            float variance = xForm.localScale.x * scaleVariance;
            xForm.localScale = Vector3.one * (xForm.localScale.x + Random.Range(-variance, variance));
        }

        StartCoroutine(ScaleIn());
    }

    IEnumerator ScaleIn()
    {
        float scaleValue = 0.0f;
        while (scaleValue < 1.0f)
        {
            // At a scalingSpeed of 2 this takes about half a second, and the last step can
            // overshoot 1.
            scaleValue += Time.deltaTime * scalingSpeed;
            meshRoot.localScale = Vector3.one * scaleValue;

            yield return null;
        }

        if (lifeTime > -1.0f)
        {
            yield return new WaitForSeconds(lifeTime);
            StartCoroutine(ScaleOut());
        }
    }

    IEnumerator ScaleOut()
    {
        // When the driver is resting, the object stays at full size and is not released here.
        if (trail.driver.rested)
        {
            yield break;
        }

        float scaleValue = 0.0f;
        while (scaleValue < 1.0f)
        {
            scaleValue += Time.deltaTime * scalingSpeed;
            meshRoot.localScale = Vector3.one * (1.0f - scaleValue);

            yield return null;
        }

        trail.pool.ReleaseObject(this.gameObject);
    }
}
