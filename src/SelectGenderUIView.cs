/*
 * Gender selection popup that is shown and hidden through a CanvasGroup's alpha and raycast
 * blocking, along with the male and female buttons. An optional Animator plays a pop-up state each
 * time the popup is shown. Awake hides the popup and switches the Animator off until the first
 * show.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SelectGenderUIView : ViewBase
{
    [Header("Dependencies")]
    [SerializeField] protected CanvasGroup selectGenderCanvasGroup;
    [SerializeField] protected Animator _animator;

    [Header("Buttons")]
    [SerializeField] protected BaseElementInteractable maleButton;
    [SerializeField] protected BaseElementInteractable femaleButton;

    /// <summary>
    /// Subclasses that override this should call the base method, or the popup starts visible and
    /// the Animator stays enabled.
    /// </summary>
    protected virtual void Awake()
    {
        HideSelectGenderView();

        if (_animator == null) return;
        // The Animator stays off so that its pop-up state cannot play before ShowSelectGenderView
        // turns it on.
        _animator.enabled = false;
    }

    public override void Initialize()
    {

    }

    public override void Disable()
    {
        HideSelectGenderView();
    }

    #region Select Gender Methods
    public void ShowSelectGenderView()
    {
        if (_animator != null)
        {
            _animator.enabled = true;
            // The pop-up state is played again on every show, not only the first.
            _animator.Play("PopUpGender");
        }


        selectGenderCanvasGroup.alpha = 1;
        selectGenderCanvasGroup.blocksRaycasts = true;

        if (femaleButton != null)
            femaleButton.SetActive(true);

        if (maleButton != null)
            maleButton.SetActive(true);
    }

    public void HideSelectGenderView()
    {
        // Hiding keeps the GameObject active; only its visibility and input change, and the
        // buttons are null-checked as in the show method.
        selectGenderCanvasGroup.alpha = 0;
        selectGenderCanvasGroup.blocksRaycasts = false;

        if (femaleButton != null)
            femaleButton.SetActive(false);

        if (maleButton != null)
            maleButton.SetActive(false);
    }
    #endregion
}
