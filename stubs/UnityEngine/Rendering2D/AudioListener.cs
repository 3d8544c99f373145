// Stand-in for UnityEngine.AudioListener (Unity engine): the global pause flag, held.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
