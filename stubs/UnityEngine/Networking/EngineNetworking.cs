// Part of the engine stand-in's settings for the host and tests (never called from src): how much real time a
// frame may wait for web requests in flight.
namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Real seconds a frame waits, at most, while web requests are in flight and none has answered
        /// (a real frame takes real time too). The wait ends as soon as one answers. 0: never wait.</summary>
        public static float NetworkWaitPerFrame { get; set; } = 0.05f;
    }
}
