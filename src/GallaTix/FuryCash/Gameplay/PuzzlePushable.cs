using System.Collections;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// A block of a ScrapYardPuzzleController grid. It stands on one cell; when the player keeps
    /// pushing against it, it asks the controller to move one cell away from the player, slides
    /// there, and reports the move. A puzzle reset puts it back on the cell it started on.
    /// </summary>
    public class PuzzlePushable : MonoBehaviour
    {
        [Header("Push")]
        [Tooltip("How long the player must keep pushing before the block moves.")]
        [SerializeField] private float pushHoldTime = 0.15f;
        [Tooltip("Slide speed in world units per second. 0 or less moves at once.")]
        [SerializeField] private float moveSpeed = 4f;
        [SerializeField] private string playerTag = "Player";

        [Header("Debug")]
        [MoreMountains.Tools.MMReadOnly][SerializeField] private Vector2Int currentCell;
        [MoreMountains.Tools.MMReadOnly][SerializeField] private bool isMoving;

        private ScrapYardPuzzleController _controller;
        private Vector2Int _startCell;
        private bool _hasStartCell;
        private Coroutine _moveCoroutine;
        private float _contactStartTime = -1f;

        public Vector2Int CurrentCell => currentCell;
        public bool IsMoving => isMoving;

        private void OnEnable()
        {
            ScrapYardPuzzleController controller = _controller != null ? _controller : GetComponentInParent<ScrapYardPuzzleController>();
            if (controller != null)
                controller.RegisterPushable(this);
        }

        private void OnDisable()
        {
            StopMove();
            _contactStartTime = -1f;
            if (_controller != null)
                _controller.UnregisterPushable(this);
        }

        /// <summary>
        /// Snaps the block onto the centre of its cell. The first call records that cell as the
        /// one a reset returns to; later calls (the block registering again) keep it.
        /// </summary>
        public void Initialize(ScrapYardPuzzleController controller)
        {
            _controller = controller;
            if (isMoving)
                return;

            Vector3 snapped = controller.SnapWorldToCell(transform.position);
            SetWorldPosition(snapped);
            currentCell = controller.WorldToCell(snapped);

            if (!_hasStartCell)
            {
                _startCell = currentCell;
                _hasStartCell = true;
            }
        }

        /// <summary>
        /// Back on the start cell at once; a slide in progress is dropped.
        /// </summary>
        public void ResetToInitialState()
        {
            StopMove();
            _contactStartTime = -1f;

            if (_controller == null || !_hasStartCell)
                return;

            currentCell = _startCell;
            SetWorldPosition(CellCentre(_startCell));
        }

        /// <summary>
        /// Slides to the centre of the cell (the controller has reserved it), then takes the cell
        /// and tells the controller.
        /// </summary>
        public void BeginMove(Vector2Int cell)
        {
            StopMove();
            isMoving = true;

            if (moveSpeed <= 0f || !gameObject.activeInHierarchy)
            {
                FinishMove(cell);
                return;
            }

            _moveCoroutine = StartCoroutine(MoveRoutine(cell));
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (!IsPlayer(collision))
                return;

            _contactStartTime = Time.time;
            TryPushFrom(collision);
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            if (!IsPlayer(collision))
                return;

            if (_contactStartTime < 0f)
                _contactStartTime = Time.time;

            TryPushFrom(collision);
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (IsPlayer(collision))
                _contactStartTime = -1f;
        }

        private void TryPushFrom(Collision2D collision)
        {
            if (_controller == null || isMoving)
                return;
            if (Time.time - _contactStartTime < pushHoldTime)
                return;

            // Away from the player, along the axis on which the player is farther from the block's
            // centre: a player to the left pushes it right.
            Vector3 delta = transform.position - collision.transform.position;
            Vector2Int direction;
            if (Mathf.Approximately(delta.x, 0f) && Mathf.Approximately(delta.y, 0f))
                direction = Vector2Int.zero;
            else if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
                direction = new Vector2Int(delta.x > 0f ? 1 : -1, 0);
            else
                direction = new Vector2Int(0, delta.y > 0f ? 1 : -1);

            if (!_controller.HasFreeAdjacentCell(this, direction))
                return;

            // A new push needs the hold time again, so a block does not run off under a player who
            // keeps walking.
            if (_controller.TryPush(this, direction))
                _contactStartTime = Time.time;
        }

        private bool IsPlayer(Collision2D collision)
        {
            if (collision == null || collision.collider == null)
                return false;
            if (collision.collider.CompareTag(playerTag))
                return true;

            return collision.collider.attachedRigidbody != null && collision.collider.attachedRigidbody.CompareTag(playerTag);
        }

        private IEnumerator MoveRoutine(Vector2Int cell)
        {
            Vector3 target = CellCentre(cell);
            while ((transform.position - target).sqrMagnitude > 0.000001f)
            {
                SetWorldPosition(Vector3.MoveTowards(transform.position, target, moveSpeed * Time.deltaTime));
                yield return null;
            }

            _moveCoroutine = null;
            FinishMove(cell);
        }

        private void FinishMove(Vector2Int cell)
        {
            Vector2Int previous = currentCell;
            SetWorldPosition(CellCentre(cell));
            currentCell = cell;
            isMoving = false;
            _controller.NotifyMoveCompleted(this, previous, cell);
        }

        private void StopMove()
        {
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
                _moveCoroutine = null;
            }

            isMoving = false;
        }

        /// <summary>
        /// The cell centre at the block's own depth, so sorting by z is kept.
        /// </summary>
        private Vector3 CellCentre(Vector2Int cell)
        {
            Vector3 centre = _controller.CellToWorld(cell);
            centre.z = transform.position.z;
            return centre;
        }

        private void SetWorldPosition(Vector3 position)
        {
            transform.position = position;

            Rigidbody2D body = GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.velocity = Vector2.zero;
                body.position = position;
            }
        }
    }
}
