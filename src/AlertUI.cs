/*
 * Shows one alert. SetAlert writes the message into whichever text components exist and sets the
 * icon. ShowAlert and HideAlert fire Animator triggers, and OnHideAnimationEnd destroys the
 * object. Before the text is written, only the label matching usingTextMeshPro is left active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AlertUI : MonoBehaviour
{
    
    [SerializeField] private Text alertText;   
    [SerializeField] private Image alertIcon;   
    [SerializeField] private Animator animator; 
    [SerializeField] private TextMeshProUGUI textMeshAlertText;
    [SerializeField] private bool usingTextMeshPro = false;

    public void SetAlert(string message, Sprite icon)
    {
        SelectingMessageText();
        if (alertText != null)
        {
            alertText.text = message;
        }
        if (textMeshAlertText != null)
        {
            textMeshAlertText.text = message;
        }
        // alertIcon has no null check, so it must be assigned.
        alertIcon.sprite = icon;
    }

    public void ShowAlert()
    {
        animator.SetTrigger("Show");
    }

    public void HideAlert()
    {
        animator.SetTrigger("Hide");
    }

    public void OnHideAnimationEnd()
    {
        Destroy(gameObject);
    }
    private void SelectingMessageText()
    {
        if (alertText != null)
        {
            alertText.gameObject.SetActive(!usingTextMeshPro);
        }

        if(textMeshAlertText != null)
        {
            textMeshAlertText.gameObject.SetActive(usingTextMeshPro);
        }
    }
}
