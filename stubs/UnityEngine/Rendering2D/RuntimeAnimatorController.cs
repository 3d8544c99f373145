// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): the clips, layer count and parameters a
// controller asset declares. There is no editor to author them, so host/tests set them here (the setters and
// DeclareParameter are the stand-in's own).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        private readonly List<AnimatorControllerParameter> _declared = new List<AnimatorControllerParameter>();
        private AnimationClip[] _clips = new AnimationClip[0];

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])_clips.Clone(); }
            set { _clips = value != null ? (AnimationClip[])value.Clone() : new AnimationClip[0]; }
        }

        public int layerCount { get; set; } = 1;

        internal IReadOnlyList<AnimatorControllerParameter> DeclaredParameters => _declared;

        /// <summary>Declares a parameter (stand-in only, for host/tests).</summary>
        public void DeclareParameter(string name, AnimatorControllerParameterType type)
        {
            _declared.RemoveAll(p => p.name == name);
            _declared.Add(new AnimatorControllerParameter { name = name, type = type });
        }
    }
}
