using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reward panel of the farm menu: shows what the focused task gives once done (its name and icon,
/// the daily yield it adds and its completion message).
/// </summary>
public class TaskRewardPanelView : MonoBehaviour
{
    [Header("Panel")]
    [SerializeField] private GameObject panelRoot;

    [Header("Task")]
    [SerializeField] private TextMeshProUGUI taskNameText;
    [SerializeField] private Image taskIcon;

    [Header("Reward")]
    [SerializeField] private GameObject dailyIncreaseContainer;
    [SerializeField] private TextMeshProUGUI dailyIncreaseText;
    [SerializeField] private TextMeshProUGUI completionMessageText;

    /// <summary>
    /// Fills the panel from the task and opens it. A null task closes the panel instead.
    /// </summary>
    public void DisplayTask(FarmTaskSO task)
    {
        if (task == null)
        {
            Hide();
            return;
        }

        if (taskNameText != null)
        {
            taskNameText.text = task.taskName;
        }

        if (taskIcon != null)
        {
            // A task without an icon hides the image rather than showing an empty frame.
            taskIcon.sprite = task.taskIcon;
            taskIcon.enabled = task.taskIcon != null;
        }

        // Only productive tasks raise the daily yield, so the line is shown for those only.
        bool raisesYield = task.dailyEarnedIncrease > 0;
        if (dailyIncreaseContainer != null)
        {
            dailyIncreaseContainer.SetActive(raisesYield);
        }

        if (dailyIncreaseText != null)
        {
            dailyIncreaseText.text = raisesYield ? "+" + task.dailyEarnedIncrease : string.Empty;
        }

        if (completionMessageText != null)
        {
            completionMessageText.text = task.completionMessage ?? string.Empty;
        }

        SetPanelActive(true);
    }

    public void Hide()
    {
        SetPanelActive(false);
    }

    /// <summary>
    /// Without a panel root set, this object itself is the panel.
    /// </summary>
    private void SetPanelActive(bool isActive)
    {
        GameObject panel = panelRoot != null ? panelRoot : gameObject;
        panel.SetActive(isActive);
    }
}
