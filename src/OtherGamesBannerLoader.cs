/// <summary>
/// Gives the base image loader its resource path format, containing a {0} placeholder.
/// </summary>
public class OtherGamesBannerLoader : BaseAsyncResourceImageLoader
{
    protected override string GetResourceFormat()
    {
        return "Common/OtherGames/{0}.jpg";
    }
}
