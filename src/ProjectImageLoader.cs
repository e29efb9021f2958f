/*
 * Supplies the title logo path: the resource root, Logos/TitleLogo, the current theme's logo
 * suffix, then .png.
 */
using UnityEngine;

public class ProjectImageLoader : BaseAsyncResourceImageLoader
{
    protected override string GetResourceFormat()
    {
        string projectAddon = ((BrakesThemeInfo)ThemeInfo.current).overrideLogoImage;

        return Global.ResourceRoot + "/Logos/TitleLogo" + projectAddon + ".png";
    }
}
