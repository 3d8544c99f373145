// Part of the REST client stand-in: the hidden object whose coroutines wait for the requests and settle the
// promises on the frame loop.
using System.Collections;
using UnityEngine;

namespace Proyecto26
{
    internal sealed class RestClientRunner : MonoBehaviour
    {
        private static RestClientRunner s_instance;

        internal static void Run(IEnumerator routine)
        {
            if (s_instance == null)
            {
                var go = new GameObject("[RestClientRunner]");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<RestClientRunner>();
            }
            s_instance.StartCoroutine(routine);
        }
    }
}
