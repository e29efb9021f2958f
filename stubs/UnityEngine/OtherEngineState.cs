// Stand-in support (internal): puts the static values held for physics, lighting, quality and audio back to their defaults, for EngineLoop.Reset.
namespace UnityEngine
{
    internal static class OtherEngineState
    {
        internal static void Reset()
        {
            Physics.ResetState();
            RenderSettings.ResetState();
            QualitySettings.ResetState();
            AudioListener.ResetState();
        }
    }
}
