/*
 * Asset holding the chest pop-up display time and the chest sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChestSettings", menuName = "ScriptableObjects/Chests/Settings")]
public class ChestManagerSettingsSO : ScriptableObject
{
    public float timeShowingPopUp;
    public Sprite chestSprite;
}
