// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): nothing is decoded. Unity's VideoPlayer is a Behaviour
// the engine drives itself; here it derives from MonoBehaviour so the frame loop calls its Update, which does the
// asynchronous work:
// - Prepare() completes in a later frame and raises prepareCompleted; a player without a url to play raises
//   errorReceived instead.
// - Play() (preparing first when needed) starts playback in a later frame; the time then advances with game time and
//   when it reaches `length` the player stops and raises loopPointReached.
// - Pause() holds the time, Stop() resets time and the prepared state.
// Nothing is decoded to tell a video's length, so a url video is taken to last UrlVideoLength seconds.
namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private const double UrlVideoLength = 5.0;

        private bool _prepareRequested;
        private int _prepareRequestFrame;
        private bool _playRequested;
        private bool _playing;
        private bool _paused;
        private bool _prepared;
        private double _time;

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;

        public string url { get; set; } = string.Empty;

        public RenderTexture targetTexture { get; set; }

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public bool skipOnDrop { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public bool isPlaying => _playing && !_paused;

        /// <summary>Seconds of video; known once prepared (0 before), as in Unity.</summary>
        public double length => _prepared ? UrlVideoLength : 0.0;

        public void Prepare()
        {
            if (_prepared || _prepareRequested)
            {
                return;
            }
            _prepareRequested = true;
            _prepareRequestFrame = Time.frameCount;
        }

        public void Play()
        {
            if (_paused)
            {
                _paused = false;
                return;
            }
            if (_playing)
            {
                return;
            }
            _playRequested = true;
            Prepare();
        }

        public void Pause()
        {
            if (_playing)
            {
                _paused = true;
            }
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _playRequested = false;
            _prepareRequested = false;
            _prepared = false;
            _time = 0.0;
        }

        /// <summary>Nothing is heard, so the audio target is not kept.</summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
        }

        private void Update()
        {
            if (_prepareRequested && Time.frameCount > _prepareRequestFrame)
            {
                _prepareRequested = false;
                if (source != VideoSource.Url || string.IsNullOrEmpty(url))
                {
                    _playRequested = false;
                    errorReceived?.Invoke(this, "VideoPlayer has no url to play.");
                    return;
                }
                _prepared = true;
                prepareCompleted?.Invoke(this);
                // Playback starts in the next frame, as a real player starts after preparing.
                return;
            }

            if (_playRequested && _prepared)
            {
                _playRequested = false;
                _playing = true;
                _paused = false;
                return;
            }

            if (!_playing || _paused)
            {
                return;
            }

            _time += Time.deltaTime;
            if (_time + 1e-6 < UrlVideoLength)
            {
                return;
            }
            _time = UrlVideoLength;
            _playing = false;
            loopPointReached?.Invoke(this);
        }
    }
}
