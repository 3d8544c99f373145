/*
 * Checks that the minimap interest handler picks the location collider under the cursor, as seen
 * by the minimap camera. This only happens while the handler is active. The handler then shows the
 * location's name, marks that location active and forwards mouse clicks to it. Two 1×1 locations
 * are placed at spots the cursor can reach. One is at the camera centre. The other is where a
 * cursor at three quarters of the screen lands, using orthographic size 4 and the screen aspect.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MinimapInterestTests : GameTest
    {
        /// <summary>
        /// Both locations sit on this layer, and the settings mask is 1 &lt;&lt; 9 = 512, so only
        /// they are hit.
        /// </summary>
        private const int InterestLayer = 9;

        private static MinimapLocationElementInteractable Location(string name, Vector3 position, ButtonInteractableActionSO action)
        {
            var go = new GameObject(name) { layer = InterestLayer };
            go.transform.position = position;
            // A 1×1 box, so a point only hits it within half a unit of its centre.
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            var location = go.AddComponent<MinimapLocationElementInteractable>();
            // The same action is given to each location; the handler is expected to respond to
            // clicks on whichever one is active.
            location.SetButtonAction(action);
            return location;
        }

        [Fact]
        public void TheLocationUnderTheCursorOnTheMinimapCameraIsShownUntilLocationsAreHidden()
        {
            var settings = Engine.CreateAsset<MinimapInterestSettingsSO>(s => s.interestLayerMask = 1 << InterestLayer);
            var travel = Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = UIEventTypes.ConfirmDestination);
            MinimapInterestHandler handler = null;
            MinimapLocationElementInteractable forge = null, farm = null;
            GameObject panel = null;
            TextMeshProUGUI label = null;
            Engine.Build(() =>
            {
                var camera = new GameObject("MinimapCamera");
                // z = −10 keeps the camera in front of the locations at z = 0; x and y make (100,
                // 50) the centre of the view.
                camera.transform.position = new Vector3(100f, 50f, -10f);
                camera.AddComponent<Camera>().orthographicSize = 4f;
                camera.AddComponent<MinimapCameraController>();

                var ui = new GameObject("MinimapUI");
                // The UI controller gets the layer mask settings through its private field; the
                // handler is placed under it.
                Engine.SetField(ui.AddComponent<MinimapUIController>(), "interestPointSettings", settings);
                handler = new GameObject("Interest").AddComponent<MinimapInterestHandler>();
                handler.transform.SetParent(ui.transform);
                panel = new GameObject("LocationInfo");
                label = panel.AddComponent<TextMeshProUGUI>();
                Engine.SetField(handler, "locationInfoPanel", panel);
                Engine.SetField(handler, "locationName", label);

                // Camera centre, and the point a cursor at three quarters of the screen maps to.
                forge = Location("Forge", new Vector3(100f, 50f, 0f), travel);
                var aspect = (float)Screen.width / Screen.height;
                // A cursor at 0.75 of the screen is 0.25 of the viewport from the centre, which is
                // 0.25 × 2 × 4 = 2 units vertically and 2 × aspect horizontally.
                farm = Location("Farm", new Vector3(100f + 0.5f * 4f * aspect, 50f + 0.5f * 4f, 0f), travel);
            });
            Engine.Step();
            Assert.False(panel.activeSelf);
            int clicks = 0;
            forge.OnButtonClicked += _ => clicks++;

            // Closed map: nothing is detected.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Engine.RunFrames(2);
            Assert.False(panel.activeSelf);

            // The map opens (MinimapManager on "MinimapOpened"): the location under the cursor is shown.
            handler.SetIsActive(true);
            Engine.Step();
            Assert.True(panel.activeSelf);
            Assert.Equal("Forge", label.text);
            Assert.True(forge.IsActive);
            // A left click while the forge is active raises its OnButtonClicked exactly once.
            Engine.TapKey(KeyCode.Mouse0);
            Assert.Equal(1, clicks);

            Input.mousePosition = new Vector3(Screen.width * 0.75f, Screen.height * 0.75f, 0f);
            Engine.Step();
            Assert.Equal("Farm", label.text);
            Assert.True(farm.IsActive);
            // Only one location is active at a time; moving to the farm switches the forge off.
            Assert.False(forge.IsActive);

            // A dialogue, the missions panel or closing the map hides it.
            handler.DesactivateLocations();
            Assert.False(panel.activeSelf);
            Assert.False(farm.IsActive);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
