// Stand-in for MoreMountains.TopDownEngine.HealthChangeEvent (MoreMountains TopDownEngine): raised by a Health whenever
// its current health is set.
using MoreMountains.Tools;

namespace MoreMountains.TopDownEngine
{
    public struct HealthChangeEvent
    {
        public Health AffectedHealth;
        public float NewHealth;

        public HealthChangeEvent(Health affectedHealth, float newHealth)
        {
            AffectedHealth = affectedHealth;
            NewHealth = newHealth;
        }

        public static void Trigger(Health affectedHealth, float newHealth)
        {
            MMEventManager.TriggerEvent(new HealthChangeEvent(affectedHealth, newHealth));
        }
    }
}
