/// <summary>
/// Numeric values are fixed at 1 and 2.
/// </summary>
public enum IronSourceBannerPosition
{
	//广告banner位置顶部
	TOP = 1,
	//广告banner位置底部
	BOTTOM = 2,
}
