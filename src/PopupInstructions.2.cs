using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup to show information before question.
/// </summary>
public class PopupInstructions : PopupBase
{
    [Header("UI Components")]

    /// <summary>
    /// Component to show the title.
    /// </summary>
    [SerializeField] private TMP_Text title;

    /// <summary>
    /// Component to show the description.
    /// </summary>
    [SerializeField] private TMP_Text description;

    /// <summary>
    /// Component to show the time.
    /// </summary>
    [SerializeField] private TMP_Text time;

    /// <summary>
    /// Close button.
    /// </summary>
    [SerializeField] private Button continueBtn;

    /// <summary>
    /// Keycode to close this popup.
    /// </summary>
    [SerializeField] private KeyCode keyCodeToContinue = KeyCode.Space;

    /// <summary>
    /// Time description.
    /// </summary>
    public const string TimeDescription = "Toma alrededor de {0} minutos";
    /// <summary>
    /// Set on Open so the continue key closes the popup only after the fade-in finishes.
    /// </summary>
    private bool waitForSpacebar;

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    /// 
    /// <param name="title">title description</param>
    /// <param name="description">item description</param>
    /// <param name="time">time to finish the questionnarie</param>
    public override void Initialize(string title = null, string description = null, string time = null, string optionA = null, string optionB = null, string optionC = null, string optionD = null)
    {
        SetPopupInformation(title, description, time);
        base.Initialize(title, description, time, null, null, null, null);
    }

    /// <summary>
    /// Add button listeners and open the popup.
    /// </summary>
    public override void Open()
    {
        base.Open();
        // Paired with the RemoveListener in Close and OnDisable, so each Open leaves one listener.
        continueBtn.onClick.AddListener(SetClose);
        waitForSpacebar = true;
    }

    private void SetPopupInformation(string _title, string _description, string _time)
    {
        title.text = _title;
        description.text = _description;
        // TimeDescription's {0} receives the time text.
        time.text = string.Format(TimeDescription, _time);
    }

    private void Update()
    {
        if (!isPopOpened)
        {
            return;
        }

        if (waitForSpacebar && Input.GetKeyDown(keyCodeToContinue))
        {
            SetClose();
        }
    }

    private void SetClose()
    {
        // Cleared first so the continue key cannot close twice.
        waitForSpacebar = false;
        this.Close(() =>
        {
            // The intro reports None as it has no answer.
            OnConclude?.Invoke(AnswerType.None);
        });
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void Close(System.Action onComplete = null)
    {
        continueBtn.onClick.RemoveListener(SetClose);
        base.Close(onComplete);

    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        continueBtn.onClick.RemoveListener(SetClose);
    }
}
