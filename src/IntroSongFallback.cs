/*
 * Waits a set delay after each level-start event and, if the playlist manager is not on the
 * expected song index, plays the intro feedback again as a backup. The component subscribes to the
 * event bus in OnEnable and unsubscribes in OnDisable. Each LevelStart starts its own coroutine,
 * so two level starts within the delay run two separate checks. Before comparing indices, the
 * check logs the playlist and sound-manager state and lifts a master mute if one is set.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

/// <summary>
/// Fallback that ensures the intro song plays if the feedback
/// failed to trigger (e.g. due to LevelStart event race condition).
/// Place on any GameObject in the first level.
/// </summary>
public class IntroSongFallback : MonoBehaviour, MMEventListener<TopDownEngineEvent>
{
    [Tooltip("The feedback that plays the intro song (e.g. MMFeedbackPlayIntro)")]
    [SerializeField] private MMF_Player introMusicFeedback;

    [Tooltip("The song index the intro feedback is expected to play")]
    [SerializeField] private int expectedSongIndex = 3;

    [Tooltip("The playlist manager to check")]
    [SerializeField] private MMSMPlaylistManagerExtended playlistManager;

    [Tooltip("Seconds to wait after LevelStart before checking")]
    [SerializeField] private float fallbackDelay = 1.0f;

    private void OnEnable()
    {
        this.MMEventStartListening();
    }

    private void OnDisable()
    {
        this.MMEventStopListening();
    }

    public void OnMMEvent(TopDownEngineEvent eventType)
    {
        if (eventType.EventType == TopDownEngineEventTypes.LevelStart)
        {
            // The check runs in a coroutine so the intro feedback has fallbackDelay seconds to
            // start on its own first.
            StartCoroutine(CheckAndPlayFallback());
        }
    }

    private IEnumerator CheckAndPlayFallback()
    {
        yield return new WaitForSeconds(fallbackDelay);

        // Both references are needed: the manager supplies the index to compare and the feedback
        // is what gets replayed. If either is missing, the check only logs a warning.
        if (playlistManager == null || introMusicFeedback == null)
        {
            Debug.LogWarning($"[IntroSongFallback] Missing references — playlistManager={playlistManager}, feedback={introMusicFeedback}");
            yield break;
        }

        // Each mute flag is false when the sound manager or its settings asset is absent, so a
        // missing manager never counts as muted. musicMuted is only logged and never acted on.
        bool masterMuted = MMSoundManager.Instance != null
            && MMSoundManager.Instance.settingsSo != null
            && !MMSoundManager.Instance.settingsSo.Settings.MasterOn;

        bool musicMuted = MMSoundManager.Instance != null
            && MMSoundManager.Instance.settingsSo != null
            && !MMSoundManager.Instance.settingsSo.Settings.MusicOn;

        var state = playlistManager.PlaylistManagerState?.CurrentState;
        Debug.Log($"[IntroSongFallback] Check: CurrentSongIndex={playlistManager.CurrentSongIndex}, " +
                  $"expectedSongIndex={expectedSongIndex}, state={state}, " +
                  $"masterMuted={masterMuted}, musicMuted={musicMuted}, " +
                  $"playlistEnabled={playlistManager.enabled}");

        if (masterMuted)
        {
            Debug.Log("[IntroSongFallback] Master is muted — forcing unmute via MMSoundManager.Instance.");
            MMSoundManager.Instance.UnmuteMaster();
        }

        // The comparison uses only the index. With the default expected value of 3, any other
        // current index triggers a replay. A matching index skips the replay even though the
        // source's playing state is not checked.
        if (playlistManager.CurrentSongIndex != expectedSongIndex)
        {
            Debug.Log($"[IntroSongFallback] Song {expectedSongIndex} not playing. Triggering fallback.");
            introMusicFeedback.PlayFeedbacks();
        }
    }
}
