// Stand-in for the Unity engine (not Unity): transforms, bodies, colliders and renderers, only the members the scripts call.
using System.Linq;

namespace UnityEngine
{
    // No hierarchy: parent stays null and the local pose and scale are the world ones.
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale => localScale;
        public Transform parent => null;

        public Vector3 localPosition
        {
            get => position;
            set => position = value;
        }

        public Quaternion localRotation
        {
            get => rotation;
            set => rotation = value;
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(point, lossyScale);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            this.localRotation = localRotation;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    // Axis-aligned box that follows its transform's position and scale.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds =>
            new Bounds(transform.position + Vector3.Scale(center, transform.lossyScale), Vector3.Scale(size, transform.lossyScale));
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Visible whenever enabled in this stub, while Unity reports true only when some camera
        /// renders it.
        /// </summary>
        public bool isVisible => enabled;
        public Material material { get; set; }
    }

    public class Material
    {
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        // A blank texture: no pixels are kept.
        public Texture2D(int width, int height) { }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public static class Physics
    {
        // The box is taken axis-aligned: orientation is not applied.
        public static bool CheckBox(
            Vector3 center,
            Vector3 halfExtents,
            Quaternion orientation,
            int layerMask,
            QueryTriggerInteraction queryTriggerInteraction
        )
        {
            Bounds box = new Bounds(center, halfExtents * 2f);
            // UseGlobal skips triggers here just as Ignore does, while Unity then follows
            // Physics.queriesHitTriggers, which is true by default.
            return Engine.Components<Collider>().Any(collider =>
                (layerMask & (1 << collider.gameObject.layer)) != 0
                && (!collider.isTrigger || queryTriggerInteraction == QueryTriggerInteraction.Collide)
                && collider.bounds.Intersects(box));
        }
    }
}
