using UnityEngine;

/// <summary>
/// Concrete state machine type for this entity, so it can be used as a component. Each run first
/// builds the board from the current settings, because the moving-pieces state expects the pieces
/// to exist already.
/// </summary>
public class PiecesPuzzleStateMachine : BaseStateMachine<PiecesPuzzleEntity>
{
    protected override void OnRunStarting()
    {
        base.OnRunStarting();
        BuildBoard();
    }

    /// <summary>
    /// Clears the previous board and creates one piece under the board parent for each cell of the
    /// settings' boardConfiguration, in order. The settings can change after a timeout, so the
    /// board images are refreshed with them.
    /// </summary>
    private void BuildBoard()
    {
        if (_entity == null)
            return;

        var settings = _entity.Settings;
        var boardParent = _entity.BoardParent;
        if (settings == null || settings.boardPiece == null || boardParent == null || settings.boardConfiguration == null)
        {
            Debug.LogWarning($"[{nameof(PiecesPuzzleStateMachine)}] Cannot build the puzzle board: settings, board piece prefab or board parent missing.", this);
            return;
        }

        _entity.RestartBoard();
        if (settings.boardPieceSettings != null)
            _entity.SetBackgroundImage();

        for (int i = 0; i < settings.boardConfiguration.Length; i++)
        {
            Transform pieceTransform = Instantiate(settings.boardPiece, boardParent);
            pieceTransform.name = $"BoardPiece_{i:00}";

            var piece = pieceTransform.GetComponent<BoardPieceHandler>();
            if (piece == null)
                piece = pieceTransform.gameObject.AddComponent<BoardPieceHandler>();

            piece.Setup(settings.boardConfiguration[i], settings.boardPieceSettings);
            piece.SetPieceActive(false);
            _entity.AddToBoardPieces(piece);
        }
    }
}
