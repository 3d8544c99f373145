/*
 * Loads the scene named in LevelName additively whenever a LevelStart event arrives, wrapping the
 * load in optional fades and a self-built "Loading" badge. GotoLevelCo carries the whole sequence:
 * it rejects an empty name or a second start, sets the per-instance and static loading flags,
 * fades out, waits for LoadSceneAsync, waits some settlement frames, fades back in, then hides the
 * badge and clears both flags. The badge canvas is built once, parented under this object and
 * reused on later loads. Its dot animation coroutine runs from ShowLoadingBadge until
 * HideLoadingBadge stops it.
 */
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MoreMountains.Feedbacks;

/// <summary>
/// Add this component to an object in your scene and it'll be able to load the specified target level additively
/// For this component to work your build settings must contain the target level.
/// It'll load the destination level when the level starts.
/// </summary>
public class AdditiveSceneManager
	: MonoBehaviour, MMEventListener<TopDownEngineEvent>
{
	/// the method to use to load the destination level
	[Header("Scene Loading")]
	[Tooltip("the method to use to load the destination level")]
	public MMLoadScene.LoadingSceneModes LoadingSceneMode = MMLoadScene.LoadingSceneModes.MMSceneLoadingManager;
	/// <summary>
	/// Shared by every instance. It turns true once a load gets past its guards, and any loader
	/// finishing, or being disabled mid-load, sets it back to false.
	/// </summary>
	public static bool IsAnySceneLoading { get; private set; }
	public MMTweenType fadeType;

	/// the name of the destination level
	public string LevelName;

	/// the duration of the scene fade out / in
	public float timeToFade;

	private MMLoadScene.LoadingSceneModes _currentLevelSceneMode;
	private Coroutine _loadingBadgeCoroutine;
	private Canvas _loadingCanvas;
	private Text _loadingText;
	/// <summary>
	/// Per-instance reentry guard, so a second GoToLevel on the same loader while a load runs is
	/// rejected rather than queued.
	/// </summary>
	private bool _isLoading;

	/// <summary>
	/// Clears only the static flag; no instance's _isLoading is touched.
	/// </summary>
	public static void ResetRuntimeLoadState()
	{
		IsAnySceneLoading = false;
	}

	public void GoToLevel()
	{
		StartCoroutine(GotoLevelCo());
	}

	protected virtual IEnumerator GotoLevelCo()
	{
		// The name is read once, so changing LevelName mid-load does not change where this load
		// goes.
		string destinationScene = LevelName;
		LogSceneEntry($"GotoLevelCo started destination='{destinationScene}' isLoading={_isLoading}");

		if (string.IsNullOrEmpty(destinationScene))
		{
			LogSceneEntry("Stopping additive load because destination scene is empty");
			yield break;
		}

		if (_isLoading)
		{
			LogSceneEntry("Stopping additive load because this loader is already active");
			yield break;
		}

		_isLoading = true;
		IsAnySceneLoading = true;
		ShowLoadingBadge();

		// Both fades wait in realtime, so the sequence still advances when Time.timeScale is zero;
		// a timeToFade of zero or below skips both fades entirely.
		if (timeToFade > 0f)
		{
			LogSceneEntry($"Fade out before additive load duration={timeToFade}");
			MMFadeEvent.Trigger(timeToFade, 1f, fadeType, 0, true, transform.position);
			yield return new WaitForSecondsRealtime(timeToFade);
		}

		LogSceneEntry($"LoadSceneAsync additive started destination='{destinationScene}'");
		AsyncOperation loadOperation = SceneManager.LoadSceneAsync(destinationScene, LoadSceneMode.Additive);
		// If LoadSceneAsync hands back null, the loop is skipped and the sequence still fades in
		// and clears its flags.
		while (loadOperation != null && !loadOperation.isDone)
		{
			yield return null;
		}
		LogSceneEntry($"LoadSceneAsync additive completed destination='{destinationScene}'");

		// Mathf.Max forces at least one frame: sceneSettlementFrames of 2 waits two frames, and 0
		// or -3 waits one.
		for (int i = 0; i < Mathf.Max(1, sceneSettlementFrames); i++)
		{
			yield return null;
		}
		LogSceneEntry($"Scene settlement frames completed count={Mathf.Max(1, sceneSettlementFrames)}");

		if (timeToFade > 0f)
		{
			LogSceneEntry($"Fade in after additive load duration={timeToFade}");
			MMFadeEvent.Trigger(timeToFade, 0f, fadeType, 0, true, transform.position);
			yield return new WaitForSecondsRealtime(timeToFade);
		}

		// The flags are cleared only after the fade-in has finished, so IsAnySceneLoading stays
		// true for the whole visible transition.
		HideLoadingBadge();
		_isLoading = false;
		IsAnySceneLoading = false;
		LogSceneEntry($"GotoLevelCo finished destination='{destinationScene}'");
	}

	private void OnEnable()
	{
		EventRegister.MMEventStartListening(this);
	}

	private void OnDisable()
	{
		// Resets the flags when the loader is disabled mid-load, so the static flag is not left
		// stuck at true.
		if (_isLoading)
		{
			IsAnySceneLoading = false;
			_isLoading = false;
		}

		EventRegister.MMEventStopListening(this);
	}
	/// <summary>
	/// Catches the relevant events
	/// </summary>
	/// <param name="eventType"></param>
	public void OnMMEvent(TopDownEngineEvent eventType)
	{
		// Every LevelStart starts a load; one that arrives while this loader is busy is dropped by
		// the _isLoading guard.
		if (eventType.EventType == TopDownEngineEventTypes.LevelStart)
		{
			LogSceneEntry($"Received LevelStart; configured destination='{LevelName}'");
			GoToLevel();
		}
	}

	[SerializeField]
	private bool logSceneEntryDiagnostics = true;

	[SerializeField]
	private int sceneSettlementFrames = 2;

	private void LogSceneEntry(string message)
	{
		if (!logSceneEntryDiagnostics)
		{
			return;
		}

		// Each line records the frame, the active scene and this object's own scene, which lets
		// the order of scene entry be followed across additive loads.
		Debug.Log($"[SceneEntry][AdditiveSceneManager] frame={Time.frameCount} activeScene='{SceneManager.GetActiveScene().name}' objectScene='{gameObject.scene.name}' object='{name}' {message}", this);
	}

	private void ShowLoadingBadge()
	{
		EnsureLoadingBadge();

		if (_loadingCanvas != null)
		{
			_loadingCanvas.gameObject.SetActive(true);
		}

		if (_loadingBadgeCoroutine != null)
		{
			// Stops any previous animation so that two coroutines never write the badge text at
			// once.
			StopCoroutine(_loadingBadgeCoroutine);
		}

		_loadingBadgeCoroutine = StartCoroutine(AnimateLoadingBadge());
	}

	private void HideLoadingBadge()
	{
		if (_loadingBadgeCoroutine != null)
		{
			StopCoroutine(_loadingBadgeCoroutine);
			_loadingBadgeCoroutine = null;
		}

		if (_loadingCanvas != null)
		{
			_loadingCanvas.gameObject.SetActive(false);
		}
	}

	private void EnsureLoadingBadge()
	{
		// Lazy, one-time build: later calls reuse the existing canvas and text.
		if (_loadingCanvas != null)
		{
			return;
		}

		GameObject canvasObject = new GameObject("AdditiveSceneLoadingBadge");
		canvasObject.transform.SetParent(transform, false);
		_loadingCanvas = canvasObject.AddComponent<Canvas>();
		_loadingCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// 32767 is the top of the 16-bit sorting range, so the badge draws above other overlay
		// canvases.
		_loadingCanvas.sortingOrder = 32767;
		canvasObject.AddComponent<CanvasScaler>();
		canvasObject.AddComponent<GraphicRaycaster>();

		GameObject panelObject = new GameObject("Panel");
		panelObject.transform.SetParent(canvasObject.transform, false);
		Image panelImage = panelObject.AddComponent<Image>();
		panelImage.color = new Color(0f, 0f, 0f, 0.7f);
		RectTransform panelRect = panelImage.rectTransform;
		// The panel is anchored to the bottom centre, raised 36 units, and sized 220 by 52.
		panelRect.anchorMin = new Vector2(0.5f, 0f);
		panelRect.anchorMax = new Vector2(0.5f, 0f);
		panelRect.pivot = new Vector2(0.5f, 0f);
		panelRect.anchoredPosition = new Vector2(0f, 36f);
		panelRect.sizeDelta = new Vector2(220f, 52f);

		GameObject textObject = new GameObject("Text");
		textObject.transform.SetParent(panelObject.transform, false);
		_loadingText = textObject.AddComponent<Text>();
		_loadingText.alignment = TextAnchor.MiddleCenter;
		_loadingText.color = Color.white;
		_loadingText.fontSize = 24;
		_loadingText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
		_loadingText.text = "Loading";
		RectTransform textRect = _loadingText.rectTransform;
		// Zero offsets with full anchors stretch the text to fill the panel exactly.
		textRect.anchorMin = Vector2.zero;
		textRect.anchorMax = Vector2.one;
		textRect.offsetMin = Vector2.zero;
		textRect.offsetMax = Vector2.zero;

		// Built inactive; ShowLoadingBadge is what switches it on.
		canvasObject.SetActive(false);
	}

	private IEnumerator AnimateLoadingBadge()
	{
		int dotCount = 0;
		while (true)
		{
			if (_loadingText != null)
			{
				// dotCount cycles 1, 2, 3, 0, so the text reads "Loading.", "Loading..",
				// "Loading...", "Loading" and repeats every 0.35 realtime seconds.
				dotCount = (dotCount + 1) % 4;
				_loadingText.text = "Loading" + new string('.', dotCount);
			}

			yield return new WaitForSecondsRealtime(0.35f);
		}
	}
}
