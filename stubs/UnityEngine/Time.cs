// Stand-in for UnityEngine.Time (Unity engine): simulated frame time advanced by EngineLoop.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;
        static float scale = 1f, fixedStep = 0.02f, smooth = FrameStep;
        internal static float frameTime, frameDelta, unscaledFrameTime, unscaledDelta, fixedTime;
        static int frames;
        internal static bool inFixedStep;

        public static int frameCount { get { return frames; } }
        public static float time { get { return inFixedStep ? fixedTime : frameTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedStep : frameDelta; } }
        public static float unscaledTime { get { return unscaledFrameTime; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float smoothDeltaTime { get { return smooth; } }
        /// <summary>
        /// Simulated, not wall-clock: it equals unscaledTime, while Unity's counts real seconds
        /// since startup.
        /// </summary>
        internal static float realtimeSinceStartup { get { return unscaledFrameTime; } }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
        public static float fixedDeltaTime { get { return fixedStep; } set { fixedStep = Math.Max(0.0001f, value); } }
        public static float fixedUnscaledDeltaTime { get { return scale > 0f ? fixedStep / scale : fixedStep; } }

        internal static void BeginFrame()
        {
            frames++;
            // Every frame lasts exactly FrameStep, unlike Unity, where frame time is measured.
            unscaledDelta = FrameStep;
            unscaledFrameTime += FrameStep;
            frameDelta = FrameStep * scale;
            frameTime += frameDelta;
            smooth += (frameDelta - smooth) * 0.2f;
        }

        // True (and the fixed clock advanced) while a fixed step is due before the frame's time.
        internal static bool NextFixedStep()
        {
            if (fixedTime + fixedStep > frameTime) return false;
            fixedTime += fixedStep;
            return true;
        }

        internal static void Reset()
        {
            scale = 1f; fixedStep = 0.02f; smooth = FrameStep;
            frameTime = frameDelta = unscaledFrameTime = unscaledDelta = fixedTime = 0f;
            frames = 0;
            inFixedStep = false;
        }
    }
}
