/*
 * Drives the player across three kinds of surface in a built scene and checks the effect of each:
 * an ice patch that pushes the player east on its own, a stairs collider that slows the player and
 * lifts it while it moves sideways, and a hanging bridge generated between two anchors.
 * BuildPlayer and Ground set the scene up inside Engine.Build. Each test then advances frames and
 * checks position, movement mode, input state or speed multiplier. Each test ends by asserting
 * that no exception was recorded during the frames it ran.
 */
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;
using _16BitRemnants.Scripts.SlidingSurface;
using Xunit;

namespace Game.Tests
{
    public class MovementSurfaceTests : GameTest
    {
        /// <summary>
        /// Set by BuildPlayer, so they always refer to the player and input manager from the most
        /// recent build.
        /// </summary>
        private Character _player;
        private TopDownController2D _controller;
        private CharacterMovement _movement;
        private InputManager _input;

        /// <summary>A player (input, controller, movement and the given surface ability) standing at the origin.</summary>
        private T BuildPlayer<T>(System.Action<T> configure) where T : CharacterAbility
        {
            T ability = null;
            Engine.Build(() =>
            {
                _input = new GameObject("Input").AddComponent<InputManager>();
                var go = new GameObject("Player") { tag = "Player" };
                _controller = go.AddComponent<TopDownController2D>();
                _player = go.AddComponent<Character>();
                _player.CharacterType = Character.CharacterTypes.Player;
                _player.PlayerID = "Player1";
                // configure runs right after the ability is added and before CharacterMovement is
                // attached, so settings such as the surface asset are already in place when the
                // movement component arrives.
                ability = go.AddComponent<T>();
                configure(ability);
                _movement = go.AddComponent<CharacterMovement>();
            });
            // Lets the new components run a first step before the test reads speeds or positions.
            Engine.Step();
            return ability;
        }

        private static BoxCollider2D Ground(string name, Vector3 centre, Vector2 size)
        {
            // A box on the ground layer, centred on centre with the given size; Ground("Ice",
            // (5,0), (12,2)) covers x from -1 to 11 and y from -1 to 1.
            var go = new GameObject(name) { layer = LayerManager.GroundLayer };
            go.transform.position = centre;
            var box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            return box;
        }

        [Fact]
        public void IceSlidesThePlayerWithoutInputUntilAWallStopsIt()
        {
            var east = Engine.CreateAsset<SurfaceDirectionSO>(d => d.surfaceName = "East");
            var settings = Engine.CreateAsset<SlidingSurfaceSettingsSO>(s =>
            {
                s.speed = 6f;
                s.horizontalInputLimit = s.verticalInputLimit = 0.7f;
                s.wallInputLimitHor = s.wallInputLimitVer = 0.7f;
                // The single direction entry ties the East asset to Vector2.right, the heading
                // used on a surface tagged East.
                s.directions = new List<SurfaceData> { new SurfaceData { direction = east, movementDirection = Vector2.right } };
            });
            BuildPlayer<CharacterSlidingSurface2D>(a => a.slidingSurfaceSettings = settings);
            // Read before the ice exists, so the last assert can check that the speed is back to
            // this walking value.
            var walkSpeed = _controller.Speed;
            // The ice spans x -1 to 11, so the player at the origin starts on it.
            Engine.Build(() => Ground("Ice", new Vector3(5f, 0f, 0f), new Vector2(12f, 2f)).gameObject
                .AddComponent<SlidingSurface>().SurfaceDirection = east);

            // After three frames with no input, input detection is off, movement is locked to four
            // directions and the player has already moved east by more than 0.4.
            Engine.RunFrames(3);
            Assert.False(_input.InputDetectionActive);
            Assert.Equal(CharacterMovement.Movements.Strict4Directions, _movement.Movement);
            Assert.True(_player.transform.position.x > 0.4f);

            // Pushing up does not steer the slide.
            _input.SetMovement(Vector2.up);
            // Up is held, yet x must reach 3 within 60 frames while y stays at 0 to three
            // decimals.
            Assert.True(Engine.RunUntil(() => _player.transform.position.x >= 3f, 60));
            Assert.Equal(0f, _player.transform.position.y, 3);

            // The movement reports a wall on the right: the slide stops and input comes back.
            _controller.DetectedObstacleRight = new GameObject("Wall");
            Engine.RunFrames(2);
            // The position two frames after the wall report is the reference; five more frames
            // must leave x unchanged to three decimals.
            var stoppedAt = _player.transform.position.x;
            Engine.RunFrames(5);
            Assert.Equal(stoppedAt, _player.transform.position.x, 3);
            Assert.True(_input.InputDetectionActive);

            // A new push to the left starts the next leg; off the ice the old movement mode comes back.
            _controller.DetectedObstacleRight = null;
            // Left is held for two frames and then released, so the rest of this leg has to come
            // from the slide rather than from input.
            _input.SetMovement(Vector2.left);
            Engine.RunFrames(2);
            _input.SetMovement(Vector2.zero);
            // The ice ends at x = -1; waiting for x below -1.5 puts the player clearly off it
            // before the mode, input and speed checks.
            Assert.True(Engine.RunUntil(() => _player.transform.position.x < -1.5f, 60));
            Engine.RunFrames(3);
            Assert.Equal(CharacterMovement.Movements.Free, _movement.Movement);
            Assert.True(_input.InputDetectionActive);
            Assert.Equal(walkSpeed, _controller.Speed);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void StairsSlowThePlayerAndLiftItWhileWalkingSideways()
        {
            // With speed 2f the test expects a context speed multiplier of 0.5 on the stairs, and
            // verticalOffset 0.5 lets it expect a rise while the player walks right.
            var stairs = BuildPlayer<CharacterOnStairsMovement>(a => a.onStairsSurfaceSettings =
                Engine.CreateAsset<StairsSurfaceSettingsSO>(s => { s.speed = 2f; s.verticalOffset = 0.5f; }));
            // A tall box from x 1 to 3 and y -10 to 10, so walking right from the origin enters it
            // and later leaves it on the far side.
            Engine.Build(() => Ground("Stairs", new Vector3(2f, 0f, 0f), new Vector2(2f, 20f)));
            _input.SetMovement(Vector2.right);

            Engine.RunFrames(3);
            // Before the stairs are reached the multiplier is still 1.
            Assert.Equal(1f, _movement.ContextSpeedMultiplier);
            Assert.True(Engine.RunUntil(() => stairs.OnStairsSurface, 60));
            // One extra step after OnStairsSurface turns true, before the multiplier is read.
            Engine.Step();
            Assert.Equal(0.5f, _movement.ContextSpeedMultiplier);
            var y = _player.transform.position.y;
            Engine.RunFrames(5);
            Assert.True(_player.transform.position.y > y + 0.1f);

            // Up to 120 frames to walk out of the far side, after which the multiplier must be 1
            // again.
            Assert.True(Engine.RunUntil(() => !stairs.OnStairsSurface, 120));
            Assert.Equal(1f, _movement.ContextSpeedMultiplier);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void BridgeIsBuiltBetweenItsAnchorsAndLiftsThePlayerOntoItsDeck()
        {
            HangingBridgeBuilder builder = null;
            GameObject player = null;
            Engine.Build(() =>
            {
                builder = new GameObject("Bridge").AddComponent<HangingBridgeBuilder>();
                builder.anchorStart = new GameObject("A").transform;
                builder.anchorEnd = new GameObject("B").transform;
                // Anchors 5 units apart along x; with plankWidth 0.5 the test expects 8 planks.
                builder.anchorEnd.position = new Vector3(5f, 0f, 0f);
                builder.topDownSprites = Engine.CreateAsset<BridgeSpriteSet>(s => { s.plankWidth = 0.5f; s.middlePlank = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f)); });
                // Mask with only bit 12 set; the trigger check below expects the player to be
                // moved to layer 12 while on the deck.
                builder.bridgeGroundMask = 1 << 12;
                player = new GameObject("Player") { tag = "Player", layer = LayerManager.PlayerLayer };
                player.AddComponent<BoxCollider2D>();
            });
            Engine.Step();

            // Build is called twice on purpose: the asserts expect 8 planks and a single
            // HangingBridgeSway, so a second build must not add to the first.
            builder.Build();
            builder.Build();
            Engine.Step();
            Assert.Equal(8, builder.lastBuiltPlankCount);
            var deck = builder.transform.Find("GeneratedBridge");
            Assert.Equal(8, CountNamed(deck, "Plank_"));
            Assert.Single(builder.GetComponents<HangingBridgeSway>());
            var traversal = deck.Find("TraversalCollider");
            // The traversal collider is as wide as the 5-unit gap between the anchors and sits at
            // their midpoint, (2.5, 0, 0).
            Assert.Equal(5f, traversal.GetComponent<BoxCollider2D>().size.x, 3);
            Assert.Equal(new Vector3(2.5f, 0f, 0f), traversal.position);

            var sway = builder.GetComponent<HangingBridgeSway>();
            // Trigger messages are sent directly rather than by moving the player, so enter and
            // exit are each delivered exactly once.
            Engine.Send(traversal.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
            Assert.Equal(12, player.layer);
            Assert.True(sway.IsPlayerOnBridge);
            Engine.Send(traversal.gameObject, "OnTriggerExit2D", player.GetComponent<Collider2D>());
            // Leaving the deck must restore the player's own layer and clear the on-bridge flag.
            Assert.Equal(LayerManager.PlayerLayer, player.layer);
            Assert.False(sway.IsPlayerOnBridge);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// Counts only the direct children of root whose names start with prefix; deeper
        /// descendants are not visited.
        /// </summary>
        private static int CountNamed(Transform root, string prefix)
        {
            int count = 0;
            foreach (Transform child in root)
            {
                if (child.name.StartsWith(prefix))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
