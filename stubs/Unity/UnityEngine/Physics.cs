// Stand-in for Unity's Camera (orthographic screen/world mapping), Ray and 2D physics: Physics2D (ray picking by
// bounds, gravity for dynamic bodies, trigger messages by bounds overlap), Collider2D, BoxCollider2D,
// CircleCollider2D, Rigidbody2D, RigidbodyConstraints2D, RaycastHit2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    /// <summary>An orthographic camera over Screen.width x Screen.height pixels; the screen centre shows the camera's position.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        /// <summary>The first active, enabled camera tagged MainCamera (or else any active one).</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                Camera any = null;
                foreach (var c in all)
                    if (c.isActiveAndEnabled && !c.gameObject.IsAsset)
                    {
                        if (c.CompareTag("MainCamera")) return c;
                        if (any == null) any = c;
                    }
                return any;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var d = p - transform.position;
            return new Vector3((d.x / (orthographicSize * aspect) + 1f) * 0.5f * Screen.width, (d.y / orthographicSize + 1f) * 0.5f * Screen.height, d.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var c = transform.position;
            return new Vector3(c.x + (s.x / Screen.width * 2f - 1f) * orthographicSize * aspect, c.y + (s.y / Screen.height * 2f - 1f) * orthographicSize, c.z + s.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }

        public Ray ScreenPointToRay(Vector3 s) { return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), new Vector3(0, 0, 1)); }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider?.transform; } }
        public Vector2 point { get; set; }
    }

    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        protected Collider2D() { all.Add(this); }

        public Vector2 offset = new Vector2(0, 0);
        public bool isTrigger { get; set; }
        protected abstract Vector2 Extent { get; }

        /// <summary>World box: the object's position + offset, scaled by lossyScale.</summary>
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var e = Extent;
                var c = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0);
                return new Bounds(c, new Vector3(Math.Abs(e.x * s.x), Math.Abs(e.y * s.y), 0));
            }
        }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return Math.Abs(point.x - b.center.x) <= b.size.x / 2 && Math.Abs(point.y - b.center.y) <= b.size.y / 2;
        }
        internal bool Live { get { return !destroyed && isActiveAndEnabled && !gameObject.IsAsset; } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        protected override Vector2 Extent { get { return size; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        protected override Vector2 Extent { get { return new Vector2(radius * 2, radius * 2); } }
    }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    /// <summary>A body that falls with Physics2D.gravity unless kinematic or asleep; forces change its velocity. No collisions.</summary>
    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        public Rigidbody2D() { all.Add(this); }
        bool sleeping;

        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }

        public void AddForce(Vector2 force) { velocity = velocity + force * (Time.fixedDeltaTime / mass); sleeping = false; }
        public void AddTorque(float torque) { angularVelocity += torque * Time.fixedDeltaTime / mass * Mathf.Rad2Deg; sleeping = false; }
        public void Sleep() { sleeping = true; }
        public void WakeUp() { sleeping = false; }
        public bool IsSleeping() { return sleeping; }

        internal void Simulate(float dt)
        {
            if (isKinematic || sleeping) return;
            var v = velocity + Physics2D.gravity * dt;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
            velocity = v;
            transform.position = transform.position + new Vector3(v.x * dt, v.y * dt, 0);
            if ((constraints & RigidbodyConstraints2D.FreezeRotation) == 0 && angularVelocity != 0) transform.Rotate(0, 0, angularVelocity * dt);
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>Every live 2D collider whose bounds hold the ray's origin (x, y), nearest to the camera (smallest z) first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity)
        {
            var hits = new List<RaycastHit2D>();
            var p = new Vector2(ray.origin.x, ray.origin.y);
            foreach (var c in Colliders())
                if (c.OverlapPoint(p)) hits.Add(new RaycastHit2D { collider = c, point = p });
            hits.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
            return hits.ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (var c in Colliders()) if (c.OverlapPoint(point)) return c;
            return null;
        }

        static List<Collider2D> Colliders()
        {
            Collider2D.all.RemoveAll(c => c.destroyed);
            return Collider2D.all.FindAll(c => c.Live);
        }

        /// <summary>One physics step: moves dynamic bodies, then sends OnTriggerEnter2D/Stay2D/Exit2D for trigger pairs whose bounds overlap.</summary>
        internal static void Simulate(float dt)
        {
            Rigidbody2D.all.RemoveAll(b => b.destroyed);
            foreach (var b in Rigidbody2D.all.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset) b.Simulate(dt);

            var cols = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    Bounds x = a.bounds, y = b.bounds;
                    if (Math.Abs(x.center.x - y.center.x) * 2 <= x.size.x + y.size.x && Math.Abs(x.center.y - y.center.y) * 2 <= x.size.y + y.size.y)
                        now.Add((a, b));
                }
            foreach (var pair in now) Notify(pair, touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in touching) if (!now.Contains(pair)) Notify(pair, "OnTriggerExit2D");
            touching = now;
        }

        static void Notify((Collider2D a, Collider2D b) pair, string message)
        {
            Send(pair.a, pair.b, message);
            Send(pair.b, pair.a, message);
        }

        static void Send(Collider2D to, Collider2D other, string message)
        {
            if (to.destroyed || !to.gameObject.activeInHierarchy) return;
            foreach (var c in to.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Send(mb, message, other);
        }
    }
}
