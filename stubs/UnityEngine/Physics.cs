// Stand-in for the Unity engine, not the engine itself: a perspective camera's rays and ray casts
// against axis-aligned box colliders in the scene. There is no physics simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component { }

    /// <summary>An axis-aligned box of the given size centred on its transform.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1.0f, 1.0f, 1.0f);

        /// <summary>Distance along the ray to where it enters the box; a ray starting inside misses.</summary>
        internal bool Raycast(Ray ray, out float distance)
        {
            Vector3 low = transform.position - size / 2.0f;
            Vector3 high = transform.position + size / 2.0f;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float t1 = (low[i] - ray.origin[i]) / ray.direction[i];
                float t2 = (high[i] - ray.origin[i]) / ray.direction[i];
                if (float.IsNaN(t1) || float.IsNaN(t2)) continue;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near >= 0.0f && near <= far;
        }
    }

    public static class Physics
    {
        /// <summary>Every collider in the scene that the ray enters, in scene order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject obj in Engine.scene)
            {
                foreach (Component component in obj.components)
                {
                    if (component is BoxCollider box && box.Raycast(ray, out float distance))
                    {
                        hits.Add(new RaycastHit { point = ray.origin + ray.direction * distance, distance = distance, collider = box });
                    }
                }
            }
            return hits.ToArray();
        }
    }

    /// <summary>A perspective camera with a fixed 60 degree vertical field and a 16:9 frame.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        /// <summary>Viewport (0, 0) is the bottom left of the frame and (1, 1) the top right.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float height = MathF.Tan(30.0f * Mathf.Deg2Rad);
            Vector3 direction = new Vector3((2.0f * position.x - 1.0f) * height * 16.0f / 9.0f, (2.0f * position.y - 1.0f) * height, 1.0f);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }
}
