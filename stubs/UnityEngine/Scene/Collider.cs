// Stand-in for UnityEngine.Collider and BoxCollider (Unity engine): oriented boxes that Physics queries hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return IntersectRay(ray, 0f, out hitInfo) && hitInfo.distance <= maxDistance;
        }

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        // Ray against this collider grown by radius; false for no hit.
        internal virtual bool IntersectRay(Ray ray, float radius, out RaycastHit hit)
        {
            hit = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        public override Bounds bounds => Renderer.TransformBounds(transform, new Bounds(m_Center, m_Size));

        internal override bool IntersectRay(Ray ray, float radius, out RaycastHit hit)
        {
            hit = default;
            var t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            // Grow the box by the radius, measured in local units along each axis.
            Vector3 scale = t.lossyScale;
            // The grown box keeps square edges and corners, so a sphere passing close to them can
            // register a hit where Unity's rounded sweep would miss.
            Vector3 grow = new Vector3(Div(radius, scale.x), Div(radius, scale.y), Div(radius, scale.z));
            var box = new Bounds(m_Center, new Vector3(Mathf.Abs(m_Size.x), Mathf.Abs(m_Size.y), Mathf.Abs(m_Size.z)) + grow * 2f);

            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            Vector3 lo = box.min, hi = box.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMax < 0f) return false;
            // A ray or sphere that starts inside the box hits it at distance 0, unlike Unity,
            // whose casts do not detect colliders they start inside or overlap.
            float dist = Mathf.Max(0f, tMin);
            Vector3 localNormal = Vector3.zero;
            if (axis >= 0 && tMin >= 0f) localNormal[axis] = d[axis] > 0f ? -1f : 1f;
            Vector3 normal = localNormal == Vector3.zero ? -ray.direction : t.TransformDirection(localNormal).normalized;
            // A sphere touches the collider at its surface: the point lies one radius from the sphere's centre, against the normal.
            hit = new RaycastHit
            {
                m_Collider = this,
                distance = dist,
                point = ray.GetPoint(dist) - normal * radius,
                normal = normal
            };
            return true;
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / Mathf.Abs(b);
    }

    /// <summary>
    /// Properties are only stored, and nothing moves the body, unlike Unity, whose physics step
    /// applies velocity and gravity.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }
}
