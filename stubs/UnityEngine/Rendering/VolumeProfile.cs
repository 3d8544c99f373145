// Stand-in for UnityEngine.Rendering.VolumeProfile (Unity engine): a list of volume components, one per type,
// with TryGet/Add/Has/Remove.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool isDirty { get; set; }

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>())
            {
                throw new InvalidOperationException("Component already exists in the volume profile.");
            }
            var component = CreateInstance<T>();
            component.name = typeof(T).Name;
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            isDirty = true;
            return component;
        }

        public bool Has<T>() where T : VolumeComponent
        {
            return Has(typeof(T));
        }

        public bool Has(Type type)
        {
            foreach (var component in components)
            {
                if (component != null && component.GetType() == type)
                {
                    return true;
                }
            }
            return false;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var candidate in components)
            {
                if (candidate != null && candidate.GetType() == typeof(T))
                {
                    component = (T)candidate;
                    return true;
                }
            }
            component = null;
            return false;
        }

        public void Remove<T>() where T : VolumeComponent
        {
            components.RemoveAll(c => c != null && c.GetType() == typeof(T));
            isDirty = true;
        }

        /// <summary>A copy with copies of its components (what Volume.profile makes from the shared profile).</summary>
        internal VolumeProfile CloneWithComponents()
        {
            var copy = CreateInstance<VolumeProfile>();
            copy.name = name + " (Instance)";
            foreach (var component in components)
            {
                copy.components.Add(component != null ? Instantiate(component) : null);
            }
            return copy;
        }
    }
}
