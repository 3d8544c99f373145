/*
 * Checks the rope that SimpleAnchoredRope2D draws through the LineRenderer on its own object. A
 * post at the origin and a boat at (2, 0, 0) are given to it, and the scene runs two seconds. The
 * seven line points are then read back for their ends, sag, spacing and snapping. The boat is
 * moved one unit to check that the end follows over a single step and settles after two more
 * seconds.
 */
using UnityEngine;
using _16BitRemnants.Scripts.RopeAnchor;
using Xunit;

namespace Game.Tests
{
    public class AnchoredRopeTests : GameTest
    {
        [Fact]
        public void MooringRopeSagsBetweenPostAndBoatFollowsTheBoatAndIsDrawnOnThePixelGrid()
        {
            Transform post = null, boat = null;
            LineRenderer line = null;
            Engine.Build(() =>
            {
                post = new GameObject("Post").transform;
                boat = new GameObject("Boat").transform;
                boat.position = new Vector3(2f, 0f, 0f);
                var ropeGo = new GameObject("Rope");
                line = ropeGo.AddComponent<LineRenderer>();
                var rope = ropeGo.AddComponent<SimpleAnchoredRope2D>();
                // The rope's ends are assigned by field name, so renaming anchorPoint or boatPoint
                // in the component breaks this test.
                Engine.SetField(rope, "anchorPoint", post);
                Engine.SetField(rope, "boatPoint", boat);
            });
            Engine.RunSeconds(2f);

            // Six segments of (2 + 0.3 slack) / 6 units: the rope hangs below the line between its ends.
            Assert.Equal(7, line.positionCount);
            Assert.Equal(Vector3.zero, line.GetPosition(0));
            Assert.Equal(new Vector3(2f, 0f, 0f), line.GetPosition(6));
            Assert.InRange(line.GetPosition(3).y, -0.6f, -0.3f);
            Assert.Equal(1f, line.GetPosition(3).x, 3);
            for (int i = 0; i < 7; i++)
            {
                Vector3 p = line.GetPosition(i);
                // A point times 16 that rounds to itself to three decimals lies on a 1/16-unit
                // grid, e.g. x = 0.3125 gives exactly 5.
                Assert.Equal(Mathf.Round(p.x * 16f), p.x * 16f, 3);
                Assert.Equal(Mathf.Round(p.y * 16f), p.y * 16f, 3);
                if (i > 0)
                {
                    // Neighbouring points stay 0.25 to 0.5 apart, around the expected segment of
                    // 2.3 / 6 ≈ 0.38.
                    Assert.InRange(Vector3.Distance(p, line.GetPosition(i - 1)), 0.25f, 0.5f);
                }
            }

            // The boat drifts a unit away: the rope's end eases after it (about 37 % of the gap a step) and the rope pulls taut.
            boat.position = new Vector3(3f, 0f, 0f);
            Engine.Step();
            // One step closes about 37 % of the unit gap from 2 toward 3, giving about 2.37,
            // inside 2.3 to 2.45.
            Assert.InRange(line.GetPosition(6).x, 2.3f, 2.45f);
            Engine.RunSeconds(2f);
            Assert.Equal(new Vector3(3f, 0f, 0f), line.GetPosition(6));
            Assert.Equal(Vector3.zero, line.GetPosition(0));
            Assert.InRange(line.GetPosition(3).y, -0.2f, 0f);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
