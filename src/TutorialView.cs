/*
 * Shows or hides a tutorial panel made of a background, a close button and one of two control
 * sheets, chosen by _isMobile. Each CanvasGroup has its alpha, raycast blocking and
 * interactability switched together, so a hidden group neither draws nor takes input. Awake hides
 * everything, Initialize wires the close button and Disable removes its listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialView : ViewBase
{
    [SerializeField] private CanvasGroup backgroundCanvasGroup;
    [SerializeField] private CanvasGroup platformCanvasGroup;
    [SerializeField] private CanvasGroup mobileCanvasGroup;
    [SerializeField] private Button closeBtn;

    private bool _isMobile;
    private void Awake() 
    {
        // Hides every group; with show false, the branch on _isMobile makes no difference.
        Show(false);
    }

    public override void Initialize() 
    {
        // RemoveAllListeners in Disable clears this listener along with any other runtime listener
        // on the button.
        closeBtn.onClick.AddListener(() => { Show(false); });

        // With _isMobile false, Show reveals the platform sheet and keeps the mobile sheet hidden.
        _isMobile = false;
    }

    public void Show(bool show) 
    {
        // The sheet that is not chosen is always hidden, so both can never be visible together.
        if (_isMobile) 
        {
            ShowMobileControls(show);
            ShowPlatformsControls(false);
        }
        else 
        {
            ShowMobileControls(false);
            ShowPlatformsControls(show);
        }
        ShowBackgroundFrame(show);
        ShowCloseButton(show);
    }

    private void ShowPlatformsControls(bool show) 
    {
        // An unassigned group is skipped instead of throwing.
        if(platformCanvasGroup != null) 
        {
            platformCanvasGroup.alpha = show ? 1 : 0;
            platformCanvasGroup.blocksRaycasts = show;
            platformCanvasGroup.interactable = show;
        }
    }

    private void ShowBackgroundFrame(bool show) 
    {
        if (backgroundCanvasGroup != null) 
        {
            backgroundCanvasGroup.alpha = show ? 1 : 0;
            backgroundCanvasGroup.blocksRaycasts = show;
            backgroundCanvasGroup.interactable = show;
        }
    }

    private void ShowMobileControls(bool show) 
    {
        if (mobileCanvasGroup != null) 
        {
            mobileCanvasGroup.alpha = show ? 1 : 0;
            mobileCanvasGroup.blocksRaycasts = show;
            mobileCanvasGroup.interactable = show;
        }
    }

    private void ShowCloseButton(bool show) {
        if (closeBtn != null) 
        {
            closeBtn.gameObject.SetActive(show);
        }
    }

    public override void Disable() 
    {
        closeBtn.onClick.RemoveAllListeners();
    }
}
