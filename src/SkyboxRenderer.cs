/*
 * Prepares each level's environment from the current theme and provides a shared sky cubemap.
 * Awake copies the theme's fog and sky settings, clones the terrain data to swap in theme trees
 * and splat textures, and rebakes meshes when vertex flags apply. On its first Update it renders a
 * cubemap from the child "Front" camera and can then load scene 1. The static members load six
 * face JPEGs from Resources into one shared Cubemap and bind it to the shared material's "_Tex".
 * currentTheme records which theme is loaded so that repeat loads are skipped.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SkyboxRenderer : MonoBehaviour
{
    public bool proceedToGame = true;

    /// <summary>
    /// Edge length in pixels of the cubemap Render creates, used only when no cubemap is loaded
    /// yet.
    /// </summary>
    public int faceSize = 1024;

    /// <summary>
    /// A negative value keeps the current theme, while a value of 0 or more sets the theme in Awake
    /// before anything reads it.
    /// </summary>
    public int forceTheme = -1;

    public bool writeToDisk;

    private Camera camera;
    private bool rendered;

    /// <summary>
    /// Set for the whole load, synchronous or not, so ApplySkybox does not start a second load
    /// while one is running.
    /// </summary>
    public static bool asyncLoadInProgress;

    public static Cubemap currentTex;

    public static Material skyMaterial;

    private const string CACHE_VERSION = "0";

    private static FileCache cache;

    void Awake()
    {
        if (forceTheme >= 0) ThemeInfo.SetTheme(forceTheme);

        camera = transform.Find("Front").GetComponent<Camera>();
        // The camera stays inactive and is switched on only while Render draws the cubemap.
        camera.gameObject.SetActive(false);

        var brakesTheme = ThemeInfo.current as BrakesThemeInfo;

        RenderSettings.fogColor = brakesTheme.envFogColor;
        RenderSettings.fogStartDistance = brakesTheme.envFogStart;
        RenderSettings.fogEndDistance = brakesTheme.envFogEnd;

        if (brakesTheme.envSky != null)
            RenderSettings.skybox = brakesTheme.envSky;

        QualitySettings.shadowDistance = 350;

        if ((brakesTheme.envTrees != null && brakesTheme.envTrees.Length > 0) ||
            (brakesTheme.envSplats != null && brakesTheme.envSplats.Length > 0))
        {
            // Instantiate gives a copy, so the theme changes go onto the active terrain without
            // altering the original TerrainData.
            Terrain.activeTerrain.terrainData = ModifyTerrain(Terrain.activeTerrain.terrainData, brakesTheme);
        }

        // When the theme yields nonzero vertex flags, every MeshFilter under the "Meshes" object
        // is rebaked with those flags.
        int vertexModeFlags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
        if (vertexModeFlags != 0)
        {
            var holder = GameObject.Find("Meshes");
            if (holder != null)
            {
                var meshFilters = holder.GetComponentsInChildren<MeshFilter>();
                foreach (var mf in meshFilters)
                {
                    VertexFilter.RebakeMesh(mf, vertexModeFlags);
                }
            }
        }
    }

    private TerrainData ModifyTerrain(TerrainData oldTerrain, BrakesThemeInfo theme)
    {
        var newTerrain = Instantiate(oldTerrain);

        if (theme.envTrees != null && theme.envTrees.Length > 0)
        {
            // Replaces the whole tree list, so the prototype count becomes the theme's envTrees
            // length.
            newTerrain.treePrototypes = Array.ConvertAll(theme.envTrees, x =>
            {
                var prototype = new TreePrototype();
                prototype.prefab = x;
                return prototype;
            });
        }

        if (theme.envSplats != null && theme.envSplats.Length > 0)
        {
            //Grab the current splat prototype array
            var currentPrototypes = newTerrain.splatPrototypes;
            var newPrototypes = new SplatPrototype[currentPrototypes.Length];

            //Iterate through our old splat prototypes and replace them if there's a new one
            for (var i = 0; i < currentPrototypes.Length; i++)
            {
                // Only existing splat slots are changed. For example, with 4 terrain layers and 2
                // theme splats, layers 0 and 1 get new textures but keep their old metallic,
                // smoothness, tiling and normal maps, while layers 2 and 3 stay unchanged. Theme
                // splats beyond the terrain's layer count are ignored.
                if (i < theme.envSplats.Length)
                {
                    newPrototypes[i] = new SplatPrototype();
                    newPrototypes[i].metallic = currentPrototypes[i].metallic;
                    newPrototypes[i].smoothness = currentPrototypes[i].smoothness;
                    newPrototypes[i].specular = currentPrototypes[i].specular;
                    newPrototypes[i].tileOffset = currentPrototypes[i].tileOffset;
                    newPrototypes[i].tileSize = currentPrototypes[i].tileSize;
                    newPrototypes[i].normalMap = currentPrototypes[i].normalMap;
                    newPrototypes[i].texture = theme.envSplats[i];
                }
                else
                {
                    newPrototypes[i] = currentPrototypes[i];
                }
            }

            newTerrain.splatPrototypes = newPrototypes;
        }

        newTerrain.RefreshPrototypes();

        return newTerrain;
    }

    public static void ApplySkybox(int theme = -1)
    {
        // A synchronous load has no yield, so the coroutine completes inside StartCoroutine and
        // the material already holds the texture by the next line.
        if (currentTex == null && !asyncLoadInProgress)
            LoadFromResources(theme, false);

        if (skyMaterial != null)
            RenderSettings.skybox = skyMaterial;
    }

    public static void Unload(int exceptTheme = -1)
    {
        // By default the current theme is exempt, so Unload frees the sky only if a different
        // theme's sky is loaded.
        if (exceptTheme < 0) exceptTheme = ThemeInfo.currentIndex;
        if (currentTheme == exceptTheme) return;

        // The texture is detached from the material before the cubemap is destroyed, and
        // currentTheme is reset so the next LoadFromResources reloads.
        if (skyMaterial != null)
            skyMaterial.SetTexture("_Tex", null);

        if (currentTex != null)
            Destroy(currentTex);

        currentTex = null;
        currentTheme = -1;
    }

    public static void LoadFromResources(int theme = -1, bool loadAsync = true, Action onLoaded = null)
    {
        if (cache == null)
            cache = new FileCache("skybake", null);

        if (theme < 0)
        {
            ThemeInfo.EnsureInit();
            theme = ThemeInfo.currentIndex;
        }

        // When this theme is already loaded the method returns without starting a load, and
        // onLoaded is not invoked.
        if (currentTheme == theme) return;

        // The method is static, so the coroutine runs on Global.instance rather than on a
        // SkyboxRenderer.
        Global.instance.StartCoroutine(LoadFromResourcesCo(theme, loadAsync, onLoaded));
    }

    static int currentTheme = -1;

    static IEnumerator LoadFromResourcesCo(int theme, bool loadAsync, Action onLoaded)
    {
        asyncLoadInProgress = true;

        if (skyMaterial == null)
        {
            skyMaterial = new Material(Shader.Find("Custom/Skybox"));
            skyMaterial.name = "NewSky";
        }
        else
        {
            // The old texture is detached while the cubemap's faces are rewritten.
            skyMaterial.SetTexture("_Tex", null);
        }

        var systemMemory = SystemInfo.systemMemorySize;
        // systemMemorySize is in megabytes, and a value of 0 or less is not treated as low memory.
        // For example, 512 MB gives a 512-pixel RGB565 cubemap, while 2048 MB gives a 1024-pixel
        // RGB24 one.
        bool lowMemory = systemMemory > 0 && systemMemory <= 768;

        int cubemapResolution = lowMemory ? 512 : 1024;
        TextureFormat cubemapFormat = lowMemory ? TextureFormat.RGB565 : TextureFormat.RGB24;

        string path = ThemeInfoSet.instance.data[theme].name;

        // An existing cubemap is reused and keeps the size and format it was created with.
        Cubemap tex = currentTex == null ? new Cubemap(cubemapResolution, cubemapFormat, false) : currentTex;

        // The files 0.jpg to 5.jpg map to the CubemapFace values in enum order: PositiveX,
        // NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ.
        for (int i = 0; i < 6; ++i)
        {
            byte[] bytes;

            if (!loadAsync)
            {
                bytes = Resources.Load<TextAsset>(string.Format(Global.ResourceRoot + "/SkyBox/{0}/{1}.jpg", path, i)).bytes;
            }
            else
            {
                var req = Resources.LoadAsync<TextAsset>(string.Format(Global.ResourceRoot + "/SkyBox/{0}/{1}.jpg", path, i));
                yield return req;
                bytes = ((TextAsset)req.asset).bytes;
            }

            // LoadImage resizes this 16×16 placeholder to the image's size. With low memory the
            // texture gets a mip chain, and GetPixels(1) reads the half-size mip, so a 1024-pixel
            // face yields 512×512 pixels to match the 512 cubemap.
            var texture = new Texture2D(16, 16, TextureFormat.RGB24, lowMemory);

            texture.LoadImage(bytes);
            var pix = texture.GetPixels(lowMemory ? 1 : 0);
            // The temporary texture is destroyed once its pixels are copied.
            Destroy(texture);

            tex.SetPixels(pix, (CubemapFace)i);
        }
        
        // Uploads all six faces to the GPU in one call, once they are all filled.
        tex.Apply();

        // The shared state is published only after every face is loaded, and the flag is cleared
        // before the callback runs.
        currentTex = tex;
        currentTheme = theme;
        skyMaterial.SetTexture("_Tex", currentTex);
        asyncLoadInProgress = false;

        if (onLoaded != null) onLoaded();
    }

    private static void FlipFace(Color[] colors, int faceSize)
    {
        // Swaps row n with row faceSize−1−n, flipping the face vertically. For faceSize 4, rows
        // 0↔3 and 1↔2 are swapped, and with an odd size the middle row stays where it is.
        for (int n = 0; n < faceSize / 2; n++)
        {
            int mirroredN = faceSize - 1 - n;
            for (int m = 0; m < faceSize; m++)
            {
                var tmp = colors[m + n * faceSize];
                colors[m + n * faceSize] = colors[m + mirroredN * faceSize];
                colors[m + mirroredN * faceSize] = tmp;
            }
        }
    }

    private void Render()
    {
        camera.gameObject.SetActive(true);

        var tex = currentTex == null ? new Cubemap(faceSize, TextureFormat.RGB24, false) : currentTex;

        // RenderToCubemap returns false when the render fails. In that case currentTex and
        // skyMaterial are both set to null, so ApplySkybox later tries a Resources load instead.
        bool result = camera.RenderToCubemap(tex);
        if (result)
        {
            currentTex = tex;
            // The rendered sky is recorded as the current theme, so LoadFromResources for that
            // theme does nothing.
            currentTheme = ThemeInfo.currentIndex;
        }
        else
        {
            currentTex = null;
        }

        if (currentTex != null)
        {
            if (skyMaterial == null)
            {
                skyMaterial = new Material(Shader.Find("Custom/Skybox"));
                skyMaterial.name = "NewSky";
            }

            skyMaterial.SetTexture("_Tex", currentTex);
        }
        else
        {
            skyMaterial = null;
        }
        camera.gameObject.SetActive(false);

        rendered = true;
    }

    void Update()
    {
        // The cubemap is rendered only on the first Update, and later frames return at once.
        if (rendered) return;
        Render();
        // Loads build index 1 in the same frame the cubemap is rendered.
        if(proceedToGame)
            SceneManager.LoadScene(1);
    }
}
