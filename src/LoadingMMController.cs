/*
 * Shows load progress, expected in the range 0 to 1, as a whole-number percentage label and as the
 * slider value.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;

public class LoadingMMController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private Slider progressSlider;
    public void SetProgress(float progress)
    {
        // For example, 0.456 remaps to 45.6 and rounds to 46; the invariant culture keeps the text
        // free of locale-specific separators.
        float progressPercentage = MMMaths.RoundToDecimal(MMMaths.Remap(progress, 0, 1, 0, 100), 0);
        progressText.text = progressPercentage.ToString(CultureInfo.InvariantCulture) + "%";
        progressSlider.value = progress;
    }
}
