// Stand-in for the Unity engine: box colliders (axis-aligned), raycasts, the camera and the
// character controller.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal Vector3 Center => transform.position + Vector3.Scale(transform.lossyScale, center);
        /// <summary>
        /// Half-extents ignore the transform's rotation, so boxes stay axis-aligned, unlike Unity's
        /// box colliders, which turn with their object.
        /// </summary>
        private Vector3 Half
        {
            get
            {
                var s = Vector3.Scale(transform.lossyScale, size);
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) / 2;
            }
        }
        internal Vector3 Min => Center - Half;
        internal Vector3 Max => Center + Half;

        internal bool Overlaps(BoxCollider other)
        {
            Vector3 min = Min, max = Max, otherMin = other.Min, otherMax = other.Max;
            return Enumerable.Range(0, 3).All(i => min[i] <= otherMax[i] && max[i] >= otherMin[i]);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest active box collider on the ray.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            var best = float.MaxValue;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                Vector3 min = box.Min, max = box.Max;
                float near = 0, far = float.MaxValue;
                for (var i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(ray.direction[i]) < 1e-9f)
                    {
                        if (ray.origin[i] < min[i] || ray.origin[i] > max[i])
                            near = float.MaxValue;
                        continue;
                    }
                    var t1 = (min[i] - ray.origin[i]) / ray.direction[i];
                    var t2 = (max[i] - ray.origin[i]) / ray.direction[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray starting inside a box hits it at distance 0, whereas Unity ignores
                // colliders that contain the origin; hitInfo gets only the collider, not a point
                // or a distance.
                if (near <= far && near < best)
                {
                    best = near;
                    hitInfo = new RaycastHit { collider = box };
                }
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>
    /// A perspective camera on a 1920 x 1080 screen.
    /// </summary>
    public class Camera : Behaviour
    {
        private const float Width = 1920, Height = 1080;

        public float fieldOfView { get; set; } = 60;
        public float orthographicSize { get; set; } = 5;

        /// <summary>
        /// The first active camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(r => r.CompareTag("MainCamera"));

        private float Tan => (float)Math.Tan(fieldOfView * Math.PI / 360) / (Height / 2);

        public Ray ScreenPointToRay(Vector3 pos) =>
            new Ray(transform.position, transform.rotation * new Vector3((pos.x - Width / 2) * Tan, (pos.y - Height / 2) * Tan, 1));

        public Vector3 WorldToScreenPoint(Vector3 pos)
        {
            var p = Quaternion.Inverse(transform.rotation) * (pos - transform.position);
            return new Vector3(Width / 2 + p.x / p.z / Tan, Height / 2 + p.y / p.z / Tan, p.z);
        }
    }

    public class CharacterController : Component
    {
        /// <summary>
        /// Adds the motion with no collision check, unlike Unity's controller.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }
}
