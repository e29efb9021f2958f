// The start: the Unity player's part for scene 0. It builds the object that carries Splash, with
// only the components and children Splash looks up, then runs frames until the boot chain asks
// for the next scene or stops, printing each stage it reached.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const int MaxFrames = 3000;

    public static int Main(string[] args)
    {
        // The config server is not rebuilt: its address is pointed at this machine, where nothing
        // answers.
        if (Environment.GetEnvironmentVariable("GAME_CONFIG_URI") == null)
            Environment.SetEnvironmentVariable("GAME_CONFIG_URI", "http://127.0.0.1:9/master.json");
        Boot boot = new Boot();
        bool ended = boot.Run(MaxFrames, Console.WriteLine);
        // The player quits, as Unity does when the app closes.
        EngineLoop.ApplicationQuit();
        return ended ? 0 : 1;
    }
}

/// <summary>
/// Scene 0 and its frames. Run reports each stage of Splash's boot chain once, with what it read
/// back, and ends when the chain asks for the next scene or stops with an error.
/// </summary>
public class Boot
{
    public Splash splash;
    public int sceneAskedFor = -1;
    /// <summary>The first error of the run (the loop carries on after errors, as Unity does).</summary>
    public Exception stoppedBy;
    /// <summary>The bundle config's signature did not verify, so the chain had no config.</summary>
    public bool configRefused;
    /// <summary>The stages reached, in order: save, services, bundles, configured, preloaded, skybox, scene.</summary>
    public readonly List<string> stages = new List<string>();

    public static Splash CreateScene0()
    {
        Screen.SetResolution(1280, 720, true);
        GameObject root = new GameObject("Splash");
        root.AddComponent<Animator>();
        new GameObject("LoadingBar").AddComponent<Image>().transform.SetParent(root.transform, false);
        new GameObject("Sound").AddComponent<AudioSource>().transform.SetParent(root.transform, false);
        GameObject logo = new GameObject("Logo");
        logo.transform.SetParent(root.transform, false);
        new GameObject("Graphic").transform.SetParent(logo.transform, false);
        new GameObject("Background").transform.SetParent(logo.transform, false);
        return root.AddComponent<Splash>();
    }

    /// <summary>
    /// True when the chain asked for the next scene or stopped; false when maxFrames ran out.
    /// </summary>
    public bool Run(int maxFrames, Action<string> print)
    {
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => sceneAskedFor = scene.buildIndex;
        SceneManager.sceneLoaded += onLoaded;
        int errorsBefore = EngineLoop.Errors.Count;
        splash = CreateScene0();
        // The splash animation's end event: there is no animation here, so it has ended at once.
        splash.LoadNextScene();
        print("scene 0: Splash, data folder " + Application.persistentDataPath);
        for (int frame = 0; frame < maxFrames && sceneAskedFor < 0 && stoppedBy == null; frame++)
        {
            EngineLoop.Frame();
            Check(print);
            if (EngineLoop.Errors.Count > errorsBefore)
                stoppedBy = EngineLoop.Errors[errorsBefore];
        }
        SceneManager.sceneLoaded -= onLoaded;
        if (sceneAskedFor >= 0)
        {
            Reach("scene", print, "scene asked for: " + sceneAskedFor);
            return true;
        }
        if (stoppedBy == null)
        {
            print("boot still running after " + maxFrames + " frames");
            return false;
        }
        if (Reached("services") && !Reached("bundles") && ConfigVerifies() == false)
        {
            configRefused = true;
            print("bundle config refused: " + Global.ResourceRoot + "/gamedataConfig is signed, and its signature does not verify against AppKey, which holds no key");
            print("boot stopped there: BrakesBundleManager.InitAsync hands the refused (null) config to BundleCache.SetConfig, which throws "
                + stoppedBy.GetType().Name + "; without the bundle list nothing after it runs");
        }
        else
            print("boot stopped after '" + (stages.Count > 0 ? stages[stages.Count - 1] : "start") + "': " + stoppedBy.GetType().Name + ": " + stoppedBy.Message);
        return true;
    }

    void Check(Action<string> print)
    {
        if (!Reached("save") && GameData.IsLoaded())
        {
            // GameData.GetSaveGamePath is the app's files folder, which is persistentDataPath here.
            string path = Path.Combine(Application.persistentDataPath, "savegame.dat");
            Reach("save", print, "save loaded: " + path + (GameData.IsNewSaveGame() ? " (a new game: nothing on disk yet)" : " (read from disk)")
                + ", coins " + GameData.GetTotalCoinCount());
        }
        if (!Reached("services") && Global.instance != null)
        {
            List<string> up = new List<string>();
            if (StoreManager.instance != null) up.Add("store");
            if (GameCenter_GPGSManager.instance != null) up.Add("Play Games (signed in: " + (GameCenter_GPGSManager.UserSignedIn ? "yes" : "no") + ")");
            if (Gamepad.instance != null) up.Add("gamepad");
            if (MissionsSystem.instance != null) up.Add("missions");
            Reach("services", print, "services up: " + Global.instance.GetType().Name + " with " + string.Join(", ", up));
        }
        if (!Reached("bundles") && BrakesBundleManager.IsReady())
        {
            Reach("bundles", print, "bundle config taken");
            return;
        }
        if (Reached("bundles") && !Reached("configured"))
            Reach("configured", print, "next scene configured: theme " + ThemeInfo.currentIndex + " (" + ThemeInfo.current.name + ")");
        if (Reached("configured") && !Reached("preloaded") && (SkyboxRenderer.asyncLoadInProgress || SkyboxRenderer.currentTex != null))
            Reach("preloaded", print, "world preloaded");
        if (Reached("preloaded") && !Reached("skybox") && !SkyboxRenderer.asyncLoadInProgress && SkyboxRenderer.currentTex != null)
            Reach("skybox", print, "skybox loaded: " + SkyboxRenderer.currentTex.width + " px faces");
    }

    bool Reached(string stage) { return stages.Contains(stage); }

    void Reach(string stage, Action<string> print, string line)
    {
        stages.Add(stage);
        print(line);
    }

    static bool? ConfigVerifies()
    {
        TextAsset config = Resources.Load<TextAsset>(Global.ResourceRoot + "/gamedataConfig");
        return config == null ? (bool?)null : DraranorKey.GetVerifiedString(config.text) != null;
    }
}
