// Stand-in for MoreMountains.TopDownEngine.MeleeWeapon (MoreMountains TopDownEngine): a melee weapon; its damage range is
// a plain holder.
namespace MoreMountains.TopDownEngine
{
    public class MeleeWeapon : Weapon
    {
        public float MinDamageCaused = 10f;
        public float MaxDamageCaused = 10f;
    }
}
