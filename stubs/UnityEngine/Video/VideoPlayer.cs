// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): nothing is decoded. Unity's VideoPlayer is a Behaviour
// the engine drives itself; here it derives from MonoBehaviour so the frame loop calls its Update, which does the
// asynchronous work:
// - Prepare() completes in a later frame: isPrepared turns true and prepareCompleted is raised; an empty url (or a
//   missing clip for VideoSource.VideoClip) raises errorReceived instead.
// - Play() (preparing first when needed) starts playback in a later frame and raises started; time then advances with
//   game time (times playbackSpeed) and when it reaches `length` loopPointReached is raised: a looping player goes on
//   from the start, another one stops.
// - Pause() holds the time, Stop() resets time and the prepared state.
// The length of a url video is what VideoPlayer.SetUrlLength registered for it (host/tests), else DefaultUrlLength.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private static readonly Dictionary<string, double> s_urlLengths = new Dictionary<string, double>();

        private readonly Dictionary<ushort, AudioSource> _audioTargets = new Dictionary<ushort, AudioSource>();
        private bool _prepareRequested;
        private int _prepareRequestFrame;
        private bool _playRequested;
        private bool _playing;
        private bool _paused;
        private bool _prepared;
        private double _time;

        /// <summary>Length given to url videos that were not registered with SetUrlLength (stand-in only).</summary>
        public static double DefaultUrlLength { get; set; } = 5.0;

        /// <summary>Registers the length of the video behind a url (stand-in only, for host/tests).</summary>
        public static void SetUrlLength(string url, double seconds)
        {
            s_urlLengths[url ?? string.Empty] = seconds;
        }

        public event EventHandler prepareCompleted;

        public event EventHandler started;

        public event EventHandler loopPointReached;

        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;

        public string url { get; set; } = string.Empty;

        public VideoClip clip { get; set; }

        public RenderTexture targetTexture { get; set; }

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        public bool isLooping { get; set; }

        public bool skipOnDrop { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public float playbackSpeed { get; set; } = 1f;

        public bool isPrepared => _prepared;

        public bool isPlaying => _playing && !_paused;

        public bool isPaused => _paused;

        /// <summary>Seconds of video; known once prepared (0 before), as in Unity.</summary>
        public double length => _prepared ? SourceLength() : 0.0;

        public double time
        {
            get { return _time; }
            set { _time = value < 0.0 ? 0.0 : value; }
        }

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

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            _audioTargets[trackIndex] = source;
        }

        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            return _audioTargets.TryGetValue(trackIndex, out var target) ? target : null;
        }

        private void Update()
        {
            if (_prepareRequested && Time.frameCount > _prepareRequestFrame)
            {
                _prepareRequested = false;
                string error = SourceError();
                if (error != null)
                {
                    _playRequested = false;
                    errorReceived?.Invoke(this, error);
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
                started?.Invoke(this);
                return;
            }

            if (!_playing || _paused)
            {
                return;
            }

            _time += Time.deltaTime * playbackSpeed;
            double total = SourceLength();
            if (_time + 1e-6 < total)
            {
                return;
            }
            if (isLooping && total > 0.0)
            {
                _time %= total;
            }
            else
            {
                _time = total;
                _playing = false;
            }
            loopPointReached?.Invoke(this);
        }

        private string SourceError()
        {
            if (source == VideoSource.Url)
            {
                return string.IsNullOrEmpty(url) ? "VideoPlayer cannot play url: the url is empty." : null;
            }
            return clip == null ? "VideoPlayer has no clip to play." : null;
        }

        private double SourceLength()
        {
            if (source == VideoSource.Url)
            {
                return s_urlLengths.TryGetValue(url ?? string.Empty, out double seconds) ? seconds : DefaultUrlLength;
            }
            return clip != null ? clip.length : 0.0;
        }

        internal static void ResetUrlLengths()
        {
            s_urlLengths.Clear();
            DefaultUrlLength = 5.0;
        }
    }
}
