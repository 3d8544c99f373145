// Stand-in for UnityEngine.Video.VideoClip (Unity engine): a video asset with its length and size (no frames).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }

        public uint width { get; set; }

        public uint height { get; set; }
    }
}
