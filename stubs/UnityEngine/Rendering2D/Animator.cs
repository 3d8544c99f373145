// Stand-in for UnityEngine.Animator (Unity engine): no animation is evaluated. It keeps parameter values by hash
// (its `parameters` are every one set so far, typed by how it was set), records the state Play/CrossFade ask for,
// and holds its speed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> s_hashNames = new Dictionary<int, string>();

        private readonly Dictionary<int, AnimatorControllerParameter> _parameters = new Dictionary<int, AnimatorControllerParameter>();
        private string _currentStateName;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        public int layerCount => runtimeAnimatorController != null ? Math.Max(1, runtimeAnimatorController.layerCount) : 0;

        public AnimatorControllerParameter[] parameters => _parameters.Values.ToArray();

        /// <summary>Name-stable hash (FNV-1a over the UTF-16 code units).</summary>
        public static int StringToHash(string name)
        {
            name ??= string.Empty;
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                int result = (int)hash;
                s_hashNames[result] = name;
                return result;
            }
        }

        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public bool GetBool(string name) => _parameters.TryGetValue(StringToHash(name), out var parameter) && parameter.Value != 0f;

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);

        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);

        /// <summary>Triggers stay set until ResetTrigger (nothing consumes them); GetBool reads them.</summary>
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 1f);
        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 1f);
        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0f);

        /// <summary>Layers are not evaluated, so their weights are not kept.</summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
        }

        public void Play(string stateName) => _currentStateName = stateName;

        public void Play(string stateName, int layer, float normalizedTime) => _currentStateName = stateName;

        /// <summary>
        /// Unity plays the state by its hash. Here the hash becomes a name only if StringToHash has
        /// already seen that name; otherwise the recorded state becomes null. The layer and
        /// normalizedTime are ignored.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            s_hashNames.TryGetValue(stateNameHash, out _currentStateName);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) => _currentStateName = stateName;

        private void Set(string name, AnimatorControllerParameterType type, float value)
        {
            int hash = StringToHash(name);
            SetValue(hash, name, type, value);
        }

        private void Set(int hash, AnimatorControllerParameterType type, float value)
        {
            s_hashNames.TryGetValue(hash, out string name);
            SetValue(hash, name, type, value);
        }

        private void SetValue(int hash, string name, AnimatorControllerParameterType type, float value)
        {
            // Unity only warns when a parameter is missing from its controller, but here a
            // parameter is created on its first set and keeps the type of that first call. An id
            // that was never hashed from a name gets an empty name.
            if (!_parameters.TryGetValue(hash, out var parameter))
            {
                parameter = new AnimatorControllerParameter { name = name ?? string.Empty, type = type };
                _parameters[hash] = parameter;
            }
            parameter.Value = value;
        }
    }
}
