// Stand-in for UnityEngine's physics, plain: no gravity and no collision response. Rigidbodies move by
// their velocities each physics step; triggers and raycasts work on the colliders' world bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate }
    /// <summary>
    /// Lacks Unity's Collide value, so a query cannot force triggers on: anything but UseGlobal
    /// leaves triggers out.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public class Rigidbody : Component
    {
        Vector3? movePosition;
        Quaternion? moveRotation;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        /// <summary>
        /// Stored only: the transform moves just in the physics step and is never interpolated
        /// between steps, as Unity does for Interpolate.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        /// <summary>
        /// Defaults to the local origin and stays there until set, whereas Unity computes it from
        /// the attached colliders.
        /// </summary>
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 p) => movePosition = p;
        public void MoveRotation(Quaternion r) => moveRotation = r;

        static Vector3 Change(Vector3 v, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
                default: return v;
            }
        }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) linearVelocity += Change(force, mode, mass); }
        /// <summary>
        /// Torque is divided by mass here, where Unity divides it by the body's inertia tensor, so
        /// spin rates differ from the engine's.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode, mass); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);
        /// <summary>
        /// Adds only linear velocity, whereas Unity applies the force at a point on the body, so it
        /// can also add spin.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = worldCenterOfMass - from;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 0f ? d / dist : Vector3.up) * explosionForce * falloff, mode);
        }

        internal void Step(float dt)
        {
            if (movePosition.HasValue) { transform.position = movePosition.Value; movePosition = null; }
            if (moveRotation.HasValue) { transform.rotation = moveRotation.Value; moveRotation = null; }
            if (isKinematic) return;
            transform.position += linearVelocity * dt;
            if (angularVelocity != Vector3.zero)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity.normalized) * transform.rotation;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        /// <summary>Local-space box of the shape before the transform.</summary>
        internal abstract Bounds LocalBox();
        public virtual Bounds bounds
        {
            get
            {
                Bounds local = LocalBox();
                Vector3 min = local.min, max = local.max;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox() => new Bounds(center, Vector3.one * radius * 2f);
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * r * 2f);
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
        internal override Bounds LocalBox()
        {
            float d = radius * 2f, h = Mathf.Max(height, d);
            return new Bounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox() => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    /// <summary>Never sent (no collision response), but the game's helpers read it.</summary>
    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "PlayerCulling" };
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
        /// <summary>
        /// Only the eight names listed resolve: Unity reads layer names from the project settings,
        /// but here any other layer name gives -1.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesHitTriggers { get; set; } = true;

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            var key = PhysicsWorld.Key(a, b);
            if (ignore) PhysicsWorld.ignored.Add(key); else PhysicsWorld.ignored.Remove(key);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            float best = float.PositiveInfinity;
            foreach (Collider c in PhysicsWorld.Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
                if (!Slab(c.bounds, origin, dir, out float t) || t > maxDistance || t >= best) continue;
                best = t;
                hitInfo = new RaycastHit { point = origin + dir * t, collider = c };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Ray against a box; a ray that starts inside the box does not hit it.</summary>
        static bool Slab(Bounds b, Vector3 o, Vector3 d, out float tHit)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            tHit = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = o[axis], dirA = d[axis], lo = b.min[axis], hi = b.max[axis];
                if (Mathf.Abs(dirA) < 1e-8f) { if (origin < lo || origin > hi) return false; continue; }
                float t1 = (lo - origin) / dirA, t2 = (hi - origin) / dirA;
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;
            tHit = tMin;
            return true;
        }
    }

    static class PhysicsWorld
    {
        internal static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static (int, int) Key(Collider a, Collider b)
            => a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());

        internal static List<Collider> Active() => StandIn.LiveObjects().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToList();

        internal static void Reset() { ignored.Clear(); touching.Clear(); }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in StandIn.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
                if (!rb.destroyed) rb.Step(dt);

            List<Collider> all = Active();
            var bounds = all.ToDictionary(c => c, c => c.bounds);
            var bodies = all.ToDictionary(c => c, c => c.attachedRigidbody);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Trigger events here need no Rigidbody on either collider, while Unity sends
                    // trigger messages only when at least one of the pair has a Rigidbody.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (bodies[a] != null && bodies[a] == bodies[b]) continue;
                    if (ignored.Contains(Key(a, b)) || !bounds[a].Intersects(bounds[b])) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            foreach (var pair in now) Send(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            var stillActive = new HashSet<Collider>(Active());
            foreach (var pair in touching)
                if (!now.Contains(pair) && stillActive.Contains(pair.Item1) && stillActive.Contains(pair.Item2))
                    Send(pair, "OnTriggerExit");
            touching = now;
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            Deliver(pair.a, pair.b, message);
            Deliver(pair.b, pair.a, message);
        }
        static void Deliver(Collider self, Collider other, string message)
        {
            if (!self || !other) return;
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (GameObject g in targets)
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                    if (mb && mb.awoken && g.activeInHierarchy) mb.Send(message, other);
        }
    }
}
