/*
 * Deletes every descendant named DropShadow under this object when it wakes or is enabled, in edit
 * mode too. It searches the whole hierarchy, not just direct children.
 */
using UnityEngine;

/// <summary>
/// FOR TILE MAP
/// </summary>

[ExecuteAlways]
public class ParentDropShadow : MonoBehaviour
{
    private const string ShadowObjectName = "DropShadow";

    private void Awake()
    {
        RemoveExistingShadows();
    }

    private void OnEnable()
    {
        RemoveExistingShadows();
    }

    private void RemoveExistingShadows()
    {
        // Children are visited from last to first so that immediate removal in edit mode does not
        // shift indexes still to be visited.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            RemoveShadowTree(transform.GetChild(i));
        }
    }

    private void RemoveShadowTree(Transform current)
    {
        if (current.name == ShadowObjectName)
        {
            if (Application.isPlaying)
            {
                Destroy(current.gameObject);
            }
            else
            {
                DestroyImmediate(current.gameObject);
            }

            return;
        }

        for (int i = current.childCount - 1; i >= 0; i--)
        {
            Transform child = current.GetChild(i);
            RemoveShadowTree(child);
        }
    }
}
