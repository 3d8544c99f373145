// Stand-in for UnityEngine.Handheld (Unity engine): the device's vibration; each call is counted in Engine.Vibrations.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate()
        {
            Engine.Vibrations++;
        }
    }
}
