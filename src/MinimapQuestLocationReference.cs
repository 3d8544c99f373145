/*
 * Scene component that builds a quest marker record in Awake from its own SpriteRenderer and
 * inspector settings, and exposes it through MinimapData.
 */
using UnityEngine;

public class MinimapQuestLocationReference : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    string questName;
    [SerializeField]
    Color hoverColor;
    
    MinimapQuestLocationData _minimapData;

    public MinimapQuestLocationData MinimapData => _minimapData;

    private void Awake()
    {
        // This object must carry a SpriteRenderer, because Initialize reads its colour at once.
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        _minimapData = new MinimapQuestLocationData();
        _minimapData.Initialize(spriteRenderer, hoverColor, questName);
    }
}
