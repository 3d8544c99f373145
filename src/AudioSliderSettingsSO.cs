using UnityEngine;
using MoreMountains.Tools;

[CreateAssetMenu(fileName = "AudioSettings", menuName = "ScriptableObjects/UI/SliderSettings")]
public class AudioSliderSettingsSO : ScriptableObject
{
    /// <summary>
    /// Copied onto the slider in Awake; SetAudioPercentage divides by maxValue, so it shouldn't be
    /// 0.
    /// </summary>
    public float minValue; // minimo que se puede establecer en el slider
    public float maxValue; // maximo que se pueda etablecer en el slider
    public SoundTracksToString track;
}

[System.Serializable]

public class SoundTracksToString
{
    public string trackName;
    public MMSoundManager.MMSoundManagerTracks track; 
}
