/*
 * Extension helpers for arrays and lists: random picks and shuffling through UnityEngine.Random,
 * first and last access, picking the element that maximises or minimises a float metric, and sums
 * and averages of Vector3 and int collections. RandomElement, Shuffle and ShuffleCopy draw their
 * indices through RandomIndex, and Best, BestMetric and Closest build on BestIndex, so the range
 * and tie rules set there carry through. Each Average divides the matching Sum overload by the
 * element count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class DraranorExtensions
{
    #region Arrays

    public static int RandomIndex<T>(this T[] array) {
        if (array.Length == 1) return 0;

        // The integer Random.Range excludes its upper bound, so the result lies in 0..Length-1.
        return UnityEngine.Random.Range(0, array.Length);
    }

    public static T RandomElement<T>(this T[] array) {
        return array[array.RandomIndex()];
    }

    /// <summary>
    /// Each position in turn is swapped with a randomly drawn index, which may be the position
    /// itself.
    /// </summary>
    public static void Shuffle<T>(this T[] array) {
        for (int i = 0; i < array.Length; i++) {
            var temp = array[i];
            int newIndex = array.RandomIndex();
            array[i] = array[newIndex];
            array[newIndex] = temp;
        }
    }

    public static T[] ShuffleCopy<T>(this T[] array) {
        T[] result = new T[array.Length];

        for (int i = 0; i < array.Length; i++) {
            var temp = array[i];
            int newIndex = array.RandomIndex();
            // Each swap is written into both the source array and the result, so the source is
            // reordered as well.
            result[i] = array[i] = array[newIndex];
            result[newIndex] = array[newIndex] = temp;
        }

        return result;
    }

    public static T First<T>(this T[] array) {
        return array[0];
    }

    public static T Last<T>(this T[] array) {
        return array[array.Length - 1];
    }

    public static int BestIndex<T>(this T[] array, Func<T, float> metric, bool highest = true) {
        if (array.Length == 0)
            return -1;

        if (array.Length == 1)
            return 0;

        float current = metric(array[0]);
        int bestIndex = 0;

        // float.CompareTo returns -1, 0 or 1, so this is the sign a newer value must compare with
        // to replace the current best.
        int best = highest ? 1 : -1;

        for (int i = 1; i < array.Length; i++) {
            float value = metric(array[i]);
            // Equal values compare as 0 and never replace, so ties keep the earliest index; metric
            // values 3, 5, 5 with highest give index 1.
            if (value.CompareTo(current) == best) (current, bestIndex) = (value, i);
        }

        return bestIndex;
    }

    public static T Best<T>(this T[] array, Func<T, float> metric, bool highest = true) {
        int index = array.BestIndex(metric, highest);

        if (index == -1)
            return default;

        return array[index];
    }

    public static float BestMetric<T>(this T[] array, Func<T, float> metric, bool highest = true) {
        // When Best yields null, as for a reference type on an empty array, the pattern fails and
        // 0 is returned.
        return array.Best(metric, highest) is T best ? metric(best) : 0;
    }

    public static Vector3 Closest(this Vector3[] positions, Vector3 target) {
        // Lowest squared distance picks the same point as lowest distance without a square root;
        // an empty array returns Vector3.zero.
        return positions.Best(pos => (target - pos).sqrMagnitude, false);
    }

    public static Vector3 Sum(this Vector3[] array) {
        var sum = Vector3.zero;

        for (int i = 0; i < array.Length; i++) {
            sum += array[i];
        }

        return sum;
    }

    public static Vector3 Average(this Vector3[] array) {
        // Float division: an empty array gives NaN components.
        return array.Sum() / array.Length;
    }
    #endregion

    #region Lists

    public static int RandomIndex<T>(this List<T> list) {
        // Returns -1 for an empty list, so RandomElement on an empty list indexes -1 and throws.
        if (list.Count == 0)
            return -1;

        if (list.Count == 1)
            return 0;

        return UnityEngine.Random.Range(0, list.Count);
    }

    public static T RandomElement<T>(this List<T> list) {
        return list[list.RandomIndex()];
    }

    public static T First<T>(this List<T> list) {
        return list[0];
    }

    public static T Last<T>(this List<T> list) {
        return list[list.Count - 1];
    }

    /// <summary>
    /// Contains and Remove use the same equality, and only the first matching item is removed.
    /// </summary>
    public static bool TryRemove<T>(this List<T> list, T item) {
        bool remove = list.Contains(item);

        if (remove)
            list.Remove(item);

        return remove;
    }

    public static Vector3 Sum(this List<Vector3> array) {
        var sum = Vector3.zero;

        for (int i = 0; i < array.Count; i++) {
            sum += array[i];
        }

        return sum;
    }

    public static Vector3 Average(this List<Vector3> array) {
        return array.Sum() / array.Count;
    }

    public static int Sum(this List<int> array) {
        int sum = 0;

        for (int i = 0; i < array.Count; i++) {
            sum += array[i];
        }

        return sum;
    }

    public static int Average(this List<int> array) {
        // Integer division truncates, so 1 and 2 average to 1; an empty list throws
        // DivideByZeroException.
        return array.Sum() / array.Count;
    }

    public static int Sum(this int[] array) {
        int sum = 0;

        for (int i = 0; i < array.Length; i++) {
            sum += array[i];
        }

        return sum;
    }

    public static int Average(this int[] array) {
        return array.Sum() / array.Length;
    }
    #endregion
}
