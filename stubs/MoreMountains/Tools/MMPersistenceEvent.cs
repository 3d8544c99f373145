// Stand-in for MoreMountains.Tools.MMPersistenceEvent (MoreMountains Tools): raised when the persistence manager
// moves data between memory and file.
namespace MoreMountains.Tools
{
    public enum MMPersistenceEventType
    {
        DataSavedFromMemoryToFile,
        DataLoadedFromFileToMemory
    }

    public struct MMPersistenceEvent
    {
        public static void Trigger(MMPersistenceEventType eventType, string persistenceID)
        {
            MMEventManager.TriggerEvent(new MMPersistenceEvent());
        }
    }
}
