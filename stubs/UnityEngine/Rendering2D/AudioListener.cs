// Stand-in for UnityEngine.AudioListener (Unity engine): the global pause flag and volume, held.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }

        public static float volume { get; set; } = 1f;
    }
}
