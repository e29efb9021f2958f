// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine): src imports the namespace and uses nothing from it.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
