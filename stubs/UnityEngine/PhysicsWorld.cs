// Stand-in for the Unity engine: the physics simulation behind Physics, Rigidbody and the colliders.
// Plain, not PhysX: every collider is an oriented box for contacts (a mesh its bounds),
// contacts take the separating axis of least overlap as normal and the box corners as points, with impulses and no friction;
// a WheelCollider is a raycast spring.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A collider's world shape, computed once per physics state.
    internal sealed class ColliderShape
    {
        internal int epoch = -1, version = -1, bodyVersion = -1;
        internal Rigidbody body;                 // the attached rigidbody, null for a static collider
        internal Vector3 c, ax, ay, az, h;       // center, unit axes, half extents
        internal Vector3 min, max;               // world AABB
    }

    internal static class PhysicsWorld
    {
        /// <summary>
        /// Every body in this stub uses this one angular damping and angular speed cap, and no
        /// linear drag is applied at all. Unity reads drag, angularDrag and maxAngularVelocity from
        /// each body.
        /// </summary>
        const float Slop = 0.005f, Baumgarte = 0.8f, AngularDrag = 0.05f, MaxAngularVelocity = 7f;
        /// <summary>
        /// The stub runs this fixed number of impulse passes every step. Unity takes its solver
        /// pass count from Physics.defaultSolverIterations or from a body's own solverIterations.
        /// </summary>
        const int Iterations = 8;

        static readonly List<Collider> s_colliders = new List<Collider>();   // every collider made (destroyed ones pruned)
        static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
        static readonly List<Collider> s_active = new List<Collider>();      // enabled colliders of active objects, wheels apart
        static readonly List<WheelCollider> s_wheels = new List<WheelCollider>();
        static readonly List<Rigidbody> s_activeBodies = new List<Rigidbody>();
        static readonly List<Collider> s_sorted = new List<Collider>();
        static readonly Comparison<Collider> s_byMinX = (p, q) => p.m_shape.min.x.CompareTo(q.m_shape.min.x);
        static int s_epoch, s_activeVersion = -1, s_step;
        internal static readonly bool[,] s_ignore = new bool[32, 32];         // the layer pairs that do not collide (Physics.IgnoreLayerCollision)

        internal static void Add(Collider c) { s_colliders.Add(c); }
        internal static void Add(Rigidbody b) { s_bodies.Add(b); }

        internal static void Reset()
        {
            s_colliders.Clear(); s_bodies.Clear(); s_active.Clear(); s_wheels.Clear(); s_activeBodies.Clear(); s_sorted.Clear();
            s_pairs.Clear(); s_cn = 0; s_epoch++; s_activeVersion = -1; s_step = 0;
            Array.Clear(s_ignore, 0, s_ignore.Length);
        }

        static bool Live(Component c)
        {
            return !c.m_destroyed && !c.m_go.m_destroyed && !c.m_go.m_asset && c.m_go.activeInHierarchy;
        }

        // ---- shapes

        internal static ColliderShape Shape(Collider c)
        {
            ColliderShape s = c.m_shape;
            if (s == null) c.m_shape = s = new ColliderShape();
            if (s.epoch == s_epoch && s.version == Engine.s_version) return s;
            s.epoch = s_epoch;
            s.version = Engine.s_version;
            Transform t = c.transform;
            Quaternion q = t.rotation;
            Vector3 sc = t.lossyScale, lc = c.localCenter, ls = c.localSize;
            s.ax = q * Vector3.right;
            s.ay = q * Vector3.up;
            s.az = q * Vector3.forward;
            s.c = t.position + q * Vector3.Scale(lc, sc);
            s.h = new Vector3(Math.Abs(ls.x * sc.x), Math.Abs(ls.y * sc.y), Math.Abs(ls.z * sc.z)) * 0.5f;
            Vector3 e = new Vector3(
                Math.Abs(s.ax.x) * s.h.x + Math.Abs(s.ay.x) * s.h.y + Math.Abs(s.az.x) * s.h.z,
                Math.Abs(s.ax.y) * s.h.x + Math.Abs(s.ay.y) * s.h.y + Math.Abs(s.az.y) * s.h.z,
                Math.Abs(s.ax.z) * s.h.x + Math.Abs(s.ay.z) * s.h.y + Math.Abs(s.az.z) * s.h.z);
            s.min = s.c - e;
            s.max = s.c + e;
            if (s.bodyVersion != Engine.s_version)
            {
                s.bodyVersion = Engine.s_version;
                Rigidbody body = null;
                for (Transform p = t; p != null && body == null; p = p.m_parent) body = p.GetComponent<Rigidbody>();
                s.body = body != null && !body.m_destroyed ? body : null;
            }
            return s;
        }

        // The enabled colliders and the bodies of active objects, refreshed when objects change and at each step.
        static void Collect()
        {
            s_activeVersion = Engine.s_version;
            s_active.Clear(); s_wheels.Clear(); s_activeBodies.Clear();
            int n = 0;
            for (int i = 0; i < s_bodies.Count; i++)
            {
                Rigidbody b = s_bodies[i];
                if (b.m_destroyed) continue;
                s_bodies[n++] = b;
                b.m_wheels = 0;
                if (Live(b)) s_activeBodies.Add(b);
            }
            s_bodies.RemoveRange(n, s_bodies.Count - n);
            n = 0;
            for (int i = 0; i < s_colliders.Count; i++)
            {
                Collider c = s_colliders[i];
                if (c.m_destroyed) continue;
                s_colliders[n++] = c;
                if (!c.enabled || !Live(c)) continue;
                WheelCollider w = c as WheelCollider;
                if (w == null) { s_active.Add(c); continue; }
                s_wheels.Add(w);
                Rigidbody b = Shape(w).body;
                if (b != null) b.m_wheels++;
            }
            s_colliders.RemoveRange(n, s_colliders.Count - n);
        }

        static void EnsureActive() { if (s_activeVersion != Engine.s_version) Collect(); }

        // Unity's defaults from the body's own non-trigger colliders: mass spread by volume, boxes about the centre of mass.
        internal static void DefaultMassProperties(Rigidbody b, out Vector3 com, out Vector3 inertia)
        {
            com = Vector3.zero;
            inertia = Vector3.one;
            Transform bt = b.transform;
            Quaternion bq = bt.rotation, inv = Quaternion.Inverse(bq);
            Vector3 bp = bt.position, bx = bq * Vector3.right, by = bq * Vector3.up, bz = bq * Vector3.forward;
            Collider[] all = b.GetComponentsInChildren<Collider>();
            var centers = new Vector3[all.Length];
            var halves = new Vector3[all.Length];
            var weights = new float[all.Length];
            int n = 0;
            float total = 0f;
            foreach (Collider c in all)
            {
                if (c is WheelCollider || c.isTrigger || !c.enabled) continue;
                ColliderShape s = Shape(c);
                if (!ReferenceEquals(s.body, b)) continue;
                centers[n] = inv * (s.c - bp);
                halves[n] = new Vector3(Extent(s, bx), Extent(s, by), Extent(s, bz));
                weights[n] = 8f * s.h.x * s.h.y * s.h.z;
                total += weights[n];
                n++;
            }
            if (n == 0) return;
            for (int i = 0; i < n; i++) weights[i] = total > 0f ? weights[i] / total : 1f / n;
            for (int i = 0; i < n; i++) com += centers[i] * weights[i];
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                Vector3 h = halves[i], d = centers[i] - com;
                // Each collider counts here as a box on the body's axes that encloses it, and the
                // cross terms are dropped, so the tensor always lies along the body's axes. Unity
                // builds the full tensor, diagonalises it and reports its axes in
                // inertiaTensorRotation.
                sum += weights[i] * new Vector3((h.y * h.y + h.z * h.z) / 3f + d.y * d.y + d.z * d.z,
                    (h.x * h.x + h.z * h.z) / 3f + d.x * d.x + d.z * d.z,
                    (h.x * h.x + h.y * h.y) / 3f + d.x * d.x + d.y * d.y);
            }
            float m = b.mass;
            inertia = new Vector3(Math.Max(sum.x * m, 1e-4f), Math.Max(sum.y * m, 1e-4f), Math.Max(sum.z * m, 1e-4f));
        }

        static float Extent(ColliderShape s, Vector3 axis)
        {
            return Math.Abs(Vector3.Dot(s.ax, axis)) * s.h.x + Math.Abs(Vector3.Dot(s.ay, axis)) * s.h.y + Math.Abs(Vector3.Dot(s.az, axis)) * s.h.z;
        }

        // ---- queries

        static readonly List<RaycastHit> s_hits = new List<RaycastHit>();

        // The nearest hit along the ray; rays starting inside a collider do not hit it (as in Unity).
        internal static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Rigidbody ignore,
            bool triggers, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float len = direction.magnitude;
            if (len < 1e-12f || !(maxDistance > 0f)) return false;
            Vector3 d = direction / len;
            EnsureActive();
            bool found = false;
            float best = maxDistance;
            for (int i = 0; i < s_active.Count; i++)
            {
                Collider c = s_active[i];
                if (c.m_destroyed || !c.enabled || (!triggers && c.isTrigger) || ((1 << c.m_go.m_layer) & layerMask) == 0) continue;
                ColliderShape s = Shape(c);
                if (ignore != null && ReferenceEquals(s.body, ignore)) continue;
                float t;
                Vector3 n;
                if (!HitShape(s, origin, d, best, 0f, false, out t, out n)) continue;
                best = t;
                found = true;
                hit.point = origin + d * t;
                hit.normal = n;
                hit.distance = t;
                hit.collider = c;
            }
            return found;
        }

        // Every hit along the ray (radius > 0: a swept sphere, with colliders it starts in at distance 0).
        internal static RaycastHit[] CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, float radius)
        {
            s_hits.Clear();
            float len = direction.magnitude;
            if (len < 1e-12f || maxDistance < 0f) return new RaycastHit[0];
            Vector3 d = direction / len;
            EnsureActive();
            for (int i = 0; i < s_active.Count; i++)
            {
                Collider c = s_active[i];
                if (c.m_destroyed || !c.enabled || ((1 << c.m_go.m_layer) & layerMask) == 0) continue;
                float t;
                Vector3 n;
                if (!HitShape(Shape(c), origin, d, maxDistance, radius, radius > 0f, out t, out n)) continue;
                var h = new RaycastHit();
                h.point = t == 0f && radius > 0f ? Vector3.zero : origin + d * t;
                h.normal = n;
                h.distance = t;
                h.collider = c;
                s_hits.Add(h);
            }
            return s_hits.ToArray();
        }

        static bool HitShape(ColliderShape s, Vector3 o, Vector3 d, float maxT, float radius, bool insideHits, out float t, out Vector3 n)
        {
            t = 0f;
            n = -d;
            // quick reject against the AABB grown by the radius
            Vector3 lo = s.min - Vector3.one * radius, hi = s.max + Vector3.one * radius;
            float t0 = 0f, t1 = maxT;
            if (!Slab(o.x, d.x, lo.x, hi.x, ref t0, ref t1) || !Slab(o.y, d.y, lo.y, hi.y, ref t0, ref t1) || !Slab(o.z, d.z, lo.z, hi.z, ref t0, ref t1))
                return false;
            return RayBox(s, radius, o, d, maxT, insideHits, out t, out n);
        }

        static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-12f) return o >= lo && o <= hi;
            float a = (lo - o) / d, b = (hi - o) / d;
            if (a > b) { float x = a; a = b; b = x; }
            if (a > t0) t0 = a;
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        static bool RayBox(ColliderShape s, float grow, Vector3 o, Vector3 d, float maxT, bool insideHits, out float t, out Vector3 n)
        {
            t = 0f;
            n = -d;
            Vector3 rel = o - s.c;
            float ox = Vector3.Dot(rel, s.ax), oy = Vector3.Dot(rel, s.ay), oz = Vector3.Dot(rel, s.az);
            float dx = Vector3.Dot(d, s.ax), dy = Vector3.Dot(d, s.ay), dz = Vector3.Dot(d, s.az);
            float hx = s.h.x + grow, hy = s.h.y + grow, hz = s.h.z + grow;
            if (Math.Abs(ox) <= hx && Math.Abs(oy) <= hy && Math.Abs(oz) <= hz) return insideHits;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            if (!Face(ox, dx, hx, 0, ref enter, ref exit, ref axis) || !Face(oy, dy, hy, 1, ref enter, ref exit, ref axis)
                || !Face(oz, dz, hz, 2, ref enter, ref exit, ref axis)) return false;
            if (axis < 0 || enter < 0f || enter > maxT) return false;
            t = enter;
            n = axis == 0 ? s.ax * -Math.Sign(dx) : axis == 1 ? s.ay * -Math.Sign(dy) : s.az * -Math.Sign(dz);
            return true;
        }

        static bool Face(float o, float d, float h, int index, ref float enter, ref float exit, ref int axis)
        {
            if (Math.Abs(d) < 1e-12f) return Math.Abs(o) <= h;
            float a = (-h - o) / d, b = (h - o) / d;
            if (a > b) { float x = a; a = b; b = x; }
            if (a > enter) { enter = a; axis = index; }
            if (b < exit) exit = b;
            return enter <= exit;
        }

        // ---- the step

        internal static void Step(float dt)
        {
            if (!(dt > 0f)) return;
            s_step++;
            s_epoch++;
            Collect();
            float g = Physics.gravity.magnitude;
            for (int i = 0; i < s_wheels.Count; i++) Suspension(s_wheels[i], dt, g);
            // Bodies never sleep in this stub: every live non-kinematic body is integrated on
            // every step. Unity puts bodies that move slowly enough to sleep and skips them until
            // they are woken.
            for (int i = 0; i < s_activeBodies.Count; i++) Integrate(s_activeBodies[i], dt);
            s_epoch++;
            Contacts();
            s_epoch++;
            Dispatch();
        }

        // A raycast spring-damper along the wheel's down axis, pushing its body at the contact; no tyre friction.
        static void Suspension(WheelCollider w, float dt, float g)
        {
            Rigidbody b = Shape(w).body;
            RaycastHit hit;
            float r = w.radius, travel = w.suspensionDistance;
            Transform t = w.transform;
            Vector3 up = t.up;
            if (b == null || b.isKinematic || !Raycast(t.position, -up, travel + r, -1, b, false, out hit))
            {
                w.grounded = false;
                w.hit = new WheelHit();
                w.m_lastCompression = float.NaN;
                return;
            }
            float x = travel + r - hit.distance;
            float speed = float.IsNaN(w.m_lastCompression) ? 0f : (x - w.m_lastCompression) / dt;
            w.m_lastCompression = x;
            JointSpring spring = w.suspensionSpring;
            // The stub gives each wheel an equal share of the body's mass, wherever the wheel sits
            // relative to the centre of mass. Unity works out a separate sprung mass for each
            // wheel from the wheel positions around the centre of mass.
            float sprungMass = b.mass / Math.Max(1, b.m_wheels);
            float force = sprungMass * g + spring.spring * (x - spring.targetPosition * travel) + spring.damper * speed;
            if (x > travel) force += spring.spring * 10f * (x - travel);
            if (force < 0f) force = 0f;
            b.AddForceAtPosition(up * force, hit.point);
            w.hit = new WheelHit { collider = hit.collider, point = hit.point, normal = hit.normal, force = force };
            w.grounded = true;
        }

        static void Integrate(Rigidbody b, float dt)
        {
            if (b.isKinematic) { b.ClearForces(); return; }
            Transform t = b.transform;
            Quaternion q = t.rotation;
            Vector3 local = b.centerOfMass;
            Vector3 com = t.position + q * local;
            float m = Math.Max(b.mass, 1e-7f);
            Vector3 acc = b.force / m + b.acceleration;
            if (b.useGravity) acc += Physics.gravity;
            Vector3 v = b.velocity + acc * dt;
            Vector3 w = b.angularVelocity + (InvInertia(b, q, b.torque) + b.angularAcceleration) * dt;
            int k = (int)b.constraints;
            if ((k & 2) != 0) v.x = 0f;
            if ((k & 4) != 0) v.y = 0f;
            if ((k & 8) != 0) v.z = 0f;
            if ((k & 16) != 0) w.x = 0f;
            if ((k & 32) != 0) w.y = 0f;
            if ((k & 64) != 0) w.z = 0f;
            w *= 1f / (1f + dt * AngularDrag);
            float wm = w.magnitude;
            if (wm > MaxAngularVelocity) { w *= MaxAngularVelocity / wm; wm = MaxAngularVelocity; }
            b.velocity = v;
            b.angularVelocity = w;
            b.ClearForces();
            com += v * dt;
            if (wm > 1e-9f) q = Normalized(Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * q);
            t.rotation = q;
            t.position = com - q * local;
        }

        static Quaternion Normalized(Quaternion q)
        {
            float l = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return l > 0f ? new Quaternion(q.x / l, q.y / l, q.z / l, q.w / l) : Quaternion.identity;
        }

        // World inverse inertia times a vector (the tensor's axes are the body's).
        static Vector3 InvInertia(Rigidbody b, Quaternion q, Vector3 v)
        {
            Vector3 I = b.inertiaTensor, l = Quaternion.Inverse(q) * v;
            return q * new Vector3(I.x > 0f ? l.x / I.x : 0f, I.y > 0f ? l.y / I.y : 0f, I.z > 0f ? l.z / I.z : 0f);
        }

        // ---- contacts

        struct Contact
        {
            public Vector3 p, n;                 // point, normal pushing the pair's first collider out
            public float depth, j, k;             // depth, accumulated impulse, 1 / effective mass
            public Vector3 rna, rnb, wa, wb;       // r x n for each body, and its turn per unit impulse
        }

        sealed class Pair
        {
            public Collider a, b;
            public bool trigger, entered, flip;
            public int seen, first, count;
            public Rigidbody ba, bb;             // dynamic bodies, else null
            public float ima, imb;               // their inverse masses
            public Vector3 relativeVelocity;     // of a's body against b's before the response
            public Collision ca, cb;
        }

        static readonly Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();
        static readonly List<Pair> s_touched = new List<Pair>();
        static readonly List<long> s_gone = new List<long>();
        static Contact[] s_c = new Contact[64];
        static int s_cn;

        static void Contacts()
        {
            s_cn = 0;
            s_touched.Clear();
            s_sorted.Clear();
            for (int i = 0; i < s_active.Count; i++) { Shape(s_active[i]); s_sorted.Add(s_active[i]); }
            s_sorted.Sort(s_byMinX);
            int n = s_sorted.Count;
            for (int i = 0; i < n; i++)
            {
                Collider a = s_sorted[i];
                ColliderShape sa = a.m_shape;
                for (int j = i + 1; j < n; j++)
                {
                    Collider b = s_sorted[j];
                    ColliderShape sb = b.m_shape;
                    if (sb.min.x > sa.max.x) break;
                    if (sb.min.y > sa.max.y || sa.min.y > sb.max.y || sb.min.z > sa.max.z || sa.min.z > sb.max.z) continue;
                    if (ReferenceEquals(sa.body, sb.body)) continue;   // one body, or two static colliders
                    if (s_ignore[a.m_go.m_layer, b.m_go.m_layer]) continue;
                    Rigidbody da = sa.body != null && !sa.body.isKinematic ? sa.body : null;
                    Rigidbody db = sb.body != null && !sb.body.isKinematic ? sb.body : null;
                    if (a.isTrigger || b.isTrigger)
                    {
                        Vector3 axis;
                        float depth;
                        if (Sat(sa, sb, out axis, out depth)) Touch(a, b, true, 0, 0, null, null);
                        continue;
                    }
                    if (da == null && db == null) continue;
                    int first = s_cn;
                    BoxContacts(sa, sb);
                    if (s_cn > first) Touch(a, b, false, first, s_cn - first, da, db);
                }
            }
            Solve();
        }

        static void Touch(Collider a, Collider b, bool trigger, int first, int count, Rigidbody da, Rigidbody db)
        {
            bool swap = a.m_id > b.m_id;
            long key = swap ? ((long)b.m_id << 32) | (uint)a.m_id : ((long)a.m_id << 32) | (uint)b.m_id;
            Pair p;
            if (!s_pairs.TryGetValue(key, out p) || p.seen != s_step - 1 && p.seen != s_step)
            {
                if (p == null) { p = new Pair(); s_pairs[key] = p; }
                p.a = swap ? b : a;
                p.b = swap ? a : b;
                p.entered = true;
            }
            else p.entered = false;
            p.trigger = trigger;
            p.seen = s_step;
            p.flip = swap;
            p.first = first;
            p.count = count;
            p.ba = swap ? db : da;
            p.bb = swap ? da : db;
            p.relativeVelocity = Velocity(p.ba) - Velocity(p.bb);
            s_touched.Add(p);
        }

        static Vector3 Velocity(Rigidbody b) { return b != null ? b.velocity : Vector3.zero; }

        static void AddContact(Vector3 p, Vector3 n, float depth)
        {
            if (s_cn == s_c.Length) Array.Resize(ref s_c, s_c.Length * 2);
            s_c[s_cn++] = new Contact { p = p, n = n, depth = depth };
        }

        // The normal is the separating axis of least overlap; the points are the corners of each box inside the other
        // (when none is, edges crossing: the middle of the overlap), each with its depth along the normal.
        static void BoxContacts(ColliderShape sa, ColliderShape sb)
        {
            Vector3 axis;
            float depth;
            // Two boxes count as touching only when they actually overlap or meet, with no extra
            // margin. Unity generates contacts a little before shapes touch, using each collider's
            // contact offset (0.01 by default).
            if (!Sat(sa, sb, out axis, out depth)) return;
            int before = s_cn;
            Corners(sa, sb, axis, Vector3.Dot(sb.c, axis) + Extent(sb, axis), 1f, depth);
            Corners(sb, sa, axis, Vector3.Dot(sa.c, axis) - Extent(sa, axis), -1f, depth);
            if (s_cn > before) return;
            Vector3 lo = new Vector3(Math.Max(sa.min.x, sb.min.x), Math.Max(sa.min.y, sb.min.y), Math.Max(sa.min.z, sb.min.z));
            Vector3 hi = new Vector3(Math.Min(sa.max.x, sb.max.x), Math.Min(sa.max.y, sb.max.y), Math.Min(sa.max.z, sb.max.z));
            AddContact((lo + hi) * 0.5f, axis, depth);
        }

        // Each corner of x inside y, its depth past y's face `surface` along the normal (side -1: corners of the second box).
        static void Corners(ColliderShape x, ColliderShape y, Vector3 normal, float surface, float side, float maxDepth)
        {
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = x.c + x.ax * ((i & 1) == 0 ? -x.h.x : x.h.x) + x.ay * ((i & 2) == 0 ? -x.h.y : x.h.y) + x.az * ((i & 4) == 0 ? -x.h.z : x.h.z);
                Vector3 rel = corner - y.c;
                if (Math.Abs(Vector3.Dot(rel, y.ax)) > y.h.x || Math.Abs(Vector3.Dot(rel, y.ay)) > y.h.y || Math.Abs(Vector3.Dot(rel, y.az)) > y.h.z) continue;
                float depth = side * (surface - Vector3.Dot(corner, normal));
                AddContact(corner, normal, Mathf.Clamp(depth, 0f, maxDepth));
            }
        }

        // Separating-axis test of two oriented boxes (faces, then edge pairs); the axis of least overlap points from b towards a.
        static bool Sat(ColliderShape a, ColliderShape b, out Vector3 axis, out float depth)
        {
            axis = Vector3.up;
            depth = float.PositiveInfinity;
            Vector3 d = b.c - a.c;
            if (!Test(a, b, a.ax, d, ref axis, ref depth) || !Test(a, b, a.ay, d, ref axis, ref depth) || !Test(a, b, a.az, d, ref axis, ref depth)
                || !Test(a, b, b.ax, d, ref axis, ref depth) || !Test(a, b, b.ay, d, ref axis, ref depth) || !Test(a, b, b.az, d, ref axis, ref depth))
                return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Vector3 c = Vector3.Cross(i == 0 ? a.ax : i == 1 ? a.ay : a.az, j == 0 ? b.ax : j == 1 ? b.ay : b.az);
                    float len = c.magnitude;
                    if (len > 1e-4f && !Test(a, b, c / len, d, ref axis, ref depth)) return false;
                }
            return true;
        }

        static bool Test(ColliderShape a, ColliderShape b, Vector3 u, Vector3 d, ref Vector3 axis, ref float depth)
        {
            float dist = Vector3.Dot(d, u), overlap = Extent(a, u) + Extent(b, u) - Math.Abs(dist);
            if (overlap < 0f) return false;
            if (overlap < depth) { depth = overlap; axis = dist > 0f ? -u : u; }
            return true;
        }

        // Impulses along the normals (no bounce, no friction), then the bodies pushed apart by the depth.
        static void Solve()
        {
            for (int pi = 0; pi < s_touched.Count; pi++)
            {
                Pair p = s_touched[pi];
                if (p.trigger) continue;
                Vector3 comA = p.ba != null ? WorldCom(p.ba) : Vector3.zero, comB = p.bb != null ? WorldCom(p.bb) : Vector3.zero;
                Quaternion qa = p.ba != null ? p.ba.transform.rotation : Quaternion.identity, qb = p.bb != null ? p.bb.transform.rotation : Quaternion.identity;
                p.ima = p.ba != null ? 1f / Math.Max(p.ba.mass, 1e-7f) : 0f;
                p.imb = p.bb != null ? 1f / Math.Max(p.bb.mass, 1e-7f) : 0f;
                for (int i = p.first; i < p.first + p.count; i++)
                {
                    if (p.flip) s_c[i].n = -s_c[i].n;
                    Vector3 n = s_c[i].n;
                    float k = p.ima + p.imb;
                    if (p.ba != null)
                    {
                        s_c[i].rna = Vector3.Cross(s_c[i].p - comA, n);
                        s_c[i].wa = InvInertia(p.ba, qa, s_c[i].rna);
                        k += Vector3.Dot(s_c[i].rna, s_c[i].wa);
                    }
                    if (p.bb != null)
                    {
                        s_c[i].rnb = Vector3.Cross(s_c[i].p - comB, n);
                        s_c[i].wb = InvInertia(p.bb, qb, s_c[i].rnb);
                        k += Vector3.Dot(s_c[i].rnb, s_c[i].wb);
                    }
                    s_c[i].k = k > 0f ? 1f / k : 0f;
                    s_c[i].j = 0f;
                }
            }
            for (int it = 0; it < Iterations; it++)
                for (int pi = 0; pi < s_touched.Count; pi++)
                {
                    Pair p = s_touched[pi];
                    if (p.trigger) continue;
                    Vector3 va = Vector3.zero, wa = Vector3.zero, vb = Vector3.zero, wb = Vector3.zero;
                    if (p.ba != null) { va = p.ba.velocity; wa = p.ba.angularVelocity; }
                    if (p.bb != null) { vb = p.bb.velocity; wb = p.bb.angularVelocity; }
                    for (int i = p.first; i < p.first + p.count; i++)
                    {
                        Vector3 n = s_c[i].n;
                        float vn = Vector3.Dot(va - vb, n) + Vector3.Dot(wa, s_c[i].rna) - Vector3.Dot(wb, s_c[i].rnb);
                        float j = Math.Max(s_c[i].j - vn * s_c[i].k, 0f), dj = j - s_c[i].j;
                        if (dj == 0f) continue;
                        s_c[i].j = j;
                        va += n * (dj * p.ima);
                        wa += s_c[i].wa * dj;
                        vb -= n * (dj * p.imb);
                        wb -= s_c[i].wb * dj;
                    }
                    if (p.ba != null) { p.ba.velocity = va; p.ba.angularVelocity = wa; }
                    if (p.bb != null) { p.bb.velocity = vb; p.bb.angularVelocity = wb; }
                }
            for (int pi = 0; pi < s_touched.Count; pi++)
            {
                Pair p = s_touched[pi];
                if (p.trigger || p.ima + p.imb == 0f) continue;
                int deepest = p.first;
                for (int i = p.first; i < p.first + p.count; i++) if (s_c[i].depth > s_c[deepest].depth) deepest = i;
                float corr = (s_c[deepest].depth - Slop) * Baumgarte;
                if (corr <= 0f) continue;
                Vector3 move = s_c[deepest].n * (corr / (p.ima + p.imb));
                if (p.ba != null) p.ba.transform.position += move * p.ima;
                if (p.bb != null) p.bb.transform.position -= move * p.imb;
            }
        }

        static Vector3 WorldCom(Rigidbody b) { Transform t = b.transform; return t.position + t.rotation * b.centerOfMass; }

        // ---- messages: Enter/Stay for what touches this step, Exit for what stopped touching

        static void Dispatch()
        {
            s_gone.Clear();
            foreach (KeyValuePair<long, Pair> kv in s_pairs)
                if (kv.Value.seen != s_step) s_gone.Add(kv.Key);
            for (int i = 0; i < s_touched.Count; i++)
            {
                Pair p = s_touched[i];
                if (p.trigger)
                {
                    string m = p.entered ? "OnTriggerEnter" : "OnTriggerStay";
                    Send(p.a, m, p.b);
                    Send(p.b, m, p.a);
                }
                else
                {
                    string m = p.entered ? "OnCollisionEnter" : "OnCollisionStay";
                    p.ca = Fill(p.ca, p, p.a, p.b, 1f);
                    p.cb = Fill(p.cb, p, p.b, p.a, -1f);
                    Send(p.a, m, p.ca);
                    Send(p.b, m, p.cb);
                }
            }
            for (int i = 0; i < s_gone.Count; i++)
            {
                Pair p = s_pairs[s_gone[i]];
                s_pairs.Remove(s_gone[i]);
                // In this stub, a pair that stops touching gets an exit message only if it is a
                // trigger pair; collision pairs are dropped silently. Unity sends OnCollisionExit
                // when two colliders stop colliding.
                if (!p.trigger || !p.a.enabled || !p.b.enabled || !Live(p.a) || !Live(p.b)) continue;
                Send(p.a, "OnTriggerExit", p.b);
                Send(p.b, "OnTriggerExit", p.a);
            }
        }

        static Collision Fill(Collision c, Pair p, Collider self, Collider other, float sign)
        {
            if (c == null) c = new Collision();
            ContactPoint[] cps = c.contacts;
            if (cps == null || cps.Length != p.count) cps = new ContactPoint[p.count];
            for (int i = 0; i < p.count; i++)
            {
                Contact k = s_c[p.first + i];
                cps[i] = new ContactPoint { point = k.p, normal = k.n * sign, thisCollider = self, otherCollider = other };
            }
            c.contacts = cps;
            c.relativeVelocity = p.relativeVelocity * -sign;
            return c;
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Send(Collider c, string message, object arg)
        {
            if (c.m_destroyed) return;
            Engine.SendMessage(c.m_go, message, arg);
            Rigidbody b = c.m_shape != null ? c.m_shape.body : null;
            if (b != null && !b.m_destroyed && !ReferenceEquals(b.m_go, c.m_go)) Engine.SendMessage(b.m_go, message, arg);
        }
    }
}
