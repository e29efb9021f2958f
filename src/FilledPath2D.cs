/*
 * Treats the local positions of this object's children, in sibling order, as a polyline and draws
 * it on the world map split at a fill fraction: the walked part in the travelled color and the
 * rest in the upcoming color, or all of it in the locked color when nothing is filled.
 * GetLinePositionAt finds the world point at a given fraction of the length, and DrawLine also
 * records the end point and direction of the fill.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class FilledPath2D : MonoBehaviour
{
    private Vector3[] positions = new Vector3[0];
    private float totalLength;

    [System.NonSerialized]
    public Vector3 endPosition;
    [System.NonSerialized]
    public Vector3 endDirection;

    [SerializeField]
    [Range(0, 1)]
    float fill;

    bool setup;

    private void Awake()
    {
        if (!setup)
        {
            Setup();
        }
    }

    void Setup()
    {
        setup = true;
    }

    public void SetFill(float amt)
    {
        fill = Mathf.Clamp01(amt);
        DrawLine();
    }

    void DrawLine()
    {
        if (!setup)
        {
            Setup();
        }
        RefreshPositions();

        List<Vector3> progressLinePositions = new List<Vector3>();
        List<Vector3> lockedLinePositions = new List<Vector3>();

        float fillDistance = totalLength * fill;

        (fill != 0 ? progressLinePositions : lockedLinePositions).Add(positions[0]);
        int i = 0;
        while (i < positions.Length - 1)
        {
            if (fillDistance <= 0 || fill == 0)
            {
                lockedLinePositions.Add(positions[i + 1]);
                i++;
                continue;
            }
            float segLen = Vector3.Distance(positions[i], positions[i + 1]);
            // Vector3.Lerp clamps its fraction to 1, so a fully covered segment yields its far
            // point. Example: points (0,0), (4,0), (4,3) give length 7, fill 0.5 gives 3.5, and
            // the first segment yields (3.5,0), which ends the walked line and starts the
            // remaining one.
            Vector3 mid = Vector3.Lerp(positions[i], positions[i + 1], fillDistance / segLen);
            progressLinePositions.Add(mid);
            fillDistance -= segLen;
            if (fillDistance > 0)
            {
                i++;
                continue;
            }
            endPosition = transform.TransformPoint(mid);
            endDirection = positions[i + 1] - positions[i];
            // i is not advanced, so the next pass takes the fillDistance <= 0 branch and appends
            // the rest of the points to the remaining line.
            lockedLinePositions.Add(mid);
        }

        if (progressLinePositions.Count > 0)
        {
            WorldMap.instance.lineRenderer.AddLine(progressLinePositions.ToArray(), WorldMap.instance.travelledPathColor, 12);

            if (lockedLinePositions.Count > 0)
                WorldMap.instance.lineRenderer.AddLine(lockedLinePositions.ToArray(), WorldMap.instance.upcomingPathColor, 6);
        }
        else if (lockedLinePositions.Count > 0)
        {
            WorldMap.instance.lineRenderer.AddLine(lockedLinePositions.ToArray(), WorldMap.instance.lockedPathColor, 6);
        }

        if (!setup)
        {
            Setup();
        }
        RefreshPositions();
    }

    void RefreshPositions()
    {
        positions = new Vector3[transform.childCount];
        totalLength = 0;
        for (int i = 0; i < positions.Length; i++)
        {
            positions[i] = transform.GetChild(i).localPosition;
            if (i <= 0)
            {
                continue;
            }
            totalLength += Vector3.Distance(positions[i], positions[i - 1]);
        }
    }

    public Vector3 GetLinePositionAt(float fillAmt)
    {
        if (!setup)
        {
            Setup();
        }
        RefreshPositions();

        float fillDistance = totalLength * fillAmt;
        for (int i = 0; i < positions.Length - 1; i++)
        {
            float segLen = Vector3.Distance(positions[i], positions[i + 1]);
            Vector3 mid = Vector3.Lerp(positions[i], positions[i + 1], fillDistance / segLen);
            fillDistance -= segLen;
            if (fillDistance <= 0)
            {
                return transform.TransformPoint(mid);
            }
        }
        // Reached when the fraction lies past the end or there are fewer than two points.
        return Vector3.zero;
    }

    void OnDrawGizmosSelected()
    {
        for (int i = 0; i < positions.Length - 1; i++)
        {
            Gizmos.DrawLine(transform.TransformPoint(positions[i]), transform.TransformPoint(positions[i + 1]));
        }

        Gizmos.DrawSphere(endPosition, .1f);
    }
}
