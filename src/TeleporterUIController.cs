/*
 * Sits between TeleportManager and TeleporterUIView. It collects the TeleportButton components
 * under its button parent, hands them to the view in Initialize, and re-raises the view's
 * ButtonPressed and TeleportFrameClosed through its own Action fields. Calls to show the canvas or
 * update button visibility pass straight to the view. These calls do nothing when no view was
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeleporterUIController : MonoBehaviour
{

    [Header("Dependencies")]
    [SerializeField] Transform teleportButtonParent;

    List<TeleportButton> _teleportButtonList;
    TeleporterUIView _teleporterUIView;


    public Action<TeleportNameSO> ButtonPressed;
    public Action TeleportFrameClosed;

    void Awake()
    {
        ResolveReferences();

        _teleportButtonList = new List<TeleportButton>();

        if (_teleporterUIView != null)
        {
            // The view is subscribed once here; Initialize later only rebuilds the button list.
            _teleporterUIView.ButtonPressed += OnButtonPressed;
            _teleporterUIView.TeleportFrameClosed += TeleportFrameClosedMethod;
        }

        RefreshTeleportButtons();
    }

    /// <summary>
    /// Rebuilds the button list from the hierarchy before the view registers it. Without a view it
    /// warns and stops, leaving the buttons unregistered.
    /// </summary>
    public void Initialize(List<TeleportData> teleportersCount)
    {
        ResolveReferences();
        RefreshTeleportButtons();

        if (_teleporterUIView == null)
        {
            Debug.LogWarning($"{nameof(TeleporterUIController)} on {name} is missing a {nameof(TeleporterUIView)} component.", this);
            return;
        }

        _teleporterUIView.Initialize(_teleportButtonList);
    }

    public void SetTeleportPoints(List<TeleportData> teleportersCount)
    {
        if (_teleporterUIView != null) _teleporterUIView.ShowTeleportButtons(teleportersCount);
    }

    public void SetActiveTeleportCanvas(bool isActive)
    {
        if (_teleporterUIView != null) _teleporterUIView.SetActiveTeleportCanvas(isActive);
    }

    void OnButtonPressed(TeleportNameSO buttonID)
    {
        ButtonPressedMethod(buttonID);
    }

    /// <summary>
    /// Collects buttons under teleportButtonParent, inactive ones included. ResolveReferences fills
    /// a missing parent from the first child button, so the own-children fallback runs only when no
    /// child button exists, and then it warns.
    /// </summary>
    void RefreshTeleportButtons()
    {
        ResolveReferences();

        if (_teleportButtonList == null)
        {
            _teleportButtonList = new List<TeleportButton>();
        }
        else
        {
            _teleportButtonList.Clear();
        }

        if (teleportButtonParent == null)
        {
            _teleportButtonList = GetComponentsInChildren<TeleportButton>(true)
                .Where(button => button != null)
                .ToList();

            if (_teleportButtonList.Count == 0)
            {
                Debug.LogWarning($"{nameof(TeleporterUIController)} on {name} is missing its teleport button parent and has no child teleport buttons.", this);
            }

            return;
        }

        _teleportButtonList = teleportButtonParent.GetComponentsInChildren<TeleportButton>(true)
            .Where(button => button != null)
            .ToList();
    }

    /// <summary>
    /// Looks for the view on this GameObject first, then in children including inactive ones. A
    /// missing button parent becomes the parent of the first TeleportButton below this object.
    /// </summary>
    void ResolveReferences()
    {
        if (_teleporterUIView == null)
        {
            _teleporterUIView = GetComponent<TeleporterUIView>();

            if (_teleporterUIView == null)
            {
                _teleporterUIView = GetComponentInChildren<TeleporterUIView>(true);
            }
        }

        if (teleportButtonParent == null)
        {
            TeleportButton[] buttons = GetComponentsInChildren<TeleportButton>(true);
            if (buttons.Length > 0 && buttons[0] != null)
            {
                teleportButtonParent = buttons[0].transform.parent;
            }
        }

    }

    void ButtonPressedMethod(TeleportNameSO buttonID)
    {
        ButtonPressed?.Invoke(buttonID);
    }

    void TeleportFrameClosedMethod()
    {
        TeleportFrameClosed?.Invoke();
    }

}
