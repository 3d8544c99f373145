// Stand-in for UnityEngine.Camera (Unity engine): holds its settings and converts between world, viewport and screen
// points with real orthographic (or perspective) maths over the target texture size or Screen.width/height.
// Camera.main is the first enabled camera tagged "MainCamera"; allCameras are the enabled cameras in active objects.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public int cullingMask { get; set; } = -1;

        public RenderTexture targetTexture { get; set; }

        /// <summary>Normalised viewport rect on the target (0,0,1,1 by default).</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        private float? _aspect;

        public float aspect
        {
            get
            {
                if (_aspect.HasValue)
                {
                    return _aspect.Value;
                }
                return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            }
            set { _aspect = value; }
        }

        public void ResetAspect()
        {
            _aspect = null;
        }

        public int pixelWidth => (int)(TargetWidth * rect.width);

        public int pixelHeight => (int)(TargetHeight * rect.height);

        public Rect pixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, pixelWidth, pixelHeight);

        private int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;

        private int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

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

        public static int allCamerasCount => allCameras.Length;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToCameraSpace(position);
            if (orthographic)
            {
                float halfHeight = orthographicSize;
                float halfWidth = orthographicSize * aspect;
                return new Vector3(
                    SafeDiv(local.x, 2f * halfWidth) + 0.5f,
                    SafeDiv(local.y, 2f * halfHeight) + 0.5f,
                    local.z);
            }
            float tanHalf = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfH = tanHalf * local.z;
            float halfW = halfH * aspect;
            return new Vector3(
                SafeDiv(local.x, 2f * halfW) + 0.5f,
                SafeDiv(local.y, 2f * halfH) + 0.5f,
                local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float x;
            float y;
            if (orthographic)
            {
                x = (position.x - 0.5f) * 2f * orthographicSize * aspect;
                y = (position.y - 0.5f) * 2f * orthographicSize;
            }
            else
            {
                float halfH = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
                x = (position.x - 0.5f) * 2f * halfH * aspect;
                y = (position.y - 0.5f) * 2f * halfH;
            }
            return FromCameraSpace(new Vector3(x, y, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + position.x * pixels.width, pixels.y + position.y * pixels.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            return new Vector3(SafeDiv(position.x - pixels.x, pixels.width), SafeDiv(position.y - pixels.y, pixels.height), position.z);
        }

        private Vector3 ToCameraSpace(Vector3 world)
        {
            Transform t = transform;
            if (t == null)
            {
                return world;
            }
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        private Vector3 FromCameraSpace(Vector3 local)
        {
            Transform t = transform;
            if (t == null)
            {
                return local;
            }
            return t.position + t.rotation * local;
        }

        private static float SafeDiv(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
