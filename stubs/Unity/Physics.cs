// Stand-in for the Unity engine (UnityEngine.Physics, RaycastHit, LayerMask, colliders, Rigidbody): one flat
// ground at y = 0 on the world layer (Physics.worldLayer) that rays meet, for the mod's calls; not the engine.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        // Stand-in only: the layer of the ground (the game's world layer).
        public const int worldLayer = 11;

        static BoxCollider groundCollider;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -30f, 0f);

        // Stand-in only: the ground's collider, a thin box under y = 0 on the world layer, made on first use.
        public static Collider ground
        {
            get
            {
                if (!groundCollider)
                {
                    var g = new GameObject("Ground") { layer = worldLayer };
                    groundCollider = g.AddComponent<BoxCollider>();
                    groundCollider.center = new Vector3(0f, -0.5f, 0f);
                    groundCollider.size = new Vector3(10000f, 1f, 10000f);
                }
                return groundCollider;
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Meets the ground from above only: a ray starting under it is inside it, and Unity's rays don't hit
        // a collider they start in.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            direction = direction.normalized;
            if ((layerMask & (1 << worldLayer)) == 0 || direction.y >= 0f || origin.y < 0f) return false;
            float distance = origin.y / -direction.y;
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = origin + direction * distance, normal = Vector3.up, distance = distance, collider = ground };
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The world-space box around the collider's local box.
        public Bounds bounds => LocalBounds().Transformed(transform.localToWorldMatrix);

        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBounds() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Bounds LocalBounds() => new Bounds(center, Vector3.one * (2f * radius));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // The axis the capsule runs along: 0 x, 1 y, 2 z.
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds()
        {
            Vector3 size = Vector3.one * (2f * radius);
            float length = Mathf.Max(height, 2f * radius);
            if (direction == 0) size.x = length;
            else if (direction == 1) size.y = length;
            else size.z = length;
            return new Bounds(center, size);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }
}
