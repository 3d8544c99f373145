/*
 * Asset holding one puzzle configuration: the reward, time limit, quest name, piece prefab and the
 * cell kinds of a square board. The position getters clamp the configured start and end into the
 * range 0 to side length minus 1, where the side is the truncated square root of the cell count.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

[CreateAssetMenu(fileName = "PiecesPuzzle", menuName = "ScriptableObjects/StateMachine/PiecesPuzzleSettings")]
public class PiecesPuzzleSettingsSO : ScriptableObject
{
    #region CLASESFINALPUZZLE
    public bool activeFinalPuzzleObject;
    public bool activeBossElement;
    #endregion
    public int initialPiecePosition;
    public int finalPiecePosition;
    
    #region ITEM GIVEN
    public int itemGivenQuantity;
    public float puzzleTime;
    public string questName;
    public InventoryItem itemGiven;
    #endregion

    public Transform boardPiece;
    public BoardPieceSettingsSO boardPieceSettings;
    public PiecesPuzzleKind[] boardConfiguration;

    public int GetInitialPosition()
    {
        var pos = initialPiecePosition;
        // For example, 16 cells give size 4, so a position of 7 becomes 3 and -2 becomes 0.
        var size = (int)Mathf.Sqrt(boardConfiguration.Length);

        if (pos < 0)
        {
            pos = 0;
        }
        else if (pos >= size)
        {
            pos = size - 1;
        }
        
        return pos;
    }

    public int GetFinalPosition()
    {
        var pos = finalPiecePosition;
        var size = (int)Mathf.Sqrt(boardConfiguration.Length);

        if (pos < 0)
        {
            pos = 0;
        }
        else if (pos >= size)
        {
            pos = size - 1;
        }

        return pos;
    }
}
