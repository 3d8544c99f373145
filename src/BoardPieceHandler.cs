using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One clickable piece of the pieces puzzle board (the PiecesPuzzleSettingsSO.boardPiece prefab).
/// Its shape gives its connectors, indexed Up, Right, Down, Left; a click while active turns it a
/// quarter clockwise, connectors and sprite together, and tells whoever listens to Rotated.
/// </summary>
public class BoardPieceHandler : MonoBehaviour, IPointerClickHandler
{
    public const int Up = 0;
    public const int Right = 1;
    public const int Down = 2;
    public const int Left = 3;
    private const int SideCount = 4;

    public event Action<BoardPieceHandler> Rotated;

    [Header("Settings")]
    [SerializeField] private PiecesPuzzleKind kind;
    [Tooltip("Starts each piece at a random quarter turn, so the board does not begin solved.")]
    [SerializeField] private bool randomStartRotation = true;

    [Header("Dependencies")]
    [SerializeField] private Image pieceImage;

    [Header("Debug")]
    [MoreMountains.Tools.MMReadOnly][SerializeField] private int quarterTurns;
    [MoreMountains.Tools.MMReadOnly][SerializeField] private bool isActive;

    private BoardPieceConnectorRotation _connectors;
    private int _startQuarterTurns;

    public int QuarterTurns => quarterTurns;

    private void Awake()
    {
        if (_connectors == null)
            ApplyShape(0);
    }

    /// <summary>
    /// Gives the piece its shape and sprite when the board is built, and its starting turn.
    /// </summary>
    public void Setup(PiecesPuzzleKind pieceKind, BoardPieceSettingsSO pieceSettings)
    {
        kind = pieceKind;

        if (pieceImage == null)
            pieceImage = GetComponent<Image>();

        if (pieceImage != null && pieceSettings != null)
            pieceImage.sprite = pieceSettings.GetPieceSprite(kind);

        _startQuarterTurns = randomStartRotation ? UnityEngine.Random.Range(0, SideCount) : 0;
        ApplyShape(_startQuarterTurns);
    }

    /// <summary>
    /// Input on or off; an inactive piece ignores clicks.
    /// </summary>
    public void SetPieceActive(bool active)
    {
        isActive = active;
    }

    /// <summary>
    /// A quarter turn clockwise: each connector moves to the next side (Up to Right, Right to
    /// Down...) and the sprite turns the same way.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isActive)
            return;

        _connectors.RotateConnectors();
        quarterTurns = (quarterTurns + 1) % SideCount;
        ApplyRotationToTransform();
        Rotated?.Invoke(this);
    }

    /// <summary>
    /// Whether the piece opens on that side (Up, Right, Down or Left) in its current turn.
    /// </summary>
    public bool HasConnector(int side)
    {
        // Connectors as a bit mask: bit 0 Up, bit 1 Right, bit 2 Down, bit 3 Left.
        int mask = _connectors != null ? new BoolToIntConverter(2).ConvertBool(_connectors.PieceConnectors) : 0;
        return (mask & (1 << side)) != 0;
    }

    /// <summary>
    /// Back to the turn the piece had when the board was built.
    /// </summary>
    public void ResetRotation()
    {
        ApplyShape(_startQuarterTurns);
    }

    private void ApplyShape(int turns)
    {
        _connectors = new BoardPieceConnectorRotation(GetBaseConnectors(kind));
        quarterTurns = 0;
        for (int i = 0; i < turns % SideCount; i++)
        {
            _connectors.RotateConnectors();
            quarterTurns++;
        }

        ApplyRotationToTransform();
    }

    private void ApplyRotationToTransform()
    {
        // Clockwise on screen is a negative angle around z.
        transform.localRotation = Quaternion.Euler(0f, 0f, -90f * quarterTurns);
    }

    /// <summary>
    /// Connectors of each shape before any turn.
    /// </summary>
    private static bool[] GetBaseConnectors(PiecesPuzzleKind pieceKind)
    {
        switch (pieceKind)
        {
            case PiecesPuzzleKind.End:
                return new[] { true, false, false, false };
            case PiecesPuzzleKind.Straight:
                return new[] { true, false, true, false };
            case PiecesPuzzleKind.Corner:
                return new[] { true, true, false, false };
            case PiecesPuzzleKind.Tee:
                return new[] { true, true, true, false };
            case PiecesPuzzleKind.Cross:
                return new[] { true, true, true, true };
            default:
                return new[] { false, false, false, false };
        }
    }
}
