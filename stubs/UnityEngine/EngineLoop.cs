// Stand-in for Unity's player loop: the host and tests run frames through it.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Exceptions thrown by scripts' messages and coroutines (Unity logs them and carries on).
        public static readonly List<Exception> Errors = new List<Exception>();

        // URLs the game asked Application.OpenURL to open (there is no browser).
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        public static void Frame()
        {
            Time.BeginFrame();
            RunStarts();
            while (Time.NextFixedStep())
            {
                Time.inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    Resume(true);
                }
                finally { Time.inFixedStep = false; }
            }
            Broadcast("Update");
            Resume(false);
            Engine.RunInvokes();
            Engine.FlushDelayed();
            Broadcast("LateUpdate");
            Engine.FlushDestroyed();
            SceneManager.FinishLoads();
        }

        public static int RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
            return n;
        }

        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++) Frame();
            return done();
        }

        // Raises OnApplicationPause(paused) on every live script, as the OS pausing the app would.
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                if (mb && mb.isActiveAndEnabled) Messages.Send(mb, "OnApplicationPause", paused);
        }

        // Raises Application.lowMemory, as the OS running short of memory would.
        public static void LowMemory() { Application.RaiseLowMemory(); }

        // Raises OnApplicationQuit on every live script, then destroys everything.
        public static void ApplicationQuit()
        {
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                if (mb && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnApplicationQuit");
            Engine.UnloadScene(true);
        }

        public static void Reset()
        {
            Engine.UnloadScene(true);
            Coroutine.running.Clear();
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Application.Reset();
            OtherEngineState.Reset();
            Errors.Clear();
            OpenedUrls.Clear();
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                {
                    if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                    mb.started = any = true;
                    Messages.Call(mb, "Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        static void Resume(bool fixedPass)
        {
            long pass = Coroutine.NextStamp();
            foreach (Coroutine c in Coroutine.running.ToArray()) c.Poll(fixedPass, pass);
        }
    }
}
