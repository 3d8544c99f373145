/*
 * Runs a bobbing boat, a blinking lamp sprite and a two-layer UI parallax scroller for 300 frames
 * and checks the ranges they stay in. Each frame records the hull's lowest and highest local y,
 * its largest tilt, and each lamp toggle with the gap since the previous one. After the loop the
 * test checks that the boat root stayed put, that the lamp flips on re-enable, and where both
 * parallax layers ended.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldAmbienceTests : GameTest
    {
        [Fact]
        public void BoatBobsAndRocksSpriteBlinksAndParallaxLayersLoop()
        {
            Transform hull = null;
            SpriteRenderer lamp = null;
            RectTransform near = null, far = null;
            Engine.Build(() =>
            {
                var boat = new GameObject("Boat");
                boat.transform.position = new Vector3(10f, 4f, 0f);
                hull = new GameObject("Hull").transform;
                hull.SetParent(boat.transform, false);
                var motion = boat.AddComponent<BoatPropMotion>();
                Engine.SetField(motion, "visualRoot", hull);
                Engine.SetField(motion, "bobAmplitude", 0.25f);
                // Random start and pixel snapping are turned off so the measured motion repeats
                // from run to run and y is not rounded to a grid.
                Engine.SetField(motion, "randomizeOnAwake", false);
                Engine.SetField(motion, "snapToPixelGrid", false);

                var lampGo = new GameObject("Lamp");
                lamp = lampGo.AddComponent<SpriteRenderer>();
                lampGo.AddComponent<BlinkSprite>();

                near = new GameObject("Near", typeof(RectTransform)).GetComponent<RectTransform>();
                far = new GameObject("Far", typeof(RectTransform)).GetComponent<RectTransform>();
                // Far starts 20 units short of -1920, so it crosses that bound early in the run
                // and wraps; its y of 40 must survive the wrap.
                far.anchoredPosition = new Vector2(-1900f, 40f);
                var scroller = new GameObject("Parallax").AddComponent<UIParallaxScroller>();
                Engine.SetField(scroller, "parallaxObjects", new[] { near, far });
            });

            // Each extreme starts at the opposite limit so the first frame sets it.
            float minY = float.MaxValue, maxY = float.MinValue, maxAngle = 0f;
            int lampChanges = 0;
            bool lampOn = lamp.enabled;
            // The first gap counts from the time before the first step.
            float lastToggle = Time.time, shortestGap = float.MaxValue;
            // 300 steps make up the ten seconds the checks below refer to.
            for (int frame = 0; frame < 300; frame++)
            {
                Engine.Step();
                minY = Mathf.Min(minY, hull.localPosition.y);
                maxY = Mathf.Max(maxY, hull.localPosition.y);
                // localEulerAngles.z reads 0..360; Repeat(z + 180, 360) - 180 maps it to
                // -180..180, so a tilt shown as 358 becomes -2 and counts as 2.
                float angle = Mathf.Repeat(hull.localEulerAngles.z + 180f, 360f) - 180f;
                maxAngle = Mathf.Max(maxAngle, Mathf.Abs(angle));
                if (lamp.enabled != lampOn)
                {
                    lampChanges++;
                    lampOn = lamp.enabled;
                    shortestGap = Mathf.Min(shortestGap, Time.time - lastToggle);
                    lastToggle = Time.time;
                }
            }

            // Ten seconds: the hull bobs within its amplitude around its rest pose and rocks a few degrees.
            Assert.InRange(minY, -0.251f, -0.2f);
            Assert.InRange(maxY, 0.2f, 0.251f);
            Assert.InRange(maxAngle, 2f, 3.01f);
            // Only the child hull moves; the boat root keeps its starting position.
            Assert.Equal(new Vector3(10f, 4f, 0f), hull.parent.position);
            // The lamp toggles every one to three seconds, and again after being disabled and enabled.
            Assert.InRange(lampChanges, 3, 20);
            // Toggles closer than about a second apart would break the one-to-three-second rhythm.
            Assert.True(shortestGap >= 0.99f, $"shortest gap {shortestGap}");
            var blink = lamp.GetComponent<BlinkSprite>();
            blink.enabled = false;
            lampOn = lamp.enabled;
            blink.enabled = true;
            // Disabling and re-enabling the BlinkSprite must flip the lamp at once, without
            // waiting for its timer.
            Assert.NotEqual(lampOn, lamp.enabled);
            // 100 units a second to the left; the far layer passed -1920 and jumped back to the start.
            Assert.Equal(-1000f, near.anchoredPosition.x, 0);
            // Near moves 100 * 10 = 1000 to -1000, checked to whole units; far reaches -1920 after
            // 20 units, jumps to 1920 and moves the remaining 980 to about 940, and the range
            // 920..950 allows for where the jump lands.
            Assert.InRange(far.anchoredPosition.x, 1920f - 1000f, 1920f - 970f);
            Assert.Equal(40f, far.anchoredPosition.y);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
