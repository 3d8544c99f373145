// Stand-in for MoreMountains.Tools.MMSMPlaylistManager (MoreMountains Tools): keeps a playlist, the current song's
// index, name, duration and time left, and a state machine (Idle, Playing, Stopped); asks for the next song when one
// ends, frees the song on Stop and switches playlist on MMPlaylistChangeEvent for its channel. Starting a song is
// left to the PlaySongAt of a derived manager.
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Tools
{
    public class MMSMPlaylistManager : MMPersistentSingleton<MMSMPlaylistManager>, MMEventListener<MMPlaylistChangeEvent>
    {
        public enum PlaylistManagerStates { Idle, Playing, Stopped }

        [Tooltip("the playlist to play")]
        public MMSMPlaylist Playlist;
        [Tooltip("the channel this manager listens to for playlist events")]
        public int Channel = 0;
        [Tooltip("whether the manager survives scene loads (a singleton)")]
        public bool Persistent = false;
        [Tooltip("whether the first song plays on Start")]
        public bool PlayOnStart = false;
        [Tooltip("multiplier of every song's volume")]
        public float VolumeMultiplier = 1f;
        [Tooltip("multiplier of every song's pitch")]
        public float PitchMultiplier = 1f;
        [Tooltip("whether songs fade in")]
        public bool FadeIn = false;
        [Tooltip("the fade in duration")]
        public float FadeDuration = 1f;
        [Tooltip("the tween used by fades")]
        public MMTweenType FadeTween = new MMTweenType(MMTween.MMTweenCurve.EaseInCubic);
        [Tooltip("raised when a song starts")]
        public UnityEvent OnSongStart = new UnityEvent();

        [MMReadOnly]
        public int CurrentSongIndex = -1;
        [MMReadOnly]
        public string CurrentSongName;
        [MMReadOnly]
        public float CurrentClipDuration;
        [MMReadOnly]
        public float CurrentTimeLeft;

        public MMStateMachine<PlaylistManagerStates> PlaylistManagerState;

        protected AudioSource _currentlyPlayingAudioSource;
        protected MMSoundManagerPlayOptions _options;

        protected override void Awake()
        {
            if (Persistent)
            {
                base.Awake();
            }
        }

        /// <summary>Runs before the first frame; nothing to set up here.</summary>
        protected virtual void Start()
        {
        }

        /// <summary>Creates the state machine (Idle) and forgets the current song.</summary>
        protected virtual void Initialization()
        {
            PlaylistManagerState = new MMStateMachine<PlaylistManagerStates>(gameObject, true);
            ChangePlaylistManagerState(PlaylistManagerStates.Idle);
            CurrentSongIndex = -1;
        }

        protected virtual void ChangePlaylistManagerState(PlaylistManagerStates newState)
        {
            PlaylistManagerState.ChangeState(newState);
        }

        protected virtual void PlayFirstSong()
        {
            PlaySongAt(0);
        }

        /// <summary>Plays the first song unless a song is playing.</summary>
        public virtual void Play()
        {
            if (PlaylistManagerState != null && PlaylistManagerState.CurrentState == PlaylistManagerStates.Playing)
            {
                return;
            }
            PlayFirstSong();
        }

        /// <summary>Plays the song at the index; a derived manager does the playing.</summary>
        public virtual void PlaySongAt(int songIndex)
        {
        }

        /// <summary>Stops and frees the current song.</summary>
        public virtual void Stop()
        {
            if (_currentlyPlayingAudioSource != null)
            {
                if (MMSoundManager.HasInstance)
                {
                    MMSoundManager.Instance.FreeSound(_currentlyPlayingAudioSource);
                }
                else
                {
                    _currentlyPlayingAudioSource.Stop();
                }
            }
            _currentlyPlayingAudioSource = null;
            if (PlaylistManagerState != null)
            {
                ChangePlaylistManagerState(PlaylistManagerStates.Stopped);
            }
        }

        /// <summary>Switches to another playlist; the current song keeps playing until another is asked for.</summary>
        public virtual void ChangePlaylist(MMSMPlaylist newPlaylist)
        {
            Playlist = newPlaylist;
            CurrentSongIndex = -1;
        }

        protected virtual void Update()
        {
            if (PlaylistManagerState == null || PlaylistManagerState.CurrentState != PlaylistManagerStates.Playing)
            {
                return;
            }
            if (_currentlyPlayingAudioSource != null)
            {
                CurrentTimeLeft = CurrentClipDuration - _currentlyPlayingAudioSource.time;
            }
            HandleEndOfSong();
        }

        /// <summary>Runs each frame while playing: once the song is over (and not looping) the next song of the
        /// playlist plays, after the last one the first.</summary>
        protected virtual void HandleEndOfSong()
        {
            if (_currentlyPlayingAudioSource != null && _currentlyPlayingAudioSource.isPlaying)
            {
                return;
            }
            if (Playlist == null || Playlist.Songs == null || Playlist.Songs.Count == 0)
            {
                Stop();
                return;
            }
            int nextIndex = (CurrentSongIndex + 1) % Playlist.Songs.Count;
            PlaySongAt(nextIndex);
        }

        protected virtual void OnMMPlaylistChangeEvent(int channel, MMSMPlaylist newPlaylist, bool andPlay)
        {
            if (channel != Channel)
            {
                return;
            }
            ChangePlaylist(newPlaylist);
            if (andPlay)
            {
                Stop();
                Play();
            }
        }

        void MMEventListener<MMPlaylistChangeEvent>.OnMMEvent(MMPlaylistChangeEvent changeEvent)
        {
            OnMMPlaylistChangeEvent(changeEvent.Channel, changeEvent.NewPlaylist, changeEvent.AndPlay);
        }

        protected virtual void StartListening()
        {
            this.MMEventStartListening<MMPlaylistChangeEvent>();
        }

        protected virtual void OnDestroy()
        {
            this.MMEventStopListening<MMPlaylistChangeEvent>();
        }
    }
}
