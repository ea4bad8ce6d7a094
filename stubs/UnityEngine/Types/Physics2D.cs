// Stand-in for Unity's 2D physics components: they hold state; no physics is simulated.
using System;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public bool simulated { get; set; } = true;
        public RigidbodyConstraints2D constraints { get; set; }
        public float mass { get; set; } = 1f;
        public Vector2 velocity { get; set; }

        // A force changes the velocity as one physics step would; nothing moves.
        public void AddForce(Vector2 force)
        {
            if (!simulated || mass <= 0f) return;
            Vector2 dv = force / mass * Time.fixedDeltaTime;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) dv.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) dv.y = 0f;
            velocity += dv;
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D { }

    public class Joint2D : Behaviour { }

    public class HingeJoint2D : Joint2D { }

    // What OnCollisionEnter2D receives; no collision ever happens here.
    public class Collision2D
    {
    }
}
