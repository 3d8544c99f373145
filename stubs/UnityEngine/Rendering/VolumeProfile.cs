// Stand-in for UnityEngine.Rendering.VolumeProfile (Unity engine): a list of volume components, one per type,
// with Add and TryGet.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> _components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent
        {
            var component = CreateInstance<T>();
            component.name = typeof(T).Name;
            _components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var candidate in _components)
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

        /// <summary>A copy with copies of its components (what Volume.profile makes from the shared profile).</summary>
        internal VolumeProfile CloneWithComponents()
        {
            var copy = CreateInstance<VolumeProfile>();
            foreach (var component in _components)
            {
                copy._components.Add(component != null ? Instantiate(component) : null);
            }
            return copy;
        }
    }
}
