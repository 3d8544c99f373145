// Stand-in for UnityEngine.Animator (Unity engine): no animation is evaluated. It keeps parameter values by hash
// (its `parameters` are those declared on its controller plus every one set so far, typed by how it was set),
// records the state Play/CrossFade ask for, and holds speed and layer weights.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> s_hashNames = new Dictionary<int, string>();

        private readonly Dictionary<int, AnimatorControllerParameter> _parameters = new Dictionary<int, AnimatorControllerParameter>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        private int _currentStateHash;
        private string _currentStateName;
        private int _currentStateLayer;
        private float _currentStateNormalizedTime;
        private float _currentStateTransition;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        public bool applyRootMotion { get; set; }

        public int layerCount => runtimeAnimatorController != null ? Math.Max(1, runtimeAnimatorController.layerCount) : 0;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var result = new List<AnimatorControllerParameter>();
                var seen = new HashSet<int>();
                if (runtimeAnimatorController != null)
                {
                    foreach (var declared in runtimeAnimatorController.DeclaredParameters)
                    {
                        if (seen.Add(declared.nameHash))
                        {
                            result.Add(_parameters.TryGetValue(declared.nameHash, out var set) ? set.Copy() : declared.Copy());
                        }
                    }
                }
                foreach (var parameter in _parameters.Values)
                {
                    if (seen.Add(parameter.nameHash))
                    {
                        result.Add(parameter.Copy());
                    }
                }
                return result.ToArray();
            }
        }

        public int parameterCount => parameters.Length;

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
        public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
        public bool GetBool(int id) => Get(id) != 0f;

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);
        public float GetFloat(string name) => Get(StringToHash(name));
        public float GetFloat(int id) => Get(id);

        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => (int)Get(StringToHash(name));
        public int GetInteger(int id) => (int)Get(id);

        /// <summary>Triggers stay set until ResetTrigger (nothing consumes them); GetBool reads them.</summary>
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 1f);
        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 1f);
        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0f);
        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 0f);

        public void SetLayerWeight(int layerIndex, float weight)
        {
            _layerWeights[layerIndex] = weight;
        }

        /// <summary>Layer 0 weighs 1 and the others 0 until set, as in Unity.</summary>
        public float GetLayerWeight(int layerIndex)
        {
            return _layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            RecordState(StringToHash(stateName), stateName, layer, normalizedTime, 0f);
        }

        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            s_hashNames.TryGetValue(stateNameHash, out string name);
            RecordState(stateNameHash, name, layer, normalizedTime, 0f);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            RecordState(StringToHash(stateName), stateName, layer, normalizedTimeOffset, normalizedTransitionDuration);
        }

        public void Rebind()
        {
            _parameters.Clear();
            _layerWeights.Clear();
            _currentStateHash = 0;
            _currentStateName = null;
        }

        private void RecordState(int hash, string name, int layer, float normalizedTime, float transition)
        {
            _currentStateHash = hash;
            _currentStateName = name;
            _currentStateLayer = layer < 0 ? 0 : layer;
            _currentStateNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            _currentStateTransition = transition;
        }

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
            if (!_parameters.TryGetValue(hash, out var parameter))
            {
                var declared = runtimeAnimatorController?.DeclaredParameters.FirstOrDefault(p => p.nameHash == hash);
                parameter = declared != null ? declared.Copy() : new AnimatorControllerParameter { name = name ?? string.Empty, type = type };
                _parameters[hash] = parameter;
            }
            parameter.Value = value;
        }

        private float Get(int hash)
        {
            if (_parameters.TryGetValue(hash, out var parameter))
            {
                return parameter.Value;
            }
            var declared = runtimeAnimatorController?.DeclaredParameters.FirstOrDefault(p => p.nameHash == hash);
            return declared != null ? declared.Value : 0f;
        }
    }
}
