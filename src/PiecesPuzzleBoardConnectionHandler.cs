using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Connection map of the pieces puzzle. The pieces form a square grid, filled row by row from the
/// top left (side = square root of the count). The flow enters the left edge at row
/// initialPosition and must leave the right edge at row finalPosition. After every rotation it
/// looks for a chain of facing connectors between the two, and raises PuzzleCompleted once.
/// </summary>
public class PiecesPuzzleBoardConnectionHandler
{
    public event Action PuzzleCompleted;

    private readonly int _initialPosition;
    private readonly int _finalPosition;
    private readonly List<BoardPieceHandler> _pieces = new List<BoardPieceHandler>();
    private int _side;
    private bool _completed;

    public PiecesPuzzleBoardConnectionHandler(int initialPosition, int finalPosition)
    {
        _initialPosition = initialPosition;
        _finalPosition = finalPosition;
    }

    /// <summary>
    /// Takes the board and listens to its pieces. The board is not checked here: the state only
    /// subscribes to PuzzleCompleted after this call, so a check now could not be heard.
    /// </summary>
    public void CreateBoardMap(List<BoardPieceHandler> pieces)
    {
        UnsubscribePieces();
        _pieces.Clear();
        _completed = false;

        if (pieces != null)
            _pieces.AddRange(pieces);

        _side = (int)Mathf.Sqrt(_pieces.Count);

        foreach (var piece in _pieces)
        {
            if (piece != null)
                piece.Rotated += OnPieceRotated;
        }
    }

    /// <summary>
    /// Stops listening and turns every piece back to its starting turn.
    /// </summary>
    public void RestartPuzzle()
    {
        UnsubscribePieces();

        foreach (var piece in _pieces)
        {
            if (piece != null)
                piece.ResetRotation();
        }

        _completed = false;
    }

    /// <summary>
    /// Whether a chain of facing connectors leads from the entry on the left edge to the exit on
    /// the right edge.
    /// </summary>
    private bool IsPathConnected()
    {
        if (_side <= 0 || _initialPosition < 0 || _finalPosition < 0 || _initialPosition >= _side || _finalPosition >= _side)
            return false;

        int start = _initialPosition * _side;
        int exit = _finalPosition * _side + (_side - 1);

        if (!HasConnector(start, BoardPieceHandler.Left))
            return false;

        var visited = new bool[_side * _side];
        var pending = new Queue<int>();
        visited[start] = true;
        pending.Enqueue(start);

        while (pending.Count > 0)
        {
            int cell = pending.Dequeue();
            if (cell == exit && HasConnector(exit, BoardPieceHandler.Right))
                return true;

            int row = cell / _side;
            int column = cell % _side;

            TryVisit(cell, row - 1, column, BoardPieceHandler.Up, BoardPieceHandler.Down, visited, pending);
            TryVisit(cell, row, column + 1, BoardPieceHandler.Right, BoardPieceHandler.Left, visited, pending);
            TryVisit(cell, row + 1, column, BoardPieceHandler.Down, BoardPieceHandler.Up, visited, pending);
            TryVisit(cell, row, column - 1, BoardPieceHandler.Left, BoardPieceHandler.Right, visited, pending);
        }

        return false;
    }

    private void TryVisit(int cell, int row, int column, int side, int facingSide, bool[] visited, Queue<int> pending)
    {
        if (row < 0 || row >= _side || column < 0 || column >= _side)
            return;

        int neighbour = row * _side + column;
        if (visited[neighbour])
            return;

        // Both pieces need a connector on the shared edge.
        if (!HasConnector(cell, side) || !HasConnector(neighbour, facingSide))
            return;

        visited[neighbour] = true;
        pending.Enqueue(neighbour);
    }

    private bool HasConnector(int cell, int side)
    {
        var piece = _pieces[cell];
        return piece != null && piece.HasConnector(side);
    }

    private void OnPieceRotated(BoardPieceHandler piece)
    {
        if (_completed || !IsPathConnected())
            return;

        _completed = true;
        PuzzleCompleted?.Invoke();
    }

    private void UnsubscribePieces()
    {
        foreach (var piece in _pieces)
        {
            if (piece != null)
                piece.Rotated -= OnPieceRotated;
        }
    }
}
