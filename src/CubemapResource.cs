/*
 * Loads six cube faces, stored as JPEG bytes in Resources text assets named path plus face index,
 * either synchronously or asynchronously on a coroutine run by Global.instance. Each face is
 * decoded through a temporary texture and written into a given or new cubemap, which is applied
 * once before the optional callback receives it.
 */
using System;
using System.Collections;
using UnityEngine;

public class CubemapResource : MonoBehaviour
{
    public static void LoadFromResources(string path, int size, bool shrink, Cubemap existing, bool loadAsync = true, Action<Cubemap> onLoaded = null)
    {
        Global.instance.StartCoroutine(LoadFromResourcesCo(path, size, shrink, existing, loadAsync, onLoaded));
    }

    private static IEnumerator LoadFromResourcesCo(string path, int size, bool shrink, Cubemap existing, bool loadAsync, Action<Cubemap> onLoaded)
    {
        // Shrinking halves the size and reads mip level 1 of each decoded image, so a 512 source
        // fills a 256 RGB565 face.
        var realSize = !shrink ? size : size / 2;
        var colorFormat = !shrink ? TextureFormat.RGB24 : TextureFormat.RGB565;
        var cubemap = existing != null ? existing : new Cubemap(realSize, colorFormat, false);

        for (int i = 0; i < 6; ++i)
        {
            byte[] fileBytes = null;
            if (!loadAsync)
            {
                fileBytes = Resources.Load<TextAsset>($"{path}{i}.jpg").bytes;
            }
            else
            {
                var resourceStore = Resources.LoadAsync<TextAsset>($"{path}{i}.jpg");
                yield return resourceStore;
                fileBytes = (resourceStore.asset as TextAsset).bytes;
            }

            // Mipmaps are requested only when shrinking so that mip level 1 exists to read;
            // LoadImage resizes this texture to the image.
            var tempTexture = new Texture2D(16, 16, TextureFormat.RGB24, shrink);
            tempTexture.LoadImage(fileBytes);
            var pixels = tempTexture.GetPixels(!shrink ? 0 : 1);
            Destroy(tempTexture);

            // Face order follows the CubemapFace enum values 0 to 5.
            cubemap.SetPixels(pixels, (CubemapFace)i);
        }
        cubemap.Apply();

        if (onLoaded != null)
        {
            onLoaded(cubemap);
        }
    }
}
