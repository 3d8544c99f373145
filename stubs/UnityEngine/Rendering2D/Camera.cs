// Stand-in for UnityEngine.Camera (Unity engine): holds its settings and converts between world, viewport and screen
// points with real orthographic maths over the target texture size or Screen.width/height.
// Camera.main is the first enabled camera tagged "MainCamera"; allCameras are the enabled cameras in active objects.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public RenderTexture targetTexture { get; set; }

        public float aspect => pixelHeight > 0 ? (float)PixelWidth / pixelHeight : 1f;

        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        private int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public static Camera main
        {
            get
            {
                return Engine.FindObjects(typeof(Camera), false)
                    .Cast<Camera>()
                    .FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                return Engine.FindObjects(typeof(Camera), false)
                    .Cast<Camera>()
                    .Where(c => c.isActiveAndEnabled)
                    .ToArray();
            }
        }

        /// <summary>
        /// The projection here is always orthographic, centred on the camera's position. Unity uses
        /// a perspective projection when the camera is not orthographic.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = t != null ? Quaternion.Inverse(t.rotation) * (position - t.position) : position;
            return new Vector3(
                SafeDiv(local.x, 2f * orthographicSize * aspect) + 0.5f,
                SafeDiv(local.y, 2f * orthographicSize) + 0.5f,
                local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * PixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(SafeDiv(position.x, PixelWidth), SafeDiv(position.y, pixelHeight), position.z);
        }

        private static float SafeDiv(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
