// Stand-in for the Unity engine: Rect, Bounds, Plane and Ray.
namespace UnityEngine
{
    public struct Rect
    {
        float mx, my, mw, mh;
        public Rect(float x, float y, float width, float height) { mx = x; my = y; mw = width; mh = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        /// <summary>
        /// x, y, width, height and the min and max edges are read-only here, unlike Unity's Rect,
        /// where each can be set; only position and size take writes in this stub.
        /// </summary>
        public float x => mx;
        public float y => my;
        public float width => mw;
        public float height => mh;
        public Vector2 position { get => new Vector2(mx, my); set { mx = value.x; my = value.y; } }
        public Vector2 size { get => new Vector2(mw, mh); set { mw = value.x; mh = value.y; } }
        public float xMin => mx;
        public float yMin => my;
        public float xMax => mx + mw;
        public float yMax => my + mh;
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);
        public Vector2 center => new Vector2(mx + mw / 2f, my + mh / 2f);

        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains(new Vector2(p.x, p.y));
    }

    public struct Bounds
    {
        Vector3 c, e;
        public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }

        /// <summary>
        /// center, size, min and max are read-only here, unlike Unity's Bounds, where they can be
        /// set; only Encapsulate changes a Bounds after it is built.
        /// </summary>
        public Vector3 center => c;
        public Vector3 size => e * 2f;
        public Vector3 min => c - e;
        public Vector3 max => c + e;

        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
            hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
            c = (lo + hi) * 0.5f; e = (hi - lo) * 0.5f;
        }

        public bool Intersects(Bounds b) =>
            min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
    }

    public struct Plane
    {
        Vector3 n;
        float d;
        public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; d = -Vector3.Dot(n, inPoint); }
        public Plane(Vector3 a, Vector3 b, Vector3 c) { n = Vector3.Cross(b - a, c - a).normalized; d = -Vector3.Dot(n, a); }

        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(n, p) + d;
        public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0;
        public bool Raycast(Ray ray, out float enter)
        {
            float v = Vector3.Dot(ray.direction, n);
            if (Mathf.Approximately(v, 0)) { enter = 0; return false; }
            enter = -GetDistanceToPoint(ray.origin) / v;
            return enter > 0;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        /// <summary>
        /// origin and direction are read-only here, unlike Unity's Ray, where both can be set and a
        /// set direction is normalized.
        /// </summary>
        public Vector3 origin { get; }
        public Vector3 direction { get; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }
}
