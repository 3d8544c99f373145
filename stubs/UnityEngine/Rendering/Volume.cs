// Stand-in for UnityEngine.Rendering.Volume (Unity engine): holds a shared profile and settings. Reading `profile`
// gives this volume its own copy of the shared profile (once), as in Unity; assigning it sets that copy.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [SerializeField]
        private VolumeProfile sharedProfileField;
        private VolumeProfile _instance;

        public bool isGlobal = true;

        public VolumeProfile sharedProfile
        {
            get { return sharedProfileField; }
            set
            {
                sharedProfileField = value;
                _instance = null;
            }
        }

        public VolumeProfile profile
        {
            get
            {
                if (_instance == null && sharedProfileField != null)
                {
                    _instance = sharedProfileField.CloneWithComponents();
                }
                return _instance;
            }
            set { _instance = value; }
        }
    }
}
