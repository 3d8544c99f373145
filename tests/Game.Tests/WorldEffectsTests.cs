/*
 * Exercises several world visual components, each test building its scene through Engine.Build and
 * advancing it by frames or seconds: blob and drop shadows, an ambient bird with the Lumix hide
 * zone, hue shift, water material swap, tile changer, UI image animator, the grass player tracker,
 * TransformAnimator, and the grouping of background stamps. Helpers make named sprites,
 * reflection-built water targets, flame sprites and animated transforms, and private fields are
 * set by name with Engine.SetField. Every test but the stamp test, which builds no scene, ends by
 * requiring an empty exception log.
 */
using System;
using GallaTix.FuryCash.Gameplay;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using _16BitRemnants.Scripts.Environment;
using Xunit;

namespace Game.Tests
{
    public class WorldEffectsTests : GameTest
    {
        /// <summary>
        /// The sorting layer defaults to Default; the shadow test passes Characters and Props to
        /// check that each shadow copies its owner's layer.
        /// </summary>
        private static SpriteRenderer Sprite(string name, string sortingLayer = "Default")
        {
            var renderer = new GameObject(name).AddComponent<SpriteRenderer>();
            renderer.sortingLayerName = sortingLayer;
            return renderer;
        }

        private static Color Alpha(SpriteRenderer renderer) => new Color(0f, 0f, 0f, renderer.color.a);

        [Fact]
        public void BlobShadowsSitUnderTheirOwnersFadeWithNightAndRoomsAndDropShadowClearsItsStaleChild()
        {
            SpriteRenderer hero = null, tree = null, sign = null;
            CharacterBlobShadow heroShadow = null;
            Engine.Build(() =>
            {
                hero = Sprite("Hero", "Characters");
                // The hero gets CharacterBlobShadow and the tree a plain BlobShadow; both must
                // produce a child named BlobShadow.
                heroShadow = hero.gameObject.AddComponent<CharacterBlobShadow>();
                tree = Sprite("Tree", "Props");
                tree.gameObject.AddComponent<BlobShadow>();
                sign = Sprite("Sign");
                // A child named DropShadow exists before the DropShadow component is added,
                // standing in as a stale leftover it must clear.
                new GameObject("DropShadow").transform.SetParent(sign.transform);
                sign.gameObject.AddComponent<DropShadow>();
            });
            Engine.Step();

            var shadow = hero.transform.Find("BlobShadow").GetComponent<SpriteRenderer>();
            // Exactly one child: the shadow is created once, not duplicated.
            Assert.Equal(1, hero.transform.childCount);
            Assert.Same(shadow, heroShadow.ShadowRenderer);
            // Default shadow: 0.35 below the owner, flattened to 0.6 by 0.25, one sorting order
            // behind it on the same layer, alpha 0.35.
            Assert.Equal(new Vector3(0f, -0.35f, 0f), shadow.transform.localPosition);
            Assert.Equal(new Vector3(0.6f, 0.25f, 1f), shadow.transform.localScale);
            Assert.Equal("Characters", shadow.sortingLayerName);
            Assert.Equal(-1, shadow.sortingOrder);
            Assert.Equal(0.35f, shadow.color.a, 3);
            // Shadows of one softness share one generated sprite; each takes its owner's sorting layer.
            var treeShadow = tree.transform.Find("BlobShadow").GetComponent<SpriteRenderer>();
            // Same sprite object, not just an equal one.
            Assert.Same(shadow.sprite, treeShadow.sprite);
            Assert.Equal("Props", treeShadow.sortingLayerName);
            // After the first step the stale DropShadow child is gone from the sign.
            Assert.Null(sign.transform.Find("DropShadow"));

            // Night fades the hero's shadow over 1.5 s; inside a room it stays at half the day value, day or night.
            TimeOfDayEvent.Trigger(TimeOfDay.Night, 1);
            // After 0.5 s the alpha lies between the day value 0.35 and the night value 0.05; by
            // 1.7 s in all it has reached 0.05.
            Engine.RunSeconds(0.5f);
            Assert.InRange(shadow.color.a, 0.06f, 0.34f);
            Engine.RunSeconds(1.2f);
            Assert.Equal(0.05f, shadow.color.a, 3);
            PlayerOnRoomEvent.Trigger(true);
            Engine.RunSeconds(1.7f);
            // Inside a room the alpha is half the day value, 0.35 / 2 = 0.175, although it is
            // still night.
            Assert.Equal(0.175f, shadow.color.a, 3);
            TimeOfDayEvent.Trigger(TimeOfDay.Day, 2);
            PlayerOnRoomEvent.Trigger(false);
            Engine.RunSeconds(1.7f);
            // Day and leaving the room together bring the hero's shadow back to 0.35; the tree's
            // shadow is checked at that value too.
            Assert.Equal(0.35f, shadow.color.a, 3);
            Assert.Equal(0.35f, treeShadow.color.a, 3);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void BirdPecksUntilThePlayerComesThenFliesAwayFromHimAndLumixSkipsOffToHide()
        {
            Animator birdAnimator = null;
            SpriteRenderer birdSprite = null;
            GameObject bird = null, zone = null, player = null, dog = null;
            Transform lumix = null, hidden = null;
            Engine.Build(() =>
            {
                bird = new GameObject("Bird");
                bird.transform.position = new Vector3(5f, 0f, 0f);
                // The bird's trigger collider is the one the OnTriggerEnter2D messages below go
                // to, with the intruder's collider as argument.
                bird.AddComponent<CircleCollider2D>().isTrigger = true;
                birdAnimator = bird.AddComponent<Animator>();
                birdSprite = bird.AddComponent<SpriteRenderer>();
                bird.AddComponent<AmbientBird>();

                // Only the player carries the Player tag; the dog has a collider but no tag, so it
                // is the intruder that must be ignored.
                player = new GameObject("Player") { tag = "Player" };
                player.AddComponent<BoxCollider2D>();
                dog = new GameObject("Dog");
                dog.AddComponent<BoxCollider2D>();

                lumix = new GameObject("Lumix").transform;
                lumix.position = new Vector3(30f, 30f, 0f);
                var visible = new GameObject("Visible").transform;
                visible.position = new Vector3(-10f, 0f, 0f);
                hidden = new GameObject("Hidden").transform;
                hidden.position = new Vector3(-14f, 0f, 0f);
                zone = new GameObject("LumixZone");
                zone.AddComponent<BoxCollider2D>().isTrigger = true;
                var hide = zone.AddComponent<LumixHideZone>();
                Engine.SetField(hide, "_lumix", lumix);
                Engine.SetField(hide, "_visiblePoint", visible);
                Engine.SetField(hide, "_hiddenPoint", hidden);
            });
            // Right after the build Lumix has already moved from (30, 30) to the visible point.
            Assert.Equal(new Vector3(-10f, 0f, 0f), lumix.position);

            // Grounded: idle 2-5 s, then pecking 1.5-3.5 s, and so on.
            int switches = 0;
            bool pecking = false;
            for (int frame = 0; frame < 300; frame++)
            {
                Engine.Step();
                // Counts each change of IsPecking; idle spells of 2-5 s and pecking of 1.5-3.5 s
                // over ten seconds give 2 to 6 switches.
                if (birdAnimator.GetBool("IsPecking") != pecking)
                {
                    pecking = !pecking;
                    switches++;
                }
            }
            Assert.InRange(switches, 2, 6);
            // While grounded the bird does not move.
            Assert.Equal(new Vector3(5f, 0f, 0f), bird.transform.position);

            // Only the player scares it; he comes from the left, so it flies up and to the right and is gone 10 units on.
            var dogCollider = dog.GetComponent<BoxCollider2D>();
            // The dog enters both triggers; after ten frames neither the bird nor Lumix has
            // reacted.
            Engine.Send(bird, "OnTriggerEnter2D", dogCollider);
            Engine.Send(zone, "OnTriggerEnter2D", dogCollider);
            Engine.RunFrames(10);
            Assert.False(birdAnimator.GetBool("IsFlying"));
            Assert.Equal(new Vector3(-10f, 0f, 0f), lumix.position);

            // The player stands at x 3, left of the bird at 5, so the flight heads right and flipX
            // stays false.
            player.transform.position = new Vector3(3f, 0f, 0f);
            Engine.Send(bird, "OnTriggerEnter2D", player.GetComponent<BoxCollider2D>());
            Engine.Send(zone, "OnTriggerEnter2D", player.GetComponent<BoxCollider2D>());
            Assert.True(birdAnimator.GetBool("IsFlying"));
            Assert.False(birdAnimator.GetBool("IsPecking"));
            Assert.False(birdSprite.flipX);
            Engine.RunSeconds(1f);
            // After one second the bird is more than 0.5 right of and 0.5 above its start.
            Assert.True(bird.transform.position.x > 5.5f && bird.transform.position.y > 0.5f);

            // Lumix hops away left to his hiding point, above the straight line on the way, and is put away there.
            float highest = 0f;
            // The straight line from (-10, 0) to (-14, 0) stays at y 0, so the highest y seen on
            // the way measures the hop's arc; the run stops once Lumix's object is deactivated.
            Assert.True(Engine.RunUntil(() =>
            {
                highest = Mathf.Max(highest, lumix.position.y);
                return !lumix.gameObject.activeSelf;
            }, 30));
            Assert.InRange(highest, 0.3f, 0.61f);
            Assert.Equal(hidden.position, lumix.position);
            // Lumix ends exactly on the hiding point with his rotation reset to identity.
            Assert.Equal(Quaternion.identity, lumix.rotation);

            // Unity's overloaded == makes a destroyed object compare equal to null, so this waits
            // for the bird to be destroyed.
            Assert.True(Engine.RunUntil(() => bird == null, 90));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void HueShiftWaterSwapTileChangerImageAnimatorAndGrassTrackerEachRunTheirEffect()
        {
            SpriteRenderer gem = null, lake = null;
            Material calm = null, clear = null;
            WaterMaterialSwap swap = null;
            Tilemap ground = null;
            Tile grass = null, sand = null;
            Image torch = null;
            Sprite[] flames = null;
            Transform player = null;
            Engine.Build(() =>
            {
                gem = Sprite("Gem");
                // Alpha 0.5 lets the test check that the hue shift keeps the sprite's alpha.
                gem.color = new Color(1f, 1f, 1f, 0.5f);
                var hue = gem.gameObject.AddComponent<SpriteHueShift>();
                Engine.SetField(hue, "animateOnStart", true);
                Engine.SetField(hue, "toHue", 0.5f);
                Engine.SetField(hue, "duration", 1f);
                Engine.SetField(hue, "pingPong", true);

                calm = new Material(Shader.Find("Water/Calm"));
                clear = new Material(Shader.Find("Water/Clear"));
                lake = Sprite("Lake");
                lake.sharedMaterial = calm;
                swap = new GameObject("WaterSwap").AddComponent<WaterMaterialSwap>();
                // WaterMaterialTarget is a non-public nested type, so the array is made with
                // Array.CreateInstance and filled through WaterTarget.
                var targetType = typeof(WaterMaterialSwap).GetNestedType("WaterMaterialTarget", System.Reflection.BindingFlags.NonPublic);
                var targets = Array.CreateInstance(targetType, 2);
                targets.SetValue(WaterTarget(targetType, lake, calm, clear), 0);
                // The pond has neither material, to check that such a target is left alone.
                targets.SetValue(WaterTarget(targetType, Sprite("Pond"), null, null), 1);
                Engine.SetField(swap, "waterRenderers", targets);
                Engine.SetField(swap, "applyCompletedOnStart", true);

                grass = Engine.CreateAsset<Tile>(t => t.name = "Grass");
                sand = Engine.CreateAsset<Tile>(t => t.name = "Sand");
                ground = new GameObject("Ground").AddComponent<Tilemap>();
                // A 5x5 grass grid with one empty cell at (2, 4), in the top row.
                for (int x = 0; x < 5; x++)
                {
                    for (int y = 0; y < 5; y++)
                    {
                        if (x != 2 || y != 4)
                        {
                            ground.SetTile(new Vector3Int(x, y, 0), grass);
                        }
                    }
                }
                var changer = ground.gameObject.AddComponent<TileChangerController>();
                Engine.SetField(changer, "tilemap", ground);
                Engine.SetField(changer, "newTile", sand);
                Engine.SetField(changer, "newColor", Color.yellow);
                Engine.SetField(changer, "test", true);

                flames = new[] { Flame("Flame0"), Flame("Flame1"), Flame("Flame2") };
                torch = new GameObject("Torch").AddComponent<Image>();
                Engine.SetField(torch.gameObject.AddComponent<UIImageAnimator>(), "sprites", flames);

                player = new GameObject("Player").transform;
                player.position = new Vector3(2f, 3f, 0f);
                player.gameObject.AddComponent<GrassPlayerTracker>();
            });
            // The tracker publishes the player's position before any step, with a starting move
            // direction of (1, 0) and distance 0.
            AssertNear(new Vector4(2f, 3f, 0f, 0f), Shader.GetGlobalVector("_PlayerWorldPos"));
            AssertNear(new Vector4(1f, 0f, 0f, 0f), Shader.GetGlobalVector("_PlayerMoveDir"));
            Engine.Step();

            // Water: the completed material where one is set; the pond without materials is left alone.
            Assert.True(swap.IsCompletedMaterialApplied);
            // applyCompletedOnStart put the completed material on the lake; RestoreDefaultWater
            // puts the default one back.
            Assert.Same(clear, lake.sharedMaterial);
            swap.RestoreDefaultWater();
            Assert.False(swap.IsCompletedMaterialApplied);
            Assert.Same(calm, lake.sharedMaterial);

            // Tiles: ten a batch from the top row down, left to right, skipping the empty cell.
            Assert.Same(sand, ground.GetTile(new Vector3Int(0, 2, 0)));
            // Top row y 4 has four tiles, y 3 five, so the tenth tile of the first batch is (0,
            // 2): it is sand while (1, 2) is still grass.
            Assert.Same(grass, ground.GetTile(new Vector3Int(1, 2, 0)));
            // A changed tile also takes the new colour, here checked on (4, 4).
            Assert.Equal(Color.yellow, ground.GetColor(new Vector3Int(4, 4, 0)));
            Assert.Null(ground.GetTile(new Vector3Int(2, 4, 0)));
            // By 0.25 s the later batches have reached the bottom row.
            Engine.RunSeconds(0.25f);
            for (int x = 0; x < 5; x++)
            {
                Assert.Same(sand, ground.GetTile(new Vector3Int(x, 0, 0)));
            }

            // The player walks up-right 0.5 units a frame, then stops: the direction stays, the distance drops to 0.
            player.position += new Vector3(0.3f, 0.4f, 0f);
            // A move of (0.3, 0.4) has length 0.5, so the direction is (0.6, 0.8) and the third
            // component holds the 0.5 moved.
            Engine.Step();
            AssertNear(new Vector4(0.6f, 0.8f, 0.5f, 0f), Shader.GetGlobalVector("_PlayerMoveDir"));
            Engine.Step();
            // A frame without movement keeps the last direction and sets the distance to 0.
            AssertNear(new Vector4(0.6f, 0.8f, 0f, 0f), Shader.GetGlobalVector("_PlayerMoveDir"));
            AssertNear(new Vector4(2.3f, 3.4f, 0f, 0f), Shader.GetGlobalVector("_PlayerWorldPos"));

            // Hue: red to cyan over a second and back, keeping the sprite's alpha, then it stays.
            bool cyan = false;
            // 66 frames cover the one-second trip to cyan, hue 0.5, and the trip back, with some
            // margin.
            for (int frame = 0; frame < 66; frame++)
            {
                Engine.Step();
                cyan |= gem.color == new Color(0f, 1f, 1f, 0.5f);
            }
            Assert.True(cyan);
            // After the round trip the colour rests at red, hue 0, alpha still 0.5.
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), gem.color);
            gem.GetComponent<SpriteHueShift>().SetHue(1f / 3f);
            // SetHue(1/3) applies at once: pure green with the alpha kept.
            Assert.Equal(new Color(0f, 1f, 0f, 0.5f), gem.color);

            // The torch flickers through its frames on real time, also while the game is paused, and resumes after a disable.
            Time.timeScale = 0f;
            // With timeScale 0 scaled time stands still, so any frame change comes from real time.
            int changes = 0;
            var last = torch.sprite;
            for (int frame = 0; frame < 30; frame++)
            {
                Engine.Step();
                if (torch.sprite != last)
                {
                    // Each change must move to the next frame in order, wrapping from the last to
                    // the first through modulo 3.
                    Assert.Same(flames[(Array.IndexOf(flames, last) + 1) % 3], torch.sprite);
                    last = torch.sprite;
                    changes++;
                }
            }
            Time.timeScale = 1f;
            // 30 frames with 7 to 10 changes means a change about every three to four frames.
            Assert.InRange(changes, 7, 10);
            torch.gameObject.SetActive(false);
            var shown = torch.sprite;
            Engine.RunSeconds(0.5f);
            // While inactive the torch keeps its sprite for the half second.
            Assert.Same(shown, torch.sprite);
            torch.gameObject.SetActive(true);
            // Re-enabling advances one frame straight away.
            Assert.Same(flames[(Array.IndexOf(flames, shown) + 1) % 3], torch.sprite);
            Assert.Empty(Engine.Exceptions);
        }

        private static void AssertNear(Vector4 expected, Vector4 actual)
        {
            // Vectors are compared by the length of their difference against 1e-4 rather than by
            // exact float equality.
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        private static object WaterTarget(Type type, Renderer renderer, Material normal, Material completed)
        {
            // Passing true allows a non-public constructor; the fields renderer, defaultMaterial
            // and completedMaterial are then set by name.
            object target = Activator.CreateInstance(type, true);
            type.GetField("renderer").SetValue(target, renderer);
            type.GetField("defaultMaterial").SetValue(target, normal);
            type.GetField("completedMaterial").SetValue(target, completed);
            return target;
        }

        private static Sprite Flame(string name)
        {
            // A blank 8x8 texture gives each flame a distinct Sprite object; the assertions only
            // compare identity.
            var sprite = UnityEngine.Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        [Fact]
        public void TransformAnimatorSpinsFloatsAndPulsesAndRestoresThePoseWhenDisabled()
        {
            Transform coin = null, lantern = null, lever = null;
            Engine.Build(() =>
            {
                coin = Animated("Coin", TransformAnimationType.Spin, 2f);
                lantern = Animated("Lantern", TransformAnimationType.Float, 1f);
                lever = Animated("Lever", TransformAnimationType.Pulse, 1f);
            });

            // Spin: 90 degrees a second per unit of speed.
            Engine.RunSeconds(0.5f);
            // Speed 2 at 90 degrees a second for 0.5 s: 2 * 90 * 0.5 = 90 degrees.
            Assert.Equal(90f, coin.localEulerAngles.z, 1);

            // Float: between 0.06 below and 0.12 above its place (1, 2); Pulse: between 0.96 and 1.09 times its scale.
            float low = float.MaxValue, high = float.MinValue, small = float.MaxValue, big = float.MinValue;
            for (int frame = 0; frame < 90; frame++)
            {
                Engine.Step();
                low = Mathf.Min(low, lantern.localPosition.y);
                high = Mathf.Max(high, lantern.localPosition.y);
                small = Mathf.Min(small, lever.localScale.x);
                big = Mathf.Max(big, lever.localScale.x);
                // Float only changes y; x must stay at 1 on every frame.
                Assert.Equal(1f, lantern.localPosition.x);
            }
            Assert.InRange(low, 1.939f, 1.96f);
            Assert.InRange(high, 2.10f, 2.121f);
            Assert.InRange(small, 0.959f, 0.98f);
            Assert.InRange(big, 1.07f, 1.091f);

            foreach (var t in new[] { coin, lantern, lever })
            {
                t.gameObject.SetActive(false);
            }
            Engine.RunFrames(10);
            // Disabling restores the start pose: position (1, 2, 0), unit scale and identity
            // rotation.
            Assert.Equal(new Vector3(1f, 2f, 0f), lantern.localPosition);
            Assert.Equal(Vector3.one, lever.localScale);
            Assert.Equal(Quaternion.identity, coin.localRotation);
            Assert.Empty(Engine.Exceptions);
        }

        private static Transform Animated(string name, TransformAnimationType type, float speed)
        {
            var go = new GameObject(name);
            // Each object starts at (1, 2, 0), the pose the disable check expects back.
            go.transform.localPosition = new Vector3(1f, 2f, 0f);
            var animator = go.AddComponent<TransformAnimator>();
            Engine.SetField(animator, "animationType", type);
            Engine.SetField(animator, "speed", speed);
            // With offset randomization off the three animations start in phase and the measured
            // ranges repeat.
            Engine.SetField(animator, "randomizeOffset", false);
            return go.transform;
        }

        [Fact]
        public void BackgroundStampsGroupByFootprintBiggestFirstAndDropUnusableOnes()
        {
            var a = Engine.CreateAsset<Tile>(t => t.name = "A");
            var collection = Engine.CreateAsset<BackgroundStampCollection>(c => { });
            // Hut is 2x4 with all eight tiles set.
            var hut = collection.AddStamp("Hut", 2, 4, new TileBase[] { a, a, a, a, a, a, a, a });
            collection.AddStamp("Fence", 8, 1, new TileBase[] { a });
            // Empty has sixteen null tiles and must be left out.
            collection.AddStamp("Empty", 4, 4, new TileBase[16]);
            // The name of two spaces becomes Unnamed Stamp, and its ten tiles are cut to the eight
            // of the 4x2 footprint, keeping a at index 0.
            var shed = collection.AddStamp("  ", 4, 2, new TileBase[] { a, null, null, null, null, null, null, null, a, a });
            // Tiles past the footprint are cut off, leaving this wall with none.
            var wall = collection.AddStamp("Wall", 4, 2, new TileBase[] { null, null, null, null, null, null, null, null, a });
            // Hut2 sets only its second tile, enough to stay usable; it follows Hut in their group
            // in the order added.
            var hut2 = collection.AddStamp("Hut2", 2, 4, new TileBase[] { null, a });

            var groups = collection.BuildOrderedGroups();

            // Fence (8x1) keeps its one tile padded to eight; the empty 4x4 and the wall are left out.
            Assert.Equal(new[] { "8x1", "4x2", "2x4" }, groups.ConvertAll(g => $"{g.Width}x{g.Height}"));
            // All three footprints cover eight cells; the expected order follows width 8, 4, 2.
            Assert.Equal(new[] { "Fence" }, groups[0].Stamps.ConvertAll(s => s.StampName));
            // The 4x2 group holds only the renamed shed, since the wall is unusable.
            Assert.Equal(new[] { shed }, groups[1].Stamps);
            Assert.Equal("Unnamed Stamp", shed.StampName);
            Assert.Equal(8, shed.Tiles.Length);
            Assert.Same(a, shed.Tiles[0]);
            Assert.Equal(new[] { hut, hut2 }, groups[2].Stamps);
            Assert.False(wall.IsUsable);
        }
    }
}
