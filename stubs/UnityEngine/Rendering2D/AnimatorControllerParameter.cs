// Stand-in for UnityEngine.AnimatorControllerParameter (Unity engine): a named, typed animator parameter; the Animator
// stand-in keeps the current value in it.
namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        private string _name = string.Empty;

        public string name
        {
            get { return _name; }
            set
            {
                _name = value ?? string.Empty;
                nameHash = Animator.StringToHash(_name);
            }
        }

        public int nameHash { get; private set; } = Animator.StringToHash(string.Empty);

        public AnimatorControllerParameterType type { get; set; }

        /// <summary>The value, whatever the type (bools and triggers are 0 or 1).</summary>
        internal float Value { get; set; }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }
}
