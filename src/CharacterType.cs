/*
 * Marks a GameObject with a flag saying whether it is the player.
 */
using UnityEngine;

public class CharacterType : MonoBehaviour
{
    public bool IsPlayer;
}
