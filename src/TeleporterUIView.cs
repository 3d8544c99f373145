/*
 * Owns the teleport menu's visuals. It shows and hides the canvas and registers the TeleportButton
 * instances it is given in a map keyed by their TeleportNameSO. It shows only the buttons whose
 * TeleportData entry is active. It hides every name label after a press, an exit or closing.
 * Button presses and the close button are re-raised through ButtonPressed and TeleportFrameClosed
 * for TeleporterUIController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeleporterUIView:MonoBehaviour
{

    [Header("Dependencies")]
    [SerializeField] Transform teleportCanvas;
    [Header("ButtonTemplate")]
    [SerializeField] Transform teleportButtonTemplate;
    [SerializeField] Transform teleportButtonParent;
    [SerializeField] Button closeTeleportFrame;

    List<TeleportButton> _teleportButtons;
    Dictionary<TeleportNameSO, TeleportButton> _teleportButtonsMap;

    public System.Action<TeleportNameSO> ButtonPressed;
    public Action TeleportFrameClosed;

    void Awake()
    {
        if (closeTeleportFrame != null)
        {
            closeTeleportFrame.onClick.AddListener(CloseTeleportFrameMethod);
        }
        else
        {
            Debug.LogWarning($"{nameof(TeleporterUIView)} on {name} is missing a close button reference.", this);
        }
    }

    /// <summary>
    /// Must run before ShowTeleportButtons, which does nothing while the map is null. Each call
    /// starts new lists and hides the template object.
    /// </summary>
    public void Initialize(List<TeleportButton> teleporters)
    {
        _teleportButtons = new List<TeleportButton>();
        _teleportButtonsMap = new Dictionary<TeleportNameSO, TeleportButton>();

        if (teleportButtonTemplate != null) teleportButtonTemplate.gameObject.SetActive(false);

        SetTeleportPoints(teleporters);
        SetActiveTeleportCanvas(false);
        DesactiveTeleportNames();
    }

    /// <summary>
    /// Each usable button is registered hidden, and ShowTeleportButtons reveals the unlocked ones
    /// later. Null buttons and buttons without a reference are skipped with a warning. Removing
    /// before adding keeps one handler per button across repeat calls. Two buttons with the same
    /// reference make Dictionary.Add throw.
    /// </summary>
    void SetTeleportPoints(List<TeleportButton> teleporters)
    {
        if (teleporters == null)
        {
            Debug.LogWarning($"{nameof(TeleporterUIView)} on {name} received no teleport buttons to initialize.", this);
            return;
        }

        foreach (TeleportButton tp in teleporters)
        {
            if (tp == null)
            {
                Debug.LogWarning($"{nameof(TeleporterUIView)} on {name} found a missing teleport button reference.", this);
                continue;
            }

            if (tp.TeleportReference == null)
            {
                Debug.LogWarning($"{nameof(TeleportButton)} on {tp.name} is missing its teleport reference.", tp);
                continue;
            }

            tp.gameObject.SetActive(false);
            tp.ButtonPressed -= OnButtonPressed;
            tp.ButtonPressed += OnButtonPressed;

            tp.ButtonExited -= OnButtonExited;
            tp.ButtonExited += OnButtonExited;

            _teleportButtons.Add(tp);
            _teleportButtonsMap.Add(tp.TeleportReference, tp);
        }
    }

    /// <summary>
    /// Entries without a matching button are ignored. A matching button follows isActived, so an
    /// entry set inactive hides its button again.
    /// </summary>
    public void ShowTeleportButtons(List<TeleportData> teleportData)
    {
        if (teleportData == null || _teleportButtonsMap == null) return;

        foreach (TeleportData data in teleportData)
        {
            if (_teleportButtonsMap.TryGetValue(data.teleportName, out TeleportButton foundButton))
            {
                foundButton.gameObject.SetActive(data.isActived);
            }
        }
    }

    public void SetActiveTeleportCanvas(bool isActive)
    {
        if (teleportCanvas != null) teleportCanvas.gameObject.SetActive(isActive);
    }


    void DesactiveTeleportNames()
    {
        if (_teleportButtons == null) return;

        foreach (TeleportButton button in _teleportButtons)
        {
            if (button != null) button.SetActiveTextBox(false);
        }
    }

    /// <summary>
    /// The closed event goes out first, so TeleportManager returns control before the canvas is
    /// hidden here.
    /// </summary>
    void CloseTeleportFrameMethod()
    {
    
        TeleportFrameClosed?.Invoke();
        SetActiveTeleportCanvas(false);
        DesactiveTeleportNames();
    }


    /// <summary>
    /// Labels are reset after every press. Hover-in is not subscribed because each button shows its
    /// own label.
    /// </summary>
    void OnButtonPressed(TeleportNameSO buttonID)
    {
        ButtonPressed?.Invoke(buttonID);
        DesactiveTeleportNames();
    }

    void OnButtonExited(TeleportNameSO obj)
    {
        DesactiveTeleportNames();
    }


}
