/*
 * Builds a full minimap setup by hand and walks through a round of opening and closing the map.
 * The pieces are a player on layer 8, two stages with their map points, a manager, a map view with
 * a missions list, and a quest marker. Entering a stage's trigger moves the player icon to that
 * stage's map point. The input system's switch-weapon button toggles the map panel, with a
 * cooldown. The missions list shows only level quests whose state has an entry in the mission
 * settings. Lua sets up three quests first, so they exist before the manager reads them.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MinimapTests : GameTest
    {
        /// <summary>
        /// A 4×4 sprite, enough for the icon checks that compare sprite references.
        /// </summary>
        private static Sprite NewSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// Despite its name, it adds any component on a new child; it is also used for Image.
        /// </summary>
        private static T Text<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        [Fact]
        public void OpeningTheMapListsTheLevelQuestsAndPlacesThePlayerIconOnItsStage()
        {
            Lua.Run("Quest['MapFindSword'] = { State = 'active', Track = true, Title = 'Find the sword', Description = 'Look in the cave' }");
            Lua.Run("Quest['MapPayDebt'] = { State = 'success', Track = true, Title = 'Pay the debt', Description = 'Done' }");
            // Active and tracked, but left out of the manager's levelQuestNames, so it must not
            // appear in the list.
            Lua.Run("Quest['OtherLevelQuest'] = { State = 'active', Track = true, Title = 'Elsewhere' }");
            var settings = Engine.CreateAsset<MinimapSettingsSO>(s =>
            {
                // The map cannot be toggled again within 0.5 seconds; the test waits 1 second
                // before closing it.
                s.coolDownToggle = 0.5f;
                // Mask 1 << 8 = 256 matches the player's layer 8, so stages react to the player's
                // collider.
                s.characterLayerMask = 1 << 8;
                s.kingdomNameReferences = new[] { new KingdomNameData { kigndomSelection = KingdomName.WaterKingdom, kingdomName = "Reino del Agua" } };
                s.maleIcon = NewSprite();
                s.femaleIcon = NewSprite();
            });
            var openMissions = Engine.CreateAsset<ButtonInteractableActionSO>(a => a.buttonAction = UIEventTypes.OpenMissionsPanel);
            var stateIcon = NewSprite();
            var missionSettings = Engine.CreateAsset<MinimapMissionSettingsSO>(s =>
            {
                s.missionTitle = "Misiones";
                // Only the Active state has data, so the successful MapPayDebt quest is not
                // listed.
                s.missionsData = new[] { new MinimapMissionData { questState = QuestState.Active, questStateIcon = stateIcon } };
            });

            GameObject player = null, mapPanel = null, missionMenu = null, questParent = null, swordMarker = null, openMissionsButton = null;
            SpriteRenderer icon = null;
            Transform[] mapPoints = new Transform[2];
            MinimapStage[] stages = new MinimapStage[2];
            TextMeshProUGUI kingdom = null;
            Engine.Build(() =>
            {
                new GameObject("InputManager").AddComponent<InputManager>();
                player = new GameObject("Player") { layer = 8 };
                player.AddComponent<BoxCollider2D>();

                var ui = new GameObject("MinimapUI");
                var view = ui.AddComponent<MinimapUIView>();
                ui.AddComponent<MinimapUIController>();
                Child(ui, "Interest").AddComponent<MinimapInterestHandler>();
                mapPanel = Child(ui, "MapPanel");
                kingdom = Text<TextMeshProUGUI>(mapPanel, "Kingdom");
                Engine.SetField(view, "minimapPanel", mapPanel.transform);
                Engine.SetField(view, "kingdomName", kingdom);
                Engine.SetField(view, "closeButton", Child(mapPanel, "Close").AddComponent<BaseElementInteractable>());
                Engine.SetField(view, "openButton", Child(ui, "Open").AddComponent<BaseElementInteractable>());

                var missions = Child(mapPanel, "Missions").AddComponent<MinimapMissionUIView>();
                missionMenu = Child(missions.gameObject, "Menu");
                questParent = Child(missionMenu, "List");
                openMissionsButton = Child(missions.gameObject, "OpenMissions");
                openMissionsButton.AddComponent<Image>();
                var openButton = openMissionsButton.AddComponent<BaseElementInteractable>();
                openButton.SetButtonAction(openMissions);
                // The template stays under the list parent; the clones appear next to it there, so
                // the test filters it out by name.
                var template = Child(questParent, "Template").AddComponent<MinimapMissionsTemplate>();
                Engine.SetField(template, "settings", Engine.CreateAsset<MinimapMissionTemplateSettingsSO>(s => s.heightScaler = 2f));
                Engine.SetField(template, "descriptionPanel", Child(template.gameObject, "Description"));
                Engine.SetField(template, "missionText", Text<TextMeshProUGUI>(template.gameObject, "Title"));
                var description = Text<TextMeshProUGUI>(template.gameObject, "DescriptionText");
                description.spriteAsset = Engine.CreateAsset<TMP_SpriteAsset>();
                Engine.SetField(template, "missionDescriptionText", description);
                Engine.SetField(template, "missionIcon", Text<Image>(template.gameObject, "Icon"));
                Engine.SetField(template, "backgroundMissionIcon", Text<Image>(template.gameObject, "Background"));
                Engine.SetField(missions, "menuFrameBox", missionMenu.transform);
                Engine.SetField(missions, "questTemplateParent", questParent.transform);
                Engine.SetField(missions, "openMissionMenuButton", openButton);
                Engine.SetField(missions, "titleMissionText", Text<TextMeshProUGUI>(missions.gameObject, "Header"));
                Engine.SetField(missions, "missionTemplate", template);
                Engine.SetField(missions, "settings", missionSettings);

                var camera = new GameObject("MinimapCamera");
                camera.AddComponent<Camera>();
                var cameraController = camera.AddComponent<MinimapCameraController>();

                var markers = new GameObject("QuestMarkers");
                swordMarker = Child(markers, "SwordMarker");
                swordMarker.AddComponent<SpriteRenderer>();
                // The marker refers to MapFindSword by name and is expected to show only while
                // that quest is listed.
                Engine.SetField(swordMarker.AddComponent<MinimapQuestLocationReference>(), "questName", "MapFindSword");

                var locations = new MinimapStageLocation[2];
                for (int i = 0; i < 2; i++)
                {
                    var stageGo = new GameObject("Stage" + i);
                    stageGo.AddComponent<BoxCollider2D>();
                    var detector = stageGo.AddComponent<MMTriggerAndCollision>();
                    stages[i] = stageGo.AddComponent<MinimapStage>();
                    Engine.SetField(stages[i], "roomItems", new Transform[0]);
                    // The stage's own trigger component passes its OnTriggerEnter2D to the stage,
                    // which then moves the icon.
                    detector.OnTriggerEnter2DEvent.AddListener(stages[i].CharacterEnteredStageMethod);
                    mapPoints[i] = new GameObject("MapPoint" + i).transform;
                    // Map point 0 is at (100, 0, 0) and map point 1 at (120, 5, 0).
                    mapPoints[i].position = new Vector3(100f + 20f * i, 5f * i, 0f);
                    locations[i] = new MinimapStageLocation { minimapStage = stages[i], minimapLocation = mapPoints[i] };
                }

                var managerGo = new GameObject("MinimapManager");
                icon = Child(managerGo, "PlayerIcon").AddComponent<SpriteRenderer>();
                var manager = managerGo.AddComponent<MinimapManager>();
                Engine.SetField(manager, "settings", settings);
                // Gender selection 1 makes the manager use the settings' femaleIcon.
                Engine.SetField(manager, "characterGenderSelected", Engine.CreateAsset<CharacterGenderSelectedSO>(g => g.genderSelection = 1));
                Engine.SetField(manager, "cameraController", cameraController);
                Engine.SetField(manager, "minimapLocations", locations);
                Engine.SetField(manager, "minimapQuestLocationParent", markers.transform);
                Engine.SetField(manager, "minimapCharacterIcon", icon);
                Engine.SetField(manager, "minimapLevelIcon", icon.transform);
                Engine.SetField(manager, "levelQuestNames", new List<string> { "MapFindSword", "MapPayDebt" });
                Engine.SetField(manager, "currentKingdom", KingdomName.WaterKingdom);
            });
            Engine.Step();
            // After the first frame, the icon starts on stage 0's map point.
            Assert.Equal(mapPoints[0].position, icon.transform.position);

            // Entering stage 1 moves the icon straight to map point 1.
            Engine.Send(stages[1].gameObject, "OnTriggerEnter2D", player.GetComponent<BoxCollider2D>());
            Assert.Equal(mapPoints[1].position, icon.transform.position);

            // The switch-weapon button opens the map.
            InputManager.Instance.SwitchWeaponButton.TriggerButtonDown();
            Engine.Step();
            Assert.True(mapPanel.activeSelf);
            Assert.Equal("Reino del Agua", kingdom.text);
            // Reads the manager's own settings and checks that the icon shows its female sprite.
            Assert.Same(Engine.GetField<MinimapSettingsSO>(Object.FindObjectOfType<MinimapManager>(), "settings").femaleIcon, icon.sprite);

            Assert.True(Engine.Click(openMissionsButton));
            Assert.True(missionMenu.activeSelf);
            var shown = questParent.GetComponentsInChildren<MinimapMissionsTemplate>().Where(t => t.gameObject.name != "Template").ToList();
            // Of the two level quests, only the Active one is listed; the successful one has no
            // matching mission data.
            Assert.Equal(new[] { "MapFindSword" }, shown.Select(t => t.QuestReference));
            Assert.Equal("Find the sword", shown[0].transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
            Assert.True(swordMarker.activeSelf);

            // Once the cooldown has run out, the same button closes the map and hides the list and markers.
            Engine.RunSeconds(1f);
            InputManager.Instance.SwitchWeaponButton.TriggerButtonDown();
            Engine.Step();
            Assert.False(mapPanel.activeSelf);
            Assert.False(missionMenu.activeSelf);
            Assert.False(swordMarker.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
