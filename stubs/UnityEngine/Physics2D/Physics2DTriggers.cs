// Stand-in for the Unity engine (UnityEngine): Physics2D's trigger messages. After each FixedUpdate pass the engine
// loop's physics step finds the pairs of enabled colliders that overlap where at least one is a trigger, and sends
// OnTriggerEnter2D when a pair starts touching and OnTriggerExit2D when it stops (or a collider goes away), to the
// GameObjects of both (and of each one's Rigidbody2D, when that is on another object), each told the other collider.
// Colliders on one object or one hierarchy branch (one body) don't pair.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static bool registered;

        // Hooked into the engine loop when the first collider is made.
        internal static void RegisterStep()
        {
            if (registered) return;
            registered = true;
            EngineLoop.PhysicsStep += StepTriggers;
            EngineLoop.OnReset += () => touching.Clear();
        }

        internal static void StepTriggers()
        {
            var live = new List<Collider2D>(LiveColliders());
            var boxes = new List<Bounds>(live.Count);
            foreach (var c in live) boxes.Add(c.bounds);

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Bounds p = boxes[i], q = boxes[j];
                    if (p.min.x > q.max.x || q.min.x > p.max.x || p.min.y > q.max.y || q.min.y > p.max.y) continue;
                    if (a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform)) continue;
                    if (!CollidersOverlap(a.WorldShapes(), b.WorldShapes())) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }

            var previous = touching;
            touching = now;
            foreach (var pair in previous)
                if (!now.Contains(pair)) Send(pair, "OnTriggerExit2D");
            foreach (var pair in now)
                if (!previous.Contains(pair)) Send(pair, "OnTriggerEnter2D");
        }

        private static void Send((Collider2D a, Collider2D b) pair, string message)
        {
            if (pair.a && pair.b)
            {
                Tell(pair.a, message, pair.b);
                if (pair.a && pair.b) Tell(pair.b, message, pair.a);
            }
            else if (pair.a && pair.a.gameObject) Tell(pair.a, message, pair.b);
            else if (pair.b && pair.b.gameObject) Tell(pair.b, message, pair.a);
        }

        private static void Tell(Collider2D collider, string message, Collider2D other)
        {
            Rigidbody2D body = collider.attachedRigidbody;
            collider.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (body && body.gameObject != collider.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
