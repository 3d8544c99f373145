/*
 * Gives access to the DialogueActor on this GameObject and to the first SpriteRenderer found on it
 * or its children, which serves as the minimap icon. Each lookup runs only while its cached field
 * is null.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class InvestmentCharacter : MonoBehaviour
{
    public DialogueActor InvestmentActor => GetInvestmentActor();

    private SpriteRenderer _minimapIcon;
    private DialogueActor _investmentActor;

    public void SetActiveMinimapIcon(bool isActive)
    {
        if(GetMinimapIcon() != null)
        {
            GetMinimapIcon().gameObject.SetActive(isActive);
        }
    }

    private DialogueActor GetInvestmentActor()
    {
        if( _investmentActor == null)
        {
            _investmentActor = GetComponent<DialogueActor>();
        }
        return _investmentActor;
    }

    private SpriteRenderer GetMinimapIcon()
    {
        if( _minimapIcon == null)
        {
            // GetComponentInChildren checks this GameObject before its children, so a
            // SpriteRenderer on the root would be used as the icon.
            _minimapIcon = GetComponentInChildren<SpriteRenderer>();
        }
        return _minimapIcon;
    }
}
