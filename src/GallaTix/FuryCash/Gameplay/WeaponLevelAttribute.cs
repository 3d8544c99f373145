/*
 * Empty Unity property attribute with no members of its own.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class WeaponLevelAttribute : PropertyAttribute
    {

    }
}
