/*
 * View side of the puzzle. It holds the board images, board parent, canvas, timer bar and text,
 * and the inventory input manager, and applies the values the entity passes in. Missing references
 * are filled lazily by ResolveDependencies, which finds the canvas and board by child name and the
 * input manager by a scene search, so most public methods call it first. Awake hides the canvas.
 * Opening the canvas later also reactivates its inactive ancestors and re-enables every canvas,
 * raycaster and canvas group beneath it.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PiecesPuzzleUIController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private Image backgroundPuzzleImage;
    [SerializeField] private Image initialConnectionImage;
    [SerializeField] private Image finalConnectionImage;
    [SerializeField] private Transform boardParent;
    [SerializeField] private Transform puzzleCanvas;
    [SerializeField] private Image timeImageProgress;
    [SerializeField] private TextMeshProUGUI timeProgressText;
    [SerializeField] private InventoryInputManager inventoryInputManager;

    [Header("Debug")]
    [MMReadOnly][SerializeField] private float progressValue;
    [MMReadOnly][SerializeField] private string progressValueText;

    private BaseElementInteractable _closeButton;
    public Transform BoardParent => boardParent;
    private void Awake() 
    {
        ResolveDependencies();
        SetActivePuzzleCanvas(false);
    }

    public void SetActivePuzzleCanvas(bool isActive)
    {
        ResolveDependencies();
        if (puzzleCanvas == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleUIController)}] Cannot toggle puzzle canvas because puzzleCanvas is not assigned.", this);
            return;
        }

        if (isActive)
        {
            // An object is active in the hierarchy only if all its parents are, so inactive
            // ancestors up to this controller's transform are switched on first; the controller's
            // own object is left untouched.
            SetParentsActive(puzzleCanvas);
        }

        puzzleCanvas.gameObject.SetActive(isActive);
        if (isActive)
        {
            // Forces the canvases, raycasters and canvas groups back to visible and clickable,
            // whatever their earlier settings were.
            RestorePuzzleCanvasVisibility();
        }
    }
    
    public void SetBackgroundImage(Sprite sprite)
    {
        if (backgroundPuzzleImage == null) return;
        backgroundPuzzleImage.sprite = sprite;
    }

    public void SetInitialConnectionImage(Sprite sprite)
    {
        if (initialConnectionImage == null) return;
        initialConnectionImage.sprite = sprite;
    }

    public void SetFinalConnectionImage(Sprite sprite)
    {
        if (finalConnectionImage == null) return;
        finalConnectionImage.sprite = sprite;
    }

    public void SetActiveInventoryInputManager(bool isActive)
    {
        ResolveDependencies();
        if (inventoryInputManager == null) return;
        inventoryInputManager.enabled = isActive;
    }
    
    public void SetActiveCloseButton(bool isActive)
    {
        ResolveDependencies();
        if (puzzleCanvas == null) return;

        if (_closeButton == null)
        {
            // Without the includeInactive flag this finds only active objects, so while the canvas
            // is inactive the field stays null and the search is retried on the next call.
            _closeButton = puzzleCanvas.GetComponentInChildren<BaseElementInteractable>();
        }

        if (_closeButton != null)
        {
            _closeButton.SetActive(isActive);
        }
    }

    private void RestorePuzzleCanvasVisibility()
    {
        if (puzzleCanvas == null)
        {
            return;
        }

        foreach (var canvas in puzzleCanvas.GetComponentsInChildren<Canvas>(true))
        {
            canvas.enabled = true;
        }

        foreach (var raycaster in puzzleCanvas.GetComponentsInChildren<GraphicRaycaster>(true))
        {
            raycaster.enabled = true;
        }

        foreach (var canvasGroup in puzzleCanvas.GetComponentsInChildren<CanvasGroup>(true))
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }
    private void SetParentsActive(Transform child)
    {
        Transform currentParent = child.parent;

        while (currentParent != null && currentParent != transform)
        {
            if (!currentParent.gameObject.activeSelf)
            {
                currentParent.gameObject.SetActive(true);
            }

            currentParent = currentParent.parent;
        }
    }
    
    public void SetProgressBar(float progressValue)
    {
        Debug.Log($"UIControllerProgress: {progressValue}");
        // Kept in the read-only debug fields even when the UI element is missing.
        this.progressValue = progressValue;
        if (timeImageProgress == null) return;
        timeImageProgress.fillAmount = progressValue;
    }

    public void SetProgressText(string progressValue)
    {
        Debug.Log("UIControllerProgressText: " + progressValue);
        progressValueText = progressValue;
        if (timeProgressText == null) return;
        timeProgressText.text = progressValue;
    }

    private void ResolveDependencies()
    {
        if (puzzleCanvas == null)
        {
            // Takes the first match in hierarchy order, including the controller's own object;
            // either of the two names is accepted.
            foreach (var transform in GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == "PiecesPuzzleCanvas" || transform.name == "PuzzleCanvas")
                {
                    puzzleCanvas = transform;
                    break;
                }
            }
        }

        if (boardParent == null && puzzleCanvas != null)
        {
            foreach (var transform in puzzleCanvas.GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == "BoardParent" || transform.name == "Board")
                {
                    boardParent = transform;
                    break;
                }
            }
        }

        if (inventoryInputManager == null)
        {
            // Scene-wide search that includes inactive objects; it repeats on every call while
            // none is found.
            inventoryInputManager = FindObjectOfType<InventoryInputManager>(true);
        }
    }
}
