/*
 * Plays a chosen playlist song when the player enters the attached Room, then rechecks a few times
 * that it is still playing. Room entry events reach HandleFirstEnter and HandleEveryEnter, which
 * call PlayRoomMusic. TryPlayRoomMusic finds the manager, checks the playlist and index and starts
 * the song. VerifyPlaybackAfterDelay re-runs it if that song has stopped. Listeners are added on
 * enable and removed on disable, which also cancels any pending check.
 */
using System.Collections;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Room))]
public class RoomMusicTrigger : MonoBehaviour
{
    [Header("Playlist")]
    [Tooltip("The playlist manager that owns soundtrack playback. If unset, the scene's MMSMPlaylistManagerExtended is used.")]
    [SerializeField] private MMSMPlaylistManagerExtended playlistManager;
    [Tooltip("Optional stage playlist. If unset, the playlist currently assigned to the manager is used.")]
    [SerializeField] private MMSMPlaylist playlist;
    [Tooltip("Song index inside the selected playlist.")]
    [SerializeField] private int songIndex;

    [Header("Timing")]
    [Tooltip("Play this song the first time the player enters the room.")]
    [SerializeField] private bool playOnFirstEnter = true;
    [Tooltip("Play this song on later room re-entries.")]
    [SerializeField] private bool playOnEveryEnter = true;
    [Tooltip("Avoid restarting the same playlist/song if it is already playing.")]
    [SerializeField] private bool ignoreIfAlreadyPlaying = true;

    [Header("Load Recovery")]
    [Tooltip("After room entry, re-check that the expected song is still playing. This covers saved-game load flows that stop early room music during recovery.")]
    [SerializeField] private bool verifyPlaybackAfterEnter = true;
    [Tooltip("Delay before verifying playback after room entry.")]
    [SerializeField] private float playbackVerificationDelay = 0.5f;
    [Tooltip("How many times to verify playback after room entry.")]
    [SerializeField] private int playbackVerificationAttempts = 3;

    private Room _room;
    /// <summary>
    /// Stops listeners from being added or removed twice.
    /// </summary>
    private bool _listening;
    /// <summary>
    /// Holds the running check so a new entry can cancel it; null when none runs.
    /// </summary>
    private Coroutine _playbackVerificationCoroutine;

    private void Awake()
    {
        _room = GetComponent<Room>();
        ResolvePlaylistManager();
    }

    private void OnEnable()
    {
        AddRoomListeners();
    }

    private void OnDisable()
    {
        RemoveRoomListeners();
        StopPlaybackVerification();
    }

    private void Reset()
    {
        // Reset runs in the editor when the component is added or reset, so the manager field is
        // filled there and saved with the scene.
        _room = GetComponent<Room>();
        ResolvePlaylistManager();
    }

    public void PlayRoomMusic()
    {
        TryPlayRoomMusic();
        SchedulePlaybackVerification();
    }

    private bool TryPlayRoomMusic()
    {
        ResolvePlaylistManager();

        if (playlistManager == null)
        {
            Debug.LogWarning($"[{nameof(RoomMusicTrigger)}] No {nameof(MMSMPlaylistManagerExtended)} found for room '{name}'.", this);
            return false;
        }

        // A room without its own playlist uses whatever playlist the manager holds, so only the
        // song index changes.
        MMSMPlaylist targetPlaylist = playlist != null ? playlist : playlistManager.Playlist;
        if (targetPlaylist == null)
        {
            Debug.LogWarning($"[{nameof(RoomMusicTrigger)}] No playlist assigned for room '{name}'.", this);
            return false;
        }

        // The index must lie in [0, Count). For example, with 4 songs, index 4 is rejected with a
        // warning.
        if (targetPlaylist.Songs == null || songIndex < 0 || songIndex >= targetPlaylist.Songs.Count)
        {
            Debug.LogWarning($"[{nameof(RoomMusicTrigger)}] Song index {songIndex} is invalid for playlist '{targetPlaylist.name}' on room '{name}'.", this);
            return false;
        }

        // Returning early keeps a room re-entry from restarting a song that is already playing.
        if (ignoreIfAlreadyPlaying && IsExpectedSongPlaying(targetPlaylist))
        {
            return true;
        }

        if (playlistManager.Playlist != targetPlaylist)
        {
            playlistManager.ChangePlaylist(targetPlaylist);
        }

        playlistManager.PlaySongAt(songIndex);
        return true;
    }

    private bool IsExpectedSongPlaying(MMSMPlaylist targetPlaylist)
    {
        // All conditions must hold: same playlist, same index, and an audio source that is
        // playing.
        return playlistManager != null
            && playlistManager.Playlist == targetPlaylist
            && playlistManager.CurrentSongIndex == songIndex
            && playlistManager.CurrentAudioSource != null
            && playlistManager.CurrentAudioSource.isPlaying;
    }

    private void SchedulePlaybackVerification()
    {
        // A negative delay disables checks, just as the verification flag does.
        if (!verifyPlaybackAfterEnter || playbackVerificationDelay < 0f)
        {
            return;
        }

        // Any earlier check is stopped first, so only one runs at a time.
        StopPlaybackVerification();
        _playbackVerificationCoroutine = StartCoroutine(VerifyPlaybackAfterDelay());
    }

    private IEnumerator VerifyPlaybackAfterDelay()
    {
        // For example, a delay of 0.5 and 3 attempts check at 0.5, 1.0 and 1.5 seconds of real
        // time, unaffected by time scale. Attempts below 1 still give one check.
        int attempts = Mathf.Max(1, playbackVerificationAttempts);
        float delay = Mathf.Max(0f, playbackVerificationDelay);

        for (int i = 0; i < attempts; i++)
        {
            yield return new WaitForSecondsRealtime(delay);

            // Checks stop once this component is disabled or the room is no longer current, so the
            // song is not restarted after leaving.
            if (!isActiveAndEnabled || (_room != null && !_room.CurrentRoom))
            {
                break;
            }

            ResolvePlaylistManager();
            MMSMPlaylist targetPlaylist = playlist != null ? playlist : playlistManager != null ? playlistManager.Playlist : null;
            if (targetPlaylist == null)
            {
                break;
            }

            // Only a stopped or different song triggers a replay, which also switches the manager
            // back to this room's playlist if needed.
            if (!IsExpectedSongPlaying(targetPlaylist))
            {
                TryPlayRoomMusic();
            }
        }

        _playbackVerificationCoroutine = null;
    }

    private void StopPlaybackVerification()
    {
        if (_playbackVerificationCoroutine == null)
        {
            return;
        }

        StopCoroutine(_playbackVerificationCoroutine);
        _playbackVerificationCoroutine = null;
    }

    private void HandleFirstEnter()
    {
        if (playOnFirstEnter)
        {
            PlayRoomMusic();
        }
    }

    private void HandleEveryEnter()
    {
        if (playOnEveryEnter)
        {
            PlayRoomMusic();
        }
    }

    private void AddRoomListeners()
    {
        if (_listening)
        {
            return;
        }

        if (_room == null)
        {
            _room = GetComponent<Room>();
        }

        // Without a Room, _listening stays false, so a later enable tries again.
        if (_room == null)
        {
            return;
        }

        _room.OnPlayerEntersRoomForTheFirstTime.AddListener(HandleFirstEnter);
        _room.OnPlayerEntersRoom.AddListener(HandleEveryEnter);
        _listening = true;
    }

    private void RemoveRoomListeners()
    {
        if (!_listening || _room == null)
        {
            return;
        }

        _room.OnPlayerEntersRoomForTheFirstTime.RemoveListener(HandleFirstEnter);
        _room.OnPlayerEntersRoom.RemoveListener(HandleEveryEnter);
        _listening = false;
    }

    private void ResolvePlaylistManager()
    {
        if (playlistManager != null)
        {
            return;
        }

        // FindObjectOfType returns an active instance or null; the result is kept in the field, so
        // later calls skip the search.
        playlistManager = FindObjectOfType<MMSMPlaylistManagerExtended>();
    }
}
