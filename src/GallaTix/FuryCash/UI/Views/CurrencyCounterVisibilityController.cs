/*
 * Shows either the common or the orc currency counter, following EarningCurrencyState. Outside the
 * allowed scene, or when there is no active level context, the orc counter is hidden and the
 * common one follows showCommonOutsideLevelContext. Enabling the component, a currency change or
 * an active scene change refreshes once at once. The same triggers also refresh on each of the
 * next three LateUpdates, so state that settles a few frames later is still picked up.
 */
using GallaTix.FuryCash.Handlers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GallaTix.FuryCash.UI.Views
{
    public class CurrencyCounterVisibilityController : MonoBehaviour
    {
        [SerializeField] private GameObject commonCounterRoot;
        [SerializeField] private GameObject orcCounterRoot;
        [SerializeField] private bool showCommonOutsideLevelContext = true;
        [SerializeField] private bool restrictToLevel3Scene = true;
        /// <summary>
        /// An empty token makes every scene count as allowed.
        /// </summary>
        [SerializeField] private string level3SceneNameToken = "Level3";

        /// <summary>
        /// Number of extra LateUpdate refreshes after each request.
        /// </summary>
        private const int StartupRefreshFrames = 3;

        private int _refreshFramesRemaining;

        private void OnEnable()
        {
            EarningCurrencyState.OnChanged += HandleCurrencyChanged;
            SceneManager.activeSceneChanged += HandleActiveSceneChanged;
            RequestRefresh();
        }

        private void OnDisable()
        {
            EarningCurrencyState.OnChanged -= HandleCurrencyChanged;
            SceneManager.activeSceneChanged -= HandleActiveSceneChanged;
            _refreshFramesRemaining = 0;
        }

        private void LateUpdate()
        {
            if (_refreshFramesRemaining <= 0)
            {
                return;
            }

            _refreshFramesRemaining--;
            Refresh();
        }

        private void HandleCurrencyChanged(MoneyType currency)
        {
            RequestRefresh();
        }

        private void HandleActiveSceneChanged(Scene previousScene, Scene nextScene)
        {
            RequestRefresh();
        }

        private void RequestRefresh()
        {
            // Assigns rather than adds, so repeated requests do not stack. E.g. one request
            // refreshes now, then at counter values 2, 1 and 0, which is four refreshes in all.
            _refreshFramesRemaining = StartupRefreshFrames;
            Refresh();
        }

        private void Refresh()
        {
            if (!IsAllowedScene() || !EarningCurrencyState.HasActiveLevelContext)
            {
                SetActive(commonCounterRoot, showCommonOutsideLevelContext);
                SetActive(orcCounterRoot, false);
                return;
            }

            // Any currency other than Orc shows the common counter.
            bool showOrc = EarningCurrencyState.Current == MoneyType.Orc;
            SetActive(commonCounterRoot, !showOrc);
            SetActive(orcCounterRoot, showOrc);
        }

        private static void SetActive(GameObject target, bool active)
        {
            if (target == null)
            {
                return;
            }

            // The active flag is changed only when it differs, which avoids redundant activation
            // callbacks.
            if (target.activeSelf != active)
            {
                target.SetActive(active);
            }

            // Alpha is kept in step with the active flag, so a counter reactivated with a leftover
            // alpha of 0 becomes visible.
            CanvasGroup canvasGroup = target.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.alpha = active ? 1f : 0f;
            }
        }

        private bool IsAllowedScene()
        {
            if (!restrictToLevel3Scene)
            {
                return true;
            }

            string sceneName = SceneManager.GetActiveScene().name;
            // Contains is case-sensitive, e.g. "Level3_Night" matches the default token but
            // "level3" does not.
            return string.IsNullOrEmpty(level3SceneNameToken) || sceneName.Contains(level3SceneNameToken);
        }
    }
}
