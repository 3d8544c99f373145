using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BoatRippleTests : GameTest
    {
        [Fact]
        public void MovingBoatLeavesRipplesAtItsWaterlineAndTheContourFieldFollowsTheHull()
        {
            GameObject boat = null;
            Transform ripples = null;
            SpriteRenderer field = null;
            Engine.Build(() =>
            {
                // Open water on the water layer (4); its top edge at y = -0.4.
                var water = new GameObject("Sea") { layer = 4 };
                water.transform.position = new Vector3(0f, -1f, 0f);
                var sea = water.AddComponent<BoxCollider2D>();
                sea.size = new Vector2(40f, 1.2f);
                sea.isTrigger = true;

                // A 2 x 1 unit hull around the boat's origin: its bottom edge (y = -0.5) sits in the water.
                boat = new GameObject("Boat");
                var hull = boat.AddComponent<SpriteRenderer>();
                hull.sprite = Sprite.Create(new Texture2D(32, 16), new Rect(0f, 0f, 32f, 16f), new Vector2(0.5f, 0.5f), 16f);
                ripples = new GameObject("Ripples").transform;
                var emitter = boat.AddComponent<BoatRippleEmitter>();
                Engine.SetField(emitter, "rippleContainer", ripples);
                boat.AddComponent<BoatWaterContact>();
                field = new GameObject("ContourField").AddComponent<SpriteRenderer>();
                field.transform.SetParent(boat.transform, false);
                boat.AddComponent<BoatContourRippleField>();
            });
            Engine.Step();

            // The field covers the hull plus its padding and carries the waterline contour to the shader.
            var block = new MaterialPropertyBlock();
            field.GetPropertyBlock(block);
            Assert.Equal("ILS/BoatContourRipple", field.sharedMaterial.shader.name);
            Assert.NotNull(field.sprite);
            Assert.Equal(new Vector3(3.6f, 2.6f, 1f), field.transform.localScale);
            int points = block.GetInt("_ContourPointCount");
            Assert.InRange(points, 2, 16);
            Assert.All(block.GetVectorArray("_ContourPoints").Take(points), p => Assert.Equal(-0.5f, p.y, 3));
            Assert.Equal(8, ripples.childCount);
            Assert.All(Children(ripples), r => Assert.False(r.activeSelf));

            // Three units a second to the right for a second: bursts of ripples on the waterline behind the bow.
            int mostActive = 0;
            for (int frame = 0; frame < 30; frame++)
            {
                boat.transform.position += new Vector3(0.1f, 0f, 0f);
                Engine.Step();
                var active = Children(ripples).Where(r => r.activeSelf).ToList();
                mostActive = Mathf.Max(mostActive, active.Count);
                Assert.All(active, r => Assert.InRange(r.transform.position.y, -0.6f, -0.4f));
                Assert.All(active, r => Assert.InRange(r.transform.position.x, -1.1f, boat.transform.position.x + 1.1f));
            }
            Assert.InRange(mostActive, 4, 40);
            Assert.Equal(3f, field.transform.position.x, 3);

            // Stopped: the queued ripples play out, expand and fade, and no new ones start.
            Engine.RunFrames(60);
            Assert.All(Children(ripples), r => Assert.False(r.activeSelf));

            // Lifted out of the water (e.g. on a trailer), moving leaves no ripple and no contour.
            boat.transform.position = new Vector3(3f, 5f, 0f);
            for (int frame = 0; frame < 20; frame++)
            {
                boat.transform.position += new Vector3(0.1f, 0f, 0f);
                Engine.Step();
                Assert.All(Children(ripples), r => Assert.False(r.activeSelf));
            }
            field.GetPropertyBlock(block);
            Assert.Equal(0, block.GetInt("_ContourPointCount"));
            Assert.Empty(Engine.Exceptions);
        }

        private static GameObject[] Children(Transform parent)
        {
            return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject).ToArray();
        }
    }
}
