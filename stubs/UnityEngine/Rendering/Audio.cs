// Stand-in for Unity's AudioSource, AudioClip and AudioListener: data holders; no sound plays.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour { }

    public static class AudioListener
    {
        public static float volume = 1f;
    }
}
