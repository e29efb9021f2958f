/*
 * Small maths helpers: inclusive (Within) and exclusive (Between) range checks, evenly spaced
 * points on a circle, and weighted random index selection.
 */
using UnityEngine;

public static class MathS
{
    #region Misc

    /// <summary>
    /// Within includes both bounds while Between excludes them: 5 is within 5..10 but not between.
    /// </summary>
    public static bool Within(int value, int min, int max) {
        return value >= min && value <= max;
    }

    public static bool Between(int value, int min, int max) {
        return value > min && value < max;
    }

    public static bool Within(float value, float min, float max) {
        return value >= min && value <= max;
    }

    public static bool Between(float value, float min, float max) {
        return value > min && value < max;
    }

    public static bool Within(byte value, byte min, byte max) {
        return value >= min && value <= max;
    }

    public static bool Between(byte value, byte min, byte max) {
        return value > min && value < max;
    }

    public static Vector3[] GetSampledCircle(int sampleCount, float radius) {
        return GetSampledCircle(new Vector3[sampleCount], radius);
    }

    public static Vector3[] GetSampledCircle(Vector3[] buffer, float radius) {
        // Four samples give a step of π/2, placing points at (r,0,0), (0,0,r), (-r,0,0) and
        // (0,0,-r) on the XZ plane.
        float step = Mathf.PI * 2 / buffer.Length;

        for (int i = 0; i < buffer.Length; i++) {
            float angle = step * i;
            buffer[i] = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * radius;
        }

        return buffer;
    }

    #region Weighted

    public static int WeightedRandomIndex(params float[] chances) {
        if (chances == null || chances.Length == 0)
            return -1;

        if (chances.Length == 1)
            return 0;

        float totalSum = 0;

        for (int i = 0; i < chances.Length; i++) {
            totalSum += chances[i];
        }

        // Random.value lies in 0..1 inclusive, so choice spans the whole weight total; with
        // chances 1 and 3, a choice up to 1 returns 0 and anything above returns 1.
        var choice = UnityEngine.Random.value * totalSum;

        float sum = 0;
        for (int i = 0; i < chances.Length; i++) {
            sum += chances[i];
            if (sum >= choice) return i;
        }

        return -1;
    }

    #endregion

    #endregion
}
