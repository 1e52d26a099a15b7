// Stand-in for the engine (Unity): physics with oriented boxes: raycasts, rigidbodies, static push-out and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
        public Transform transform => collider ? collider.transform : null;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        internal ContactPoint contact;
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        /// <summary>
        /// There is always one contact, and GetContact ignores its index, unlike Unity, which
        /// reports every contact point of a collision.
        /// </summary>
        public int contactCount => 1;
        public ContactPoint GetContact(int index) => contact;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>The rigidbody on this object or its nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                var b = Physics.Box.Of(this);
                var e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        e[j] += Mathf.Abs(b.axis[i][j]) * b.half[i];
                return new Bounds(b.center, e * 2f);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center = Vector3.zero;
    }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] Vector3 m_Velocity, m_AngularVelocity;
        public bool isKinematic;
        internal Vector3 force, torque, hitVelocity;

        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
        public Vector3 linearVelocity { get => m_Velocity; set => m_Velocity = value; }
        /// <summary>Radians per second about the world axis.</summary>
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: m_Velocity += f / mass; break;
                default: m_Velocity += f; break;
            }
        }

        /// <summary>The force at the position, plus its torque about the body's centre (its transform position).</summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(f, mode);
            // Torque is taken about the transform position here, while Unity takes it about the
            // body's centre of mass.
            var t = Vector3.Cross(position - transform.position, f);
            if (mode == ForceMode.Force)
                torque += t;
            else
                m_AngularVelocity += Physics.InverseInertia(this, mode == ForceMode.Impulse ? t : t * mass);
        }

        public void AddTorque(Vector3 t) => torque += t;
    }

    /// <summary>Holds its settings only; bodies it connects do not collide with each other.</summary>
    public class HingeJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, axis = Vector3.right, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        /// <summary>
        /// These limits are never checked here. In Unity, a joint pushed past them breaks.
        /// </summary>
        public float breakForce = Mathf.Infinity, breakTorque = Mathf.Infinity;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        const float Skin = 0.01f, Friction = 0.5f, MaxAngular = 50f, MaxSubstepMove = 0.05f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>An oriented box in world space: centre, unit axes and half sizes.</summary>
        internal struct Box
        {
            public Vector3 center, half;
            public Vector3[] axis;

            /// <summary>
            /// Any collider that is not a BoxCollider is treated as a unit cube at its transform,
            /// unlike Unity, which uses the collider's own shape.
            /// </summary>
            public static Box Of(Collider c)
            {
                var t = c.transform;
                var bc = c as BoxCollider;
                Vector3 size = bc ? bc.size : Vector3.one, centre = bc ? bc.center : Vector3.zero, s = t.lossyScale;
                var r = t.rotation;
                return new Box
                {
                    center = t.TransformPoint(centre),
                    half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f,
                    axis = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward },
                };
            }

            public Vector3 Closest(Vector3 p)
            {
                var q = center;
                for (int i = 0; i < 3; i++)
                    q += axis[i] * Mathf.Clamp(Vector3.Dot(p - center, axis[i]), -half[i], half[i]);
                return q;
            }

            float Radius(Vector3 l) => half.x * Mathf.Abs(Vector3.Dot(axis[0], l)) + half.y * Mathf.Abs(Vector3.Dot(axis[1], l))
                + half.z * Mathf.Abs(Vector3.Dot(axis[2], l));

            /// <summary>Separating-axis test; normal points from b to this box, depth is the least penetration.</summary>
            public bool Overlaps(Box b, float skin, out Vector3 normal, out float depth)
            {
                normal = Vector3.up;
                depth = float.MaxValue;
                for (int k = 0; k < 15; k++)
                {
                    var l = k < 3 ? axis[k] : k < 6 ? b.axis[k - 3] : Vector3.Cross(axis[(k - 6) / 3], b.axis[(k - 6) % 3]);
                    if (l.sqrMagnitude < 1e-6f)
                        continue;
                    l = l.normalized;
                    float d = Vector3.Dot(b.center - center, l);
                    float overlap = Radius(l) + b.Radius(l) - Mathf.Abs(d);
                    if (overlap < -skin)
                        return false;
                    if (overlap < depth - 1e-5f)
                    {
                        depth = overlap;
                        normal = d > 0 ? -l : l;
                    }
                }
                return true;
            }

            /// <summary>Entry distance of the ray, or -1 when it misses or starts inside.</summary>
            public float Enter(Ray ray, out Vector3 normal)
            {
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                normal = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    float o = Vector3.Dot(ray.origin - center, axis[i]), d = Vector3.Dot(ray.direction, axis[i]);
                    if (Mathf.Abs(d) < 1e-8f)
                    {
                        if (Mathf.Abs(o) > half[i])
                            return -1f;
                        continue;
                    }
                    float t1 = (-half[i] - o) / d, t2 = (half[i] - o) / d;
                    if (t1 > t2)
                        (t1, t2) = (t2, t1);
                    if (t1 > tmin)
                    {
                        tmin = t1;
                        normal = d > 0 ? -axis[i] : axis[i];
                    }
                    tmax = Mathf.Min(tmax, t2);
                }
                return tmin >= 0f && tmin <= tmax ? tmin : -1f;
            }
        }

        static List<Collider> Colliders() => Engine.SceneObjects().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.Live.OfType<Collider>()).Where(c => c.enabled).ToList();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            var hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>One hit a collider, nearest face first for each; colliders holding the ray's origin are skipped.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 1e-10f)
                return hits.ToArray();
            foreach (var c in Colliders())
            {
                float t = Box.Of(c).Enter(ray, out var n);
                if (t >= 0f && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(t), normal = n, distance = t });
            }
            return hits.ToArray();
        }

        static bool Dynamic(Rigidbody rb) => rb && !rb.isKinematic;

        static bool Under(Transform t, Transform ancestor)
        {
            for (; t != null; t = t.parent)
                if (t == ancestor)
                    return true;
            return false;
        }

        internal static Vector3 InverseInertia(Rigidbody rb, Vector3 torque)
        {
            var c = rb.GetComponent<Collider>();
            var s = c && c.enabled ? Box.Of(c).half * 2f : Vector3.one;
            var r = rb.transform.rotation;
            // Inertia is that of a solid box of the collider's size, or of a unit cube without an
            // enabled collider. Unity derives the tensor from all attached colliders.
            var local = Quaternion.Inverse(r) * torque;
            float k = rb.mass / 12f;
            local = new Vector3(local.x / Mathf.Max(k * (s.y * s.y + s.z * s.z), 1e-6f),
                local.y / Mathf.Max(k * (s.x * s.x + s.z * s.z), 1e-6f), local.z / Mathf.Max(k * (s.x * s.x + s.y * s.y), 1e-6f));
            return r * local;
        }

        /// <summary>One step: integrate free bodies, push them out of static boxes, then raise OnCollisionEnter for new touches.</summary>
        internal static void Simulate(float dt)
        {
            var colliders = Colliders();
            var owner = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var joined = new HashSet<(Rigidbody, Rigidbody)>();
            foreach (var j in Engine.SceneObjects().SelectMany(g => g.Live.OfType<HingeJoint>()))
                if (j.connectedBody && j.GetComponentInParent<Rigidbody>() is Rigidbody a && a)
                {
                    joined.Add((a, j.connectedBody));
                    joined.Add((j.connectedBody, a));
                }
            var statics = colliders.Where(c => !Dynamic(owner[c])).ToList();
            var all = Engine.SceneObjects().SelectMany(g => g.Live.OfType<Rigidbody>()).ToList();
            // A dynamic body under another dynamic body is not simulated and has its forces
            // cleared, so it only follows its parent. Unity simulates each such body itself.
            var bodies = all.Where(rb => rb.gameObject.activeInHierarchy && Dynamic(rb)
                && !Dynamic(rb.transform.parent?.GetComponentInParent<Rigidbody>())).ToList();
            foreach (var rb in all.Except(bodies))
                rb.force = rb.torque = Vector3.zero;
            var fixedBoxes = statics.ToDictionary(c => c, Box.Of);
            // Only free bodies are moved, and they are pushed out of non-moving colliders only.
            // Two dynamic bodies pass through each other, where Unity would separate them.
            foreach (var rb in bodies)
                Move(rb, dt, colliders.Where(c => owner[c] == rb).ToList(),
                    statics.Where(s => !(owner[s] && (Under(owner[s].transform, rb.transform) || joined.Contains((rb, owner[s]))))
                        && !Under(s.transform, rb.transform)).Select(s => fixedBoxes[s]).ToList());

            var now = new HashSet<(Collider, Collider)>();
            var events = new List<(Collider self, Collision collision)>();
            var boxes = colliders.ToDictionary(c => c, Box.Of);
            var aabbs = colliders.ToDictionary(c => c, c => c.bounds);
            for (int i = 0; i < colliders.Count; i++)
                for (int k = i + 1; k < colliders.Count; k++)
                {
                    Collider a = colliders[i], b = colliders[k];
                    Rigidbody ra = owner[a], rb = owner[b];
                    if (!Dynamic(ra) && !Dynamic(rb) || ra && ra == rb || ra && rb && joined.Contains((ra, rb)) || !Near(aabbs[a], aabbs[b])
                        || !boxes[a].Overlaps(boxes[b], Skin, out var n, out _))
                        continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b)) || touching.Contains((b, a)))
                        continue;
                    var p = boxes[b].Closest(boxes[a].Closest(boxes[b].center));
                    p = (p + boxes[a].Closest(p)) * 0.5f;
                    Vector3 va = Dynamic(ra) ? ra.hitVelocity : Vector3.zero, vb = Dynamic(rb) ? rb.hitVelocity : Vector3.zero;
                    float ma = Dynamic(ra) ? ra.mass : float.PositiveInfinity, mb = Dynamic(rb) ? rb.mass : float.PositiveInfinity;
                    float reduced = float.IsInfinity(ma) ? mb : float.IsInfinity(mb) ? ma : ma * mb / (ma + mb);
                    var impulse = (vb - va) * reduced;
                    events.Add((a, new Collision { collider = b, rigidbody = rb, relativeVelocity = vb - va, impulse = impulse,
                        contact = new ContactPoint { point = p, normal = n } }));
                    events.Add((b, new Collision { collider = a, rigidbody = ra, relativeVelocity = va - vb, impulse = -impulse,
                        contact = new ContactPoint { point = p, normal = -n } }));
                }
            touching = now;
            // Only OnCollisionEnter is sent; Unity also raises OnCollisionStay and
            // OnCollisionExit.
            foreach (var (self, collision) in events)
            {
                if (!self)
                    continue;
                self.gameObject.SendMessage("OnCollisionEnter", collision);
                var body = self.attachedRigidbody;
                if (body && body.gameObject != self.gameObject)
                    body.gameObject.SendMessage("OnCollisionEnter", collision);
            }
        }

        static bool Near(Bounds a, Bounds b)
        {
            for (int i = 0; i < 3; i++)
                if (Mathf.Abs(a.center[i] - b.center[i]) > a.extents[i] + b.extents[i] + Skin)
                    return false;
            return true;
        }

        static void Move(Rigidbody rb, float dt, List<Collider> shape, List<Box> statics)
        {
            var v = rb.linearVelocity + (rb.force / rb.mass + gravity) * dt;
            var w = rb.angularVelocity + InverseInertia(rb, rb.torque) * dt;
            if (w.magnitude > MaxAngular)
                w = w.normalized * MaxAngular;
            rb.force = rb.torque = Vector3.zero;
            rb.hitVelocity = v;
            var t = rb.transform;
            float reach = v.magnitude * dt + shape.Select(c => Box.Of(c)).Select(b => (b.center - t.position).magnitude + b.half.magnitude)
                .DefaultIfEmpty(0f).Max();
            statics = statics.Where(o => (o.center - t.position).magnitude <= reach + o.half.magnitude).ToList();
            int steps = statics.Count == 0 ? 1 : Mathf.Clamp((int)MathF.Ceiling(v.magnitude * dt / MaxSubstepMove), 1, 20);
            float h = dt / steps;
            for (int s = 0; s < steps; s++)
            {
                t.position += v * h;
                if (w.sqrMagnitude > 1e-12f)
                    t.rotation = Quaternion.Normalize(Quaternion.AngleAxis(w.magnitude * h * Mathf.Rad2Deg, w) * t.rotation);
                for (int pass = 0; pass < 2; pass++)
                    foreach (var c in shape)
                        foreach (var o in statics)
                        {
                            var box = Box.Of(c);
                            if ((box.center - o.center).magnitude > box.half.magnitude + o.half.magnitude
                                || !box.Overlaps(o, 0f, out var n, out var depth) || depth <= 0f)
                                continue;
                            t.position += n * depth;
                            float vn = Vector3.Dot(v, n);
                            if (vn >= 0f)
                                continue;
                            var tangent = v - n * vn;
                            // Friction is a fixed 0.5 and there is no bounce, unlike Unity, which
                            // takes both from the colliders' physic materials.
                            float slow = Friction * -vn;
                            v = tangent.magnitude > slow ? tangent - tangent.normalized * slow : Vector3.zero;
                            w *= 0.8f;
                        }
            }
            rb.linearVelocity = v;
            rb.angularVelocity = w;
        }
    }
}
