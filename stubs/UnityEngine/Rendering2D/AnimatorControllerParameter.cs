// Stand-in for UnityEngine.AnimatorControllerParameter (Unity engine): a named, typed animator parameter with its
// default value; the Animator stand-in also keeps the current value in it.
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

        public float defaultFloat
        {
            get { return Value; }
            set { Value = value; }
        }

        public int defaultInt
        {
            get { return (int)Value; }
            set { Value = value; }
        }

        public bool defaultBool
        {
            get { return Value != 0f; }
            set { Value = value ? 1f : 0f; }
        }

        /// <summary>The value, whatever the type (bools and triggers are 0 or 1).</summary>
        internal float Value { get; set; }

        internal AnimatorControllerParameter Copy()
        {
            return new AnimatorControllerParameter { name = _name, type = type, Value = Value };
        }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }
}
