// Stand-in for Unity's 2D physics (the engine can't be had here): colliders and bodies are data holders; nothing is
// simulated, so a ray hits nothing and no collision messages are sent.
namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => default;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
    }

    public class Collision2D
    {
        public Rigidbody2D rigidbody { get; internal set; }
    }

    public class Rigidbody2D : Component
    {
        private float angle;

        public bool isKinematic { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => angle;
            set
            {
                angle = value;
                transform.rotation = Quaternion.Euler(0f, 0f, value);
            }
        }

        /// <summary>
        /// The rotation and the transform change at once here; in Unity MoveRotation takes effect
        /// during the next physics update.
        /// </summary>
        public void MoveRotation(float angle) => rotation = angle;
    }
}
