using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maps a specific task SO to objects that should be toggled active/inactive
/// when that task completes.
/// </summary>
[System.Serializable]
public class FarmTaskWorldEffect
{
    /// <summary>
    /// Entries are matched to a finished task through this reference.
    /// </summary>
    public FarmTaskSO task;

    [Tooltip("GameObjects to enable when this task completes (e.g. new crops, buildings, decorations)")]
    public List<GameObject> objectsToEnable;

    [Tooltip("GameObjects to disable when this task completes (e.g. drought visuals, old structures)")]
    public List<GameObject> objectsToDisable;
}
