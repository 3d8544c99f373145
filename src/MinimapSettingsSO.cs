/*
 * Minimap settings asset holding key bindings, zoom and movement limits, the character layer mask,
 * gender icons and a table that maps each kingdom value to its display name, looked up through
 * GetKingdomName.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MinimapSettings", menuName = "ScriptableObjects/Minimap/Settings")]
public class MinimapSettingsSO : ScriptableObject
{
    public KeyCode minimapOpen;
    public KeyCode minimapClosed;
    public KeyCode minimapZoomIn;
    public KeyCode minimapZoomOut;
    public float coolDownToggle;
    public float cameraStepZoom;
    public float maxCameraZoom;
    public float minCameraZoom;
    public float movementSpeed;
    public float limitX;
    public float limitY;
    public LayerMask characterLayerMask;
    public KingdomNameData[] kingdomNameReferences;
    public Sprite maleIcon;
    public Sprite femaleIcon;

    Dictionary<KingdomName, KingdomNameData> _kingdomNameMap;

    public string GetKingdomName(KingdomName kingdom)
    {
        string kingdomName = null;

        // The lookup is built on the first call and never rebuilt, so later edits to
        // kingdomNameReferences are not seen; a repeated kigndomSelection makes Add throw.
        if (_kingdomNameMap == null)
        {
            _kingdomNameMap = new Dictionary<KingdomName, KingdomNameData>();

            foreach (KingdomNameData kingdomNameRef in kingdomNameReferences)
            {
                _kingdomNameMap.Add(kingdomNameRef.kigndomSelection, kingdomNameRef);
            }
        }

        if (_kingdomNameMap.ContainsKey(kingdom))
        {
            kingdomName = _kingdomNameMap[kingdom].kingdomName;
        }
        else
        {
            // Unknown kingdoms fall back to the first entry, which requires a non-empty array.
            kingdomName = kingdomNameReferences[0].kingdomName;
        }

        return kingdomName;
    }
}

[System.Serializable]
public class KingdomNameData
{
    public KingdomName kigndomSelection;
    public string kingdomName;
}
