using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialSpotlightTests : GameTest
    {
        private static RectTransform MakeRect(string name, Transform parent, Vector2 position, Vector2 size)
        {
            var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent);
            rect.position = position;
            rect.sizeDelta = size;
            return rect;
        }

        private static void AssertHole(float xMin, float yMin, float xMax, float yMax, Rect hole)
        {
            Assert.Equal(xMin, hole.xMin, 2);
            Assert.Equal(yMin, hole.yMin, 2);
            Assert.Equal(xMax, hole.xMax, 2);
            Assert.Equal(yMax, hole.yMax, 2);
        }

        [Fact]
        public void SpotlightStepsCutAHoleOverTheirTargetThatLetsTapsThroughAndHideTheOverlayWhenDisabled()
        {
            Button button = null;
            TutorialSpotlightOverlay overlay = null;
            TutorialSpotlightStep buttonStep = null, worldStep = null;
            Transform npc = null;
            int clicks = 0;
            Engine.Build(() =>
            {
                var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                camera.transform.position = new Vector3(0f, 0f, -10f);
                npc = new GameObject("Npc").transform;

                var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
                canvas.gameObject.AddComponent<GraphicRaycaster>();
                var buttonRect = MakeRect("MapButton", canvas.transform, new Vector2(300f, 200f), new Vector2(100f, 40f));
                buttonRect.gameObject.AddComponent<Image>();
                button = buttonRect.gameObject.AddComponent<Button>();
                button.onClick.AddListener(() => clicks++);

                // The overlay covers the screen, drawn over the button; the scene keeps it inactive until a step runs.
                var overlayRect = MakeRect("Spotlight", canvas.transform, new Vector2(960f, 540f), new Vector2(1920f, 1080f));
                overlay = overlayRect.gameObject.AddComponent<TutorialSpotlightOverlay>();
                overlayRect.gameObject.SetActive(false);

                buttonStep = new GameObject("StepMap").AddComponent<TutorialSpotlightStep>();
                Engine.SetField(buttonStep, "rectTarget", buttonRect);
                Engine.SetField(buttonStep, "padding", 20f);
                buttonStep.gameObject.SetActive(false);
                // The world step finds the overlay by itself and uses the main camera.
                worldStep = new GameObject("StepNpc").AddComponent<TutorialSpotlightStep>();
                Engine.SetField(worldStep, "targetMode", 2);
                Engine.SetField(worldStep, "worldTarget", npc);
                worldStep.gameObject.SetActive(false);
            });
            Engine.Step();

            buttonStep.gameObject.SetActive(true);
            Assert.True(overlay.gameObject.activeSelf);
            Assert.True(overlay.HasHole);
            // The button (250..350, 180..220 on screen) plus 20 of padding, in the overlay's local space.
            AssertHole(-730f, -380f, -590f, -300f, overlay.HoleLocalRect);

            // A tap in the hole reaches the button; a tap elsewhere is caught by the overlay.
            Assert.Same(button.gameObject, Engine.ClickAt(new Vector2(300f, 200f)));
            Assert.Equal(1, clicks);
            Assert.Same(overlay.gameObject, Engine.ClickAt(new Vector2(900f, 600f)));
            Assert.Equal(1, clicks);

            // The dimmed area is drawn around the hole: four strips.
            var mesh = Engine.BuildMesh(overlay);
            Assert.Equal(16, mesh.positions.Length);
            Assert.Equal(24, mesh.indices.Length);

            // The hole follows the target as it moves.
            button.transform.position = new Vector3(500f, 200f, 0f);
            Engine.Step();
            AssertHole(-530f, -380f, -390f, -300f, overlay.HoleLocalRect);

            buttonStep.gameObject.SetActive(false);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.False(overlay.HasHole);

            // A world target: 160 screen pixels around where the camera shows it, plus 24 of padding.
            npc.position = new Vector3(2f, 1f, 0f);
            worldStep.gameObject.SetActive(true);
            Assert.True(overlay.gameObject.activeSelf);
            Vector3 screen = Camera.main.WorldToScreenPoint(npc.position);
            float cx = screen.x - 960f, cy = screen.y - 540f;
            AssertHole(cx - 104f, cy - 104f, cx + 104f, cy + 104f, overlay.HoleLocalRect);

            // Once the target is gone the overlay dims the whole screen: one quad, and every tap is caught.
            Object.Destroy(npc.gameObject);
            Engine.RunFrames(2);
            Assert.False(overlay.HasHole);
            Assert.Equal(4, Engine.BuildMesh(overlay).positions.Length);
            Assert.Same(overlay.gameObject, Engine.ClickAt(new Vector2(960f + cx, 540f + cy)));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
