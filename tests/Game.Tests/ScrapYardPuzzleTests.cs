/*
 * Builds a small push-block puzzle yard, pushes the block by sending collision messages from the
 * player, and checks the grid cell where it ends up. The yard bounds, a blocker and a reset point
 * are laid out in world units, so each cell is one unit square with cell (0,0) at the origin. The
 * push helper holds contact for a given time, so short and long pushes can be compared. A reset
 * key must freeze the player and then send the block and player back to their starting places.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScrapYardPuzzleTests : GameTest
    {
        /// <summary>
        /// These fields are set inside the build callback and shared by BuildYard, PushFor and the
        /// test.
        /// </summary>
        private Character _player;
        private PuzzlePushable _block;
        private ScrapYardPuzzleController _puzzle;

        // A 4 x 2 yard from (0,0) to (4,2): the block starts on cell (1,0), a blocker stands on cell (3,0).
        private void BuildYard()
        {
            Engine.Build(() =>
            {
                var playerGo = new GameObject("Player") { tag = "Player" };
                playerGo.transform.position = new Vector3(0.5f, 0.5f, 0f);
                playerGo.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
                _player = playerGo.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                new GameObject("LevelManager").AddComponent<LevelManager>();

                var yard = new GameObject("ScrapYard");
                var bounds = new GameObject("Bounds");
                bounds.transform.SetParent(yard.transform);
                // A collider centred at (2,1) with size 4 by 2 spans x from 0 to 4 and y from 0 to
                // 2, which gives columns 0 to 3 and rows 0 and 1.
                bounds.transform.position = new Vector3(2f, 1f, 0f);
                bounds.AddComponent<BoxCollider2D>().size = new Vector2(4f, 2f);
                var resetPoint = new GameObject("ResetPoint");
                resetPoint.transform.SetParent(yard.transform);
                resetPoint.transform.position = new Vector3(0.5f, 1.5f, 0f);

                var block = new GameObject("Block");
                block.transform.SetParent(yard.transform);
                // Placed off-centre at (1.3,0.4), so the test can see it snapped to the centre
                // (1.5,0.5) of cell (1,0).
                block.transform.position = new Vector3(1.3f, 0.4f, 0f);
                block.AddComponent<BoxCollider2D>();
                _block = block.AddComponent<PuzzlePushable>();
                var blocker = new GameObject("Blocker");
                blocker.transform.SetParent(yard.transform);
                blocker.transform.position = new Vector3(3.5f, 0.5f, 0f);
                blocker.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
                blocker.AddComponent<PuzzleBlocker>();

                _puzzle = yard.AddComponent<ScrapYardPuzzleController>();
                Engine.SetField(_puzzle, "puzzleBounds", bounds.GetComponent<BoxCollider2D>());
                Engine.SetField(_puzzle, "playerResetPoint", resetPoint.transform);
            });
            Engine.Step();
        }

        /// <summary>
        /// Sends enter, then one stay per frame step while time is under seconds, then exit, all
        /// with the same contact, so hold time is counted in engine frames.
        /// </summary>
        private void PushFor(float seconds)
        {
            var contact = Engine.CreateCollision2D(_player.GetComponent<BoxCollider2D>(), _block.GetComponent<BoxCollider2D>());
            Engine.Send(_block.gameObject, "OnCollisionEnter2D", contact);
            // The loop runs only while t is below seconds, so 0.05 seconds gives just a few frames
            // of contact.
            for (float t = 0f; t < seconds; t += Engine.FrameStep)
            {
                Engine.Send(_block.gameObject, "OnCollisionStay2D", contact);
                Engine.Step();
            }
            Engine.Send(_block.gameObject, "OnCollisionExit2D", contact);
        }

        [Fact]
        public void PushedBlockMovesOnTheGridUntilBlockedAndRefreshRestoresIt()
        {
            BuildYard();
            // Snapped onto its cell at start.
            Assert.Equal(new Vector2Int(1, 0), _block.CurrentCell);
            Assert.Equal(new Vector3(1.5f, 0.5f, 0f), _block.transform.position);

            // A touch shorter than the hold time does not move it.
            PushFor(0.05f);
            Assert.Equal(new Vector2Int(1, 0), _block.CurrentCell);

            // Pushed from the left it slides one cell right, then the blocker stops it.
            PushFor(2f);
            // The player at (0.5,0.5) is left of the block, so the block moves right to (2,0); the
            // next cell (3,0) holds the blocker, so it stops there.
            Assert.Equal(new Vector2Int(2, 0), _block.CurrentCell);
            Assert.Equal(new Vector3(2.5f, 0.5f, 0f), _block.transform.position);

            // Pushed from below it goes up; pushed again up it would leave the yard.
            _player.transform.position = new Vector3(2.5f, -0.5f, 0f);
            PushFor(2f);
            Assert.Equal(new Vector2Int(2, 1), _block.CurrentCell);
            _player.transform.position = new Vector3(2.5f, 0.6f, 0f);
            // From (2.5,0.6) the player is below the block in cell (2,1); moving up would reach
            // row 2, past the yard's top edge at y 2, so the block stays.
            PushFor(2f);
            Assert.Equal(new Vector2Int(2, 1), _block.CurrentCell);

            // R inside the yard: fade, block back to its start, player to the reset point.
            Engine.TapKey(KeyCode.R);
            // The player is frozen while the reset's fade runs.
            Assert.True(_player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Frozen);
            // One second covers the fade and the restore before positions are checked.
            Engine.RunSeconds(1f);
            Assert.Equal(new Vector2Int(1, 0), _block.CurrentCell);
            Assert.Equal(new Vector3(1.5f, 0.5f, 0f), _block.transform.position);
            Assert.Equal(new Vector3(0.5f, 1.5f, 0f), _player.transform.position);
            Assert.True(_player.ConditionState.CurrentState != CharacterStates.CharacterConditions.Frozen);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
