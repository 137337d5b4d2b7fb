// Stand-in for the engine's physics: sphere colliders, ray and sphere queries, and a plain step
// that moves bodies by their velocity under gravity over a floor at y = 0. Joints hold nothing.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider;
        public float distance;

        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// The nearest collider the ray enters within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                Vector3 oc = ray.origin - c.transform.position;
                float b = Vector3.Dot(oc, ray.direction);
                float disc = b * b - (oc.sqrMagnitude - c.radius * c.radius);
                if (disc < 0f) continue;
                float root = Mathf.Sqrt(disc);
                float t = -b - root;
                // A ray starting inside the sphere hits it where it leaves.
                if (t < 0f) t = -b + root;
                if (t < 0f || t > maxDistance || (found && t >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { collider = c, distance = t };
                found = true;
            }
            return found;
        }

        public static Il2CppReferenceArray<Collider> OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                float reach = radius + c.radius;
                if ((c.transform.position - position).sqrMagnitude <= reach * reach) found.Add(c);
            }
            return new Il2CppReferenceArray<Collider>(found.ToArray());
        }

        /// <summary>
        /// Moves each active body by its velocity; a body reaching the floor rests on it.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.useGravity) rb.velocity = rb.velocity + gravity * step;
                Vector3 p = rb.position + rb.velocity * step;
                Collider c = rb.GetComponent<Collider>();
                float bottom = c != null ? c.radius : 0f;
                if (p.y < bottom)
                {
                    p.y = bottom;
                    rb.velocity = Vector3.zero;
                }
                rb.position = p;
            }
        }
    }
}
