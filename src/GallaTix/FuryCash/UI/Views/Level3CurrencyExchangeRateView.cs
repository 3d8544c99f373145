/*
 * Shows the orc currency exchange rate in a collapsible panel that appears only in the level 3
 * scene. The rate comes from Level3InflationController for the day last reported at nightfall by
 * TimeOfDayEvent, and falls back to 1 when none is available. The rate is refreshed on Awake, on
 * enable, on a scene change and on each night. When the formatted text differs from the last one
 * shown, it raises Level3ExchangeRateChangedEvent with the old and new values. Missing references
 * are resolved once in Awake by child names under root. A toggle button flips the open state and
 * rotates an arrow.
 */
using GallaTix.FuryCash.Gameplay;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GallaTix.FuryCash.UI.Views
{
    public class Level3CurrencyExchangeRateView : MonoBehaviour, MMEventListener<TimeOfDayEvent>
    {
        [Header("Scene Guard")]
        [SerializeField] private bool restrictToLevel3Scene = true;
        /// <summary>
        /// Unlike a missing restriction, an empty token here makes IsLevel3Scene false, so the
        /// panel never shows.
        /// </summary>
        [SerializeField] private string level3SceneNameToken = "Level3";

        [Header("Inflation")]
        [SerializeField] private InflationProfileSO inflationProfile;
        [SerializeField] private bool applyInflation = true;

        [Header("UI")]
        [SerializeField] private GameObject root;
        [SerializeField] private GameObject rateContainer;
        [SerializeField] private TMP_Text orcRateText;
        [SerializeField] private Button toggleButton;
        [SerializeField] private RectTransform toggleArrow;
        [SerializeField] private bool startsOpen = true;
        /// <summary>
        /// Local Z angles in degrees, applied to the arrow for the open and closed states.
        /// </summary>
        [SerializeField] private float openArrowZRotation = 270f;
        [SerializeField] private float closedArrowZRotation = 90f;
        /// <summary>
        /// Composite format for the rate, e.g. 1.5 gives "1.5", 1.23456 gives "1.23" and 2 gives
        /// "2".
        /// </summary>
        [SerializeField] private string rateFormat = "{0:0.##}";

        /// <summary>
        /// Stays 0 until the first Night event arrives.
        /// </summary>
        private int _currentDay;
        private bool _isOpen;
        /// <summary>
        /// These three fields remember the last display; the first display never raises a change
        /// event.
        /// </summary>
        private bool _hasDisplayedRate;
        private float _lastDisplayedRate;
        private string _lastDisplayedRateText;

        private void Awake()
        {
            AutoResolveReferences();
            DisablePassiveRaycastTargets();
            _isOpen = startsOpen;
            ApplyVisibility();
            RefreshRate();
        }

        private void OnEnable()
        {
            // Every listener added here is removed in OnDisable, so repeated enable cycles do not
            // stack handlers.
            EventRegister.MMEventStartListening(this);
            SceneManager.activeSceneChanged += HandleActiveSceneChanged;
            DisablePassiveRaycastTargets();

            if (toggleButton != null)
            {
                toggleButton.onClick.AddListener(Toggle);
            }

            ApplyVisibility();
            RefreshRate();
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
            SceneManager.activeSceneChanged -= HandleActiveSceneChanged;

            if (toggleButton != null)
            {
                toggleButton.onClick.RemoveListener(Toggle);
            }
        }

        private void DisablePassiveRaycastTargets()
        {
            // Only the Graphic on each object itself is changed. Root and container stop catching
            // clicks, while the toggle's graphic below is forced to receive them.
            SetRaycastTarget(root, false);
            SetRaycastTarget(rateContainer, false);

            if (orcRateText != null)
            {
                orcRateText.raycastTarget = false;
            }

            if (toggleButton != null && toggleButton.targetGraphic != null)
            {
                toggleButton.targetGraphic.raycastTarget = true;
            }
        }

        public void OnMMEvent(TimeOfDayEvent eventType)
        {
            // Only nightfall updates the day and the rate; other times of day are ignored.
            if (eventType.EventType != TimeOfDay.Night)
            {
                return;
            }

            _currentDay = eventType.CurrentDay;
            RefreshRate();
        }

        private void HandleActiveSceneChanged(Scene previousScene, Scene nextScene)
        {
            ApplyVisibility();
            RefreshRate();
        }

        private void Toggle()
        {
            _isOpen = !_isOpen;
            ApplyVisibility();
        }

        private void ApplyVisibility()
        {
            bool sceneAllowsVisibility = IsLevel3Scene();

            // Own gameObject is skipped, because deactivating it would disable this component and
            // drop the scene hook that could show it again.
            if (root != null && root != gameObject)
            {
                root.SetActive(sceneAllowsVisibility);
            }

            if (toggleButton != null)
            {
                toggleButton.gameObject.SetActive(sceneAllowsVisibility);
                // Hidden and made non-interactable together outside the level 3 scene.
                toggleButton.interactable = sceneAllowsVisibility;
            }

            if (rateContainer != null)
            {
                // The rate container needs both an allowed scene and the open state.
                rateContainer.SetActive(sceneAllowsVisibility && _isOpen);
            }

            if (toggleArrow != null)
            {
                Vector3 angles = toggleArrow.localEulerAngles;
                // The arrow follows the open state even while the scene hides the panel.
                angles.z = _isOpen ? openArrowZRotation : closedArrowZRotation;
                toggleArrow.localEulerAngles = angles;
            }
        }

        private void RefreshRate()
        {
            if (orcRateText == null)
            {
                return;
            }

            float rate = 1f;
            // The out parameter overwrites rate, so a failed lookup is reset to 1 explicitly.
            if (!Level3InflationController.TryGetExchangeRate(
                    MoneyType.Orc,
                    applyInflation,
                    inflationProfile,
                    _currentDay,
                    out rate))
            {
                rate = 1f;
            }

            string newRateText = string.Format(rateFormat, rate);
            // Compares the formatted text, so a first display or a change below display precision
            // fires nothing. E.g. 1.231 and 1.234 both show "1.23"; "1.2" to "1.25" fires.
            bool changed = _hasDisplayedRate && newRateText != _lastDisplayedRateText;
            orcRateText.text = newRateText;

            if (changed)
            {
                Level3ExchangeRateChangedEvent.Trigger(
                    _currentDay,
                    _lastDisplayedRate,
                    rate,
                    _lastDisplayedRateText,
                    newRateText);
            }

            // Recorded after the event, so the event receives the previous values.
            _hasDisplayedRate = true;
            _lastDisplayedRate = rate;
            _lastDisplayedRateText = newRateText;
        }

        private bool IsLevel3Scene()
        {
            if (!restrictToLevel3Scene)
            {
                return true;
            }

            string sceneName = SceneManager.GetActiveScene().name;
            // An empty scene name never counts as level 3.
            return !string.IsNullOrEmpty(sceneName)
                   && !string.IsNullOrEmpty(level3SceneNameToken)
                   && sceneName.Contains(level3SceneNameToken);
        }

        private void AutoResolveReferences()
        {
            if (root == null)
            {
                // Root defaults to this object, so the name searches below cover at least its own
                // hierarchy.
                root = gameObject;
            }

            Transform scope = root != null ? root.transform : transform;

            if (rateContainer == null)
            {
                Transform child = FindChild(scope, "OrcMoneyExchangeRateContainer");
                rateContainer = child != null ? child.gameObject : null;
            }

            if (orcRateText == null)
            {
                Transform child = FindChild(scope, "ExchangeRate_OrcMoney_Value");
                if (child != null)
                {
                    orcRateText = child.GetComponent<TMP_Text>();
                    if (orcRateText == null)
                    {
                        orcRateText = child.GetComponentInChildren<TMP_Text>(true);
                    }
                }
            }

            if (toggleButton == null)
            {
                // The slash is part of the object's name; FindChild compares Transform.name, not a
                // hierarchy path.
                Transform child = FindChild(scope, "OrcMoneyExchangeRate_Show/Hide Button");
                if (child != null)
                {
                    toggleButton = child.GetComponent<Button>();
                    // When the button is found by name, its own RectTransform is used as the
                    // arrow.
                    toggleArrow = child as RectTransform;
                }
            }

            if (toggleArrow == null && toggleButton != null)
            {
                toggleArrow = toggleButton.transform as RectTransform;
            }
        }

        /// <summary>
        /// Searches root itself and all descendants, inactive ones included, and returns the first
        /// exact, case-sensitive name match.
        /// </summary>
        private static Transform FindChild(Transform root, string childName)
        {
            if (root == null)
            {
                return null;
            }

            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].name == childName)
                {
                    return children[i];
                }
            }

            return null;
        }

        private static void SetRaycastTarget(GameObject target, bool raycastTarget)
        {
            if (target == null)
            {
                return;
            }

            // Only a Graphic on the target object itself is changed, not on its children.
            Graphic graphic = target.GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.raycastTarget = raycastTarget;
            }
        }
    }
}
