// Part of the networking stand-in: the hidden object that, each frame, lets real time pass for the web requests
// in flight (up to a frame's worth, returning as soon as one answers) and publishes the finished ones so that
// their `completed` events are raised even when nobody polls them.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebRequestRunner : MonoBehaviour
    {
        /// <summary>Real milliseconds a frame waits, at most, while requests are in flight and none has answered
        /// (a real frame takes real time too).</summary>
        private const int WaitPerFrameMs = 50;

        private static readonly List<UnityWebRequest> s_pending = new List<UnityWebRequest>();
        private static WebRequestRunner s_instance;

        internal static void Add(UnityWebRequest request)
        {
            if (s_instance == null)
            {
                // A new runner after Engine.Reset: requests of the previous run are left alone.
                s_pending.Clear();
                var go = new GameObject("[WebRequestRunner]");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<WebRequestRunner>();
            }
            s_pending.Add(request);
        }

        internal static void Remove(UnityWebRequest request)
        {
            s_pending.Remove(request);
        }

        private void Update()
        {
            if (s_pending.Count == 0)
            {
                return;
            }
            Task[] running = s_pending.Select(r => r.PendingTask).Where(t => !t.IsCompleted).ToArray();
            if (running.Length == s_pending.Count)
            {
                // Nothing finished yet: let up to one frame of real time pass, as a real frame would.
                Task.WaitAny(running, WaitPerFrameMs);
            }
            foreach (var request in s_pending.ToArray())
            {
                request.Poll();
            }
        }
    }
}
