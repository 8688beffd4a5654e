// Stand-in for Unity's UnityEngine.RectTransformUtility (the engine can't be had here): screen/local/world mapping
// computed for real from the transform hierarchy, for a null (overlay) or orthographic camera.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var z = rect.position.z;
            var world = cam == null
                ? new Vector3(screenPoint.x, screenPoint.y, z)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, z - cam.transform.position.z));
            localPoint = ToLocal(rect, world);
            // Always true in this stub; Unity returns false when the screen point's ray misses the
            // rect's plane.
            return true;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rects = child.GetComponentsInChildren<RectTransform>();
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4];
            Bounds bounds = default;
            var first = true;
            foreach (var r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (var corner in corners)
                {
                    var p = ToLocal(root, corner);
                    if (first) bounds = new Bounds(p, Vector3.zero);
                    else bounds.Encapsulate(p);
                    first = false;
                }
            }
            return bounds;
        }

        private static Vector3 ToLocal(Transform t, Vector3 world)
        {
            var p = t.parent == null ? world : ToLocal(t.parent, world);
            p = Quaternion.Inverse(t.localRotation) * (p - t.localPosition);
            var s = t.localScale;
            return new Vector3(s.x != 0f ? p.x / s.x : 0f, s.y != 0f ? p.y / s.y : 0f, s.z != 0f ? p.z / s.z : 0f);
        }
    }
}
