// Stand-in for UnityEngine.Rendering.VolumeComponent (Unity engine): a set of volume parameters on a profile.
// `parameters` are its VolumeParameter fields, found by reflection.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        public IReadOnlyList<VolumeParameter> parameters
        {
            get
            {
                return GetType()
                    .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType))
                    .Select(f => (VolumeParameter)f.GetValue(this))
                    .Where(p => p != null)
                    .ToList();
            }
        }

        public void SetAllOverridesTo(bool state)
        {
            foreach (var parameter in parameters)
            {
                parameter.overrideState = state;
            }
        }
    }
}
