/*
 * Runs one questionnaire from start to finish in a scene built by hand. The scene has two player
 * characters, an enemies manager, an ApiManager, a PopupFactory holding three generated popups,
 * and an NPC whose ActiveCuestionnaireComponent is paired with the questionnaire asset in a
 * QuestionnaireHandler. Popup returns each popup's parts keyed by the popup's private field names,
 * so the test reads and clicks them by those names. The fact checks, in order: the intro text, who
 * is paused or frozen, the stored answers, the queued backend requests, the Lua variable, restored
 * players, no reopening, and an early close.
 */
using System.Collections.Generic;
using System.Linq;
using GallaTix.FuryCash.Handlers;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class QuestionnaireTests : GameTest
    {
        /// <summary>
        /// Creates a T under parent and gives it a CanvasGroup. For every name in texts and then in
        /// buttons, it adds a child with that name and assigns the child to the popup field of the
        /// same name through Engine.SetField. Text names get a TextMeshProUGUI; button names get an
        /// Animator plus the Button that is assigned. parts returns those children keyed by field
        /// name.
        /// </summary>
        private static T Popup<T>(Transform parent, string[] texts, string[] buttons, out Dictionary<string, GameObject> parts) where T : PopupBase
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent);
            var popup = go.AddComponent<T>();
            // The CanvasGroup sits on the popup's own object, so GetComponentInParent from any
            // part finds it. The test reads its alpha to see whether a popup is showing.
            Engine.SetField(popup, "canvasGroup", go.AddComponent<CanvasGroup>());
            parts = new Dictionary<string, GameObject>();
            foreach (string field in texts.Concat(buttons))
            {
                var part = new GameObject(field);
                part.transform.SetParent(go.transform);
                parts[field] = part;
                if (texts.Contains(field))
                {
                    Engine.SetField(popup, field, part.AddComponent<TextMeshProUGUI>());
                }
                else
                {
                    part.AddComponent<Animator>();
                    Engine.SetField(popup, field, part.AddComponent<Button>());
                }
            }
            return popup;
        }

        [Fact]
        public void AnsweredQuestionsAreStoredOnTheAssetAndQueuedForTheBackend()
        {
            // The asset has two yes/no questions and one multiple-choice question. The second
            // yes/no title is the one expected to have no backend mapping, so only two requests
            // are queued although three answers are stored.
            var questionnaire = Engine.CreateAsset<QuestionnarieSetupSO>(so =>
            {
                so.Title = "Tus finanzas";
                so.Time = 5;
                so.QuestionInformation.Add(new QuestionInformation { Title = "Pregunta #1" });
                so.QuestionInformation.Add(new QuestionInformation { Title = "Pregunta sin clave" });
                so.MultipleChoiceQuestions.Add(new MultipleChoiceQuestionInformation { Title = "Pregunta #13", OptionC = "Ahorro" });
            });
            var environment = Engine.CreateAsset<EnviromentSO>(so => so.CurrentServerUrl = "http://127.0.0.1:9");
            ApiManager api = null;
            ActiveCuestionnaireComponent point = null;
            Dictionary<string, GameObject> intro = null, yesNo = null, choice = null;
            TMP_Text introTime = null;
            Character[] players = null;
            Engine.Build(() =>
            {
                new GameObject("LevelManager").AddComponent<LevelManager>();
                // Only the first player gets CharacterPause. The test expects it to end Paused
                // while the second player, without one, ends Frozen.
                players = new[] { "Ana", "Luis" }.Select(n => new GameObject(n).AddComponent<Character>()).ToArray();
                players[0].CharacterType = players[1].CharacterType = Character.CharacterTypes.Player;
                players[0].gameObject.AddComponent<CharacterPause>();
                var enemies = new GameObject("Enemies").AddComponent<EnemiesManager>();
                Engine.SetField(enemies, "enemiesParent", enemies.transform);
                api = new GameObject("Api").AddComponent<ApiManager>();
                api.enviroment = environment;
                var canvas = new GameObject("Popups");
                var factory = canvas.AddComponent<PopupFactory>();
                var popups = new PopupBase[]
                {
                    Popup<PopupInstructions>(canvas.transform, new[] { "title", "description", "time" }, new[] { "continueBtn" }, out intro),
                    Popup<PopupQuestion>(canvas.transform, new[] { "title", "description" }, new[] { "continueBtn", "affirmativeBtn", "negativeBtn" }, out yesNo),
                    Popup<PopupMultipleQuestion>(canvas.transform, new[] { "title", "description", "optionA", "optionB", "optionC", "optionD" },
                        new[] { "continueBtn", "optionABtn", "optionBBtn", "optionCBtn", "optionDBtn" }, out choice)
                };
                popups[0].PopupType = PopupType.Instructional;
                popups[1].PopupType = PopupType.Question;
                popups[2].PopupType = PopupType.MultipleChoiceQuestion;
                Engine.SetField(factory, "popups", popups);
                introTime = intro["time"].GetComponent<TMP_Text>();

                var npc = new GameObject("Teacher");
                point = npc.AddComponent<ActiveCuestionnaireComponent>();
                point.trigger = npc.AddComponent<DialogueSystemTrigger>();
                // This Lua assignment is the observable sign that the trigger ran:
                // QuestionnaireDone is read back after the last answer.
                point.trigger.luaCode = "Variable['QuestionnaireDone'] = true";
                var handler = new GameObject("Questionnaires").AddComponent<QuestionnaireHandler>();
                Engine.SetField(handler, "points", new List<QuestionnairePoints> { new QuestionnairePoints { questionnarie = questionnaire, point = point } });
                Engine.SetField(handler, "enemiesManager", enemies);
            });
            Engine.RunFrames(2);

            point.StartQuestions();
            Engine.RunFrames(2);
            Assert.Equal("Toma alrededor de 5 minutos", introTime.text);
            // Players are checked only after half a second. The last scenario closes a
            // questionnaire inside that same half second.
            Engine.RunSeconds(0.5f);
            Assert.Equal(CharacterStates.CharacterConditions.Paused, players[0].ConditionState.CurrentState);
            Assert.Equal(CharacterStates.CharacterConditions.Frozen, players[1].ConditionState.CurrentState);
            Engine.TapKey(KeyCode.Space);

            Engine.Click(yesNo["continueBtn"]);
            // Continuing with no choice made leaves the first answer None, so the Yes expected
            // later comes from the affirmative click that follows.
            Assert.Equal(AnswerType.None, questionnaire.QuestionInformation[0].CurrentChosenAnswer);
            Engine.Click(yesNo["affirmativeBtn"]);
            Engine.Click(yesNo["continueBtn"]);
            // The second question is answered from the keyboard: a right arrow and then Space,
            // which is expected to record No.
            Engine.TapKey(KeyCode.RightArrow);
            Engine.TapKey(KeyCode.Space);
            Engine.Click(choice["optionCBtn"]);
            Engine.Click(choice["continueBtn"]);
            // Completion is not immediate: IsAnswered is still false right after the last continue
            // and is true half a second later.
            Assert.False(questionnaire.IsAnswered);
            Engine.RunSeconds(0.5f);

            Assert.True(questionnaire.IsAnswered);
            Assert.Equal(AnswerType.Yes, questionnaire.QuestionInformation[0].CurrentChosenAnswer);
            Assert.Equal(AnswerType.No, questionnaire.QuestionInformation[1].CurrentChosenAnswer);
            Assert.Equal(MultipleChoiceAnswerType.C, questionnaire.MultipleChoiceQuestions[0].CurrentChosenAnswer);
            // Each queued request for the questionnaires endpoint must carry exactly one response,
            // because Single throws otherwise. Each is flattened to question=answer. Two requests
            // result: the yes/no answer first, then the multiple-choice answer.
            var sent = Engine.GetField<List<RequestData>>(api, "_queue")
                .Where(r => r.Endpoint == "questionnaires")
                .Select(r => JsonUtility.FromJson<QuestionnaireData>(r.JsonData).responses.Single())
                .Select(r => r.question + "=" + r.answer).ToList();
            Assert.Equal(new[] { "receives_money_from_parents_or_guardian=Yes", "emergency_financial=C" }, sent);
            Assert.Contains(Engine.Logs, l => l.Contains("Question mapping not found for: Pregunta sin clave"));
            Assert.True(DialogueLua.GetVariable("QuestionnaireDone").AsBool);
            Assert.All(players, p => Assert.Equal(CharacterStates.CharacterConditions.Normal, p.ConditionState.CurrentState));

            point.StartQuestions();
            Engine.RunFrames(2);
            // Starting the answered questionnaire again leaves the intro popup's alpha at 0.
            Assert.Equal(0f, intro["title"].GetComponentInParent<CanvasGroup>().alpha);

            // A questionnaire closed within the half second before the pause leaves nobody frozen.
            var handler = Object.FindObjectOfType<QuestionnaireHandler>();
            handler.enabled = false;
            handler.enabled = true;
            // With both question lists emptied, the Space tap past the intro is the whole run. The
            // one-second wait then reaches past the point where the half-second pause would have
            // applied.
            questionnaire.QuestionInformation.Clear();
            questionnaire.MultipleChoiceQuestions.Clear();
            point.StartQuestions();
            Engine.RunFrames(2);
            Engine.TapKey(KeyCode.Space);
            Engine.RunSeconds(1f);
            Assert.All(players, p => Assert.Equal(CharacterStates.CharacterConditions.Normal, p.ConditionState.CurrentState));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
