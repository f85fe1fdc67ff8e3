// Stand-in for Unity's Rigidbody, colliders and Physics: plain velocity motion and bounds overlap for the headless build.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public bool useGravity = true; // kept as a setting only: the plain physics has no gravity
        public float mass = 1f, drag;
        public RigidbodyConstraints constraints;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode) { velocity += Change(force, mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode) { angularVelocity += Change(torque, mode); }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                // Force and Acceleration are scaled by the frame's Time.deltaTime and change the
                // velocity at once, whereas Unity applies them over its fixed physics step.
                case ForceMode.Force: return f * (Time.deltaTime / m);
                case ForceMode.Impulse: return f / m;
                case ForceMode.Acceleration: return f * Time.deltaTime;
                default: return f;
            }
        }

        /// <summary>
        /// There is no gravity, collision response or interpolation here: the body moves only by
        /// its velocity, drag and spin. Physics.Step calls this only for rigidbodies on root
        /// objects, so a rigidbody on a child object never moves, unlike in Unity.
        /// </summary>
        internal void Step(float dt)
        {
            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
            if (drag > 0f) velocity *= Mathf.Clamp01(1f - drag * dt);
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds { get { return new Bounds(transform.TransformPoint(LocalCenter), WorldExtents() * 2f); } }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 WorldExtents() { return Vector3.zero; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 WorldExtents()
        {
            Vector3 e = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            Quaternion r = transform.rotation;
            return Abs(r * new Vector3(e.x, 0f, 0f)) + Abs(r * new Vector3(0f, e.y, 0f)) + Abs(r * new Vector3(0f, 0f, e.z));
        }
        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 WorldExtents()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Vector3(r, r, r);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
    }

    /// <summary>What a collision message tells one side about the other.</summary>
    public class Collision
    {
        public Collider collider;
        public Rigidbody rigidbody;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        static readonly bool[,] ignored = new bool[32, 32];
        // Pairs now touching (lower collider id first), and whether they touch as triggers.
        static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Runtime.PhysicsStep += Step;
            Runtime.OnReset += () => { Array.Clear(ignored, 0, ignored.Length); touching.Clear(); };
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return ignored[layer1, layer2]; }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        /// <summary>
        /// Each collider is tested as its axis-aligned world bounds, so spheres and rotated boxes
        /// are hit at their box corners, unlike Unity, which uses the true shape. A plain Collider
        /// that is neither box nor sphere has point-sized bounds.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in ActiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (Slab(ray, c.bounds, out float t, out Vector3 normal) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = c };
                }
            }
            return found;
        }

        // Entry distance of the ray into the box; a ray starting inside hits nothing, as in Unity.
        static bool Slab(Ray ray, Bounds b, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = Vector3.zero;
                    normal[i] = d[i] > 0f ? -1f : 1f;
                }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < 0f) return false;
            t = tmin;
            return true;
        }

        static List<Collider> ActiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Runtime.sceneObjects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && !col.destroyed && col.enabled) list.Add(col);
            return list;
        }

        /// <summary>
        /// This runs once per frame with Time.deltaTime rather than in fixed steps. Overlapping
        /// bounds raise only Enter and Exit messages: bodies are never pushed apart, and no
        /// OnCollisionStay or OnTriggerStay is sent, whereas Unity sends those every step while
        /// contact lasts.
        /// </summary>
        static void Step()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in Runtime.sceneObjects.ToList())
                if (!go.destroyed && go.activeInHierarchy && go.transform.parent == null)
                {
                    Rigidbody rb = go.GetComponent<Rigidbody>();
                    if (rb != null && !rb.isKinematic) rb.Step(dt);
                }

            List<Collider> cols = ActiveColliders();
            var bounds = cols.Select(c => c.bounds).ToArray();
            var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (bodies[i] == null && bodies[j] == null || bodies[i] == bodies[j]) continue;
                    if (ignored[cols[i].gameObject.layer, cols[j].gameObject.layer] || !bounds[i].Intersects(bounds[j])) continue;
                    var key = cols[i].id < cols[j].id ? (cols[i], cols[j]) : (cols[j], cols[i]);
                    now[key] = touching.TryGetValue(key, out bool wasTrigger) ? wasTrigger : cols[i].isTrigger || cols[j].isTrigger;
                }

            var ended = touching.Where(p => !now.ContainsKey(p.Key)).ToList();
            var started = now.Where(p => !touching.ContainsKey(p.Key)).OrderBy(p => p.Key.Item1.id).ThenBy(p => p.Key.Item2.id).ToList();
            touching.Clear();
            foreach (var p in now) touching[p.Key] = p.Value;
            foreach (var p in ended.OrderBy(p => p.Key.Item1.id).ThenBy(p => p.Key.Item2.id))
                Notify(p.Key.Item1, p.Key.Item2, p.Value, p.Value ? "OnTriggerExit" : "OnCollisionExit");
            foreach (var p in started)
                Notify(p.Key.Item1, p.Key.Item2, p.Value, p.Value ? "OnTriggerEnter" : "OnCollisionEnter");
        }

        static void Notify(Collider a, Collider b, bool trigger, string message)
        {
            Tell(a, b, trigger, message);
            Tell(b, a, trigger, message);
        }

        // Sends the message about `other` to the object of `self` and to its rigidbody's object.
        static void Tell(Collider self, Collider other, bool trigger, string message)
        {
            if (self.destroyed || self.gameObject.destroyed) return;
            object arg = other;
            if (!trigger)
            {
                Rigidbody mine = self.attachedRigidbody, theirs = other.attachedRigidbody;
                Vector3 va = mine != null ? mine.velocity : Vector3.zero, vb = theirs != null ? theirs.velocity : Vector3.zero;
                Bounds sb = self.bounds, ob = other.bounds;
                Vector3 lo = Vector3.Max(sb.min, ob.min), hi = Vector3.Min(sb.max, ob.max);
                // The single contact point is the centre of the two bounds' overlap, and its
                // normal points between the two bounds' centres, unlike Unity's points and normals
                // on the real surfaces.
                var contact = new ContactPoint { point = (lo + hi) * 0.5f, normal = (sb.center - ob.center).normalized, thisCollider = self, otherCollider = other };
                arg = new Collision { collider = other, rigidbody = theirs, relativeVelocity = vb - va, contacts = new[] { contact } };
            }
            var args = new[] { arg };
            Runtime.Send(self.gameObject, message, args, false);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Runtime.Send(rb.gameObject, message, args, false);
        }
    }
}
