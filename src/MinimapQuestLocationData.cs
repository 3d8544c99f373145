/*
 * Wraps one quest marker sprite on the minimap and remembers its quest name, hover colour and
 * starting colour so the marker can be shown, hidden and tinted.
 */
using UnityEngine;

[System.Serializable]
public class MinimapQuestLocationData
{
    string _questName;
    SpriteRenderer _questLocation;
    Color _hoverColor;
    Color _initialColor;

    public string QuestName => _questName;

    public void Initialize(SpriteRenderer spriteRenderer, Color hoverColor, string questName)
    {
        _questLocation = spriteRenderer;
        _hoverColor = hoverColor;
        _questName = questName;
        // Captured once so the sprite can get its original colour back later; this needs a
        // non-null renderer.
        _initialColor = _questLocation.color;
    }

    public void SetActiveQuestLocation(bool isActive)
    {
        if (_questLocation != null)
        {
            _questLocation.gameObject.SetActive(isActive);
        }
    }

    public void SetActiveQuestLocationHover(bool isActive)
    {
        if (_questLocation != null)
        {
            _questLocation.color = isActive == false ? _hoverColor : _initialColor;
        }
    }
}
