// Stand-in for Unity (not Unity): plain physics on world axis-aligned boxes -- colliders, raycasts,
// trigger messages, the character controller's fall onto what is below it, and rigidbody impulses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        public Bounds bounds => Physics.WorldBox(transform, LocalBox());
        internal virtual Bounds LocalBox() => new Bounds(Vector3.zero, Vector3.zero);
        internal bool Active => enabled && !destroyed && gameObject.IsLive && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox() => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds LocalBox() => sharedMesh != null ? sharedMesh.bounds : base.LocalBox();
    }

    /// <summary>A capsule of Unity's default height 2 and radius 0.5, taken as its box.</summary>
    public class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        internal override Bounds LocalBox() => new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));

        /// <summary>
        /// Only downward motion is stopped, on the top face of a box below; sideways and upward
        /// motion go through colliders here, whereas Unity stops the capsule and slides it along
        /// them and returns collision flags.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Bounds before = bounds;
            Vector3 target = transform.position + motion;
            isGrounded = false;
            if (motion.y < 0f)
            {
                Bounds after = before;
                after.center += motion;
                float floor = float.MinValue;
                foreach (Collider c in Physics.All().Where(c => !c.isTrigger && !c.transform.IsChildOf(transform)))
                {
                    Bounds b = c.bounds;
                    bool under = after.min.x < b.max.x && after.max.x > b.min.x && after.min.z < b.max.z && after.max.z > b.min.z;
                    if (under && b.max.y <= before.min.y + 1e-3f && b.max.y >= after.min.y) floor = Math.Max(floor, b.max.y);
                }
                if (floor > float.MinValue)
                {
                    target.y += floor - after.min.y;
                    isGrounded = true;
                }
            }
            Vector3 moved = target - transform.position;
            transform.position = target;
            if (Time.deltaTime > 0f) velocity = moved / Time.deltaTime;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public float mass = 1f;
        public Vector3 linearVelocity, angularVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force / mass;
        /// <summary>
        /// Divided by mass in this stub, while Unity turns a torque impulse into angular velocity
        /// through the body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque / mass;
    }

    /// <summary>Only impulses are used: the velocity changes by the force over the mass.</summary>
    public enum ForceMode { Impulse }

    public enum QueryTriggerInteraction { Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Layers past the built-in ones give an empty name here, where Unity gives the name set in
        /// the project.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < builtIn.Length ? builtIn[layer] : "";
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        internal static IEnumerable<Collider> All() =>
            World.Current.LiveObjects().SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Active);

        internal static Bounds WorldBox(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            Bounds box = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
                box.Encapsulate(new Bounds(t.TransformPoint(corner), Vector3.zero));
            }
            return box;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Collide)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in All())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                // The ray is tested against the world axis-aligned box around each collider, not
                // against its shape, so a rotated box or a mesh can be hit here where Unity would
                // miss it.
                float d = b.IntersectRay(origin, dir);
                if (d < 0f || d > maxDistance || d >= best) continue;
                best = d;
                hitInfo = new RaycastHit { collider = c, point = origin + dir * d, distance = d };
            }
            return hitInfo.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Trigger messages for overlapping pairs with a trigger and a body between them.</summary>
        internal sealed class TriggerTracker
        {
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

            static bool HasBody(Collider c) => c is CharacterController || c.attachedRigidbody != null;
            static bool DetectsCollisions(Collider c) => c.attachedRigidbody is not Rigidbody rb || rb.detectCollisions;

            internal void Step(IEnumerable<GameObject> live)
            {
                Collider[] cs = live.SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Active && DetectsCollisions(c)).ToArray();
                var now = new HashSet<(Collider, Collider)>();
                for (int i = 0; i < cs.Length; i++)
                    for (int j = i + 1; j < cs.Length; j++)
                    {
                        Collider a = cs[i], b = cs[j];
                        if (!(a.isTrigger || b.isTrigger) || !(HasBody(a) || HasBody(b))) continue;
                        if (a.GetInstanceID() > b.GetInstanceID()) (a, b) = (b, a);
                        if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                    }
                foreach (var pair in now) Send(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
                foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1.Active && p.Item2.Active).ToArray())
                    Send(pair, "OnTriggerExit");
                touching = now;
            }

            static void Send((Collider a, Collider b) pair, string message)
            {
                foreach (MonoBehaviour mb in pair.a.GetComponents<MonoBehaviour>()) if (pair.a.Active) World.Current.Send(mb, message, pair.b);
                foreach (MonoBehaviour mb in pair.b.GetComponents<MonoBehaviour>()) if (pair.b.Active) World.Current.Send(mb, message, pair.a);
            }
        }
    }
}
