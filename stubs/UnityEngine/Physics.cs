// Stand-in for Unity physics and cameras: raycasts against colliders' world bounds, trigger/collision enter when
// colliders start to overlap, layers by name, and camera projections for orthographic and perspective cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        /// <summary>
        /// Any collider that is not a BoxCollider has zero-size bounds at its transform's position
        /// in this stub, unlike Unity, where bounds is the world-space box around the collider's
        /// real shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size / 2, new Vector3(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1))));
                return b;
            }
        }
    }

    /// <summary>
    /// Rigidbody here holds only isKinematic and is never moved by gravity or forces, unlike
    /// Unity's.
    /// </summary>
    public sealed class Rigidbody : Component { public bool isKinematic; }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        /// <summary>
        /// Gives the collider's own transform, whereas Unity gives the attached Rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            names[10] = "GameMain"; names[11] = "Building"; names[12] = "BuildingInsideModel"; names[13] = "UnFriendlyBullet";
        }
        public static int NameToLayer(string n) => Array.IndexOf(names, n);
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        static IEnumerable<Collider> Colliders() => Engine.Live().SelectMany(g => g.comps.OfType<Collider>()).Where(c => c.enabled);

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
        /// <summary>
        /// Hits are tested against each collider's axis-aligned world bounds, not its actual shape
        /// as in Unity, so a rotated box is hit on the box enclosing it.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            foreach (var c in Colliders())
                if ((layerMask & 1 << c.gameObject.layer) != 0 && c.bounds.IntersectRay(ray, out float d) && d <= maxDistance && (hit.collider == null || d < hit.distance))
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
            return hit.collider != null;
        }

        // pairs overlapping now; a pair that was not overlapping last step gets OnTriggerEnter / OnCollisionEnter
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        internal static void Reset() => touching.Clear();
        /// <summary>
        /// Only enter messages are sent and colliders never push each other apart; Unity also sends
        /// Stay and Exit messages.
        /// </summary>
        internal static void Step()
        {
            var cs = Colliders().Select(c => (c, rb: c.attachedRigidbody)).ToList();
            if (!cs.Any(x => x.rb != null)) { touching.Clear(); return; }
            var all = cs.Select(x => (x.c, x.rb, b: x.c.bounds)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            var events = new List<(Collider, Collider)>();
            foreach (var x in all.Where(x => x.rb != null))
                foreach (var y in all)
                    if (y.c != x.c && y.rb != x.rb && (y.rb == null || x.c.GetHashCode() < y.c.GetHashCode()) && x.b.Intersects(y.b))
                    {
                        now.Add((x.c, y.c));
                        if (!touching.Contains((x.c, y.c))) events.Add((x.c, y.c));
                    }
            touching = now;
            foreach (var (a, b) in events)
            {
                bool trigger = a.isTrigger || b.isTrigger;
                if (!trigger && (a.attachedRigidbody?.isKinematic ?? true) && (b.attachedRigidbody?.isKinematic ?? true)) continue;
                Send(a, b, trigger); Send(b, a, trigger);
            }
        }
        static void Send(Collider self, Collider other, bool trigger)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var g in targets)
                foreach (var m in g.comps.OfType<MonoBehaviour>().ToList())
                    if (!m.dead && m.go.activeInHierarchy)
                    {
                        if (trigger) Engine.Call(m, "OnTriggerEnter", other);
                        else Engine.Call(m, "OnCollisionEnter", new Collision { collider = other });
                    }
        }
    }

    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5, fieldOfView = 60, nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main => Engine.Live().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        float HalfH(float depth) => orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        /// <summary>
        /// A perspective ray starts at the camera's position here, while Unity starts it on the
        /// near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            float nx = p.x / Screen.width * 2 - 1, ny = p.y / Screen.height * 2 - 1;
            Transform t = transform;
            if (orthographic)
                return new Ray(t.position + t.right * (nx * orthographicSize * aspect) + t.up * (ny * orthographicSize) + t.forward * nearClipPlane, t.forward);
            float h = HalfH(1);
            return new Ray(t.position, t.forward + t.right * (nx * h * aspect) + t.up * (ny * h));
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float h = HalfH(l.z);
            return new Vector3((l.x / (h * aspect) + 1) / 2 * Screen.width, (l.y / h + 1) / 2 * Screen.height, l.z);
        }
    }
}
