// Stand-in for Unity's physics (UnityEngine): colliders, rigidbodies, raycasts and trigger messages; no contact solving.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's four modes exist here: Impulse and VelocityChange are absent.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// Gives the collider's transform even when the collider is under a rigidbody; Unity's
        /// RaycastHit gives the rigidbody's transform then.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>A collider's shape in world space: a box with its own rotation, or a sphere.</summary>
    internal struct Shape
    {
        public bool exists, sphere;
        public Vector3 center, half;
        public Quaternion rotation;
        public float radius;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half) { return new Shape { exists = true, center = center, rotation = rotation, half = half }; }
        public static Shape Ball(Vector3 center, float radius) { return new Shape { exists = true, sphere = true, center = center, rotation = Quaternion.identity, radius = radius }; }

        private Vector3 Axis(int i) { return rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward); }

        public Bounds Bounds()
        {
            if (sphere) return new Bounds(center, Vector3.one * radius * 2f);
            Vector3 e = Vector3.zero;
            for (int i = 0; i < 3; i++) e += Abs(Axis(i) * half[i]);
            return new Bounds(center, e * 2f);
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            if (sphere) return (p - center).sqrMagnitude <= radius * radius ? p : center + (p - center).normalized * radius;
            Vector3 local = Quaternion.Inverse(rotation) * (p - center);
            for (int i = 0; i < 3; i++) local[i] = Mathf.Clamp(local[i], -half[i], half[i]);
            return center + rotation * local;
        }

        /// <summary>Where a ray (dir normalized) first enters the shape; none when it starts inside.</summary>
        public bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (sphere)
            {
                Vector3 m = origin - center;
                float c = Vector3.Dot(m, m) - radius * radius, b = Vector3.Dot(m, dir);
                if (c < 0f || b > 0f || b * b - c < 0f) return false;
                distance = Mathf.Max(0f, -b - Mathf.Sqrt(b * b - c));
                normal = (origin + dir * distance - center).normalized;
                return true;
            }
            Quaternion inv = Quaternion.Inverse(rotation);
            Vector3 o = inv * (origin - center), d = inv * dir;
            if (Mathf.Abs(o.x) < half.x && Mathf.Abs(o.y) < half.y && Mathf.Abs(o.z) < half.z) return false;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (Mathf.Abs(o[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            if (axis < 0 || near < 0f) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = near;
            normal = rotation * n;
            return true;
        }

        public bool Overlaps(Shape other)
        {
            if (sphere && other.sphere) return (center - other.center).magnitude <= radius + other.radius;
            if (sphere || other.sphere)
            {
                Shape ball = sphere ? this : other, box = sphere ? other : this;
                return (box.ClosestPoint(ball.center) - ball.center).magnitude <= ball.radius;
            }
            // Two boxes: separating axis test over both boxes' axes and their cross products.
            List<Vector3> axes = new List<Vector3>();
            for (int i = 0; i < 3; i++) { axes.Add(Axis(i)); axes.Add(other.Axis(i)); }
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) axes.Add(Vector3.Cross(Axis(i), other.Axis(j)));
            Vector3 between = other.center - center;
            foreach (Vector3 a in axes)
            {
                if (a.sqrMagnitude < 1e-10f) continue;
                if (Mathf.Abs(Vector3.Dot(between, a)) > Reach(a) + other.Reach(a)) return false;
            }
            return true;
        }

        private float Reach(Vector3 a)
        {
            float r = 0f;
            for (int i = 0; i < 3; i++) r += half[i] * Mathf.Abs(Vector3.Dot(Axis(i), a));
            return r;
        }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Shape shape => default;

        /// <summary>World axis-aligned bounds of the shape.</summary>
        public Bounds bounds { get { Shape s = shape; return s.exists ? s.Bounds() : new Bounds(transform.position, Vector3.zero); } }

        /// <summary>The point of the shape nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position) { Shape s = shape; return s.exists ? s.ClosestPoint(position) : position; }

        internal Vector3 Scale => Shape.Abs(transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Shape shape => Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, Scale) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Shape shape { get { Vector3 s = Scale; return Shape.Ball(transform.TransformPoint(center), radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z))); } }
    }

    /// <summary>A mesh counts as its bounds (a box turned with the object); without a mesh of its own it uses the MeshFilter's.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override Shape shape
        {
            get
            {
                Mesh mesh = sharedMesh ? sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
                if (!mesh) return default;
                Bounds b = mesh.bounds;
                return Shape.Box(transform.TransformPoint(b.center), transform.rotation, Vector3.Scale(b.size, Scale) * 0.5f);
            }
        }
    }

    /// <summary>An upright capsule, counted as its box; Move slides the transform and lands it on what is below.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public float skinWidth = 0.08f;
        public bool isGrounded { get; private set; }

        internal override Shape shape
        {
            get
            {
                Vector3 s = Scale;
                float r = radius * Mathf.Max(s.x, s.z);
                return Shape.Box(transform.TransformPoint(center), Quaternion.identity, new Vector3(r, Mathf.Max(height * 0.5f * s.y, r), r));
            }
        }

        public CollisionFlags Move(Vector3 motion)
        {
            // Sideways motion passes through anything in the way here; Unity's Move stops and
            // slides along colliders.
            transform.position += new Vector3(motion.x, 0f, motion.z);
            float halfHeight = shape.half.y, fall = Mathf.Max(0f, -motion.y);
            Vector3 middle = transform.TransformPoint(center);
            RaycastHit hit = default;
            isGrounded = motion.y <= 0f
                && Physics.Cast(middle, Vector3.down, out hit, halfHeight + fall + skinWidth, Physics.DefaultRaycastLayers, false, this);
            if (isGrounded)
            {
                transform.position += Vector3.up * (hit.point.y + halfHeight - middle.y);
                return CollisionFlags.Below;
            }
            transform.position += Vector3.up * motion.y;
            return CollisionFlags.None;
        }
    }

    /// <summary>
    /// Unity's Sides (1) and Above (2) are absent here, so Move reports only Below or None.
    /// </summary>
    public enum CollisionFlags { None = 0, Below = 4 }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool useGravity = true;
        private Vector3 m_acceleration;

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        /// <summary>Kept until the next physics step, as Unity applies forces there.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: m_acceleration += force / m; break;
                case ForceMode.Acceleration: m_acceleration += force; break;
            }
        }

        internal void Step(float dt)
        {
            Vector3 accel = m_acceleration;
            m_acceleration = Vector3.zero;
            if (isKinematic) return;
            if (useGravity) accel += Physics.gravity;
            velocity = (velocity + accel * dt) / (1f + drag * dt);
            angularVelocity /= 1f + angularDrag * dt;
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 1e-6f) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Pairs of colliders overlapping at the last step, for OnTriggerEnter/OnTriggerExit.</summary>
        private static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return Raycast(origin, direction, out _, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }

        /// <summary>The nearest collider the ray enters within maxDistance, on a layer in layerMask (triggers included).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, out hitInfo, maxDistance, layerMask, true, null);
        }

        internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, bool hitTriggers, Collider ignore)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f) return false;
            bool found = false;
            foreach (Collider c in LiveColliders())
            {
                if (c == ignore || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !hitTriggers)) continue;
                Shape s = c.shape;
                if (!s.exists || !s.Raycast(origin, dir, out float d, out Vector3 n) || d > maxDistance) continue;
                if (found && d >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c };
                found = true;
            }
            return found;
        }

        /// <summary>Enabled colliders on active objects in loaded scenes (a plain walk: queries run many times a step).</summary>
        internal static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (SceneData scene in Engine.s_scenes) foreach (GameObject root in scene.m_roots) Collect(root.m_transform, list);
            return list;
        }

        private static void Collect(Transform t, List<Collider> list)
        {
            GameObject go = t.m_gameObject;
            if (!go.m_activeSelf || go.m_destroyed) return;
            foreach (Component c in go.m_components) if (c is Collider col && col.enabled && !col.m_destroyed) list.Add(col);
            foreach (Transform child in t.m_children) Collect(child, list);
        }

        /// <summary>The physics step after each FixedUpdate pass: rigidbodies move, then trigger messages go out.</summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (GameObject go in Engine.AllSceneObjects().ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToList()) if (c is Rigidbody rb && !rb.m_destroyed) rb.Step(deltaTime);
            }
            UpdateTriggers();
        }

        /// <summary>A trigger and another collider, one of them on a rigidbody, that start or stop overlapping message the
        /// scripts of both objects (and of their rigidbodies' objects). Leaving by being disabled or destroyed sends nothing.</summary>
        private static void UpdateTriggers()
        {
            List<Collider> live = LiveColliders();
            Shape[] shapes = live.Select(c => c.shape).ToArray();
            Rigidbody[] bodies = live.Select(c => c.attachedRigidbody).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    // Each pair once: from its collider on a rigidbody (the first one when both are).
                    if (j == i || bodies[j] != null && j < i || bodies[i] == bodies[j]) continue;
                    if (!live[i].isTrigger && !live[j].isTrigger) continue;
                    if (!shapes[i].exists || !shapes[j].exists || !shapes[i].Overlaps(shapes[j])) continue;
                    now.Add(live[i].GetInstanceID() < live[j].GetInstanceID() ? (live[i], live[j]) : (live[j], live[i]));
                }
            }
            HashSet<Collider> present = new HashSet<Collider>(live);
            List<(Collider, Collider)> exits = s_touching.Where(p => !now.Contains(p) && present.Contains(p.Item1) && present.Contains(p.Item2)).ToList();
            List<(Collider, Collider)> enters = now.Where(p => !s_touching.Contains(p)).ToList();
            s_touching = now;
            foreach ((Collider a, Collider b) in exits) { Message(a, b, "OnTriggerExit"); Message(b, a, "OnTriggerExit"); }
            foreach ((Collider a, Collider b) in enters) { Message(a, b, "OnTriggerEnter"); Message(b, a, "OnTriggerEnter"); }
        }

        /// <summary>Sends to every script of the collider's object and of its rigidbody's object, enabled or not, as Unity does.</summary>
        private static void Message(Collider self, Collider other, string message)
        {
            if (!self || !other) return;
            List<GameObject> targets = new List<GameObject> { self.gameObject };
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
            {
                foreach (Component c in go.m_components.ToList())
                {
                    if (c is MonoBehaviour mb && mb && go.activeInHierarchy) Engine.Send(mb, message, other);
                }
            }
        }
    }
}
