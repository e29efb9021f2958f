// Stand-in for UnityEngine.Handheld and AndroidActivityIndicatorStyle (Unity engine): the activity indicator is only remembered.
namespace UnityEngine
{
    public enum AndroidActivityIndicatorStyle { DontShow = -1, Small = 2 }

    public static class Handheld
    {
        public static AndroidActivityIndicatorStyle activityIndicatorStyle { get; private set; } = AndroidActivityIndicatorStyle.DontShow;
        public static bool activityIndicatorShown { get; private set; }

        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { activityIndicatorStyle = style; }
        public static void StartActivityIndicator() { activityIndicatorShown = true; }
        public static void StopActivityIndicator() { activityIndicatorShown = false; }
    }
}
