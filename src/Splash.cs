/*
 * Runs the startup splash. It plays a delayed sound, loads save data and shared resources step by
 * step, then loads the next scene in the background and activates it only after LoadNextScene
 * reports the animation is done. Each step raises fillTarget, and the LoadingBar coroutine fills
 * the bar at a fixed rate without passing that target. The object survives the scene change and
 * destroys itself once a scene other than build index 0 has loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour {

    public int nextScene = 0;

    private bool animComplete = false;
    private AsyncOperation sceneLoad;

    private AudioSource sound;
    private Animator animator;
    private Image loadingBar;
    private float fillTarget = 0.0f;

    void Awake()
    {
        animator = GetComponent<Animator>();
        // Held off until Start so the animation begins together with the loading coroutines.
        animator.enabled = false;
        loadingBar = transform.Get<Image>("LoadingBar");
        loadingBar.fillAmount = 0;
        sound = GetComponentInChildren<AudioSource>();
        StartCoroutine(DelayedSound());
        // Kept alive across the load so the coroutines and the sceneLoaded handler keep running.
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void Start()
    {
        Analytics.OpenScreen( "Splash");
        animator.enabled = true;
        StartCoroutine(LoadScene());
        StartCoroutine(LoadingBar());
        Debug.Log("dev--Splash--Start:"+ gameObject.name);

        // The logo graphic and background are scaled to zero and hidden at start.
        if (transform.Find("Logo/Graphic").GetComponent<SdfImage>())
        {
            DestroyImmediate(transform.Find("Logo/Graphic").GetComponent<SdfImage>());
        }

        transform.Find("Logo/Graphic").localScale = Vector3.zero;
        transform.Find("Logo/Graphic").gameObject.SetActive(false);

        transform.Find("Logo/Background").localScale = Vector3.zero;
        transform.Find("Logo/Background").gameObject.SetActive(false);
    }
    

    IEnumerator DelayedSound()
    {
        DateTime start = System.DateTime.UtcNow;

        ResourceRequest resources = Resources.LoadAsync(Global.ResourceRoot + "/SplashAudio");

        yield return resources;

        sound.clip = resources.asset as AudioClip;

        // The seconds spent loading the clip are subtracted, so the sound starts about 1.5 seconds
        // after Awake whatever the load time.
        float offset = (float)((System.DateTime.UtcNow - start).TotalMilliseconds * 0.001);

        yield return new WaitForSeconds(1.5f - offset);
        sound.Play();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex != 0)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Until this is called, the background-loaded scene waits without activating.
    /// </summary>
    public void LoadNextScene()
    {
        animComplete = true;
    }

    IEnumerator LoadScene()
    {
        fillTarget = 0.1f;
        yield return null;

        GameManager.LoadSaveGame();
        fillTarget = 0.2f;
        yield return null;

        BrakesGlobal.Create();
        yield return BrakesBundleManager.InitAsync();

        fillTarget = 0.3f;
        GameManager.ConfigureNextScene(true);
        yield return null;

        fillTarget = 0.6f;
        yield return WorldBuilder.PreloadAsync();

        SkyboxRenderer.LoadFromResources();
        while (SkyboxRenderer.asyncLoadInProgress)
        {
            yield return null;
        }

        fillTarget = 0.7f;

        sceneLoad = SceneManager.LoadSceneAsync(nextScene);
        // With activation held back, progress stops at 0.9 and isDone stays false. The target then
        // reaches 0.7 + 0.9 * 0.4 = 1.06, which LoadingBar caps at 1.
        sceneLoad.allowSceneActivation = false;

        while (!sceneLoad.isDone)
        {
            fillTarget = 0.7f + sceneLoad.progress * 0.4f;
            if (animComplete)
            {
                sceneLoad.allowSceneActivation = true;

            }
            yield return null;
        }

        fillTarget = 1;
    }

    IEnumerator LoadingBar()
    {
        while (loadingBar.fillAmount < 1)
        {
            // At 0.25 per second, a full bar takes at least four seconds.
            loadingBar.fillAmount += Time.deltaTime * 0.25f;
            loadingBar.fillAmount = Mathf.Min(Mathf.Min(1, fillTarget), loadingBar.fillAmount);
            yield return null;
        }
    }
    public void ForeachAllComponent(Transform obj)
    {
    }
}
