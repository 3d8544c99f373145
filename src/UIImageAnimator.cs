/*
 * Cycles an Image through an array of sprites while enabled, switching every frameRate seconds of
 * unscaled time, so it keeps animating when the time scale is zero. currentFrame survives
 * disabling, so re-enabling resumes from the next sprite.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIImageAnimator : MonoBehaviour
{
    [SerializeField] float frameRate = 0.1f;
    [SerializeField] Sprite[] sprites;
    private Image imageComponent;

    private int currentFrame;
    private Coroutine animationRoutine;

    private void OnEnable()
    {
        imageComponent = GetComponent<Image>();
        animationRoutine = StartCoroutine(Animate());
    }

    IEnumerator Animate()
    {
        while (true)
        {
            imageComponent.sprite = sprites[currentFrame];
            // Wraps to the first sprite after the last; with 4 sprites the order is 0, 1, 2, 3, 0.
            currentFrame = (currentFrame + 1) % sprites.Length;
            yield return new WaitForSecondsRealtime(frameRate);
        }
    }

    private void OnDisable()
    {
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
            animationRoutine = null;
        }
    }
}
