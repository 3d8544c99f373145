using TMPro;
using UnityEngine;

/// <summary>
/// The fishing panel: one FishingSequenceTemplate slot per key of the wave, a time gauge, the
/// result text and the touch buttons that stand in for the keys on mobile.
/// </summary>
public class FishingUIView : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] GameObject fishingPanel;
    [SerializeField] FishingSequenceTemplate[] sequenceTemplates;
    [SerializeField] FishingTimerGauge timerGauge;
    [SerializeField] TextMeshProUGUI sequenceCompletedText;
    [SerializeField] SimulateKeyPress[] mobileFishingButtons;

    public void SetActiveFishingPanel(bool isActive)
    {
        if (fishingPanel != null)
        {
            fishingPanel.SetActive(isActive);
        }
    }

    /// <summary>
    /// Hides every slot and its effect.
    /// </summary>
    public void DesactiveSequenceButton()
    {
        if (sequenceTemplates == null)
            return;

        for (int i = 0; i < sequenceTemplates.Length; i++)
        {
            if (sequenceTemplates[i] == null)
                continue;

            sequenceTemplates[i].SetEnableEffectSprite(false);
            sequenceTemplates[i].gameObject.SetActive(false);
        }
    }

    public void SetSequenceCompleted(bool isCompleted, string text)
    {
        if (sequenceCompletedText == null)
            return;

        sequenceCompletedText.text = text;
        sequenceCompletedText.gameObject.SetActive(isCompleted);
    }

    /// <summary>
    /// Shows slot index with the button's key sprite. Slot 0 is the first key to press, so it
    /// starts selected; the others start without effect.
    /// </summary>
    public void SetActiveButtonSequence(int index, ButtonReferenceSO buttonReference)
    {
        FishingSequenceTemplate template = GetTemplate(index);
        if (template == null)
            return;

        template.gameObject.SetActive(true);
        template.SetButtonSprite(buttonReference);

        if (index == 0)
        {
            template.SetEffectSpriteSelected();
            template.SetEnableEffectSprite(true);
        }
        else
        {
            template.SetEnableEffectSprite(false);
        }
    }

    public void ShowTimeGauge(bool show)
    {
        if (timerGauge != null)
        {
            timerGauge.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// fillAmount is the remaining share of the wave time, kept between 0 and 1.
    /// </summary>
    public void UpdateTimeGauge(float fillAmount)
    {
        if (timerGauge != null)
        {
            timerGauge.SetImageFillAmount(Mathf.Clamp01(fillAmount));
        }
    }

    /// <summary>
    /// Marks slot index as pressed.
    /// </summary>
    public void FishingSequenceSuccess(int index)
    {
        FishingSequenceTemplate template = GetTemplate(index);
        if (template == null)
            return;

        template.SetEffectSpritePressed();
        template.SetEnableEffectSprite(true);
    }

    /// <summary>
    /// Selects slot index as the next key to press.
    /// </summary>
    public void NextFishingSequence(int index)
    {
        FishingSequenceTemplate template = GetTemplate(index);
        if (template == null)
            return;

        template.SetEffectSpriteSelected();
        template.SetEnableEffectSprite(true);
    }

    /// <summary>
    /// Unassigned buttons are taken from the children, inactive ones included.
    /// </summary>
    public SimulateKeyPress[] GetMobileFishingButtons()
    {
        if (mobileFishingButtons == null || mobileFishingButtons.Length == 0)
        {
            mobileFishingButtons = GetComponentsInChildren<SimulateKeyPress>(true);
        }

        return mobileFishingButtons;
    }

    FishingSequenceTemplate GetTemplate(int index)
    {
        if (sequenceTemplates == null || index < 0 || index >= sequenceTemplates.Length)
            return null;

        return sequenceTemplates[index];
    }
}
