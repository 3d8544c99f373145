/*
 * Deletes the direct child named DropShadow of this sprite object whenever it wakes or is enabled,
 * in edit mode as well as play mode.
 */
using UnityEngine;

/// <summary>
/// FOR SPRITE RENDERER
/// </summary>

[ExecuteAlways]
[RequireComponent(typeof(SpriteRenderer))]
public class DropShadow : MonoBehaviour
{
    private const string ShadowObjectName = "DropShadow";

    private void Awake()
    {
        RemoveExistingShadow();
    }

    private void OnEnable()
    {
        RemoveExistingShadow();
    }

    private void RemoveExistingShadow()
    {
        Transform shadow = transform.Find(ShadowObjectName);
        if (shadow == null)
        {
            return;
        }

        // Destroy is deferred in play mode, while outside play mode Unity requires
        // DestroyImmediate.
        if (Application.isPlaying)
        {
            Destroy(shadow.gameObject);
        }
        else
        {
            DestroyImmediate(shadow.gameObject);
        }
    }
}
