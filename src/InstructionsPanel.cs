/*
 * Two seconds after Start, freezes game time and shows the instructions popup; the close button
 * hides it and restores normal time.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstructionsPanel : MonoBehaviour
{
    [SerializeField] Button closePopUp;
    [SerializeField] CanvasGroup instructionsPopUp;
  

    void Start()
    {
        closePopUp.onClick.AddListener(CloseIntructions);
        LeanTween.delayedCall(2, () =>
        {
            Time.timeScale = 0f;
            instructionsPopUp.alpha = 1f;
        });

    }

    void CloseIntructions()
    {
        instructionsPopUp.alpha = 0f;
        Time.timeScale = 1f;
    }
}
