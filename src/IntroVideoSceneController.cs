/*
 * Runs a one-shot startup sequence. On Start it keeps its own root GameObject alive across scene
 * loads and may play a gender-specific intro video from StreamingAssets. It then records, and can
 * save, that the video was watched, and loads the target scene through one of three loaders. After
 * loading it waits a set number of frames, seconds and physics steps, then polls until a ready
 * player Character and an OnBoardingController exist in the target scene, or until a timeout
 * passes. Finally it fades both overlays, raises OnTargetSceneLoaded, may run an Android warmup
 * under a timeout, and destroys its persistent root, which ends its coroutines. VideoPlayer
 * callbacks and the skip button pass progress to the coroutines through private bool flags, which
 * the coroutines poll once per frame.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using GallaTix.FuryCash.Performance;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;

/// <summary>
/// Self-contained intro flow for the isolated Fury Cash video/loading scene.
/// It plays the intro video, waits for the selected level to finish loading,
/// fades both loading and video overlays out, then destroys its own persistent root.
/// </summary>
public sealed class IntroVideoSceneController : MonoBehaviour
{
    /// <summary>
    /// targetSceneName is compared with Scene.name in every load and readiness check, so it must be
    /// the scene's name, not its path. FormerlySerializedAs keeps values saved under the old field
    /// name.
    /// </summary>
    [Header("Scene Flow")]
    [FormerlySerializedAs("levelSceneName")]
    [SerializeField] private string targetSceneName = "FuryCash_Dev_Level1";
    /// <summary>
    /// When blank, MMSceneLoadingManager.LoadScene is called without a loading scene argument. It
    /// is used only by the MMSceneLoadingManager path, including the fallback from
    /// LevelManagerGotoLevel.
    /// </summary>
    [SerializeField] private string loadingSceneName = "LoadingScreen";
    /// <summary>
    /// When true and the chosen video is already marked watched, playback is skipped. A missing
    /// introVideosData or video reference counts as unwatched.
    /// </summary>
    [SerializeField] private bool playOnlyIfNotWatched = true;
    /// <summary>
    /// Controls only the write to disk; the in-memory watched flag on introVideosData is set either
    /// way.
    /// </summary>
    [SerializeField] private bool saveWatchedState = true;
    [Tooltip("Matches the Level 1 VideoManager object name so the isolated scene writes the same watched-video save file.")]
    [SerializeField] private string watchedStateSaveObjectName = "VideoPlayController";
    /// <summary>
    /// When enabled, the configured file is looked for under h264VideoFolderName inside
    /// StreamingAssets/Videos, and two known webm names are swapped for mp4 files.
    /// </summary>
    [SerializeField] private bool useH264Videos = true;
    [SerializeField] private string h264VideoFolderName = "h264";
    /// <summary>
    /// Values below 0.01 are raised to 0.01, so the fade always divides by a positive duration.
    /// </summary>
    [SerializeField] private float loadingFadeDuration = 0.25f;
    /// <summary>
    /// Used only for the video overlay inside the same fade loop; zero or less hides it on the
    /// first fade frame.
    /// </summary>
    [SerializeField] private float videoFadeDuration = 0.25f;

    [Header("Startup Staging")]
    [SerializeField] private int preVideoFrames = 2;
    /// <summary>
    /// The three settle values run in order after the scene has loaded: frames, then realtime
    /// seconds, then FixedUpdate steps.
    /// </summary>
    [SerializeField] private int postLevelLoadSettleFrames = 8;
    [SerializeField] private float postLevelLoadSettleSeconds = 0.35f;
    [SerializeField] private int postLevelLoadFixedUpdates = 1;
    [SerializeField] private bool waitForPlayerBeforeTargetSceneEvents = true;
    [SerializeField] private bool waitForOnboardingBeforeTargetSceneEvents = true;
    /// <summary>
    /// Raised to at least 0.1 seconds. When it runs out, the flow logs which check failed and
    /// carries on.
    /// </summary>
    [SerializeField] private float targetSceneReadyTimeoutSeconds = 5f;
    [SerializeField] private float androidStartupWarmupTimeoutSeconds = 2f;
    /// <summary>
    /// Defaults to UnityNative, the first enum member; any unknown value also falls through to
    /// UnityNative.
    /// </summary>
    [SerializeField] private TargetSceneLoadMode targetSceneLoadMode;

    [Header("Optional Actions")]
    [SerializeField] private int onboardingStepToActivate;
    [Tooltip("Optional component type to find in the loaded target scene when InvokeConfiguredTargetSceneMethod is called.")]
    [SerializeField] private string targetSceneLoadedComponentTypeName;
    [Tooltip("Optional public instance method to call on the component found in the loaded target scene.")]
    [SerializeField] private string targetSceneLoadedMethodName;
    /// <summary>
    /// Passed only when the resolved method takes exactly one int parameter; ignored for methods
    /// with no parameters.
    /// </summary>
    [SerializeField] private int targetSceneLoadedMethodIntArgument;

    [Header("Video")]
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private AudioSource videoAudioSource;
    [SerializeField] private RawImage videoImage;
    [SerializeField] private AspectRatioFitter videoAspectRatioFitter;
    [SerializeField] private CharacterGenderSelectedSO characterGenderSelected;
    [SerializeField] private IntroVideosDataSO introVideosData;
    /// <summary>
    /// The entry whose genderVideo matches the selected gender is used, or else the first entry.
    /// Only videoURLs[0] of that entry is played.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<VideoConfiguration> videoConfig;

    [Header("UI")]
    [SerializeField] private CanvasGroup videoCanvasGroup;
    [SerializeField] private CanvasGroup loadingCanvasGroup;
    [SerializeField] private Button skipButton;
    /// <summary>
    /// Has effect only on Android; on other platforms the warmup step returns at once.
    /// </summary>
    [SerializeField] private bool androidStartupWarmupEnabled = false;

    [Header("Events")]
    public UnityEvent OnVideoPlaybackFinished;
    [FormerlySerializedAs("OnLevelLoaded")]
    public UnityEvent OnTargetSceneLoaded;

    /// <summary>
    /// Passed to SaveFileAndFolderGetter to build the save file name and user folder that
    /// SaveVideoWatched writes to.
    /// </summary>
    private const string SaveFolderName = "InventoryEngine/";
    private const string SaveFileExtension = ".inventory";
    private SaveFileAndFolderGetter _saveFileAndFolderGetter;
    /// <summary>
    /// Set by the VideoPlayer callbacks and SkipVideo and polled by PrepareAndPlayVideo. They are
    /// reset at the start of each preparation.
    /// </summary>
    private bool _videoPrepared;
    private bool _videoPrepareFailed;
    private bool _videoPlaybackFinished;
    private bool _skipRequested;
    /// <summary>
    /// Lets Start skip launching a second flow once one is running.
    /// </summary>
    private bool _isRunning;
    private VideoConfiguration _currentVideoConfig;
    /// <summary>
    /// The root marked DontDestroyOnLoad; the flow destroys it at the end.
    /// </summary>
    private GameObject _persistentRoot;

    private void Awake()
    {
        // The save getter is built first from the save object name, because SaveVideoWatched needs
        // it later.
        _saveFileAndFolderGetter = new SaveFileAndFolderGetter(GetWatchedStateSaveObjectName());
        // References are resolved before the aspect-ratio setup, which reads videoPlayer and
        // videoImage.
        ResolveReferences();
        ConfigureVideoImageAspectRatio();
    }

    private void OnEnable()
    {
        // Each handler is removed before it is added, so repeated enables never leave a handler
        // subscribed twice.
        if (videoPlayer != null)
        {
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            videoPlayer.prepareCompleted += OnVideoPrepared;
            videoPlayer.errorReceived -= OnVideoError;
            videoPlayer.errorReceived += OnVideoError;
            videoPlayer.loopPointReached -= OnVideoEnded;
            videoPlayer.loopPointReached += OnVideoEnded;
        }

        if (skipButton != null)
        {
            skipButton.onClick.RemoveListener(SkipVideo);
            skipButton.onClick.AddListener(SkipVideo);
        }
    }

    private void Start()
    {
        if (!_isRunning)
            StartCoroutine(RunIntroFlow());
    }

    private IEnumerator RunIntroFlow()
    {
        _isRunning = true;
        // Unity applies DontDestroyOnLoad only to root objects, so the root of this hierarchy is
        // kept. Without this, the Single scene load would destroy the controller partway through
        // the coroutine.
        _persistentRoot = transform.root != null ? transform.root.gameObject : gameObject;
        DontDestroyOnLoad(_persistentRoot);

        // Both overlays start fully visible and blocking input, so nothing of the current scene
        // shows before the video or loading screen.
        ShowCanvas(videoCanvasGroup, true);
        ShowCanvas(loadingCanvasGroup, true);
        SelectCurrentVideoConfig();

        // Playback needs a selected config with at least one URL, a VideoPlayer, and a video that
        // counts as unwatched. ShouldPlayVideo comes last because it reads _currentVideoConfig
        // without a null check.
        if (_currentVideoConfig != null
            && _currentVideoConfig.videoURLs != null
            && _currentVideoConfig.videoURLs.Count > 0
            && videoPlayer != null
            && ShouldPlayVideo())
        {
            yield return PrepareAndPlayVideo();
        }

        // Runs in every case, so a skipped, failed or bypassed video is still marked watched.
        MarkVideoWatched();
        OnVideoPlaybackFinished?.Invoke();
        yield return LoadTargetLevel();
    }

    private IEnumerator PrepareAndPlayVideo()
    {
        // Example: with useH264Videos off and a first URL of "intro.webm", the path becomes
        // StreamingAssets/Videos/intro.webm.
        var videoUrl = Path.Combine(
            Application.streamingAssetsPath,
            "Videos",
            ResolveVideoFilePath(_currentVideoConfig.videoURLs[0]));
        _videoPrepared = false;
        _videoPrepareFailed = false;
        _videoPlaybackFinished = false;
        _skipRequested = false;

        // Stop clears any earlier playback before the source is switched to a URL.
        videoPlayer.Stop();
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = videoUrl;
        // waitForFirstFrame holds the start until a frame is ready. skipOnDrop drops late frames
        // so the video keeps pace with its clock.
        videoPlayer.waitForFirstFrame = true;
        videoPlayer.skipOnDrop = true;

        // Without an AudioSource, the VideoPlayer keeps the audio output mode it already has.
        if (videoAudioSource != null)
        {
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            videoPlayer.SetTargetAudioSource(0, videoAudioSource);
        }

        for (var i = 0; i < Mathf.Max(0, preVideoFrames); i++)
            yield return null;

        videoPlayer.Prepare();

        // The wait ends on whichever comes first: prepareCompleted, errorReceived or a skip.
        while (!_videoPrepared && !_videoPrepareFailed && !_skipRequested)
            yield return null;

        // SkipVideo has already stopped the player and shown the loading overlay, so nothing else
        // is needed here.
        if (_skipRequested)
            yield break;

        if (_videoPrepareFailed)
        {
            Debug.LogWarning($"[IntroVideoSceneController] Video prepare failed: {Path.GetFileName(videoUrl)}.", this);
            yield break;
        }

        // The loading overlay is hidden only once the video is prepared, so the first frame
        // replaces it instead of a blank image.
        ShowCanvas(loadingCanvasGroup, false);
        videoPlayer.Play();

        // Realtime is used so Time.timeScale cannot stretch the timeout. The loop ends on
        // loopPointReached, an error, a skip, the timeout or the player being destroyed.
        var playbackTimeout = GetPlaybackTimeout();
        var playbackStartedAt = Time.realtimeSinceStartup;
        while (videoPlayer != null && !_videoPlaybackFinished && !_videoPrepareFailed && !_skipRequested)
        {
            if (playbackTimeout > 0f && Time.realtimeSinceStartup - playbackStartedAt > playbackTimeout)
            {
                Debug.LogWarning($"[IntroVideoSceneController] Video playback timed out: {Path.GetFileName(videoUrl)}.", this);
                break;
            }

            yield return null;
        }

        // Brings the loading overlay back on every exit from the loop, covering the gap before the
        // scene load starts.
        ShowCanvas(loadingCanvasGroup, true);
    }

    public void SkipVideo()
    {
        // Only the first click counts; later calls return here.
        if (_skipRequested)
            return;

        _skipRequested = true;
        // Setting the finished flag as well ends the playback loop, whichever flag it checks
        // first.
        _videoPlaybackFinished = true;

        if (videoPlayer != null)
            videoPlayer.Stop();

        if (videoAudioSource != null)
            videoAudioSource.Stop();

        ShowCanvas(loadingCanvasGroup, true);
    }

    private float GetPlaybackTimeout()
    {
        // An unknown or zero length returns 0, which PrepareAndPlayVideo treats as no timeout.
        if (videoPlayer == null || videoPlayer.length <= 0.0)
            return 0f;

        // Example: a 30-second clip gives max(10, 35) = 35 seconds; a 3-second clip gives max(10,
        // 8) = 10 seconds.
        return Mathf.Max(10f, (float)videoPlayer.length + 5f);
    }

    private IEnumerator LoadTargetLevel()
    {
        // Without a target name the flow stops here: the overlays stay up, OnTargetSceneLoaded is
        // not raised and the persistent root is kept.
        if (string.IsNullOrWhiteSpace(targetSceneName))
        {
            Debug.LogError("[IntroVideoSceneController] No target scene name was assigned.", this);
            yield break;
        }

        ShowCanvas(loadingCanvasGroup, true);

        // The order matters. Events must fire only after the scene is loaded, settled and ready,
        // and only once the overlay no longer hides it.
        yield return LoadTargetSceneByMode();
        yield return WaitForLevelSettleWindow();
        yield return WaitForTargetSceneReady();
        yield return FadeOutOverlay();
        // One more frame lets the hidden canvases render before listeners run.
        yield return null;

        OnTargetSceneLoaded?.Invoke();
        yield return RunAndroidStartupWarmupBestEffort();

        // Destroying the root also destroys this component and ends all of its coroutines.
        DestroyPersistentRoot();
    }

    private IEnumerator LoadTargetSceneByMode()
    {
        switch (targetSceneLoadMode)
        {
            case TargetSceneLoadMode.MMSceneLoadingManager:
                yield return LoadTargetSceneWithMMSceneLoadingManager();
                break;
            case TargetSceneLoadMode.LevelManagerGotoLevel:
                yield return LoadTargetSceneWithLevelManager();
                break;
            case TargetSceneLoadMode.UnityNative:
            default:
                yield return LoadTargetSceneWithUnityNative();
                break;
        }
    }

    private IEnumerator LoadTargetSceneWithUnityNative()
    {
        // Single mode replaces the loaded scenes, and the persistent root survives because of
        // DontDestroyOnLoad. If no operation is returned, this logs and returns, and
        // LoadTargetLevel still goes on with its later steps.
        var loadOperation = SceneManager.LoadSceneAsync(targetSceneName, LoadSceneMode.Single);
        if (loadOperation == null)
        {
            Debug.LogError($"[IntroVideoSceneController] Could not start loading scene '{targetSceneName}'.", this);
            yield break;
        }

        while (!loadOperation.isDone)
            yield return null;
    }

    private IEnumerator LoadTargetSceneWithMMSceneLoadingManager()
    {
        // Starting from IsTargetSceneActive ends the wait at once if the target is already active.
        // The local handler captures targetSceneLoaded, so the sceneLoaded callback can end the
        // loop below.
        var targetSceneLoaded = IsTargetSceneActive();
        void OnTargetSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == targetSceneName)
                targetSceneLoaded = true;
        }

        // Subscribed before the load call so a sceneLoaded raised during the call is not missed.
        SceneManager.sceneLoaded += OnTargetSceneLoaded;

        if (string.IsNullOrWhiteSpace(loadingSceneName))
            MMSceneLoadingManager.LoadScene(targetSceneName);
        else
            MMSceneLoadingManager.LoadScene(targetSceneName, loadingSceneName);

        // No timeout applies; the loop ends only when a scene named targetSceneName is loaded.
        while (!targetSceneLoaded)
            yield return null;

        SceneManager.sceneLoaded -= OnTargetSceneLoaded;
    }

    private IEnumerator LoadTargetSceneWithLevelManager()
    {
        // Without a LevelManager instance, the scene is loaded through MMSceneLoadingManager
        // instead.
        if (!LevelManager.HasInstance)
        {
            Debug.LogWarning("[IntroVideoSceneController] LevelManager is not available. Falling back to MMSceneLoadingManager.", this);
            yield return LoadTargetSceneWithMMSceneLoadingManager();
            yield break;
        }

        var targetSceneLoaded = IsTargetSceneActive();
        void OnTargetSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == targetSceneName)
                targetSceneLoaded = true;
        }

        SceneManager.sceneLoaded += OnTargetSceneLoaded;
        // The load is left to LevelManager, and completion is detected through sceneLoaded, the
        // same way as in the MMSceneLoadingManager path.
        LevelManager.Instance.GotoLevel(targetSceneName);

        while (!targetSceneLoaded)
            yield return null;

        SceneManager.sceneLoaded -= OnTargetSceneLoaded;
    }

    private bool IsTargetSceneActive()
    {
        var scene = SceneManager.GetActiveScene();
        return scene.IsValid() && scene.name == targetSceneName;
    }

    private IEnumerator WaitForLevelSettleWindow()
    {
        for (var i = 0; i < Mathf.Max(0, postLevelLoadSettleFrames); i++)
            yield return null;

        // Negative seconds are clamped to zero, and zero skips the realtime wait entirely.
        var settleSeconds = Mathf.Max(0f, postLevelLoadSettleSeconds);
        if (settleSeconds > 0f)
            yield return new WaitForSecondsRealtime(settleSeconds);

        for (var i = 0; i < Mathf.Max(0, postLevelLoadFixedUpdates); i++)
            yield return new WaitForFixedUpdate();
    }

    private IEnumerator WaitForTargetSceneReady()
    {
        if (!waitForPlayerBeforeTargetSceneEvents && !waitForOnboardingBeforeTargetSceneEvents)
            yield break;

        // Example: with the default of 5, the deadline is 5 realtime seconds after the settle
        // window ends.
        var timeoutAt = Time.realtimeSinceStartup + Mathf.Max(0.1f, targetSceneReadyTimeoutSeconds);
        while (Time.realtimeSinceStartup < timeoutAt)
        {
            // A check that is turned off counts as ready, so only the enabled checks are polled
            // each frame.
            var playerReady = !waitForPlayerBeforeTargetSceneEvents || FindTargetScenePlayerCharacter() != null;
            var onboardingReady = !waitForOnboardingBeforeTargetSceneEvents || FindTargetSceneOnboardingController() != null;
            if (playerReady && onboardingReady)
                yield break;

            yield return null;
        }

        // Readiness is checked again for the message, so it reports the state at the moment of the
        // timeout.
        Debug.LogWarning(
            $"[IntroVideoSceneController] Timed out waiting for target scene readiness before running target-scene events. " +
            $"Onboarding ready: {(!waitForOnboardingBeforeTargetSceneEvents || FindTargetSceneOnboardingController() != null)}, " +
            $"player ready: {(!waitForPlayerBeforeTargetSceneEvents || FindTargetScenePlayerCharacter() != null)}.",
            this);
    }

    private OnBoardingController FindTargetSceneOnboardingController()
    {
        // Only active objects are searched, and only one whose GameObject is in the target scene
        // is returned, so controllers in the intro or loading scene are ignored.
        return UnityEngine.Object.FindObjectsByType<OnBoardingController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .FirstOrDefault(controller => IsInTargetScene(controller.gameObject));
    }

    private Character FindTargetScenePlayerCharacter()
    {
        // The LevelManager's Players list is tried first, but only when the LevelManager itself is
        // in the target scene. Otherwise Player-tagged objects in the target scene are scanned.
        if (LevelManager.HasInstance && IsInTargetScene(LevelManager.Instance.gameObject))
        {
            var manager = LevelManager.Instance.Players != null
                ? LevelManager.Instance.Players.FirstOrDefault(player => IsRuntimePlayerReady(player))
                : null;
            if (manager != null)
                return manager;
        }

        foreach (var candidate in GameObject.FindGameObjectsWithTag("Player"))
        {
            if (!IsInTargetScene(candidate))
                continue;

            // GetComponent can return null for a tagged object with no Character;
            // IsRuntimePlayerReady rejects null.
            var character = candidate.GetComponent<Character>();
            if (IsRuntimePlayerReady(character))
                return character;
        }

        return null;
    }

    private bool IsRuntimePlayerReady(Character character)
    {
        // A candidate must be a Player-type Character on an object that is active in the
        // hierarchy.
        if (character == null
            || character.CharacterType != Character.CharacterTypes.Player
            || !character.gameObject.activeInHierarchy)
        {
            return false;
        }

        // A player-looking object can briefly exist during flow/loading transitions.
        // Events that depend on local movement/onboarding should wait for the actual
        // gameplay brain/abilities, not merely the Character component or Player tag.
        return character.FindAbility<CharacterMovement>() != null;
    }

    private bool IsInTargetScene(GameObject target)
    {
        if (target == null)
            return false;

        // GameObject.scene is used, so objects moved to the DontDestroyOnLoad scene never match
        // the target.
        var scene = target.scene;
        return scene.IsValid() && scene.name == targetSceneName;
    }

    private IEnumerator FadeOutOverlay()
    {
        var fadeDuration = Mathf.Max(0.01f, loadingFadeDuration);
        var elapsed = 0f;
        // Each fade starts from the current alpha, so an overlay that is already hidden stays at
        // 0.
        var loadingStartAlpha = loadingCanvasGroup != null ? loadingCanvasGroup.alpha : 0f;
        var videoStartAlpha = videoCanvasGroup != null ? videoCanvasGroup.alpha : 0f;

        while (elapsed < fadeDuration)
        {
            // Unscaled time lets the fade run even when timeScale is zero.
            elapsed += Time.unscaledDeltaTime;
            var progress = Mathf.Clamp01(elapsed / fadeDuration);

            if (loadingCanvasGroup != null)
                loadingCanvasGroup.alpha = Mathf.Lerp(loadingStartAlpha, 0f, progress);

            if (videoCanvasGroup != null)
            {
                // Example: with loading 0.25 s and video 0.5 s, the loop ends at 0.25 s with the
                // video alpha at half its start. ShowCanvas below then sets it to 0.
                var videoProgress = videoFadeDuration <= 0f ? 1f : Mathf.Clamp01(elapsed / videoFadeDuration);
                videoCanvasGroup.alpha = Mathf.Lerp(videoStartAlpha, 0f, videoProgress);
            }

            yield return null;
        }

        // ShowCanvas also turns off raycast blocking and interactivity, which the alpha fade alone
        // leaves on.
        ShowCanvas(loadingCanvasGroup, false);
        ShowCanvas(videoCanvasGroup, false);
    }

    private IEnumerator RunAndroidStartupWarmupBestEffort()
    {
        if (!androidStartupWarmupEnabled || Application.platform != RuntimePlatform.Android)
            yield break;

        // The warmup is stepped by hand rather than yielded whole, because C# forbids yield return
        // inside a try block that has a catch clause. Wrapping only MoveNext and Current lets
        // exceptions be caught while the deadline is still checked between steps.
        IEnumerator warmup;
        try
        {
            // Creating the enumerator is wrapped as well, so an exception thrown by the call
            // itself is logged and the warmup is skipped.
            warmup = FuryAndroidStartupWarmup.RunOnce();
        }
        catch (Exception exception)
        {
            Debug.LogWarning($"[IntroVideoSceneController] Android startup warmup could not start: {exception.GetType().Name} - {exception.Message}", this);
            yield break;
        }

        if (warmup == null)
            yield break;

        // Example: with the default of 2, the warmup gets 2 realtime seconds before it is dropped.
        var timeoutAt = Time.realtimeSinceStartup + Mathf.Max(0.1f, androidStartupWarmupTimeoutSeconds);
        while (Time.realtimeSinceStartup < timeoutAt)
        {
            object current = null;
            var hasNext = false;
            try
            {
                hasNext = warmup.MoveNext();
                current = hasNext ? warmup.Current : null;
            }
            catch (Exception exception)
            {
                DisposeWarmupEnumerator(warmup);
                Debug.LogWarning($"[IntroVideoSceneController] Android startup warmup failed: {exception.GetType().Name} - {exception.Message}", this);
                yield break;
            }

            if (!hasNext)
            {
                DisposeWarmupEnumerator(warmup);
                yield break;
            }

            // An AsyncOperation is polled here instead of yielded, so the deadline still applies
            // while it runs. Other values go to Unity unchanged, and the deadline is checked again
            // only when Unity resumes this coroutine.
            if (current is AsyncOperation operation)
            {
                while (!operation.isDone && Time.realtimeSinceStartup < timeoutAt)
                    yield return null;
            }
            else
            {
                yield return current;
            }
        }

        // Reached only when the deadline passes. The iterator is disposed so its finally blocks
        // run, and then the flow continues.
        DisposeWarmupEnumerator(warmup);
        Debug.LogWarning($"[{nameof(IntroVideoSceneController)}] Android startup warmup exceeded {Mathf.Max(0.1f, androidStartupWarmupTimeoutSeconds):0.##} seconds and was skipped for this transition.", this);
    }

    private static void DisposeWarmupEnumerator(IEnumerator warmup)
    {
        // Iterator blocks implement IDisposable, but other IEnumerator types may not, so the type
        // is tested first.
        if (warmup is IDisposable disposable)
            disposable.Dispose();
    }

    private void DestroyPersistentRoot()
    {
        // Falls back to this GameObject when no root was recorded.
        Destroy(_persistentRoot != null ? _persistentRoot : gameObject);
    }

    public void ActivateOnboardingStep()
    {
        // Only an active controller in the target scene counts; otherwise this logs a warning and
        // does nothing.
        var onBoardingController = FindTargetSceneOnboardingController();

        if (onBoardingController == null)
        {
            Debug.LogWarning("[IntroVideoSceneController] Target scene loaded, but no OnBoardingController was found.", this);
            return;
        }

        onBoardingController.ActivateStep(onboardingStepToActivate);
    }

    public void InvokeConfiguredTargetSceneMethod()
    {
        // Both the type name and the method name are required; if either is blank, nothing is
        // resolved.
        if (string.IsNullOrWhiteSpace(targetSceneLoadedComponentTypeName) || string.IsNullOrWhiteSpace(targetSceneLoadedMethodName))
        {
            Debug.LogWarning("[IntroVideoSceneController] No target scene method was configured.", this);
            return;
        }

        var type = ResolveType(targetSceneLoadedComponentTypeName);
        if (type == null)
        {
            Debug.LogWarning($"[IntroVideoSceneController] Could not resolve component type '{targetSceneLoadedComponentTypeName}'.", this);
            return;
        }

        // The search is not limited to the target scene: the first active instance in any loaded
        // scene is used.
        var component = UnityEngine.Object.FindObjectOfType(type) as Component;
        if (component == null)
        {
            Debug.LogWarning($"[IntroVideoSceneController] Could not find component '{targetSceneLoadedComponentTypeName}' in the loaded target scene.", this);
            return;
        }

        // Only public instance methods are found; static or non-public methods lead to the warning
        // below.
        var method = type.GetMethod(targetSceneLoadedMethodName, BindingFlags.Instance | BindingFlags.Public);
        if (method == null)
        {
            Debug.LogWarning($"[IntroVideoSceneController] Could not find public method '{targetSceneLoadedMethodName}' on '{targetSceneLoadedComponentTypeName}'.", this);
            return;
        }

        var parameters = method.GetParameters();
        // Only two signatures are supported: no parameters, or a single int that receives
        // targetSceneLoadedMethodIntArgument.
        if (parameters.Length == 0)
        {
            method.Invoke(component, null);
        }
        else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(int))
        {
            method.Invoke(component, new object[] { targetSceneLoadedMethodIntArgument });
        }
        else
        {
            Debug.LogWarning($"[IntroVideoSceneController] Method '{targetSceneLoadedMethodName}' on '{targetSceneLoadedComponentTypeName}' must have no parameters or one int parameter.", this);
        }
    }

    private static Type ResolveType(string typeName)
    {
        // Type.GetType with a name that has no assembly part searches only the calling assembly
        // and the core library, so every loaded assembly is tried next. Types in a namespace must
        // be given with the namespace.
        var type = Type.GetType(typeName);
        if (type != null)
            return type;

        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            type = assembly.GetType(typeName);
            if (type != null)
                return type;
        }

        return null;
    }

    private void SelectCurrentVideoConfig()
    {
        if (videoConfig == null || videoConfig.Count == 0)
        {
            _currentVideoConfig = null;
            return;
        }

        // Without a gender asset the value 0 is cast to GenderVideo, so the gender with underlying
        // value 0 is chosen.
        var selectedGender = (GenderVideo)(characterGenderSelected != null ? characterGenderSelected.genderSelection : 0);
        // If no entry matches the gender, the first entry is used, so any non-empty list yields a
        // config.
        _currentVideoConfig = videoConfig.FirstOrDefault(video => video.genderVideo == selectedGender)
                              ?? videoConfig[0];
    }

    private bool ShouldPlayVideo()
    {
        // Callers must ensure _currentVideoConfig is non-null; RunIntroFlow checks it before
        // calling. Missing data or reference means the video is played.
        if (!playOnlyIfNotWatched || introVideosData == null || _currentVideoConfig.videoReferenceSO == null)
            return true;

        return !introVideosData.GetVideoWatched(_currentVideoConfig.videoReferenceSO);
    }

    private void MarkVideoWatched()
    {
        // Only the selected video is marked; without a data asset or reference, nothing is marked
        // or saved.
        if (_currentVideoConfig == null || introVideosData == null || _currentVideoConfig.videoReferenceSO == null)
            return;

        introVideosData.SetVideoWatched(_currentVideoConfig.videoReferenceSO, true);

        if (saveWatchedState)
            SaveVideoWatched();
    }

    private void SaveVideoWatched()
    {
        if (introVideosData == null || introVideosData.videoReferences == null)
            return;

        var serializableData = new VideoStorageSerializable();
        // Every reference in introVideosData is written, not just the current one, so the file
        // holds the whole watched table. Entries without a reference are skipped.
        for (var i = 0; i < introVideosData.videoReferences.Count; i++)
        {
            var introVideoStoraged = introVideosData.videoReferences[i];
            if (introVideoStoraged == null || introVideoStoraged.videoReference == null)
                continue;

            serializableData.AddSingleData(new VideoWatchedDataSave
            {
                videoName = introVideoStoraged.videoReference.videoName,
                videoWatched = introVideoStoraged.videoWatched
            });
        }

        // The name and folder come from the getter built in Awake from the save object name, so
        // the file matches whatever that name resolves to.
        var saveName = _saveFileAndFolderGetter.DetermineSaveName(SaveFileExtension);
        var userFolder = _saveFileAndFolderGetter.DetermineUserNameFolder(SaveFolderName);
        MMSaveLoadManager.Save(serializableData, saveName, userFolder);
    }

    private string GetWatchedStateSaveObjectName()
    {
        // A blank setting falls back to this GameObject's own name.
        return string.IsNullOrWhiteSpace(watchedStateSaveObjectName)
            ? gameObject.name
            : watchedStateSaveObjectName;
    }

    private string ResolveVideoFilePath(string videoFileName)
    {
        if (!useH264Videos)
            return videoFileName;

        // Example: "Video1Male.webm" becomes the mapped mp4 file inside h264VideoFolderName. An
        // unmapped name keeps its file name but still gets the folder prefix.
        return Path.Combine(h264VideoFolderName, ResolveH264VideoFileName(videoFileName));
    }

    private string ResolveH264VideoFileName(string videoFileName)
    {
        // Matching is exact and case-sensitive; any other name is returned unchanged.
        switch (videoFileName)
        {
            case "Video1Male.webm":
                return "210624_CINE_1_MASC[h264]_1.mp4";
            case "video1Female.webm":
                return "210624_CINE_1_FEM[h264]_1.mp4";
            default:
                return videoFileName;
        }
    }

    private void ConfigureVideoImageAspectRatio()
    {
        // Works only when the VideoPlayer renders to a RenderTexture, which the RawImage then
        // shows.
        if (videoImage == null || videoPlayer == null || videoPlayer.targetTexture == null)
            return;

        videoImage.texture = videoPlayer.targetTexture;

        if (videoAspectRatioFitter == null)
            videoAspectRatioFitter = videoImage.GetComponent<AspectRatioFitter>();

        if (videoAspectRatioFitter != null && videoPlayer.targetTexture.height > 0)
        {
            videoAspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            // Example: a 1920×1080 texture gives an aspect ratio of about 1.78, and FitInParent
            // letterboxes it within the parent rect.
            videoAspectRatioFitter.aspectRatio = (float)videoPlayer.targetTexture.width / videoPlayer.targetTexture.height;
        }
    }

    private void ResolveReferences()
    {
        // Each lookup searches inactive children too and runs only when the serialized field is
        // empty.
        if (videoPlayer == null)
            videoPlayer = GetComponentInChildren<VideoPlayer>(true);

        // The AudioSource is looked for only on the VideoPlayer's own GameObject.
        if (videoAudioSource == null && videoPlayer != null)
            videoAudioSource = videoPlayer.GetComponent<AudioSource>();

        if (videoImage == null)
            videoImage = GetComponentInChildren<RawImage>(true);

        if (skipButton == null)
        {
            var candidates = GetComponentsInChildren<Button>(true);
            // An exact "SkipBtn" name is preferred over any button whose name contains "skip" in
            // any case.
            skipButton = candidates.FirstOrDefault(button => button.name == "SkipBtn")
                         ?? candidates.FirstOrDefault(button => button.name.ToLowerInvariant().Contains("skip"));
        }

        if (skipButton == null)
        {
            // If no child matches, buttons anywhere in this object's scene are searched, inactive
            // ones included, in the same order of preference.
            var sceneButtons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            skipButton = sceneButtons.FirstOrDefault(button => button.gameObject.scene == gameObject.scene && button.name == "SkipBtn")
                         ?? sceneButtons.FirstOrDefault(button => button.gameObject.scene == gameObject.scene && button.name.ToLowerInvariant().Contains("skip"));
        }
    }

    private void ShowCanvas(CanvasGroup canvasGroup, bool visible)
    {
        if (canvasGroup == null)
            return;

        // Hiding also stops raycast blocking and interaction, so a hidden overlay does not swallow
        // input.
        canvasGroup.alpha = visible ? 1f : 0f;
        canvasGroup.blocksRaycasts = visible;
        canvasGroup.interactable = visible;
    }

    private void OnVideoPrepared(VideoPlayer source)
    {
        _videoPrepared = true;
    }

    private void OnVideoError(VideoPlayer source, string message)
    {
        // An error during playback also sets this flag, which ends the playback loop as well as
        // the prepare wait.
        _videoPrepareFailed = true;
        Debug.LogError($"[IntroVideoSceneController] Video error: {message}", this);
    }

    private void OnVideoEnded(VideoPlayer source)
    {
        _videoPlaybackFinished = true;
        // The loading overlay is shown as soon as the video ends, so the last frame is covered
        // before the coroutine's next check.
        ShowCanvas(loadingCanvasGroup, true);
    }

    private void OnDisable()
    {
        // Returns before the skip button is touched when there is no VideoPlayer.
        if (videoPlayer == null)
            return;

        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;
        videoPlayer.loopPointReached -= OnVideoEnded;

        if (skipButton != null)
            skipButton.onClick.RemoveListener(SkipVideo);
    }

    /// <summary>
    /// Selects the loader LoadTargetSceneByMode uses; the values are serialized as their integer
    /// positions.
    /// </summary>
    private enum TargetSceneLoadMode
    {
        UnityNative,
        MMSceneLoadingManager,
        LevelManagerGotoLevel
    }
}
