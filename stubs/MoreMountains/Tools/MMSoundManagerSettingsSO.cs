// Stand-in for MoreMountains.Tools.MMSoundManagerSettingsSO (MoreMountains Tools): the asset holding the sound
// manager's settings.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMSoundManagerSettingsSO : ScriptableObject
    {
        public MMSoundManagerSettings Settings = new MMSoundManagerSettings();
    }
}
