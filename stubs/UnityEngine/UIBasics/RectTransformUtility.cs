// Stand-in for UnityEngine.RectTransformUtility (Unity engine UI module): conversions between screen points and the
// plane of a RectTransform. Without a camera (screen-space overlay) world x/y are screen pixels; with one, the
// camera's WorldToScreenPoint gives the projection, which is inverted on the rectangle's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }

        /// <summary>
        /// Finds the point of the rectangle's plane that shows at the screen point, in the rectangle's local space.
        /// False when the plane is seen edge-on.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }
            // Newton steps on local (x, y) -> screen; one step is exact when the projection is affine
            // (no camera, or an orthographic one).
            Vector2 guess = Vector2.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector2 s0 = ToScreen(rect, cam, guess);
                Vector2 error = screenPoint - s0;
                if (error.sqrMagnitude < 1e-8f)
                {
                    break;
                }
                float step = Mathf.Max(1f, Mathf.Abs(guess.x) + Mathf.Abs(guess.y)) * 1e-3f;
                Vector2 dx = (ToScreen(rect, cam, guess + new Vector2(step, 0f)) - s0) / step;
                Vector2 dy = (ToScreen(rect, cam, guess + new Vector2(0f, step)) - s0) / step;
                float det = dx.x * dy.y - dx.y * dy.x;
                if (Mathf.Abs(det) < 1e-12f)
                {
                    return false;
                }
                guess += new Vector2((error.x * dy.y - error.y * dy.x) / det, (dx.x * error.y - dx.y * error.x) / det);
            }
            localPoint = guess;
            return true;
        }

        private static Vector2 ToScreen(RectTransform rect, Camera cam, Vector2 local)
        {
            return WorldToScreenPoint(cam, rect.TransformPoint(new Vector3(local.x, local.y, 0f)));
        }
    }
}
