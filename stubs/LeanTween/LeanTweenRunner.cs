// Part of the tweening stand-in: the hidden object whose Update advances the tweens once a frame.
using UnityEngine;

internal sealed class LeanTweenRunner : MonoBehaviour
{
    private static LeanTweenRunner s_instance;

    internal static void Ensure()
    {
        if (s_instance != null)
        {
            return;
        }
        var go = new GameObject("[LeanTweenRunner]");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        s_instance = go.AddComponent<LeanTweenRunner>();
    }

    private void Update()
    {
        LeanTween.Tick();
    }
}
