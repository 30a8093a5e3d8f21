// Stand-in for the engine's 2D physics: gravity on simulated bodies, overlap contacts with no
// bounces (bodies pass through), and point hits. Boxes stay upright whatever the turn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public bool simulated = true;
        public Vector2 velocity;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>The shape as a box of half size half, grown by radius.</summary>
        internal abstract (Vector2 centre, Vector2 half, float radius) Shape();

        internal static bool Overlap((Vector2 centre, Vector2 half, float radius) a, (Vector2 centre, Vector2 half, float radius) b)
        {
            float dx = Math.Max(0, Math.Abs(a.centre.x - b.centre.x) - a.half.x - b.half.x);
            float dy = Math.Max(0, Math.Abs(a.centre.y - b.centre.y) - a.half.y - b.half.y);
            return dx * dx + dy * dy <= (a.radius + b.radius) * (a.radius + b.radius);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override (Vector2, Vector2, float) Shape() =>
            (transform.position, new Vector2(Math.Abs(size.x * transform.localScale.x) / 2, Math.Abs(size.y * transform.localScale.y) / 2), 0);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override (Vector2, Vector2, float) Shape() => (transform.position, Vector2.zero, radius * Math.Abs(transform.localScale.x));
    }

    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>With a zero direction: the collider that contains the point, if any.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) =>
            new RaycastHit2D { collider = Colliders().LastOrDefault(c => Collider2D.Overlap(c.Shape(), (origin, Vector2.zero, 0))) };

        static Collider2D[] Colliders() => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();

        /// <summary>
        /// Moves simulated bodies, then tells a body's scripts of each collider it starts to overlap:
        /// OnTriggerEnter2D where either is a trigger, else OnCollisionEnter2D.
        /// </summary>
        internal static void Step()
        {
            var bodies = Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.simulated).ToList();
            foreach (var body in bodies)
            {
                body.velocity += gravity * Time.deltaTime;
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
            }
            var now = new HashSet<(Collider2D, Collider2D)>();
            var all = Colliders();
            foreach (var body in bodies)
                foreach (var own in all.Where(c => c.gameObject == body.gameObject))
                    foreach (var other in all.Where(c => c.gameObject != body.gameObject && Collider2D.Overlap(own.Shape(), c.Shape())))
                    {
                        now.Add((own, other));
                        if (touching.Contains((own, other))) continue;
                        foreach (var script in body.gameObject.components.OfType<MonoBehaviour>().ToList())
                        {
                            if (own.isTrigger || other.isTrigger) Engine.Send(script, "OnTriggerEnter2D", other);
                            else Engine.Send(script, "OnCollisionEnter2D", new Collision2D { collider = other });
                        }
                    }
            touching = now;
        }
    }
}
