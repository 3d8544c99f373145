// Stand-in for the Unity engine's Instantiate: copies an object (a GameObject with its children and components,
// or an asset) the way the engine copies serialized data, with references inside the copy pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(), IsStubType(original.GetType()));
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    SendMessageTo(copy, "Awake", null);
                    SendMessageTo(copy, "OnEnable", null);
                }
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            s_buildDepth++;
            GameObject root;
            try
            {
                root = CloneHierarchy(sourceGo, map);
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component source && !(source is Transform))
                    {
                        CopyFields(source, pair.Value, map, IsStubType(source.GetType()));
                    }
                }
                root.name = sourceGo.name + "(Clone)";
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                if (position.HasValue)
                {
                    root.transform.position = position.Value;
                }
                if (rotation.HasValue)
                {
                    root.transform.rotation = rotation.Value;
                }
            }
            finally
            {
                s_buildDepth--;
            }
            if (s_buildDepth == 0)
            {
                var deferred = s_deferred.ToArray();
                s_deferred.Clear();
                foreach (var behaviour in deferred)
                {
                    if (!behaviour._destroyed && behaviour.gameObject.activeInHierarchy && !IsAsset(behaviour.gameObject))
                    {
                        Wake(behaviour);
                    }
                }
            }
            return original is Component c ? (Object)map[c] : root;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            int previous = s_creationScene;
            if (IsAsset(source) || source._sceneHandle == DontDestroySceneHandleValue)
            {
                s_creationScene = s_activeScene;
            }
            GameObject copy;
            try
            {
                copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            }
            finally
            {
                s_creationScene = previous;
            }
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform sourceRect)
            {
                ((RectTransform)copy.transform).CopyLayout(sourceRect);
            }
            copy.SetActive(source.activeSelf);
            foreach (var component in source.LiveComponents.ToList())
            {
                if (component is Transform)
                {
                    continue;
                }
                var clone = copy.AddComponentInternal(component.GetType(), false);
                map[component] = clone;
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)clone).SetEnabledSilently(behaviour.enabled);
                }
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            foreach (var component in copy._components.ToList())
            {
                OnComponentAdded(component);
            }
            return copy;
        }

        private static bool IsStubType(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        private static readonly HashSet<Type> s_engineBaseTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform), typeof(ScriptableObject)
        };

        private static void CopyFields(object source, object target, Dictionary<object, object> map, bool allFields)
        {
            for (var type = source.GetType(); type != null && !s_engineBaseTypes.Contains(type) && type != typeof(object); type = type.BaseType)
            {
                bool stubType = IsStubType(type);
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly && !stubType)
                    {
                        continue;
                    }
                    if (!(allFields || stubType) && !SerializationRules.IsSerialized(field))
                    {
                        continue;
                    }
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), map, stubType));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, bool shallowOthers)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object unityObject)
            {
                return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || typeof(Delegate).IsAssignableFrom(type))
            {
                return value;
            }
            if (value is Array array)
            {
                var element = type.GetElementType();
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, shallowOthers), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0]))
                {
                    return Activator.CreateInstance(type);
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, map, shallowOthers));
                }
                return list;
            }
            // Structs come back as they are, so a list or array inside a serializable struct stays
            // shared between the source and the copy, whereas Unity's Instantiate gives the copy
            // its own.
            if (type.IsValueType)
            {
                return value;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                if (map.TryGetValue(value, out var done))
                {
                    return done;
                }
                var copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                CopyFields(value, copy, map, IsStubType(type));
                return copy;
            }
            return shallowOthers ? value : null;
        }
    }
}
