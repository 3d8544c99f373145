/*
 * Scrolls each assigned UI element left at scrollSpeed units per second and, once it reaches
 * endPositionX, wraps it to resetPositionX while keeping its y.
 */
using UnityEngine;

public class UIParallaxScroller : MonoBehaviour
{
    [SerializeField] private float scrollSpeed  = 100f;
    [SerializeField] private float resetPositionX = 1920f;
    [SerializeField] private float endPositionX = -1920f;
    [SerializeField] private RectTransform[] parallaxObjects;

    private void Update()
    {
        // Scaled delta time keeps the speed independent of frame rate and stops the scroll when
        // the time scale is 0.
        float moveAmount = scrollSpeed * Time.deltaTime;

        foreach (RectTransform obj in parallaxObjects)
        {
            if (obj == null) continue;
            
            obj.anchoredPosition -= new Vector2(moveAmount, 0f);

            // The wrap sets x to exactly resetPositionX and drops any overshoot, so an x of -1921
            // becomes 1920.
            if (obj.anchoredPosition.x <= endPositionX)
            {
                obj.anchoredPosition = new Vector2(resetPositionX, obj.anchoredPosition.y);
            }
        }
    }
}
