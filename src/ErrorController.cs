using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Error panel of the login screen: shows a message with its technical detail until the player
/// closes it.
/// </summary>
public class ErrorController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject errorPanel;
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private TMP_Text detailText;
    [SerializeField] private Button closeButton;

    private void Awake()
    {
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(CloseError);
        }
    }

    private void OnDestroy()
    {
        if (closeButton != null)
        {
            closeButton.onClick.RemoveListener(CloseError);
        }
    }

    /// <summary>
    /// Writes both texts and opens the panel; a later error replaces the one shown.
    /// </summary>
    public void ShowError(string message, string detail)
    {
        if (messageText != null)
        {
            messageText.text = message ?? string.Empty;
        }

        if (detailText != null)
        {
            detailText.text = detail ?? string.Empty;
        }

        // Without a panel set, this object itself is the panel.
        GameObject panel = errorPanel != null ? errorPanel : gameObject;
        panel.SetActive(true);
    }

    private void CloseError()
    {
        GameObject panel = errorPanel != null ? errorPanel : gameObject;
        panel.SetActive(false);
    }
}
