using UnityEngine;

[System.Serializable]
public class BoardPieceConnectorRotation 
{
    private bool [] _pieceConnectors;
    public bool [] PieceConnectors { get => _pieceConnectors;}

    /// <summary>
    /// Copies the array, so later changes to the caller's array do not affect this piece.
    /// </summary>
    public BoardPieceConnectorRotation(bool [] connectors)
	{
        _pieceConnectors = new bool[connectors.Length];
        for (int i = 0; i < connectors.Length; i++)
            _pieceConnectors[i] = connectors[i];
	}

    /// <summary>
    /// Shifts every connector up one slot with wrap-around. For example, [T,F,F,F] becomes
    /// [F,T,F,F], and [F,F,F,T] becomes [T,F,F,F]. It writes into a separate array so no value is
    /// overwritten mid-shift.
    /// </summary>
    public void RotateConnectors() 
	{
        int newPivot = 0;
        bool[] rotated = new bool[_pieceConnectors.Length];

        // Setup connectors rotated based on the current values
        for (int i = 0; i < rotated.Length; i++)
            rotated[i] = false;

        // Make the rotation in the array
        for (int i = 0; i < _pieceConnectors.Length; i++)
        {
            newPivot = i + 1;

            if (newPivot < _pieceConnectors.Length)
                rotated[newPivot] = _pieceConnectors[i];
            else
                rotated[0] = _pieceConnectors[i];
        }

        // Move the rotated values to the original array
        for (int i = 0; i < rotated.Length; i++)
            _pieceConnectors[i] = rotated[i];
    }
}
