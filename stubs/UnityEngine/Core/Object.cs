// Stand-in for UnityEngine.Object (Unity engine): base of every engine object, with Unity's null semantics
// (a destroyed object compares equal to null), instance ids, Instantiate, Destroy and the scene-wide finds.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_nextId = 1;
        private readonly int _instanceId;
        private string _name;
        internal bool _destroyed;
        internal bool _destroyPending;

        public Object()
        {
            _instanceId = s_nextId++;
            Engine.Track(this);
        }

        public virtual string name
        {
            get { return _name ?? string.Empty; }
            set { _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o._destroyed;
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && _destroyed;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
            {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj._destroyed)
            {
                return;
            }
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.MoveToScene(Engine.DontDestroyScene);
            }
        }

        /// <summary>
        /// This stub lacks Unity's overloads that take a parent with worldPositionStays, or a
        /// position and rotation together with a parent.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original, null, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, null, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectOfType<T>(false);
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return Engine.FindObjects(typeof(T), includeInactive).OfType<T>().FirstOrDefault();
        }

        public static Object FindObjectOfType(Type type)
        {
            return Engine.FindObjects(type, false).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return Engine.FindObjects(typeof(T), includeInactive).OfType<T>().ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    /// <summary>
    /// Only None exists here; Unity also has InstanceID, so FindObjectsByType cannot be asked for
    /// sorted results.
    /// </summary>
    public enum FindObjectsSortMode
    {
        None
    }

    /// <summary>
    /// Only some of Unity's flags are declared, and there is no named None, though the values match
    /// Unity's for the members shown.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
