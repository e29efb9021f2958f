/*
 * Shows a loading-screen picture on the attached UI Image, cycling through remote images listed in
 * a JSON config. Setup reads the cloud config, fetches the list of image URIs through a shared
 * download cache and starts loading one sprite. All instances share the static list, index and
 * last loaded sprite, so once setup has finished, each OnEnable shows the latest sprite and
 * requests the next one. Until a download arrives, Awake falls back to a bundled default image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingBackground : MonoBehaviour {
    static DownloadCache cache;
    static string[] filenames;
    static int index;

    Image display;
    static Sprite loadedImage;
    static bool bInited;
    static bool bIniting;
    static bool bLoading;
    static bool bDisabled;

    /// <summary>
    /// Guarded by bIniting and bInited so repeated calls start no second fetch; a config without a
    /// loading-screen URI, or a list with no images, sets bDisabled instead.
    /// </summary>
    public static void Setup() {
        if (bIniting || bInited) {
            return;
        }
        cache = new DownloadCache("LoadingScreenImages", true, 10, false);
        CloudConfig.GetCurrent(delegate (CloudConfig config) {
            if (config == null || string.IsNullOrEmpty(config.loadingScreenConfigUri)) {
                bDisabled = true;
                bIniting = false;
                return;
            }
            cache.FetchText(config.loadingScreenConfigUri, delegate (string txt) {
                var json = MiniJSON.Json.Deserialize(txt) as List<object>;
                if (json != null) {
                    var entries = new List<string>(json.Count);
                    for (int i = 0; i < json.Count; i++) {
                        var entry = json[i] as Dictionary<string, object>;
                        if (entry == null) {
                            return;
                        }
                        object uriEntry;
                        // Entries without a "uri" key are skipped, so filenames can be shorter
                        // than the JSON array.
                        if (entry.TryGetValue("uri", out uriEntry)) {
                            entries.Add(uriEntry as string);
                        }
                    }

                    filenames = entries.ToArray();
                    if (filenames.Length == 0) {
                        bDisabled = true;
                        bIniting = false;
                        return;
                    }
                    bInited = true;
                    bIniting = false;
                    LoadImage();
                }
            });
        });
        bIniting = true;
    }

    static void LoadImage() {
        if (bLoading) {
            return;
        }

        // The list is reshuffled at the start of each pass; with 3 files, index goes 0, 1, 2,
        // wraps to 0 and shuffles again.
        if (index == 0) {
            Shuffle();
        }
        // bLoading blocks overlapping requests, and index only advances once the sprite has
        // arrived.
        cache.FetchSprite(filenames[index], delegate (Sprite sprite) {
            loadedImage = sprite;
            index = (index + 1) % filenames.Length;
            bLoading = false;
        });
        bLoading = true;
    }

    void Awake() {
        display = GetComponent<Image>();
        if (loadedImage == null) {
            LoadDefaultImage();
        }
        display.sprite = loadedImage;
    }

    void LoadDefaultImage() {
        loadedImage = DownloadCache.LoadSprite(Resources.Load<TextAsset>("Common/DefaultLoadingScreen.jpg").bytes);
    }

    void OnEnable() {
        if (bDisabled) {
            if (!bIniting && !bInited) {
                Setup();
            }
            return;
        }
        if (loadedImage != null) {
            display.sprite = loadedImage;
        }
        if (bInited) {
            LoadImage();
        }
    }

    static void Shuffle() {
        for (int i = 0; i < filenames.Length; i++) {
            string temp = filenames[i];
            int randomIndex = UnityEngine.Random.Range(0, filenames.Length);
            filenames[i] = filenames[randomIndex];
            filenames[randomIndex] = temp;
        }
    }
}
