using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Flies a handful of coin icons from a point on the canvas to the coin counter and counts the
/// amount onto the common screen as they land. The coins themselves are added to the save by the
/// caller; this is only the show. onFinishedBling is raised when the last flight of all lands.
/// </summary>
public class CoinBlinger : MonoBehaviour
{
    public static CoinBlinger instance;
    public static event Action onFinishedBling;

    public RectTransform canvasRect;
    [Tooltip("Coin icon flown for each share of the amount.")]
    public GameObject coinPrefab;
    [Tooltip("Where the coins fly to, usually the coin counter.")]
    public RectTransform target;
    public int maxCoins = 10;
    public float flightTime = 0.6f;
    public float spawnInterval = 0.05f;

    int flying;

    void Awake()
    {
        instance = this;
        if (canvasRect == null)
            canvasRect = transform as RectTransform;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// position is in canvasRect's local space.
    /// </summary>
    public void SpawnBling(Vector3 position, int amount)
    {
        if (amount <= 0)
            return;
        StartCoroutine(Bling(position, amount));
    }

    IEnumerator Bling(Vector3 from, int amount)
    {
        flying++;

        int coins = Mathf.Clamp(amount, 1, maxCoins);
        Vector3 to = target != null ? canvasRect.InverseTransformPoint(target.position) : from;
        GameObject[] icons = new GameObject[coins];
        int landed = 0;
        float elapsed = 0f;

        // Coin i leaves at i * spawnInterval and lands flightTime later, on real time so a paused
        // or slowed game still counts up.
        while (landed < coins)
        {
            for (int i = landed; i < coins; i++)
            {
                float t = (elapsed - i * spawnInterval) / flightTime;
                if (t < 0f)
                    break;

                if (icons[i] == null && coinPrefab != null && t < 1f)
                    icons[i] = Instantiate(coinPrefab, canvasRect);
                if (icons[i] != null)
                    icons[i].transform.localPosition = Vector3.Lerp(from, to, t);

                if (t >= 1f && i == landed)
                {
                    if (icons[i] != null)
                        Destroy(icons[i]);
                    // Shares add up to the amount exactly, e.g. 25 over 10 coins is 2,3,2,3...
                    int share = amount * (i + 1) / coins - amount * i / coins;
                    if (CommonScreen.instance != null)
                        CommonScreen.instance.IncrementCoins(share);
                    landed++;
                }
            }
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        flying--;
        if (flying == 0 && onFinishedBling != null)
            onFinishedBling();
    }
}
