/*
 * Extends the playlist manager with crossfaded song changes and two ways to loop the current song.
 * Awake, Start, Play and PlaySongAt all go through EnsureInitializedAndListening, so setup and
 * event subscription happen no matter which of them runs first. PlaySongAt fades out or stops the
 * old source and hands off to PlaySongInternal. PlaySongInternal builds the sound options, starts
 * a new source through the sound manager event, and records the index, duration and play counts.
 * When a song ends, HandleEndOfSong either defers to the base advance, does nothing so native
 * looping continues, or starts a crossfaded replay of the same song.
 */
using System;
using MoreMountains.Tools;
using UnityEngine;

public class MMSMPlaylistManagerExtended : MMSMPlaylistManager
{
    [Header("Crossfade Settings")]
    [Tooltip("Enable crossfade: old track fades out while new track fades in simultaneously")]
    public bool Crossfade = true;
    [Tooltip("Duration of the crossfade in seconds")]
    public float CrossfadeDuration = 1.5f;

    [Header("Loop Settings")]
    [Tooltip("When enabled, each song loops until a room/player event triggers a different song")]
    public bool LoopCurrentSong = true;
    [Tooltip("When enabled, crossfades the ending track into a fresh copy of itself instead of using native loop. Use this for tracks that have intros/outros. When disabled, uses Unity's native seamless loop (zero gap).")]
    public bool CrossfadeLoop = false;

    /// <summary>
    /// Returns the source of the current song; PlaySongInternal replaces it each time it starts a
    /// song.
    /// </summary>
    public AudioSource CurrentAudioSource => _currentlyPlayingAudioSource;

    protected bool _initializedEarly;
    protected bool _listeningEarly;
    /// <summary>
    /// Marks that a loop crossfade replay has been requested. PlaySongAt and PlaySongInternal clear
    /// it when a new source is started.
    /// </summary>
    private bool _isLoopCrossfading = false;

    protected override void Awake()
    {
        base.Awake();

        // A persistent instance that is not the registered current manager skips setup and
        // subscription in Awake.
        if (Persistent && MMSMPlaylistManager.Current != this)
        {
            return;
        }

        EnsureInitializedAndListening();
    }

    protected override void Start()
    {
        EnsureInitializedAndListening();

        if (PlayOnStart)
        {
            PlayFirstSong();
        }
    }

    protected virtual void EnsureInitializedAndListening()
    {
        // Initialization reruns whenever the state object is missing, even if it ran before, but
        // never runs without a playlist. Listening is subscribed at most once per instance through
        // its own flag.
        if ((!_initializedEarly || PlaylistManagerState == null) && Playlist != null)
        {
            Initialization();
            _initializedEarly = true;
        }

        if (!_listeningEarly)
        {
            StartListening();
            _listeningEarly = true;
        }
    }

    public override void Play()
    {
        EnsureInitializedAndListening();

        // This is checked after the ensure call because initialization is skipped when no playlist
        // is assigned, which leaves the state null.
        if (Playlist == null || PlaylistManagerState == null)
        {
            Debug.LogWarning($"[{nameof(MMSMPlaylistManagerExtended)}] Cannot play because no playlist is assigned or the manager is not initialized.", this);
            return;
        }

        base.Play();
    }

    /// <summary>
    /// Override MMSMPlaylistManager.HandleEndOfSong to:
    /// 1) Block playlist advancement when LoopCurrentSong is enabled
    /// 2) Replay with crossfade when CrossfadeLoop is enabled
    /// </summary>
    protected override void HandleEndOfSong()
    {
        if (PlaylistManagerState == null)
        {
            return;
        }

        // Only a manager in the Playing state reacts to a song ending; in any other state the
        // source is left alone.
        if (PlaylistManagerState.CurrentState != PlaylistManagerStates.Playing)
        {
            return;
        }

        if (!LoopCurrentSong)
        {
            // Normal behaviour: resume playlist shuffle/advance
            base.HandleEndOfSong();
            return;
        }

        // LoopCurrentSong is ON — block playlist advancement
        // Only proceed if we should be checking for loop crossfade
        if (!CrossfadeLoop)
        {
            // Native loop mode: the AudioSource.loop handles it, just stop advancement
            return;
        }

        // In crossfade-loop mode, the replay starts while the old track has less than
        // CrossfadeDuration left, so the fade-out and fade-in overlap. For example, with a 1.5 s
        // duration and 1.2 s left, the replay begins on this call.
        if (_currentlyPlayingAudioSource != null && _currentlyPlayingAudioSource.isPlaying)
        {
            // We know the track is about to end. Start crossfade replay if not already started.
            if (!_isLoopCrossfading && CurrentTimeLeft < CrossfadeDuration)
            {
                _isLoopCrossfading = true;
                ReplaySongWithCrossfade();
            }
            return;
        }
        else
        {
            // Source already stopped (clip ended). Replay immediately.
            ReplaySongWithCrossfade();
        }
    }

    public override void PlaySongAt(int songIndex)
    {
        EnsureInitializedAndListening();
        // The component is re-enabled on every call, so requesting a song reactivates a disabled
        // manager.
        enabled = true;

        if (Playlist == null || Playlist.Songs == null || Playlist.Songs.Count == 0)
        {
            return;
        }

        // Out-of-range indices are rejected with a warning; for a playlist of 4 songs, valid
        // values are 0 to 3.
        if (songIndex < 0 || songIndex >= Playlist.Songs.Count)
        {
            Debug.LogWarning($"[{nameof(MMSMPlaylistManagerExtended)}] Ignored invalid song index {songIndex} for playlist '{Playlist.name}'.");
            return;
        }

        // Requesting the song that is already audible does nothing, so it is not restarted. A
        // stopped source with the same index is restarted.
        if (CurrentSongIndex == songIndex && _currentlyPlayingAudioSource != null && _currentlyPlayingAudioSource.isPlaying)
        {
            return;
        }

        _isLoopCrossfading = false;

        // With crossfade on, looping is turned off on the old source so it cannot wrap while it
        // fades to zero over CrossfadeDuration. Without crossfade, or with no playing source, Stop
        // ends the current song before the new one starts.
        if (Crossfade && _currentlyPlayingAudioSource != null && _currentlyPlayingAudioSource.isPlaying)
        {
            _currentlyPlayingAudioSource.loop = false;
            MMSoundManager.Instance.FadeSound(
                _currentlyPlayingAudioSource,
                CrossfadeDuration,
                _currentlyPlayingAudioSource.volume,
                0f,
                FadeTween,
                true
            );
        }
        else
        {
            Stop();
        }

        PlaySongInternal(songIndex);
    }

    protected override void OnMMPlaylistChangeEvent(int channel, MMSMPlaylist newPlaylist, bool andPlay)
    {
        // Requests for other channels are ignored, and a null playlist is rejected before it
        // reaches the base handler.
        if (channel != Channel)
        {
            return;
        }

        if (newPlaylist == null)
        {
            Debug.LogWarning($"[{nameof(MMSMPlaylistManagerExtended)}] Ignored null playlist change request on channel {channel}.");
            return;
        }

        base.OnMMPlaylistChangeEvent(channel, newPlaylist, andPlay);
    }

    /// <summary>
    /// Restarts the current song on a fresh source: the old source fades out as in PlaySongAt while
    /// PlaySongInternal starts the same index with a fade-in. The index is read before
    /// CurrentSongIndex is set to -1, and PlaySongInternal writes it back.
    /// </summary>
    private void ReplaySongWithCrossfade()
    {
        int songIndex = CurrentSongIndex;

        // Crossfade out current playing source
        if (_currentlyPlayingAudioSource != null && _currentlyPlayingAudioSource.isPlaying)
        {
            _currentlyPlayingAudioSource.loop = false;
            MMSoundManager.Instance.FadeSound(
                _currentlyPlayingAudioSource,
                CrossfadeDuration,
                _currentlyPlayingAudioSource.volume,
                0f,
                FadeTween,
                true
            );
        }

        // Reset CurrentSongIndex so PlaySongInternal triggers a fresh AudioSource
        CurrentSongIndex = -1;

        // Start a brand-new AudioSource playing the same song (with intro + fade-in)
        PlaySongInternal(songIndex);
    }

    private void PlaySongInternal(int songIndex)
    {
        // The options start from the song entry and are then adjusted. For example, a song volume
        // of 0.8 with a VolumeMultiplier of 0.5 gives 0.4.
        _options = Playlist.Songs[songIndex].Options;
        _options.MmSoundManagerTrack = Playlist.Track;
        _options.Volume *= VolumeMultiplier;
        _options.Pitch *= PitchMultiplier;
        _options.Persistent = Persistent;
        _options.DoNotAutoRecycleIfNotDonePlaying = true;

        // When CrossfadeLoop is ON, we disable native looping and handle the loop ourselves
        bool useNativeLoop = LoopCurrentSong && !CrossfadeLoop;
        // Native looping is used only when LoopCurrentSong is on and CrossfadeLoop is off. In
        // crossfade-loop mode, the source plays once and HandleEndOfSong schedules the replay.
        _options.Loop = useNativeLoop;

        // The target volume is saved before playing because the fade-in below starts at 0 and
        // rises to this value.
        float intendedVolume = _options.Volume;

        _currentlyPlayingAudioSource = MMSoundManagerSoundPlayEvent.Trigger(
            Playlist.Songs[songIndex].Clip,
            _options
        );

        OnSongStart?.Invoke();

        // Crossfade takes precedence for the duration: with both options on, CrossfadeDuration
        // (1.5 s by default) is used instead of FadeDuration.
        if (Crossfade || FadeIn)
        {
            float duration = Crossfade ? CrossfadeDuration : FadeDuration;
            MMSoundManager.Instance.FadeSound(
                _currentlyPlayingAudioSource,
                duration,
                0f,
                intendedVolume,
                FadeTween,
                false
            );
        }

        ChangePlaylistManagerState(PlaylistManagerStates.Playing);

        // The index is set only after the source has started, which also replaces the -1 set by
        // ReplaySongWithCrossfade. The duration is taken from the started source's clip.
        CurrentSongIndex = songIndex;
        CurrentClipDuration = _currentlyPlayingAudioSource.clip.length;
        CurrentSongName = Playlist.Songs[songIndex].Name;

        // Every start counts as a play, including each crossfade-loop replay of the same song.
        Playlist.Songs[songIndex].PlayCount++;
        Playlist.PlayCount++;

        _isLoopCrossfading = false;

        // Listeners are notified last, after the index, name and counts have been updated.
        MMPlaylistNewSongStartedEvent.Trigger(Channel);
    }
}
