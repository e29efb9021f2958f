// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data asset; Resources fills it from JSON.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
