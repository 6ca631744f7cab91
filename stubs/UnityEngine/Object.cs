// Stand-in for the Unity engine (not the engine's code): objects, components and transforms, with
// only the members that the game's scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// A component passed here is copied field by field without its GameObject, unlike Unity,
        /// which clones the component's whole GameObject and returns the copy's component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>A GameObject is copied with its children and components; anything else field by field.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            original is GameObject go ? (T)(Object)Engine.Clone(go, parent) : (T)original.MemberwiseClone();

        /// <summary>Takes effect at the end of the frame; an asset such as a material holds nothing to free here.</summary>
        public static void Destroy(Object obj)
        {
            // Destroying a component, or anything but a GameObject, does nothing here, unlike
            // Unity, which removes a destroyed component from its object.
            if (obj is GameObject o) Engine.Destroy(o);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true, destroyed, asset;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Register(this);
        }

        public Transform transform { get; }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            Engine.AwakeIfRunning(this);
            return component;
        }

        /// <summary>An object first activated here gets its Awake now.</summary>
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is called on a change, unlike Unity, which calls them on
            // the object's behaviours.
            activeSelf = value;
            Engine.AwakeIfRunning(this);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Searches this object, then its active children depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            foreach (Transform child in transform)
            {
                if (found != null) break;
                if (child.gameObject.activeInHierarchy) found = child.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPosition;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        Vector3 lossyScale => parent == null ? localScale : Scale(parent.lossyScale, localScale, 1);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Scale(parent.lossyScale, localPosition, 1);
            set => localPosition = parent == null ? value : Scale(parent.lossyScale, Quaternion.Inverse(parent.rotation) * (value - parent.position), -1);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        static Vector3 Scale(Vector3 s, Vector3 v, int power) =>
            new Vector3(v.x * MathF.Pow(s.x, power), v.y * MathF.Pow(s.y, power), v.z * MathF.Pow(s.z, power));

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            localScale = parent == null ? worldScale : Scale(parent.lossyScale, worldScale, -1);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo) =>
            rotation = relativeTo == Space.World ? Quaternion.AngleAxis(angle, axis) * rotation : rotation * Quaternion.AngleAxis(angle, axis);

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
