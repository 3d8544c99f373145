/*
 * Steps a ScrollRect's vertical normalized position by a fixed amount on each call, so buttons can
 * scroll its content up or down.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectController : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private float scrollSpeed = 0.1f;
    
    public void ScrollDown()
    {
        if (scrollRect != null)
        {
            // A normalized position of 1 is the top, so scrolling down subtracts. The clamp stops
            // at the ends: 0.05 - 0.1 gives 0.
            float newValue = scrollRect.verticalNormalizedPosition - scrollSpeed;
            newValue = Mathf.Clamp(newValue, 0f, 1f);
            scrollRect.verticalNormalizedPosition = newValue;
        }
    }

    public void ScrollUp()
    {
        if (scrollRect != null)
        {
            float newValue = scrollRect.verticalNormalizedPosition + scrollSpeed;
            newValue = Mathf.Clamp(newValue, 0f, 1f);
            scrollRect.verticalNormalizedPosition = newValue;
        }
    }
}
