/*
 * Turns fishing events into calls on the FishingUIView of the same object: it lays out a wave's
 * buttons, scales the timer gauge, marks steps done and shows result texts. The view is fetched
 * only when FishingMobileButtons is read, so that must happen before the other methods run.
 */
using UnityEngine;
using UnityEngine.UI;

public class FishingUIController : MonoBehaviour
{
    FishingUIView fishingUIView;

    /// <summary>
    /// If sequenceTime is 0, UpdateTimeGauge's float division passes infinity or NaN to the view
    /// instead of throwing.
    /// </summary>
    float _maxTimeAmount;

    int _currentSequence;
    int _nextSequence;
    int _buttonReferencesCount;

    public SimulateKeyPress[] FishingMobileButtons => GetMobileFishingButtons();

    public void StartFishing(FishingData data)
    {
        RestartSequence();
        _buttonReferencesCount = data.buttonReferences.Count;
        _maxTimeAmount = data.sequenceTime;
        fishingUIView.SetActiveFishingPanel(true);
        fishingUIView.DesactiveSequenceButton();
        fishingUIView.SetSequenceCompleted(false, "");

        for (int i = 0; i < _buttonReferencesCount; i++)
        {
            fishingUIView.SetActiveButtonSequence(i, data.buttonReferences[i]);
        }
    }

    public void UpdateTimeGauge(float time)
    {
        // Remaining share of the wave time: time is the time left, so 7 s left of a 10 s wave fills
        // 0.7.
        float amountToUpdate = time / _maxTimeAmount;
        fishingUIView.ShowTimeGauge(true);
        fishingUIView.UpdateTimeGauge(amountToUpdate);
    }

    public void FishingSingleSequenceSuccess(int currentSequence)
    {
        // The count arrives after the increment, so it marks the finished step and highlights the
        // next one. With three buttons, a count of 3 marks index 2 and skips the out-of-range next
        // step.
        _currentSequence = currentSequence - 1;
        _nextSequence = currentSequence;

        if(_currentSequence >= 0 && _currentSequence < _buttonReferencesCount)
        {
            fishingUIView.FishingSequenceSuccess(_currentSequence);
        }

        if(_nextSequence >= 0 && _nextSequence < _buttonReferencesCount)
        {
            fishingUIView.NextFishingSequence(_nextSequence);
        }
    }

    public void FishingSequenceCompleted(string text)
    {
        fishingUIView.ShowTimeGauge(false);
        fishingUIView.DesactiveSequenceButton();
        fishingUIView.SetSequenceCompleted(true, text);
    }

    public void EndFishing()
    {
        fishingUIView.SetActiveFishingPanel(false);
        RestartSequence();
    }

    void RestartSequence()
    {
        _nextSequence = 0;
        _currentSequence = 0;
        _buttonReferencesCount = 0;
    }

    SimulateKeyPress[] GetMobileFishingButtons()
    {
        if (fishingUIView == null)
        {
            fishingUIView = GetComponent<FishingUIView>();
        }

        return fishingUIView.GetMobileFishingButtons();
    }
}
