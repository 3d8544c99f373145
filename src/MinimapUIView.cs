/*
 * Shows and hides the minimap, pause and death panels and the open and close buttons, and sets the
 * kingdom name text. Panels not assigned in the inspector are found by child name, and each setter
 * ignores a reference that is still missing.
 */
using UnityEngine;
using TMPro;

public class MinimapUIView : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField]
    private Transform minimapPanel;
    [SerializeField]
    private Transform pausePanel;
    [SerializeField]
    private Transform deathPanel;
    [Header("Buttons")]
    [SerializeField]
    private BaseElementInteractable closeButton;
    [SerializeField]
    private BaseElementInteractable openButton;
    [Header("TextBox")]
    [SerializeField]
    private TextMeshProUGUI kingdomName;

    bool _isActive;

    /// <summary>
    /// Reads the panel's own active flag, so it stays correct even when the panel is toggled
    /// outside SetActiveMinimapPanel.
    /// </summary>
    public bool IsActive => minimapPanel != null && minimapPanel.gameObject.activeSelf;

    private void Awake()
    {
        ResolveReferences();
        // Start state: all three panels hidden and the open button shown.
        SetActiveMinimapPanel(false);
        SetActivePausePanel(false);
        SetActiveDeathPanel(false);
        SetActiveOpenButton(true);
    }

    public void SetActiveMinimapPanel(bool isActive)
    {
        // Resolved again here so that a call arriving before Awake still finds the panel.
        ResolveReferences();

        if (minimapPanel == null)
            return;

        _isActive = isActive;
        minimapPanel.gameObject.SetActive(_isActive);
    }

    public void SetActivePausePanel(bool isActive)
    {
        if (pausePanel != null)
            pausePanel.gameObject.SetActive(isActive);
    }

    public void SetActiveDeathPanel(bool isActive)
    {
        if (deathPanel != null)
            deathPanel.gameObject.SetActive(isActive);
    }

    public void SetKingdomName(string name)
    {
        if (kingdomName == null)
            return;
        
        kingdomName.text = name;
    }

    public void SetActiveCloseButton(bool isActive)
    {
        if (closeButton == null)
            return;

        closeButton.SetActive(isActive);
    }

    public void SetActiveOpenButton(bool isActive)
    {
        if (openButton == null)
            return;

        openButton.SetActive(isActive);
    }

    private void ResolveReferences()
    {
        if (minimapPanel == null)
        {
            minimapPanel = FindChildTransform("MinimapPanel");
        }

        if (pausePanel == null)
        {
            pausePanel = FindChildTransform("PausePanel");
        }

        if (deathPanel == null)
        {
            deathPanel = FindChildTransform("DeathPanel");
        }
    }

    private Transform FindChildTransform(string objectName)
    {
        // The search includes inactive children and this object itself, and the first transform
        // with the exact name wins, so these names must be unique below this view.
        Transform[] childTransforms = GetComponentsInChildren<Transform>(true);

        for (int i = 0; i < childTransforms.Length; i++)
        {
            if (childTransforms[i] != null && childTransforms[i].name == objectName)
            {
                return childTransforms[i];
            }
        }

        return null;
    }
}
