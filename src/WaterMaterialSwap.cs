/*
 * Swaps the shared material on a list of water renderers between a default and a completed
 * variant, and can apply the completed one in Start. Both public methods go through ApplyMaterials
 * and update the applied flag only when at least one renderer changed. An empty or unassigned list
 * therefore leaves the flag as it was.
 */
using UnityEngine;

public class WaterMaterialSwap : MonoBehaviour
{
    [SerializeField]
    private WaterMaterialTarget[] waterRenderers;
    [SerializeField]
    private bool applyCompletedOnStart;

    private bool _isCompletedMaterialApplied;

    public bool IsCompletedMaterialApplied => _isCompletedMaterialApplied;

    private void Start()
    {
        if (applyCompletedOnStart)
        {
            ApplyCompletedWater();
        }
    }

    public void ApplyCompletedWater()
    {
        if (ApplyMaterials(true))
        {
            // Example: if every completedMaterial is unassigned, nothing changes and the flag
            // keeps its old value.
            _isCompletedMaterialApplied = true;
        }
    }

    public void RestoreDefaultWater()
    {
        if (ApplyMaterials(false))
        {
            _isCompletedMaterialApplied = false;
        }
    }

    private bool ApplyMaterials(bool useCompletedMaterials)
    {
        if (waterRenderers == null)
        {
            return false;
        }

        bool appliedAnyMaterial = false;

        foreach (var target in waterRenderers)
        {
            // Entries without a renderer are skipped, so one bad slot does not stop the others.
            if (target == null || target.renderer == null)
            {
                continue;
            }

            Material targetMaterial = useCompletedMaterials
                ? target.completedMaterial
                : target.defaultMaterial;

            // A missing material for the requested state skips that renderer and leaves its
            // current material in place.
            if (targetMaterial == null)
            {
                continue;
            }

            // Assigning sharedMaterial swaps the asset reference without creating a per-renderer
            // material instance.
            target.renderer.sharedMaterial = targetMaterial;
            appliedAnyMaterial = true;
        }

        return appliedAnyMaterial;
    }

    /// <summary>
    /// One serialized slot pairing a renderer with its two materials, edited in the inspector.
    /// </summary>
    [System.Serializable]
    private class WaterMaterialTarget
    {
        public Renderer renderer;
        public Material defaultMaterial;
        public Material completedMaterial;
    }
}
