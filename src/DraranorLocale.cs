using System;
using System.Globalization;

/// <summary>
/// The device's region, as set in its language settings.
/// </summary>
public static class DraranorLocale
{
    /// <summary>
    /// The two-letter ISO country code, e.g. "AU" for en-AU, or an empty string when the settings
    /// name no region.
    /// </summary>
    public static string GetCountryCode()
    {
        string culture = CultureInfo.CurrentCulture.Name;
        if (string.IsNullOrEmpty(culture))
        {
            return string.Empty;
        }
        try
        {
            return new RegionInfo(culture).TwoLetterISORegionName;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
    }
}
