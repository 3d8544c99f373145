// Stand-in for MoreMountains.TopDownEngine.TopDownEngineEvent (MoreMountains TopDownEngine): a level or game event sent
// through MMEventManager.
using MoreMountains.Tools;

namespace MoreMountains.TopDownEngine
{
    public struct TopDownEngineEvent
    {
        public TopDownEngineEventTypes EventType;
        public Character OriginCharacter;

        public TopDownEngineEvent(TopDownEngineEventTypes eventType, Character originCharacter)
        {
            EventType = eventType;
            OriginCharacter = originCharacter;
        }

        public static void Trigger(TopDownEngineEventTypes eventType, Character originCharacter)
        {
            MMEventManager.TriggerEvent(new TopDownEngineEvent(eventType, originCharacter));
        }
    }
}
