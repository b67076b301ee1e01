// Stand-in for the Unity engine (not the engine itself): objects, components and the transform
// hierarchy that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Plane
    }

    public enum Space
    {
        Self
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Deferred to the end of the frame; a GameObject goes with its children.</summary>
        public static void Destroy(Object obj)
        {
            // The class overloads no ==, so an object already removed still counts as not null,
            // unlike Unity, where a destroyed object equals null. A Component queued here is never
            // removed, since the frame's removal acts only on GameObjects, whereas Unity removes
            // the component.
            if (obj != null)
            {
                PlayerLoop.pendingDestroys.Add(obj);
            }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            PlayerLoop.gameObjects.Add(this);
        }

        public int layer { get; set; }
        public Transform transform { get; }

        /// <summary>A Plane is a 10 x 10 square in its local XZ plane, facing local +y, with an enabled MeshCollider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unity's plane also gets a MeshFilter, a MeshRenderer and a mesh, but here it gets
            // only the collider, which Physics.Raycast treats as the 10 x 10 square.
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshCollider>();
            return primitive;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Attach(new T());
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>This object's components first, then its children's, depth first in order.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform node, List<T> found)
        {
            foreach (Component component in node.gameObject.components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            foreach (Transform child in node.children)
            {
                Collect(child, found);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parent;

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint(localPosition); }
            set { localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : Quaternion.Multiply(parent.rotation, localRotation); }
            set { localRotation = parent == null ? value : Quaternion.Multiply(parent.rotation.inverse, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : Matrix4x4.Multiply(parent.localToWorldMatrix, local);
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return worldToLocalMatrix.MultiplyPoint(point);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation.Rotate(direction);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        /// <summary>Local +z at the point, local +y as near world up as it can be.</summary>
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 forward = worldPosition - position;
            if (forward.sqrMagnitude > 0)
            {
                rotation = Quaternion.LookRotation(forward, Vector3.up);
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            localRotation = Quaternion.Multiply(localRotation, Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle)));
        }

        /// <summary>Keeps the world position and rotation.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }
    }
}
