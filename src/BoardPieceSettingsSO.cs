using System;
using UnityEngine;

/// <summary>
/// Sprites of the pieces puzzle: the board background, the entry and exit connections, and one
/// sprite per piece shape.
/// </summary>
[CreateAssetMenu(fileName = "BoardPieceSettings", menuName = "ScriptableObjects/StateMachine/BoardPieceSettings")]
public class BoardPieceSettingsSO : ScriptableObject
{
    public Sprite backgroundSprite;
    public Sprite initialConnectionSprite;
    public Sprite finalConnectionSprite;
    public PieceSprite[] pieceSprites;

    /// <summary>
    /// Returns the sprite listed for the shape, or null when none is.
    /// </summary>
    public Sprite GetPieceSprite(PiecesPuzzleKind kind)
    {
        if (pieceSprites == null)
            return null;

        foreach (PieceSprite pieceSprite in pieceSprites)
        {
            if (pieceSprite != null && pieceSprite.kind == kind)
                return pieceSprite.sprite;
        }

        return null;
    }

    [Serializable]
    public class PieceSprite
    {
        public PiecesPuzzleKind kind;
        public Sprite sprite;
    }
}
