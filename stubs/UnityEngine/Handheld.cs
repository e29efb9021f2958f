// Stand-in for UnityEngine.Handheld and AndroidActivityIndicatorStyle (Unity engine): there is no screen, so the activity indicator does nothing.
namespace UnityEngine
{
    public enum AndroidActivityIndicatorStyle { Small = 2 }

    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }
}
