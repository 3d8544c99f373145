// Stand-in for MoreMountains.TopDownEngine.MMCameraEvent (MoreMountains TopDownEngine): a camera request sent through
// MMEventManager. No camera acts on it here; listeners may.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public struct MMCameraEvent
    {
        public MMCameraEventTypes EventType;
        public Character TargetCharacter;
        public Collider2D Bounds;

        public MMCameraEvent(MMCameraEventTypes eventType, Character targetCharacter = null, Collider2D bounds = null)
        {
            EventType = eventType;
            TargetCharacter = targetCharacter;
            Bounds = bounds;
        }

        public static void Trigger(MMCameraEventTypes eventType, Character targetCharacter = null, Collider2D bounds = null)
        {
            MMEventManager.TriggerEvent(new MMCameraEvent(eventType, targetCharacter, bounds));
        }
    }
}
