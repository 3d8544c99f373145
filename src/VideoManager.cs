/*
 * Plays gender-specific startup videos from StreamingAssets, stages the screen around them and
 * persists which intro videos were watched. PlayVideoByIndex picks the configuration for the
 * selected gender. One coroutine then waits for additive scene loading and a settle window, and
 * hands off to a second that prepares the VideoPlayer, plays it and lifts the loading overlay.
 * Playback end, a prepare error, a skipped already-watched first video and StopVideo all lead to
 * FinalizeVideoTransitionCoroutine, which fades the UI, unmutes audio, reports completion, records
 * the watched flag and removes the player callbacks. The static IsStartupVideoBusy flag stays set
 * from the loading wait until finalization or cancellation.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.Serialization;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using GallaTix.FuryCash.Performance;

[System.Serializable]
public class VideoConfiguration
{
    public GenderVideo genderVideo; // Genero correspondiente
    public List<string> videoURLs; // Lista de videos para este genero
    /// <summary>
    /// Asset whose watched flag lets index 0 be skipped, and which is marked watched when this
    /// configuration's video plays to its end.
    /// </summary>
    public VideoReferenceSO videoReferenceSO;
}
public class VideoManager : MonoBehaviour, MMEventListener<MMGameEvent>
{
    
    [SerializeField]
    private VideoPlayer videoPlayer;
    [SerializeField]
    private CharacterGenderSelectedSO characterGenderSelected;
    [SerializeField]
    MMSoundManager soundManager;
    [SerializeField]
    private CanvasGroup canvasGroup, loading;
    [SerializeField]
    private bool refreshRoomMusicAfterVideo = true;
    [SerializeField]
    private float postVideoLoadingFadeDuration = 0.25f;
    [SerializeField]
    private float postVideoLoadingHoldDuration = 0.1f;
    /// <summary>
    /// Frames to wait with the overlay raised before preparing; values below 1 count as 1.
    /// </summary>
    [SerializeField]
    private int preVideoLoadingFrames = 1;
    /// <summary>
    /// Frames the clip plays under the loading overlay before the overlay is hidden; negative
    /// values count as 0.
    /// </summary>
    [SerializeField]
    private int playbackWarmupFrames = 2;
    [SerializeField]
    private RawImage videoImage;
    [SerializeField]
    private AspectRatioFitter videoAspectRatioFitter;
    /// <summary>
    /// When true, file names are mapped to the MP4 names and looked up inside h264VideoFolderName.
    /// </summary>
    [SerializeField]
    private bool useH264Videos = true;
    [SerializeField]
    private string h264VideoFolderName = "h264";

    [Header("Startup Staging")]
    [Tooltip("Extra rendered frames to wait after scene loading completes before video preparation starts.")]
    [SerializeField]
    private int postSceneLoadSettleFrames = 8;
    [Tooltip("Extra realtime delay after scene loading completes before video preparation starts.")]
    [SerializeField]
    private float postSceneLoadSettleSeconds = 0.25f;
    [Tooltip("FixedUpdate ticks to let physics settle before video preparation starts.")]
    [SerializeField]
    private int fixedUpdatesBeforeVideoPrepare = 1;

    [Header("Android Post-Video Staging")]
    [Tooltip("Keeps the loading overlay up briefly after startup video playback ends so Android can drain pending work before gameplay is revealed.")]
    [SerializeField]
    private bool androidPostVideoSettleEnabled = true;
    [Tooltip("Runs a small one-time Android warmup pass while the loading overlay is still covering gameplay.")]
    [SerializeField]
    private bool androidStartupWarmupEnabled = true;
    [Tooltip("Rendered frames to wait after startup video playback ends on Android.")]
    [SerializeField]
    private int androidPostVideoSettleFrames = 6;
    [Tooltip("Realtime delay after startup video playback ends on Android.")]
    [SerializeField]
    private float androidPostVideoSettleSeconds = 0.35f;
    [Tooltip("FixedUpdate ticks to let physics settle after startup video playback ends on Android.")]
    [SerializeField]
    private int androidPostVideoFixedUpdates = 1;

    [Header("Videos")]
    [FormerlySerializedAs("videoConfi")]
    [SerializeField]
    private List<VideoConfiguration> videoConfig;
    /// <summary>
    /// Set when the scene-loading wait starts; cleared by finalization, StopVideo, OnDisable and a
    /// failed prepare, and when PlayVideoByIndex cancels a pending coroutine.
    /// </summary>
    public static bool IsStartupVideoBusy { get; private set; }
    
    [Space]
    public List<UnityEvent> OnVideoComplete;
    [SerializeField]
    IntroVideosDataSO introVideosData;
    /// <summary>
    /// When true, the "Save" and "Load" game events write and read the watched flags.
    /// </summary>
    [SerializeField]
    bool persistent;
    public static string _resourceItemPath = "Items/";
    public static string _saveFolderName = "InventoryEngine/";
    public static string _saveFileExtension = ".inventory";
    protected SaveFileAndFolderGetter _saveFileAndFolderGetter = null;
    /// <summary>
    /// Set by PlayVideoByIndex even when no configuration matches the gender, and later used to
    /// pick the completion event.
    /// </summary>
    private int currentVideoIndex = 0;
    private VideoConfiguration currentVideoConfi;
    /// <summary>
    /// True once Play has been called for the current video; together with the skip flag it decides
    /// whether completion is reported.
    /// </summary>
    bool isReproduced;
    /// <summary>
    /// Blocks a second finalization, for example StopVideo while one is running, from doing any
    /// work.
    /// </summary>
    private bool _isFinalizingVideoTransition;
    private VideoStorageSerializable _videoStorageSerializable;
    /// <summary>
    /// Lets completion be reported for a video that never played: a skipped watched intro or a
    /// failed prepare.
    /// </summary>
    private bool _shouldInvokeCompletionAfterSkip;
    /// <summary>
    /// The first handle covers the scene-loading wait and the second covers prepare-and-play; each
    /// is nulled when its phase ends, so cancellation skips finished phases.
    /// </summary>
    private Coroutine _playVideoCoroutine;
    private Coroutine _prepareVideoCoroutine;
    /// <summary>
    /// Set by the player callbacks and polled by the prepare coroutine; both are reset before each
    /// prepare.
    /// </summary>
    private bool _videoPrepared;
    private bool _videoPrepareFailed;

    void Awake()
    {
        _videoStorageSerializable = new VideoStorageSerializable();
        _saveFileAndFolderGetter = new SaveFileAndFolderGetter(this.gameObject.name);
        // Runs once, so the ratio reflects the target texture assigned at Awake.
        ConfigureVideoImageAspectRatio();
    }
    void OnEnable ()
    {
        isReproduced = false;
        // The overlay starts opaque, so nothing shows until a video or finalization lowers it.
        loading.alpha = 1;
        // Each handler is removed before being added so re-enabling never stacks duplicate
        // subscriptions; finalization unsubscribes them and each prepared video subscribes them again.
        videoPlayer.loopPointReached -= OnVideoEnd;
        videoPlayer.loopPointReached += OnVideoEnd;
        // The prepare handler is only removed here; the prepare coroutine subscribes it just
        // before each Prepare call.
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;
        videoPlayer.errorReceived += OnVideoError;

        // Empezar a escuchar el evento
        this.MMEventStartListening<MMGameEvent>();
    }
    public void PlayVideoByIndex (int index)
    {
        currentVideoIndex = index;
        LogVideoTransition($"PlayVideoByIndex requested for index {index}.");
        // The int selection is cast to the enum; the first configuration with a matching
        // genderVideo wins, and later matches are ignored.
        GenderVideo selectedGender = (GenderVideo)characterGenderSelected.genderSelection;
        VideoConfiguration selectedRoomMusic = videoConfig.FirstOrDefault(video => video.genderVideo == selectedGender);
        // With no matching configuration, nothing plays and no finalization runs, so the overlay
        // keeps its current alpha.
        if (selectedRoomMusic == null)
            return;
        
        currentVideoConfi = selectedRoomMusic;
        
        // An out-of-range index does nothing and leaves any running playback untouched.
        if (index >= 0 && index < selectedRoomMusic.videoURLs.Count)
        {
            // Cancels a pending wait or prepare so only one pipeline runs; the VideoPlayer itself
            // is stopped later, by the prepare step.
            if (_playVideoCoroutine != null)
            {
                StopCoroutine(_playVideoCoroutine);
                _playVideoCoroutine = null;
                IsStartupVideoBusy = false;
            }
            if (_prepareVideoCoroutine != null)
            {
                StopCoroutine(_prepareVideoCoroutine);
                _prepareVideoCoroutine = null;
                IsStartupVideoBusy = false;
            }
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            // A first video already marked watched goes straight to finalization, and the skip
            // flag makes it still report completion.
            if (index == 0 && introVideosData.GetVideoWatched(selectedRoomMusic.videoReferenceSO))
            {
                isReproduced = false;
                _shouldInvokeCompletionAfterSkip = true;
                StartCoroutine(FinalizeVideoTransitionCoroutine(false));
                return;
            }

            // Only the file name is passed on; the full path is resolved after loading settles.
            _playVideoCoroutine = StartCoroutine(PlayVideoWhenSceneLoadingIsDoneCoroutine(selectedRoomMusic.videoURLs[index]));
        }
    }
    IEnumerator PlayVideoWhenSceneLoadingIsDoneCoroutine(string videoFileName)
    {
        LogVideoTransition($"Waiting for scene loading before preparing '{videoFileName}'.");
        IsStartupVideoBusy = true;
        // Polls every frame until both the additive scene manager and the MoreMountains loader
        // report no loading in progress.
        while (AdditiveSceneManager.IsAnySceneLoading || MMAdditiveSceneLoadingManager.LoadingInProgress)
        {
            yield return null;
        }

        yield return WaitForStartupSettleWindow();
        LogVideoTransition($"Scene loading settled after startup staging. Preparing '{videoFileName}'.");

        // Cancels running fades, including one started by finalization, before forcing the video
        // canvas opaque and interactive.
        LeanTween.cancel(canvasGroup.gameObject);
        LeanTween.cancel(loading.gameObject);
        canvasGroup.alpha = 1;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
        // Example: with h264 on, "Cine2Fem.webm" resolves to
        // StreamingAssets/Videos/h264/210625_CINE_2_FEM[h264]_1.mp4.
        string resolvedVideoPath = Path.Combine(Application.streamingAssetsPath, "Videos", ResolveVideoFilePath(videoFileName));
        _prepareVideoCoroutine = StartCoroutine(PrepareAndPlayVideoCoroutine(resolvedVideoPath));
        // Nulled after the hand-off, so cancellation now targets the prepare coroutine.
        _playVideoCoroutine = null;
    }
    private IEnumerator WaitForStartupSettleWindow()
    {
        // The stages run in order: rendered frames, then unscaled seconds, then physics ticks.
        // Negative settings are clamped, and any stage set to zero is skipped.
        int settleFrames = Mathf.Max(0, postSceneLoadSettleFrames);
        for (int i = 0; i < settleFrames; i++)
        {
            yield return null;
        }

        float settleSeconds = Mathf.Max(0f, postSceneLoadSettleSeconds);
        if (settleSeconds > 0f)
        {
            yield return new WaitForSecondsRealtime(settleSeconds);
        }

        int fixedUpdates = Mathf.Max(0, fixedUpdatesBeforeVideoPrepare);
        for (int i = 0; i < fixedUpdates; i++)
        {
            yield return new WaitForFixedUpdate();
        }
    }
    IEnumerator PrepareAndPlayVideoCoroutine(string videoURL)
    {
        LogVideoTransition($"Video prepare started: {Path.GetFileName(videoURL)}.");

        // Reset before subscribing, so a flag left from an earlier video cannot end the poll
        // early.
        _videoPrepared = false;
        _videoPrepareFailed = false;
        isReproduced = false;
        _shouldInvokeCompletionAfterSkip = false;

        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.prepareCompleted += OnVideoPrepared;
        videoPlayer.loopPointReached -= OnVideoEnd;
        videoPlayer.loopPointReached += OnVideoEnd;
        videoPlayer.errorReceived -= OnVideoError;
        videoPlayer.errorReceived += OnVideoError;
        // Stops any earlier clip before the new URL is assigned.
        videoPlayer.Stop();

        LeanTween.cancel(loading.gameObject);
        loading.alpha = 1;
        // Refreshes the canvases so the opaque overlay is drawn before the prepare starts.
        Canvas.ForceUpdateCanvases();

        int preparationFrames = Mathf.Max(1, preVideoLoadingFrames);
        for (int i = 0; i < preparationFrames; i++)
        {
            yield return null;
        }

        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = videoURL;
        // waitForFirstFrame holds the playback clock until the first frame is ready; skipOnDrop
        // lets the player drop frames to stay in sync.
        videoPlayer.waitForFirstFrame = true;
        videoPlayer.skipOnDrop = true;
        videoPlayer.Prepare();

        // The loop ends only when prepareCompleted or errorReceived fires.
        while (!_videoPrepared && !_videoPrepareFailed)
        {
            yield return null;
        }

        // A failure is finalized like a skip, so the overlay lifts and completion is still reported.
        if (_videoPrepareFailed)
        {
            LogVideoTransition($"Video prepare failed: {Path.GetFileName(videoURL)}.");
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            _prepareVideoCoroutine = null;
            IsStartupVideoBusy = false;
            _shouldInvokeCompletionAfterSkip = true;
            StartCoroutine(FinalizeVideoTransitionCoroutine(false));
            yield break;
        }

        // Master audio stays muted for the whole clip and is unmuted when finalization fades the
        // video canvas out.
        soundManager.MuteMaster();
        videoPlayer.Play();
        isReproduced = true;
        LogVideoTransition($"Video playback started: {Path.GetFileName(videoURL)}.");

        int warmupFrames = Mathf.Max(0, playbackWarmupFrames);
        for (int i = 0; i < warmupFrames; i++)
        {
            yield return null;
        }

        // The overlay drops only after the warmup frames, so the clip is already running when it
        // is revealed.
        loading.alpha = 0;
        // The prepare handler is dropped once playback runs; loopPointReached stays subscribed to
        // detect the end.
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        _prepareVideoCoroutine = null;
    }

    private void OnVideoPrepared(VideoPlayer source)
    {
        _videoPrepared = true;
    }

    private void OnVideoError(VideoPlayer source, string message)
    {
        // The flag is only polled during preparation; an error after playback starts has no effect
        // here until the next prepare resets it.
        _videoPrepareFailed = true;
        Debug.LogError("Error al cargar el video: " + message);
    }
    public void PlayNextVideo ()
    {
        // Wraps within the selected gender's list, the list PlayVideoByIndex indexes.
        currentVideoIndex = (currentVideoIndex + 1) % SelectedGenderVideoCount();
        // Example: with three videos at index 2, (2 + 1) % 3 gives 0, so the first video plays.
        PlayVideoByIndex(currentVideoIndex);
    }
    public void PlayPreviousVideo ()
    {
        currentVideoIndex--;
        if (currentVideoIndex < 0)
        {
            // Example: stepping back from index 0 with three videos lands on index 2.
            currentVideoIndex = SelectedGenderVideoCount() - 1;
        }
        PlayVideoByIndex(currentVideoIndex);
    }
    private int SelectedGenderVideoCount()
    {
        GenderVideo selectedGender = (GenderVideo)characterGenderSelected.genderSelection;
        // Also refreshes currentVideoConfi as a side effect.
        currentVideoConfi = videoConfig.FirstOrDefault(video => video.genderVideo == selectedGender);
        // If the gender has no configuration or an empty list, the number of configurations is
        // used instead.
        return currentVideoConfi != null && currentVideoConfi.videoURLs.Count > 0 ? currentVideoConfi.videoURLs.Count : videoConfig.Count;
    }
    public void StopVideo ()
    {
        if (_playVideoCoroutine != null)
        {
            StopCoroutine(_playVideoCoroutine);
            _playVideoCoroutine = null;
            IsStartupVideoBusy = false;
        }
        if (_prepareVideoCoroutine != null)
        {
            StopCoroutine(_prepareVideoCoroutine);
            _prepareVideoCoroutine = null;
            IsStartupVideoBusy = false;
        }
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.Stop();
        // Runs with the watched flag off, so the first configuration's video is marked watched,
        // and completion is reported only if playback had started.
        StartCoroutine(FinalizeVideoTransitionCoroutine(false));
    }
    public void PauseVideo ()
    {
        videoPlayer.Pause();
    }
    public void ResumeVideo ()
    {
        videoPlayer.Play();
    }
    public void SaveVideoWatched()
    {
        // Each intro's name and flag are appended to the in-memory storage before the whole object
        // is saved.
        foreach (var intro in introVideosData.videoReferences)
        {
            VideoWatchedDataSave videoWatched = new VideoWatchedDataSave();
            videoWatched.videoName = intro.videoReference.videoName;
            videoWatched.videoWatched = intro.videoWatched;
            _videoStorageSerializable.AddSingleData(videoWatched);
        }
        // The file name and per-user folder come from the getter built from this GameObject's name
        // in Awake.
        string saveName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string playerFolder = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);

        MMSaveLoadManager.Save(_videoStorageSerializable, saveName, playerFolder);
    }
    public void LoadVideoWatched()
    {		
        string saveName = _saveFileAndFolderGetter.DetermineSaveName(_saveFileExtension);
        string playerFolder = _saveFileAndFolderGetter.DetermineUserNameFolder(_saveFolderName);

        VideoStorageSerializable loadedData = (VideoStorageSerializable)MMSaveLoadManager.Load(typeof(VideoStorageSerializable), saveName, playerFolder);
        // Storage is replaced only when a loaded file has data; otherwise the current storage is
        // kept.
        if (loadedData != null && loadedData.VideoData != null)
        {
            _videoStorageSerializable = new VideoStorageSerializable();
            _videoStorageSerializable.AddToData(loadedData.VideoData);
        }

        // A null load returns early inside ExtractSerializedData, so the watched flags stay as
        // they were.
        ExtractSerializedData(loadedData);
    }
    protected virtual void ExtractSerializedData(VideoStorageSerializable serializedData)
    {
        if (serializedData == null)
            return;

        // Reads the manager's storage, which LoadVideoWatched has just replaced; the parameter
        // only gates the null check.
        List<VideoWatchedDataSave> videoList = _videoStorageSerializable.VideoData;

        if (videoList.Count > 0 )
        {
            foreach (var fetchedData in videoList)
            {
                // Flags are applied by video name to the intro data asset.
                introVideosData.SetVideoWatched(fetchedData.videoName, fetchedData.videoWatched);
            }
        }
    }
    void OnVideoEnd(VideoPlayer vp)
    {
        LogVideoTransition("Video playback ended. Starting video transition finalization.");
        // Reaching the loop point is the only path that passes true, so only a fully played video
        // marks its own configuration as watched.
        StartCoroutine(FinalizeVideoTransitionCoroutine(true));
    }

    private IEnumerator FinalizeVideoTransitionCoroutine(bool shouldMarkCurrentVideoAsWatched)
    {
        // A second call while one is running exits at once and does no finalization of its own.
        if (_isFinalizingVideoTransition)
            yield break;

        _isFinalizingVideoTransition = true;

        if (loading != null)
        {
            loading.alpha = 1;
            // The overlay is raised and held in unscaled time, and the Android warmup and settle
            // run behind it before it fades.
            yield return new WaitForSecondsRealtime(Mathf.Max(0f, postVideoLoadingHoldDuration));
            yield return RunAndroidStartupWarmup();
            yield return WaitForPostVideoSettleWindow();
            // ignoreTimeScale lets the fade run while Time.timeScale is 0; the coroutine does not
            // wait for this fade.
            LeanTween.alphaCanvas(loading, 0, Mathf.Max(0.01f, postVideoLoadingFadeDuration)).setIgnoreTimeScale(true);
        }

        // A missing video canvas counts as already hidden, so the wait below is skipped.
        bool videoCanvasHidden = canvasGroup == null;

        if (canvasGroup != null)
        {
            // The one-second fade's completion callback unmutes audio, disables input on the
            // canvas and sets the captured flag that WaitUntil polls.
            LeanTween.alphaCanvas(canvasGroup, 0, 1f).setOnComplete(() =>
            {
                soundManager.UnmuteMaster();
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
                videoCanvasHidden = true;
            }).setIgnoreTimeScale(true);

            yield return new WaitUntil(() => videoCanvasHidden);
        }
        else
        {
            soundManager.UnmuteMaster();
        }

        bool shouldReportCompletion = isReproduced || _shouldInvokeCompletionAfterSkip;
        // Example: currentVideoIndex 1 with two completion events invokes OnVideoComplete[1]; with
        // only one event, nothing is invoked.
        if (OnVideoComplete.Count > currentVideoIndex && shouldReportCompletion)
        {
            LogVideoTransition($"Invoking completion for video index {currentVideoIndex} after video UI transition.");
            OnVideoComplete[currentVideoIndex]?.Invoke();
        }
        
        if (shouldMarkCurrentVideoAsWatched && currentVideoConfi != null && currentVideoConfi.videoReferenceSO != null)
        {
            introVideosData.SetVideoWatched(currentVideoConfi.videoReferenceSO, true);
        }
        else
        {
            // Every other case, including a skip, StopVideo or a failed prepare, marks the first
            // configuration's video as watched.
            introVideosData.SetVideoWatched(videoConfig[0].videoReferenceSO, true);
        }

        if (refreshRoomMusicAfterVideo)
        {
            // Raised after the completion handlers run and the watched flags are set.
            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.RespawnComplete, null);
        }

        // Handlers are removed here; the next video's preparation subscribes them again.
        videoPlayer.loopPointReached -= OnVideoEnd;
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;
        // The finalize guard is cleared last, so a later video can finalize again.
        IsStartupVideoBusy = false;
        _shouldInvokeCompletionAfterSkip = false;
        _isFinalizingVideoTransition = false;
    }

    private IEnumerator RunAndroidStartupWarmup()
    {
        // Runs only on Android with the option enabled, while the overlay is still covering the
        // screen.
        if (!androidStartupWarmupEnabled || Application.platform != RuntimePlatform.Android)
        {
            yield break;
        }

        LogVideoTransition("Android startup warmup started.");
        // Nested, so finalization waits for the warmup to finish.
        yield return FuryAndroidStartupWarmup.RunOnce();
        LogVideoTransition("Android startup warmup finished.");
    }

    private IEnumerator WaitForPostVideoSettleWindow()
    {
        if (!androidPostVideoSettleEnabled || Application.platform != RuntimePlatform.Android)
        {
            yield break;
        }

        LogVideoTransition("Android post-video settle window started.");

        // Uses the same clamped frames, seconds and physics-ticks staging as the startup settle
        // window.
        int settleFrames = Mathf.Max(0, androidPostVideoSettleFrames);
        for (int i = 0; i < settleFrames; i++)
        {
            yield return null;
        }

        float settleSeconds = Mathf.Max(0f, androidPostVideoSettleSeconds);
        if (settleSeconds > 0f)
        {
            yield return new WaitForSecondsRealtime(settleSeconds);
        }

        int fixedUpdates = Mathf.Max(0, androidPostVideoFixedUpdates);
        for (int i = 0; i < fixedUpdates; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        LogVideoTransition("Android post-video settle window finished.");
    }

    /// <summary>
    /// The body is empty, so every trace message passed in is discarded.
    /// </summary>
    private void LogVideoTransition(string message)
    {
    }

    private void ConfigureVideoImageAspectRatio()
    {
        if (videoImage == null)
        {
            // The true argument also searches inactive children.
            videoImage = GetComponentInChildren<RawImage>(true);
        }

        if (videoImage == null)
        {
            return;
        }

        if (videoAspectRatioFitter == null)
        {
            videoAspectRatioFitter = videoImage.GetComponent<AspectRatioFitter>();
        }

        if (videoAspectRatioFitter == null)
        {
            // A fitter is added when none exists, so the image has one after this step.
            videoAspectRatioFitter = videoImage.gameObject.AddComponent<AspectRatioFitter>();
        }

        // FitInParent keeps the whole video visible inside the parent rect, letterboxing as
        // needed.
        videoAspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        videoAspectRatioFitter.aspectRatio = GetVideoAspectRatio();
    }

    private float GetVideoAspectRatio()
    {
        if (videoPlayer != null &&
            videoPlayer.targetTexture != null &&
            videoPlayer.targetTexture.height > 0)
        {
            // Example: a 1920 by 1080 texture gives about 1.78; with no texture or a zero height,
            // the ratio falls back to 16:9.
            return (float)videoPlayer.targetTexture.width / videoPlayer.targetTexture.height;
        }

        return 16f / 9f;
    }

    private string ResolveVideoFilePath(string videoFileName)
    {
        if (!useH264Videos)
        {
            return videoFileName;
        }

        string h264FileName = ResolveH264VideoFileName(videoFileName);
        // Unmapped names are kept as they are but are still looked up inside the h264 folder.
        return Path.Combine(h264VideoFolderName, h264FileName);
    }

    private string ResolveH264VideoFileName(string videoFileName)
    {
        // Matching is exact and case-sensitive; any name not listed falls through to default.
        switch (videoFileName)
        {
            case "Video1Male.webm":
                return "210624_CINE_1_MASC[h264]_1.mp4";
            case "video1Female.webm":
                return "210624_CINE_1_FEM[h264]_1.mp4";
            case "Cine2Masc.webm":
                return "210625_CINE_2_MASC[h264]_1.mp4";
            case "Cine2Fem.webm":
                return "210625_CINE_2_FEM[h264]_1.mp4";
            case "Cine3Masc.webm":
                return "210627_CINE_3_MASC[h264]_1.mp4";
            case "Cine3Fem.webm":
                return "210627_CINE_3_FEM[h264]_1.mp4";
            case "Cine4Masc.webm":
                return "210627_CINE_4_MASC[h264]_1.mp4";
            case "Cine4Fem.webm":
                return "210627_CINE_4_FEM[h264]_1.mp4";
            default:
                return videoFileName;
        }
    }
    public void OnMMEvent(MMGameEvent eventType)
    {
        // Save and load run only when persistent is set; other event names are ignored.
        if ((eventType.EventName == "Save") && (persistent))
        {
            SaveVideoWatched();
        }
        if ((eventType.EventName == "Load") && (persistent))
        {
            LoadVideoWatched();
        }
    }
    void OnDisable ()
    {
        // Stops both phases and removes the player callbacks, so a disabled manager gets no player
        // events, and clears IsStartupVideoBusy.
        if (_playVideoCoroutine != null)
        {
            StopCoroutine(_playVideoCoroutine);
            _playVideoCoroutine = null;
        }
        if (_prepareVideoCoroutine != null)
        {
            StopCoroutine(_prepareVideoCoroutine);
            _prepareVideoCoroutine = null;
        }
        videoPlayer.loopPointReached -= OnVideoEnd;
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;
        IsStartupVideoBusy = false;
        // Stop listening to this event
        this.MMEventStopListening<MMGameEvent>();
    }
}
