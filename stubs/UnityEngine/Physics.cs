// Stand-in for the Unity engine (not the engine itself): it simulates no physics. The wheels, bodies
// and colliders hold what the scripts and the host set, and a ray meets the plane colliders.
namespace UnityEngine
{
    public class WheelCollider : Component
    {
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }

        /// <summary>Degrees; positive turns right.</summary>
        public float steerAngle { get; set; }
        public float radius { get; set; } = 0.5f;

        /// <summary>Read by the scripts; the host, standing in for physics, sets it.</summary>
        public float rpm { get; set; }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
    }

    public class MeshCollider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
    }

    public struct LayerMask
    {
        int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public static class Physics
    {
        /// <summary>
        /// Nearest hit on an enabled plane collider whose object's layer bit is set in layerMask.
        /// Each plane is the 10 x 10 square y = 0 of its object's local space.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            float nearest = maxDistance;
            Vector3 unit = Vector3.Normalize(direction);
            foreach (GameObject candidate in PlayerLoop.gameObjects)
            {
                MeshCollider collider = candidate.GetComponent<MeshCollider>();
                if (collider == null || !collider.enabled || (layerMask & (1 << candidate.layer)) == 0)
                {
                    continue;
                }
                Matrix4x4 toLocal = candidate.transform.worldToLocalMatrix;
                Vector3 localOrigin = toLocal.MultiplyPoint(origin);
                Vector3 localDirection = toLocal * unit;
                if (localDirection.y == 0)
                {
                    continue;
                }
                float distance = -localOrigin.y / localDirection.y;
                Vector3 local = localOrigin + localDirection * distance;
                if (distance >= 0 && distance <= nearest && Mathf.Abs(local.x) <= 5 && Mathf.Abs(local.z) <= 5)
                {
                    nearest = distance;
                    hitInfo.point = origin + unit * distance;
                    hit = true;
                }
            }
            return hit;
        }
    }
}
