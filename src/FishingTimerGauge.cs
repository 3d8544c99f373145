/*
 * Fills the Image on the same object to a given amount. It fetches the Image on first use and does
 * nothing if none exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class FishingTimerGauge : MonoBehaviour
{
    Image _timeIndicator;

    void GetTimeIndicator()
    {
        if(_timeIndicator == null)
        {
            _timeIndicator = GetComponent<Image>();
        }
    }

    public void SetImageFillAmount(float fillAmount)
    {
        GetTimeIndicator();
        if (_timeIndicator != null)
        {
            _timeIndicator.fillAmount = fillAmount;
        }
    }
}
