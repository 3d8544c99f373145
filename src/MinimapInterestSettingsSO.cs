using UnityEngine;

/// <summary>
/// Settings of the minimap points of interest: what the cursor ray hits, how far it reaches, and
/// the cursor offset per platform.
/// </summary>
[CreateAssetMenu(fileName = "MinimapInterestSettings", menuName = "ScriptableObjects/Minimap/InterestSettings")]
public class MinimapInterestSettingsSO : ScriptableObject
{
    public LayerMask interestLayerMask;
    public float raycastLength = 100f;
    public Vector2 offset;
    public Vector2 offsetMobile;
    public Vector2 offsetWebGL;
    /// <summary>
    /// Shows the cursor marker, for testing.
    /// </summary>
    public bool isTesting;
}
