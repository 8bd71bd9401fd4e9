// Stand-in for Unity's UnityEngine.Object, GameObject, Component, MonoBehaviour, Transform and
// RectTransform: a plain object hierarchy with Unity's null rule (a destroyed object equals null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;
        private string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        internal virtual bool IsDestroyed => _destroyed;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>A live component of type T whose GameObject is active in the hierarchy, or null.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                T found = go.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// This marks the object destroyed at once, so it equals null straight away, whereas Unity
        /// defers destruction until after the current frame's update loop. A destroyed component
        /// also stays in its GameObject's list here, where Unity removes it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
                return;
            obj._destroyed = true;
            if (obj is GameObject go)
            {
                GameObject.Live.Remove(go);
                foreach (Transform child in go.transform.Children.ToArray())
                    Destroy(child.gameObject);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Attach((Component)Activator.CreateInstance(transformType));
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                Attach((Component)Activator.CreateInstance(t));
            Live.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This only sets the flag. Unity would also call OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            _activeSelf = value;
        }

        private Component Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            found.AddRange(go._components.OfType<T>());
            foreach (Transform child in go.transform.Children)
                Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal override bool IsDestroyed => base.IsDestroyed || gameObject == null;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
            }
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent)
                    return true;
            return false;
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }
}
