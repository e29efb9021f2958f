/*
 * Picks one serialized value per theme. The generic selector maps the current theme index onto six
 * of its fields, and the concrete subclasses give Unity serializable versions for GameObject
 * arrays, bools and strings, each set up separately in the inspector.
 */
using UnityEngine;

/// <summary>
/// Utility to easily select an instance which depends on theme.
/// Beware: each instance is a different serialized instance of the class.
/// </summary>
public class ThemeSelectObject : MonoBehaviour
{
    public class ThemeObjectSelector<T>
    {
        [Header("Brakes")]
        public T dustyCanyon;
        public T magicFields;
        public T apocalypseDown;
        public T spookyFields;
        public T chinaTheme;
        public T noirTheme;
        public T retroFuture;
        public T indy;
        public T july;
        public T outback;
        public T easter;
        [Header("Rider")]
        public T nevada;
        public T sinCityTheme;
        [Header("Common")]
        public T failyFields;
        public T frostySteeps;
        public T japanTheme;
        public T xmas;

        private T[] _objects;
        protected T[] objects
        {
            get
            {
                if (_objects == null)
                {
                    // Built on first read and cached, so later field changes aren't seen. This
                    // order must match ThemeInfoSet's order, because result indexes it with
                    // ThemeInfo.currentIndex.
                    _objects = new[] {nevada, failyFields, frostySteeps, xmas, sinCityTheme, japanTheme};
                }
                return _objects;
            }
        }

        public virtual T result
        {
            get
            {
                // objects is read before _objects in this expression, so the cache already exists.
                // With six themes in ThemeInfoSet, currentIndex 3 returns xmas; any other theme
                // count falls back to slot 0, nevada.
                return objects[ThemeInfoSet.instance.data.Length == _objects.Length ? ThemeInfo.currentIndex : 0];
            }
        }
    }

    [System.Serializable]
    public class ThemeSelectGameObjectArray : ThemeObjectSelector<GameObject[]>
    {}

    [System.Serializable]
    public class ThemeSelectBool : ThemeObjectSelector<bool>
    {}

    [System.Serializable]
    public class ThemeSelectString : ThemeObjectSelector<string>
    {}
}
