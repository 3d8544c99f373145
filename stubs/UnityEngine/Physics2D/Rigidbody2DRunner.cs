// Part of the 2D physics stand-in: the hidden object whose FixedUpdate moves the Rigidbody2D bodies that have
// a velocity (no collisions are solved).
namespace UnityEngine
{
    internal sealed class Rigidbody2DRunner : MonoBehaviour
    {
        private static Rigidbody2DRunner s_instance;

        internal static void Ensure()
        {
            if (s_instance != null)
            {
                return;
            }
            var go = new GameObject("[Rigidbody2DRunner]");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            s_instance = go.AddComponent<Rigidbody2DRunner>();
        }

        private void FixedUpdate()
        {
            // The engine stand-in runs one FixedUpdate a frame, so a frame's game time is used as the step.
            Rigidbody2D.StepAll(Time.deltaTime);
        }
    }
}
