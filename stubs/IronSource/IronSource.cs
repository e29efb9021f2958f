// Stand-in for the IronSource mediation plugin (IronSource, IronSourceEvents, IronSourcePlacement): no ad is ever shown.
using System;

public class IronSource
{
    static readonly IronSource agent = new IronSource();

    public static IronSource Agent
    {
        get { return agent; }
    }

    public void onApplicationPause(bool isPaused)
    {
    }
}

/// <summary>No ad plays, so none of these is ever raised.</summary>
public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
}

public class IronSourcePlacement
{
}
