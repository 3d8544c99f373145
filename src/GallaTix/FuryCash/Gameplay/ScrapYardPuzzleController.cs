/*
 * Runs a grid push puzzle confined to a 2D collider and resets it on request: the screen fades to
 * black, every pushable is restored, and the player is moved to a reset point. Blockers add fixed
 * cells to a cached set, pushables report their own current cells, and a second set holds the
 * destinations of moves still in progress. CanOccupyCell combines bounds, blocker cells,
 * reservations and other pushables to decide each push. Cell and world coordinates go through a
 * Unity Grid when one is found, otherwise through a square lattice anchored at a computed origin.
 * Each frame a controller claims the static ActiveController slot while the player stands inside
 * its bounds, and only the controller holding that slot answers the R key.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// Coordinator for a bounded grid push puzzle and its player refresh reset.
    /// A scene can contain any number of bounded copies of this puzzle.
    /// </summary>
    public class ScrapYardPuzzleController : MonoBehaviour
    {
        [Header("Grid")]
        [SerializeField] private Transform gridOrigin;
        /// <summary>
        /// When unset or outside this hierarchy, ResolveGridReferences replaces it with a child
        /// Grid; when a grid is found it overrides cellSize and the origin for every conversion.
        /// </summary>
        [SerializeField] private Grid puzzleGrid;
        /// <summary>
        /// Used only when no Grid is found, and read through CellSize, which clamps it to at least
        /// 0.01, so 0 gives 0.01-unit cells.
        /// </summary>
        [SerializeField] private float cellSize = 1f;
        /// <summary>
        /// When true and bounds exist, the lower-left corner of the bounds becomes the fallback
        /// lattice origin instead of gridOrigin.
        /// </summary>
        [SerializeField] private bool useBoundsMinAsGridOrigin = true;

        [Header("Bounds")]
        [SerializeField] private Collider2D puzzleBounds;

        [Header("Refresh Reset")]
        [SerializeField] private Transform playerResetPoint;
        /// <summary>
        /// With the defaults a reset takes 0.2 + 0.05 + 0.2 = 0.45 seconds; a duration of zero or
        /// less skips that phase.
        /// </summary>
        [SerializeField] private float fadeToBlackDuration = 0.2f;
        [SerializeField] private float fadeHoldDuration = 0.05f;
        [SerializeField] private float fadeFromBlackDuration = 0.2f;
        /// <summary>
        /// Selects unscaled waits and is passed to the fade events, so a reset can finish while
        /// time scale is 0.
        /// </summary>
        [SerializeField] private bool fadeIgnoresTimescale = true;
        [SerializeField] private MMTweenType fadeTween = new MMTweenType(MMTween.MMTweenCurve.EaseInOutCubic);
        [SerializeField] private int fadeFaderId;

        [Header("References")]
        [SerializeField] private List<PuzzlePushable> pushables = new List<PuzzlePushable>();
        [SerializeField] private List<PuzzleBlocker> blockers = new List<PuzzleBlocker>();

        /// <summary>
        /// Shared by all controllers; set and cleared by RefreshActiveState and RefreshRoutine, and
        /// read by TryRefreshActivePuzzle.
        /// </summary>
        public static ScrapYardPuzzleController ActiveController { get; private set; }
        public float CellSize => Mathf.Max(0.01f, cellSize);
        public static bool HasActiveController => ActiveController != null;

        /// <summary>
        /// Destinations of pushes still moving, added by TryPush and removed by
        /// NotifyMoveCompleted, so two pushes cannot target the same cell.
        /// </summary>
        private readonly HashSet<Vector2Int> _reservedCells = new HashSet<Vector2Int>();
        /// <summary>
        /// Changes only when RebuildBlockerCache runs, so blockers that move or are added count
        /// only after a rebuild.
        /// </summary>
        private readonly HashSet<Vector2Int> _blockedCells = new HashSet<Vector2Int>();
        /// <summary>
        /// Scratch list handed to each blocker in turn to report its cells.
        /// </summary>
        private readonly List<Vector2Int> _workingCells = new List<Vector2Int>();
        /// <summary>
        /// True for the whole of RefreshRoutine; it blocks a second reset and keeps
        /// ActiveController pinned to this instance.
        /// </summary>
        private bool _isRefreshing;

        #region Unity lifecycle

        /// <summary>
        /// Runs in the editor when inspector values change, so grid references resolve without
        /// entering play mode.
        /// </summary>
        private void OnValidate()
        {
            ResolveGridReferences();
        }

        /// <summary>
        /// Order matters: the lists are filled from children before the blocker cache reads
        /// blockers and before pushables are initialized with this controller.
        /// </summary>
        private void Awake()
        {
            ResolveGridReferences();
            RefreshReferences();
            RebuildBlockerCache();
            InitializePushables();
        }

        private void Update()
        {
            RefreshActiveState();

            // The R key is answered only by the controller holding the active slot this frame.
            if (ActiveController == this && Input.GetKeyDown(KeyCode.R))
                TryRequestRefresh();
        }

        private void OnDisable()
        {
            // Releases the shared slot only if this instance holds it, leaving another
            // controller's claim intact.
            if (ActiveController == this)
                ActiveController = null;
        }

        #endregion

        #region Setup

        [ContextMenu("Refresh References")]
        public void RefreshReferences()
        {
            // Replaces any inspector-assigned lists with every child component, including ones on
            // inactive objects.
            pushables.Clear();
            blockers.Clear();
            pushables.AddRange(GetComponentsInChildren<PuzzlePushable>(true));
            blockers.AddRange(GetComponentsInChildren<PuzzleBlocker>(true));
        }

        [ContextMenu("Resolve Grid References")]
        public void ResolveGridReferences()
        {
            // A grid outside this hierarchy is swapped for the first child Grid, which may be
            // null.
            if (puzzleGrid == null || !puzzleGrid.transform.IsChildOf(transform))
                puzzleGrid = GetComponentInChildren<Grid>(true);

            if (puzzleGrid != null && (gridOrigin == null || !gridOrigin.IsChildOf(transform)))
                gridOrigin = puzzleGrid.transform;
        }

        [ContextMenu("Reset Puzzle")]
        public void ResetPuzzle()
        {
            // Reservations are cleared first so moves cut short by the reset do not leave cells
            // unavailable.
            _reservedCells.Clear();
            RebuildBlockerCache();

            for (int i = 0; i < pushables.Count; i++)
            {
                if (pushables[i] != null)
                    pushables[i].ResetToInitialState();
            }
        }

        #endregion

        #region Refresh

        public static bool TryRefreshActivePuzzle()
        {
            return ActiveController != null && ActiveController.TryRequestRefresh();
        }

        public bool TryRequestRefresh()
        {
            if (_isRefreshing)
                return false;

            Character player = GetPlayerCharacter();
            // Needs a player, bounds, a reset point, and the player's position inside the bounds.
            if (!CanRefreshPlayer(player))
                return false;

            StartCoroutine(RefreshRoutine(player));
            return true;
        }

        public bool IsPlayerInsideRefreshBounds()
        {
            // Same bounds test as a reset, but without requiring a reset point.
            return CanRefreshPlayer(GetPlayerCharacter(), false);
        }

        private void RefreshActiveState()
        {
            // During a reset the claim is kept even if the player is no longer inside the bounds.
            if (_isRefreshing)
            {
                ActiveController = this;
                return;
            }

            // When several controllers' bounds contain the player, whichever updates last in the
            // frame holds the slot.
            if (CanRefreshPlayer(GetPlayerCharacter(), false))
                ActiveController = this;
            else if (ActiveController == this)
                ActiveController = null;
        }

        private Character GetPlayerCharacter()
        {
            // Only the first player is considered; null when the level manager or its player list
            // is absent or empty.
            if (LevelManager.Instance == null || LevelManager.Instance.Players == null || LevelManager.Instance.Players.Count == 0)
                return null;

            return LevelManager.Instance.Players[0];
        }

        private bool CanRefreshPlayer(Character player, bool requireResetPoint = true)
        {
            if (player == null || puzzleBounds == null)
                return false;
            if (requireResetPoint && playerResetPoint == null)
                return false;

            // Tests the player's pivot position, not its collider, against the bounds.
            return puzzleBounds.OverlapPoint(player.transform.position);
        }

        private IEnumerator RefreshRoutine(Character player)
        {
            _isRefreshing = true;
            ActiveController = this;
            player.Freeze();

            if (fadeToBlackDuration > 0f)
            {
                MMFadeInEvent.Trigger(fadeToBlackDuration, fadeTween, fadeFaderId, fadeIgnoresTimescale, player.transform.position);
                yield return WaitForFadeDuration(fadeToBlackDuration);
            }

            // Reset and teleport happen while the screen is dark, after the fade-to-black wait.
            ResetPuzzle();
            TeleportPlayer(player);

            if (fadeHoldDuration > 0f)
                yield return WaitForFadeDuration(fadeHoldDuration);

            if (fadeFromBlackDuration > 0f)
            {
                MMFadeOutEvent.Trigger(fadeFromBlackDuration, fadeTween, fadeFaderId, fadeIgnoresTimescale, player.transform.position);
                yield return WaitForFadeDuration(fadeFromBlackDuration);
            }

            player.UnFreeze();
            // The camera is retargeted to the player and snapped to its new position after
            // unfreezing.
            MMCameraEvent.Trigger(MMCameraEventTypes.SetTargetCharacter, player, null);
            MMCameraEvent.Trigger(MMCameraEventTypes.StartFollowing, null, null);
            MMCameraEvent.Trigger(MMCameraEventTypes.RefreshPosition, null, null);
            MMCameraEvent.Trigger(MMCameraEventTypes.RefreshAutoFocus, null, null);
            // Cleared last, so a new reset can start only after the camera steps have run.
            _isRefreshing = false;
        }

        private void TeleportPlayer(Character player)
        {
            if (player == null || playerResetPoint == null)
                return;

            Vector3 destination = playerResetPoint.position;
            // Keeps the player's own depth; only x and y come from the reset point.
            destination.z = player.transform.position.z;

            Rigidbody2D playerBody = player.GetComponent<Rigidbody2D>();
            if (playerBody == null)
                playerBody = player.GetComponentInParent<Rigidbody2D>();

            if (playerBody != null)
            {
                // Velocity and spin are zeroed so the player carries no momentum out of the reset.
                playerBody.velocity = Vector2.zero;
                playerBody.angularVelocity = 0f;
                playerBody.position = destination;
            }

            player.transform.position = destination;
            // Syncing transforms lets physics queries see the new position in the same frame.
            Physics2D.SyncTransforms();
        }

        private IEnumerator WaitForFadeDuration(float duration)
        {
            if (duration <= 0f)
                yield break;

            if (fadeIgnoresTimescale)
                yield return new WaitForSecondsRealtime(duration);
            else
                yield return new WaitForSeconds(duration);
        }

        #endregion

        #region Blockers And Pushables

        /// <summary>
        /// A cell covered by two blockers is stored once.
        /// </summary>
        public void RebuildBlockerCache()
        {
            _blockedCells.Clear();

            for (int i = 0; i < blockers.Count; i++)
            {
                PuzzleBlocker blocker = blockers[i];
                if (blocker == null)
                    continue;

                blocker.GetOccupiedCells(this, _workingCells);
                for (int cellIndex = 0; cellIndex < _workingCells.Count; cellIndex++)
                    _blockedCells.Add(_workingCells[cellIndex]);
            }
        }

        public void RegisterPushable(PuzzlePushable pushable)
        {
            if (pushable == null)
                return;

            // Duplicates are not added, but Initialize runs on every call.
            if (!pushables.Contains(pushable))
                pushables.Add(pushable);

            pushable.Initialize(this);
        }

        public void UnregisterPushable(PuzzlePushable pushable)
        {
            if (pushable == null)
                return;

            pushables.Remove(pushable);
            _reservedCells.Remove(pushable.CurrentCell);
        }

        public bool TryPush(PuzzlePushable pushable, Vector2Int direction)
        {
            // Rejecting a moving pushable keeps at most one move in flight per pushable.
            if (pushable == null || direction == Vector2Int.zero || pushable.IsMoving)
                return false;

            // Example: CurrentCell (3,4) pushed by (1,0) targets (4,4).
            Vector2Int destination = pushable.CurrentCell + direction;
            if (!CanOccupyCell(destination, pushable))
                return false;

            // Reserved before the move begins, so any push checked before completion sees the cell
            // as taken.
            _reservedCells.Add(destination);
            pushable.BeginMove(destination);
            return true;
        }

        public void NotifyMoveCompleted(PuzzlePushable pushable, Vector2Int previousCell, Vector2Int newCell)
        {
            // Only the reservation is released; afterwards occupancy comes from the pushable's
            // CurrentCell.
            _reservedCells.Remove(newCell);
        }

        public bool HasFreeAdjacentCell(PuzzlePushable pushable, Vector2Int direction)
        {
            if (pushable == null || direction == Vector2Int.zero)
                return false;

            return CanOccupyCell(pushable.CurrentCell + direction, pushable);
        }

        #endregion

        #region Grid

        /// <summary>
        /// Checks run in order: bounds, blocker cells, reserved cells, then every other pushable's
        /// current cell; ignoredPushable lets a mover skip its own cell.
        /// </summary>
        public bool CanOccupyCell(Vector2Int cell, PuzzlePushable ignoredPushable = null)
        {
            if (!IsCellWithinBounds(cell))
                return false;
            if (_blockedCells.Contains(cell) || _reservedCells.Contains(cell))
                return false;

            for (int i = 0; i < pushables.Count; i++)
            {
                PuzzlePushable pushable = pushables[i];
                if (pushable != null && pushable != ignoredPushable && pushable.CurrentCell == cell)
                    return false;
            }

            return true;
        }

        public bool IsCellWithinBounds(Vector2Int cell)
        {
            // Without a bounds collider every cell counts as in bounds.
            if (puzzleBounds == null)
                return true;

            // A cell is in bounds when its center lies inside the collider.
            return puzzleBounds.OverlapPoint(CellToWorld(cell));
        }

        public Vector2Int WorldToCell(Vector3 worldPosition)
        {
            Grid grid = GetActiveGrid();
            if (grid != null)
            {
                Vector3Int cell = grid.WorldToCell(worldPosition);
                return new Vector2Int(cell.x, cell.y);
            }

            // Fallback lattice example: with origin (0,0) and CellSize 1, world (2.7, -0.3) floors
            // to cell (2,-1).
            Vector3 local = worldPosition - GetGridOriginWorldPosition();
            return new Vector2Int(Mathf.FloorToInt(local.x / CellSize), Mathf.FloorToInt(local.y / CellSize));
        }

        public Vector3 CellToWorld(Vector2Int cell)
        {
            Grid grid = GetActiveGrid();
            if (grid != null)
                return grid.GetCellCenterWorld(new Vector3Int(cell.x, cell.y, 0));

            // Returns the cell center: cell (2,-1) with origin (0,0) and CellSize 1 maps to (2.5,
            // -0.5), keeping the origin's z.
            Vector3 origin = GetGridOriginWorldPosition();
            return new Vector3(
                origin.x + (cell.x + 0.5f) * CellSize,
                origin.y + (cell.y + 0.5f) * CellSize,
                origin.z);
        }

        public Vector3 SnapWorldToCell(Vector3 worldPosition)
        {
            Vector2Int cell = WorldToCell(worldPosition);
            Vector3 snapped = CellToWorld(cell);
            snapped.z = worldPosition.z;
            return snapped;
        }

        private void InitializePushables()
        {
            for (int i = 0; i < pushables.Count; i++)
            {
                if (pushables[i] != null)
                    pushables[i].Initialize(this);
            }
        }

        public Vector3 GetGridOriginWorldPosition()
        {
            // Priority: the bounds minimum corner when enabled, then gridOrigin, then this
            // transform.
            if (useBoundsMinAsGridOrigin && puzzleBounds != null)
            {
                Bounds bounds = puzzleBounds.bounds;
                return new Vector3(bounds.min.x, bounds.min.y, transform.position.z);
            }

            if (gridOrigin != null)
                return gridOrigin.position;

            return transform.position;
        }

        #endregion

        #region Debug Accessors

        /// <summary>
        /// Prefers the resolved grid, then any child Grid, then a Grid on gridOrigin; null selects
        /// the fallback lattice.
        /// </summary>
        private Grid GetActiveGrid()
        {
            if (puzzleGrid != null)
                return puzzleGrid;

            Grid childGrid = GetComponentInChildren<Grid>(true);
            if (childGrid != null)
                return childGrid;

            return gridOrigin != null ? gridOrigin.GetComponent<Grid>() : null;
        }

        /// <summary>
        /// Same checks in the same order as CanOccupyCell, reporting the first that applies, so a
        /// cell both blocked and reserved shows Blocked.
        /// </summary>
        public DebugCellState GetDebugCellState(Vector2Int cell)
        {
            if (!IsCellWithinBounds(cell))
                return DebugCellState.OutOfBounds;
            if (_blockedCells.Contains(cell))
                return DebugCellState.Blocked;
            if (_reservedCells.Contains(cell))
                return DebugCellState.Reserved;

            for (int i = 0; i < pushables.Count; i++)
            {
                if (pushables[i] != null && pushables[i].CurrentCell == cell)
                    return DebugCellState.OccupiedByPushable;
            }

            return DebugCellState.Free;
        }

        public Bounds GetDebugBounds()
        {
            if (puzzleBounds != null)
                return puzzleBounds.bounds;

            // Without a collider, a 10 by 10 box centered on this object is returned.
            Vector3 size = new Vector3(10f, 10f, 0f);
            return new Bounds(transform.position, size);
        }

        public enum DebugCellState
        {
            OutOfBounds,
            Free,
            Blocked,
            OccupiedByPushable,
            Reserved
        }

        #endregion
    }
}
