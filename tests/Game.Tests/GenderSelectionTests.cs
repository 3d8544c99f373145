/*
 * Checks how the player's gender choice is saved per user and applied in the game. The first test
 * clicks the female button of a gender popup, built with a controller, a view and two name assets.
 * It asserts the PlayerPrefs keys made from the lower-cased email and the saved game data. It then
 * restarts and builds a game scene whose model switcher and portrait selector must pick the female
 * model and portrait. The second test calls CharacterGenderSelectedSO's saver and
 * GameDataSaveLoaderController's static helpers directly, checking per-user keys, an older key
 * carried forward and ignored ids.
 */
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GenderSelectionTests : GameTest
    {
        /// <summary>
        /// The email is mixed case on purpose: the gender keys use its lower-cased form, while the
        /// "GameData" key uses it as written.
        /// </summary>
        private const string Email = "Ana@Mail.com";

        /// <summary>
        /// Clears the pending gender selection and the loader's runtime state again, so no choice
        /// from an earlier run is seen.
        /// </summary>
        public GenderSelectionTests()
        {
            SelectionGenderUIController.ResetPendingGenderSelection();
            GameDataSaveLoaderController.ResetRuntimeLoadState();
        }

        [Fact]
        public void FemaleButtonSavesTheChoiceForTheUserAndTheGameShowsHerModelAndPortrait()
        {
            var settings = GenderAsset();
            var login = Engine.CreateAsset<LoginDataSO>(so => so.userEmail = Email);
            // The login asset and the "UserEmail" pref both carry the same email for the
            // controller to build keys from.
            PlayerPrefs.SetString("UserEmail", Email);
            BaseElementInteractable male = null, female = null;
            CanvasGroup group = null;
            Engine.Build(() =>
            {
                var canvas = new GameObject("GenderCanvas");
                group = canvas.AddComponent<CanvasGroup>();
                var view = canvas.AddComponent<SelectGenderUIView>();
                male = Button(canvas, UIEventTypes.SelectMale);
                female = Button(canvas, UIEventTypes.SelectFemale);
                Engine.SetField(view, "selectGenderCanvasGroup", group);
                Engine.SetField(view, "maleButton", male);
                Engine.SetField(view, "femaleButton", female);
                var maleName = Engine.CreateAsset<GenderNameSO>(so => so.genderName = "Masculino");
                var femaleName = Engine.CreateAsset<GenderNameSO>(so => so.genderName = "Femenino");
                var controller = new GameObject("GenderController").AddComponent<SelectionGenderUIController>();
                Engine.SetField(controller, "selectGenderView", view);
                Engine.SetField(controller, "genderSettings", settings);
                Engine.SetField(controller, "loginData", login);
                Engine.SetField(controller, "maleReference", maleName);
                Engine.SetField(controller, "femaleReference", femaleName);
                // Index 0 is male and 1 is female, so the female click is expected to store 1.
                Engine.SetField(controller, "genderUISettings", Engine.CreateAsset<SelectGenderUISettingsSO>(so => so.genderData = new[]
                {
                    new SelectGenderData { genderIndex = 0, genderName = maleName },
                    new SelectGenderData { genderIndex = 1, genderName = femaleName },
                }));
                Engine.SetField(controller, "_audioSource", controller.gameObject.AddComponent<AudioSource>());
            });
            Engine.Step();

            Assert.False(Engine.Click(female.gameObject));   // hidden popup eats no clicks
            // The Open event shows the popup (alpha 1), after which the same click is taken.
            UIEvent.Trigger(UIEventTypes.Open, null);
            Assert.Equal(1f, group.alpha);
            Assert.True(Engine.Click(female.gameObject));

            // 1 is stored both as the user's choice and as the last-choice marker, under the
            // lower-cased email.
            Assert.Equal(1, PlayerPrefs.GetInt("Gender_ana@mail.com", -1));
            Assert.Equal(1, PlayerPrefs.GetInt("LastGender_ana@mail.com", -1));
            Assert.Contains("\"genderId\":1", PlayerPrefs.GetString("GameData" + Email));
            Assert.True(SelectionGenderUIController.HasExplicitGenderSelection);
            Assert.Equal(1, SelectionGenderUIController.genderId);

            // Closing hides the popup, deactivates its buttons and asks for the "Login" scene.
            UIEvent.Trigger(UIEventTypes.Close, null);
            Assert.Equal(0f, group.alpha);
            Assert.False(male.IsActive);
            Assert.Contains("Login", Engine.SceneLoadRequests);
            Assert.Empty(Engine.Exceptions);

            // A new run on the same data: the player in the game scene takes the user's saved look.
            Restart();
            SelectionGenderUIController.ResetPendingGenderSelection();
            GameDataSaveLoaderController.ResetRuntimeLoadState();
            // A fresh asset, so the female choice can only come from what was saved for the user.
            var gameSettings = GenderAsset();
            var portraits = new[] { Portrait(), Portrait() };
            GameObject maleModel = null, femaleModel = null;
            Image portraitImage = null;
            Engine.Build(() =>
            {
                var db = Engine.CreateAsset<DialogueDatabase>();
                // The actor's name matches the asset's playerActorName, and the actor's second
                // portrait is the female one.
                db.actors.Add(new Actor { id = 1, Name = "Player", spritePortraits = { portraits[0], portraits[1] } });
                var dialogue = new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>();
                dialogue.initialDatabase = db;

                var player = new GameObject("Player");
                var character = player.AddComponent<Character>();
                player.AddComponent<Health>();
                player.AddComponent<CharacterHandleWeapon>();
                maleModel = new GameObject("Male");
                femaleModel = new GameObject("Female");
                maleModel.transform.SetParent(player.transform);
                femaleModel.transform.SetParent(player.transform);
                // The model starts as male, so seeing the female model active shows the switch
                // happened.
                character.CharacterModel = maleModel;
                var switcher = player.AddComponent<CharacterGenderSelection>();
                switcher.CharacterModels = new[] { maleModel, femaleModel };
                Engine.SetField(switcher, "settings", gameSettings);

                var hud = new GameObject("PortraitView");
                portraitImage = hud.AddComponent<Image>();
                var view = hud.AddComponent<CharacterGenderPortraitView>();
                var selector = hud.AddComponent<CharacterDialoguePortraitSelector>();
                Engine.SetField(selector, "characterPortraitView", view);
                Engine.SetField(selector, "settings", gameSettings);
            });
            Engine.RunFrames(2);

            Assert.False(maleModel.activeSelf);
            Assert.True(femaleModel.activeSelf);
            Assert.Equal(1, gameSettings.genderSelection);
            // Same, not Equal: the exact sprite object at index 1 must be the one in use.
            Assert.Same(portraits[1], portraitImage.sprite);
            Assert.Same(portraits[1], DialogueManager.MasterDatabase.GetActor("Player").spritePortrait);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ChoiceIsKeptPerUserAndOnlyValidIdsAreStored()
        {
            var gender = GenderAsset();
            // Saved under " Ana " but read back with "ana", so the key must ignore surrounding
            // spaces and case.
            gender.InitializeSaver(" Ana ");
            gender.genderSelection = 1;
            gender.SaveData();
            PlayerPrefs.Save();
            // A marker from before per-user keys (raw email) is copied forward to the normalised key.
            PlayerPrefs.SetInt("LastGender_Old@Mail.com", 1);
            // Ids other than 0 and 1 never overwrite a choice.
            GameDataSaveLoaderController.SetLastGenderForUser("bob", 0);
            // The 3 is ignored, so "bob" keeps the 0 set just before.
            GameDataSaveLoaderController.SetLastGenderForUser("bob", 3);

            Restart();
            var again = GenderAsset();
            again.InitializeSaver("ana");
            Assert.Equal(1, again.LoadData());
            var other = GenderAsset();
            other.InitializeSaver("bob");
            Assert.Equal(0, other.LoadData());

            // The raw-email marker is read, and the lower-cased key now holds the same 1.
            Assert.True(GameDataSaveLoaderController.TryGetAuthoritativeGenderForUser("Old@Mail.com", out int old));
            Assert.Equal(1, old);
            Assert.Equal(1, PlayerPrefs.GetInt("LastGender_old@mail.com", -1));
            // "BOB" finds bob's entry, so the lookup ignores case.
            Assert.True(GameDataSaveLoaderController.TryGetAuthoritativeGenderForUser("BOB", out int bob));
            Assert.Equal(0, bob);
            // A user with no stored marker gets false.
            Assert.False(GameDataSaveLoaderController.TryGetAuthoritativeGenderForUser("nobody", out _));
        }

        /// <summary>
        /// Every asset made here shares the "Gender" pref prefix and the "Player" actor name, so
        /// separate assets read and write the same per-user keys.
        /// </summary>
        private static CharacterGenderSelectedSO GenderAsset()
        {
            return Engine.CreateAsset<CharacterGenderSelectedSO>(so =>
            {
                so.savePlayerPrefReference = "Gender";
                so.playerActorName = "Player";
            });
        }

        private static BaseElementInteractable Button(GameObject parent, UIEventTypes action)
        {
            var go = new GameObject(action.ToString());
            go.transform.SetParent(parent.transform);
            go.AddComponent<Image>();
            var button = go.AddComponent<BaseElementInteractable>();
            button.SetButtonAction(Engine.CreateAsset<ButtonInteractableActionSO>(so => so.buttonAction = action));
            return button;
        }

        /// <summary>
        /// A blank 4×4 sprite. Only its object identity matters in the portrait asserts.
        /// </summary>
        private static Sprite Portrait()
        {
            return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        }
    }
}
