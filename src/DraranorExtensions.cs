using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class DraranorExtensions
{
    #region Basics

    public static Vector3 xz(this Vector3 value) {
        value.y = 0;

        return value;
    }

    #region Colors

    /// <summary>Returns an array of colors sampled around the color wheel, evenly spaced acording to the size of the array.</summary>
    public static Color[] GetSampledColorCircle(int sampleCount, Color startColor) {
        Color[] buffer = new Color[sampleCount];
        SampleColorCircle(startColor, ref buffer);
        return buffer;
    }

    /// <summary>Returns an array of colors sampled around the color wheel, evenly spaced acording to the size of the array.</summary>
    public static Color[] GetSampledColorCircle(int sampleCount, float startH, float S, float V) {
        Color[] buffer = new Color[sampleCount];
        SampleColorCircle(startH, S, V, ref buffer);
        return buffer;
    }

    /// <summary>Fills a buffer of colors sampled around the color wheel, evenly spaced acording to the size of the array.</summary>
    public static void SampleColorCircle(Color startColor, ref Color[] buffer) {
        Color.RGBToHSV(startColor, out float h, out float s, out float v);
        SampleColorCircle(h, s, v, ref buffer);
    }

    /// <summary>Fills a buffer of colors sampled around the color wheel, evenly spaced acording to the size of the array.</summary>
    public static void SampleColorCircle(float startH, float S, float V, ref Color[] buffer) {
        for (int i = 0; i < buffer.Length; i++) {
            buffer[i] = Color.HSVToRGB(startH, S, V);
            startH += 1F / buffer.Length;
        }
    }

    public static Color HSVShift(this Color32 baseColour, float hueOffset, float hue, float saturation, float value, float reflection) {
        Color.RGBToHSV(baseColour, out float h, out float s, out float v);

        byte a = baseColour.a;

        float h1 = ((h + hueOffset) % 1 + hue) % 1;
        float s1 = Mathf.Clamp01(s * saturation);
        float v1 = Mathf.Clamp01(v * value);
        byte a1 = (byte)Mathf.Clamp(a * reflection, 0, 255);

        Color32 updatedColour = Color.HSVToRGB(h1, s1, v1);

        updatedColour.a = a1;

        return updatedColour;
    }

    #endregion

    #region Particles

    /// <summary>Copies the velocity (and leaves it enabled).</summary>
    public static void SetVelocity(this ParticleSystem pSystem, Vector3 velocity) {
        var module = pSystem.velocityOverLifetime;
        module.space = ParticleSystemSimulationSpace.World;
        module.x = new ParticleSystem.MinMaxCurve(velocity.x);
        module.y = new ParticleSystem.MinMaxCurve(velocity.y);
        module.z = new ParticleSystem.MinMaxCurve(velocity.z);
        module.enabled = true;
    }

    #endregion

    #region Gradients

    public static void SetSolidColor(this Gradient gradient, Color color) {
        gradient.SetKeys(new GradientColorKey[] { new GradientColorKey(color, 0) }, new GradientAlphaKey[] { new GradientAlphaKey(color.a, 0) });
    }

    public static Gradient SolidColorGradient(Color color) {
        Gradient gradient = new Gradient();
        gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(color, 0) };
        gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(color.a, 0) };

        return gradient;
    }

    #endregion

    #region Misc

    public static Coroutine CustomLerpRoutine(this MonoBehaviour instance, Action<float> onUpdate, float duration, Action onComplete = null) {
        return instance.StartCoroutine(CustomLerpRoutineCo(onUpdate, duration, onComplete));
    }

    static IEnumerator CustomLerpRoutineCo(Action<float> onUpdate, float duration, Action onComplete) {
        float speed = 1 / duration;
        float t = 0;

        while (t < 1) {
            onUpdate(t);
            t += Time.deltaTime * speed;
            yield return null;
        }

        onUpdate(1);
        onComplete?.Invoke();
    }

    #endregion

    public class WaitForLerp : CustomYieldInstruction
    {
        public WaitForLerp(Action<float> onUpdate, float duration) {
            t = 0;
            speed = 1 / duration;
            this.onUpdate = onUpdate;

            onUpdate(0);
        }

        public override bool keepWaiting {
            get {
                onUpdate(Mathf.Clamp01(t += Time.deltaTime * speed));
                return t < 1;
            }
        }

        float t;
        float speed;
        Action<float> onUpdate;
    }

    #endregion

    public static T Get<T>(this GameObject root, string path = null) {
        if (path == null)
            return root.GetComponent<T>();

        return root.transform.Find(path).GetComponent<T>();
    }

    public static T Get<T>(this Component root, string path = null) {
        if (path == null)
            return root.GetComponent<T>();

        return root.transform.Find(path).GetComponent<T>();
    }

    public static T[] GetChildren<T>(this Component root, string path = null, bool includeInactive = false) where T : Component {
        if (path != null)
            root = root.transform.Find(path);

        var children = root.GetComponentsInChildren<T>(includeInactive);

        return Array.FindAll(children, child => child != root);
    }

    public static bool TryGet<T>(this GameObject obj, out T component) where T : Component {
        component = obj.GetComponent<T>();

        return component != null;
    }

    public static bool TryGet<T>(this Component obj, out T component) where T : Component {
        component = obj.GetComponent<T>();

        return component != null;
    }

    public static void TryComponentAction<T>(this GameObject obj, Action<T> action) where T : Component {
        T component = obj.GetComponent<T>();
        if (component != null)
            action(component);
    }

    public static void TryComponentAction<T>(this Component obj, Action<T> action) where T : Component {
        obj.gameObject.TryComponentAction(action);
    }

    public static void TryComponentActionOnParent<T>(this GameObject obj, Action<T> action) where T : Component {
        T component = obj.GetComponentInParent<T>();
        if (component != null)
            action(component);
    }

    public static void TryComponentActionOnParent<T>(this Component obj, Action<T> action) where T : Component {
        obj.gameObject.TryComponentActionOnParent(action);
    }
    
    public static void TryComponentActionOnChildren<T>(this Component obj, Action<T> action, bool includeInactive = false) where T : Component {
        foreach (var component in obj.GetComponentsInChildren<T>(includeInactive))
            action(component);
    }

    public static bool IsPrefab(this Component obj) {
        return isPrefab(obj.gameObject);
    }

    public static bool isPrefab(this GameObject gameObject) {
        return gameObject.scene.rootCount == 0;
    }

    public static bool HasLayer(this LayerMask mask, int layer) {
        return ((mask & (1 << layer)) != 0);
    }

    public static bool HasLayer(this LayerMask mask, string layerName) {
        return mask.HasLayer(LayerMask.NameToLayer(layerName));
    }

    public static void SetLayer(this LayerMask mask, int layer, bool on) {
        if (on) mask |= (1 << layer);
        else mask &= ~(1 << layer);
    }

    public static void SetLayer(this LayerMask mask, string layerName, bool on) {
        mask.SetLayer(LayerMask.NameToLayer(layerName), on);
    }

    public static bool EnumHasFlag<T>(T flags, T flag) where T : struct {
#if UNITY_EDITOR
        if (!typeof(T).IsEnum) Debug.LogError(typeof(T) + " must be of type enum");

        bool isFlags = Attribute.IsDefined(typeof(T), typeof(FlagsAttribute));
        if (!isFlags) Debug.LogError("the enum " + typeof(T) + " is not a flags enum");
#endif

        int f = (int)(object)flags;
        int b = (int)(object)flag;
        return (f & b) != 0;
    }

    public static void SetEnumFlag<T>(ref T flags, T flag, bool on) where T : struct {
#if UNITY_EDITOR
        if (!typeof(T).IsEnum) Debug.LogError(typeof(T) + " must be of type enum");

        bool isFlags = Attribute.IsDefined(typeof(T), typeof(FlagsAttribute));
        if (!isFlags) Debug.LogError("the enum " + typeof(T) + " is not a flags enum");
#endif

        int f = (int)(object)flags;
        int b = (int)(object)flag;

        if (on) flags = (T)(object)(f | b);
        else flags = (T)(object)(f & ~b);
    }

    public static string PascalToTitleCase(this string text) {
        if (string.IsNullOrEmpty(text)) {
            return string.Empty;
        }

        StringBuilder b = new StringBuilder(text.Length * 2);

        b.Append(text[0]);

        for (int i = 1; i < text.Length; i++) {
            if (char.IsUpper(text[i]) && text[i - 1] != ' ') {
                b.Append(' ');
            }
            b.Append(text[i]);
        }

        return b.ToString();
    }

    public static Vector4 ToVector4(this Rect rect) {
        return new Vector4(rect.x, rect.y, rect.width, rect.height);
    }

    #region Scroll

    public static void CenterOn(this ScrollRect scrollRect, Vector2 position) {
        scrollRect.content.localPosition = scrollRect.GetContentScrollPositionTarget(position);
    }

    public static Vector2 GetContentScrollPositionTarget(this ScrollRect scrollRect, Vector2 position) {
        var content = scrollRect.content;
        var view = scrollRect.viewport.rect;

        var contentSpacePosition = -content.InverseTransformPoint(position);

        var contentSize = scrollRect.horizontal ? content.rect.width - view.width : 0;
        Vector2 contentBounds = new Vector2(
            contentSize / 2,
            (scrollRect.vertical ? content.rect.height - view.height : 0) / 2
        );

        Vector3 contentPosition = scrollRect.content.localPosition;

        if (scrollRect.horizontal)
            contentPosition.x = Mathf.Clamp(contentSpacePosition.x, -contentBounds.x, contentBounds.x) + view.x / 2;

        if (scrollRect.vertical)
            contentPosition.y = Mathf.Clamp(contentSpacePosition.y, -contentBounds.y, contentBounds.y) + view.y / 2;

        return contentPosition;
    }

    #endregion

    #region Set

    static Dictionary<Type, Action<UIBehaviour, object>> UIFillRequests = new Dictionary<Type, Action<UIBehaviour, object>>() {
        { typeof(Button),   (graphic, content) => ((Button)graphic).onClick.AddListener((UnityAction)content) },
        { typeof(Toggle),   (graphic, content) => ((Toggle)graphic).onValueChanged.AddListener((UnityAction<bool>)content) },
        { typeof(Image),    (graphic, content) => ((Image)graphic).sprite = content as Sprite },
        { typeof(SdfImage), (graphic, content) => ((SdfImage)graphic).sprite = content as Sprite },
        { typeof(Text),     (graphic, content) => ((Text)graphic).text = content as string },
    };

    public static void SetActiveContent(this Graphic graphic, object content) {
        graphic.gameObject.SetActive(content != null);

        if (content == null)
            return;

        graphic.Set(content);
    }

    public static void Set<T>(this T element, object content) where T : UIBehaviour {
        if (UIFillRequests.TryGetValue(element.GetType(), out var funk)) {
            funk(element, content);
        }
    }

    public static void Set(this Button button, UnityAction onClick) {
        button.Set((object)onClick);
    }
    #endregion

    public static void ReparentKeepLocals(this Transform child, Transform parent) {
        var position = child.localPosition;
        var rotation = child.localRotation;

        child.parent = parent;

        child.localPosition = position;
        child.localRotation = rotation;
    }

    public static Transform[] GetChildren(this Transform transform, bool includeInactive = false) {
        var array = new Transform[transform.childCount];

        for (int i = 0; i < array.Length; i++) {
            array[i] = transform.GetChild(i);
        }

        return includeInactive ? array : Array.FindAll(array, child => child.gameObject.activeSelf);
    }

    public static GameObject[] GetChildren(this GameObject gameObject, bool includeInactive = false) {
        var array = new GameObject[gameObject.transform.childCount];

        for (int i = 0; i < array.Length; i++) {
            array[i] = gameObject.transform.GetChild(i).gameObject;
        }

        return includeInactive ? array : Array.FindAll(array, child => child.activeSelf);
    }

    public static void EnableOnlyChild(this Transform transform, int index) {
        transform.gameObject.GetChildren(includeInactive: true).EnableOnly(index);
    }

    public static void EnableOnlyChild(this Transform transform, string name) {
        transform.gameObject.GetChildren(includeInactive: true).EnableOnly(name);
    }

    public static void EnableUpToChild(this Transform transform, int childIndex) {
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(i < childIndex);
        }
    }

    public static void EnableOnly(this GameObject[] array, int index) {
        for (int i = 0; i < array.Length; i++) {
            array[i].SetActive(i == index);
        }
    }

    public static void EnableOnly(this GameObject[] array, string name) {
        for (int i = 0; i < array.Length; i++) {
            array[i].SetActive(array[i].name == name);
        }
    }

    /// <summary>Gets a TimeSpan as a string with either Mins Secs or Hours Minutes, depending on the duration.</summary>
    public static string ToSimpleString(this TimeSpan timeSpan) {
        if (timeSpan.Hours == 0 && timeSpan.Minutes == 0)
            return timeSpan.Seconds + "s";

        if (timeSpan.Hours == 0)
            return timeSpan.Minutes + "m";

        return timeSpan.Hours + "h " + timeSpan.Minutes + "m";
    }

    public static Bounds GetRendererBounds(this GameObject obj) {
        var renderers = obj.GetComponentsInChildren<Renderer>();
        var slotRenderers = Array.FindAll(renderers, renderer => renderer.GetComponent<ParticleSystem>() == null);

        if (slotRenderers.Length == 0)
            return default;

        Bounds bounds = slotRenderers[0].bounds;

        for (int i = 1; i < slotRenderers.Length; i++) {
            bounds.Encapsulate(slotRenderers[i].bounds);
        }

        return bounds;
    }

    public static void Draw(this Bounds bounds) {
        bounds.Draw(Color.white);
    }

    public static void Draw(this Bounds bounds, Color color) {
        var max = bounds.max;
        var min = bounds.min;

        var corners = new Vector3[8] {
        new Vector3(max.x, max.y, max.z), new Vector3(min.x, max.y, max.z),
        new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z),
        new Vector3(max.x, min.y, max.z), new Vector3(min.x, min.y, max.z),
        new Vector3(max.x, min.y, min.z), new Vector3(min.x, min.y, min.z)
    };
    }

    public static bool TryLoadResource<T>(string path, out T resource) where T : UnityEngine.Object {
        resource = Resources.Load<T>(path);

        return resource != null;
    }
}
