// Part of the tweening stand-in: the hidden object whose Update advances the tweens once a frame.
using UnityEngine;

internal sealed class LeanTweenRunner : MonoBehaviour
{
    private static LeanTweenRunner s_instance;

    /// <summary>Makes sure a runner exists; true when a new one had to be made.</summary>
    internal static bool Ensure()
    {
        if (s_instance != null)
        {
            return false;
        }
        var go = new GameObject("[LeanTweenRunner]");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        s_instance = go.AddComponent<LeanTweenRunner>();
        return true;
    }

    private void Update()
    {
        LeanTween.Tick();
    }
}
