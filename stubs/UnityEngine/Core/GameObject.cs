// Stand-in for UnityEngine.GameObject (Unity engine): a named object in a scene holding components,
// with active state, tag, layer and component lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        private Transform _transform;
        internal int _sceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false, components)
        {
        }

        private GameObject(string name, bool rect, Type[] components)
        {
            this.name = name;
            _sceneHandle = Engine.ActiveSceneHandle;
            bool wantsRect = components.Any(t => t == typeof(RectTransform));
            _transform = (Transform)AddComponentInternal(wantsRect ? typeof(RectTransform) : typeof(Transform), false);
            foreach (var type in components)
            {
                if (type != typeof(Transform) && type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf)
                {
                    return false;
                }
                var parent = _transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Any string is accepted here, while Unity throws a UnityException when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is stored in this stub, whereas Unity accepts only layers 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        public Scene scene => Engine.SceneByHandle(_sceneHandle);

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive)
            {
                Engine.OnHierarchyActiveChanged(this, nowActive);
            }
        }

        internal void MoveToScene(int handle)
        {
            _sceneHandle = handle;
            foreach (Transform child in _transform)
            {
                child.gameObject.MoveToScene(handle);
            }
        }

        internal Component AddComponentInternal(Type type, bool runLifecycle)
        {
            Component component = Engine.CreateComponent(type, this);
            _components.Add(component);
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                _transform = (Transform)component;
            }
            if (runLifecycle)
            {
                foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (GetComponent(require.m_Type0) == null)
                    {
                        AddComponent(require.m_Type0);
                    }
                }
                Engine.OnComponentAdded(component);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
            {
                var old = _transform;
                var rect = (RectTransform)AddComponentInternal(typeof(RectTransform), false);
                rect.CopyFrom(old);
                _components.Remove(old);
                old._destroyed = true;
                return rect;
            }
            // Attributes such as DisallowMultipleComponent are not checked here, so a second
            // instance is always added, whereas Unity logs an error and returns null.
            return AddComponentInternal(componentType, true);
        }

        internal IEnumerable<Component> LiveComponents => _components.Where(c => !c._destroyed && !c._destroyPending);

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return LiveComponents.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public Component GetComponent(string type)
        {
            return LiveComponents.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>()
        {
            return LiveComponents.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        internal IEnumerable<object> GetComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (var c in LiveComponents.Where(type.IsInstanceOfType))
            {
                yield return c;
            }
            foreach (Transform child in _transform)
            {
                foreach (var c in child.gameObject.GetComponentsInChildren(type, includeInactive))
                {
                    yield return c;
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            for (var t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    results.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return results.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        /// <summary>
        /// The options argument is ignored: when no component has the method, Unity logs an error
        /// under RequireReceiver, while this stub does nothing.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in LiveComponents.OfType<MonoBehaviour>().ToList())
            {
                Engine.SendMessageTo(c, methodName, value);
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                var root = Engine.AllGameObjects(false).FirstOrDefault(g => g.transform.parent == null && g.name == parts[0]);
                if (root == null)
                {
                    return null;
                }
                var found = root.transform.Find(string.Join("/", parts.Skip(1)));
                return parts.Length == 1 ? root : found?.gameObject;
            }
            return Engine.AllGameObjects(false).FirstOrDefault(g => g.name == name);
        }

        /// <summary>
        /// A tag that is not defined gives null here, and an empty array in FindGameObjectsWithTag,
        /// unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.AllGameObjects(false).FirstOrDefault(g => g.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.AllGameObjects(false).Where(g => g.tag == tag).ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
