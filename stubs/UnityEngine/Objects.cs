// Stand-in for the Unity engine: scene objects, components, transforms and the MonoBehaviour
// base class. Lifecycle calls are made by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        private string _name;
        /// <summary>
        /// Only a flag: a destroyed object still differs from null here, whereas Unity's overloaded
        /// == treats it as null.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        /// <summary>
        /// A deep copy of the object and its children, named with "(Clone)"; events start empty.
        /// </summary>
        public static GameObject Instantiate(GameObject original) => Engine.Clone(original);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = Engine.Clone(original);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        /// <summary>
        /// The object goes at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.destroyQueue.Add((GameObject)obj);

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : class =>
            Engine.SceneObjects(includeInactive).SelectMany(r => r.components).OfType<T>().ToArray();

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isAsset;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.roots.Add(this);
            foreach (var type in components.Where(r => !typeof(Transform).IsAssignableFrom(r)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            var before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy)
            {
                Engine.Activate(this, !before);
            }
        }

        /// <summary>
        /// Stand-in only: takes the object out of the scene, as a prefab or an asset is.
        /// </summary>
        public void MarkAsAsset()
        {
            isAsset = true;
            Engine.roots.Remove(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public Component AddComponent(Type componentType)
        {
            var component = Attach((Component)Activator.CreateInstance(componentType, true));
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                Engine.Enable(behaviour);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Searches inactive children as well, whereas Unity's default returns only components on
        /// active objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(r => r.gameObject.GetComponentInChildren<T>()).FirstOrDefault(r => r != null);

        /// <summary>
        /// A tag that is not defined gives an empty array here, whereas Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects(false).Where(r => r.CompareTag(tag)).ToArray();

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();

        /// <summary>
        /// A shallow copy: collections and references into the copied hierarchy stay shared with
        /// the original, whereas Unity points such references at the copies.
        /// </summary>
        internal virtual Component CloneTo(GameObject target) => target.Attach((Component)MemberwiseClone());
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>
        /// Calls the method after the delay and then at the rate, in seconds of game time.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.repeating.Add(new Engine.Repeating { Behaviour = this, Method = methodName, Next = Time.time + time, Rate = repeatRate });

        internal override Component CloneTo(GameObject target)
        {
            var clone = (MonoBehaviour)base.CloneTo(target);
            clone.awoken = clone.started = false;
            return clone;
        }
    }

    /// <summary>
    /// Children in order; rotation and scale of the parents apply to the world position.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            // Ignores the parents' scale, so setting (1,0,0) under an unrotated parent at the
            // origin with scale 2 reads back as (2,0,0); Unity accounts for scale.
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>
        /// The local position, rotation and scale are kept.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            // Unity's one-argument SetParent keeps the world position instead, adjusting the local
            // values.
            if (parent != null)
                parent.children.Remove(this);
            else
                Engine.roots.Remove(gameObject);
            parent = newParent;
            if (parent != null)
                parent.children.Add(this);
            else if (!gameObject.isAsset)
                Engine.roots.Add(gameObject);
        }
    }

    public class RectTransform : Transform
    {
    }
}
