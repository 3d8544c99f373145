// Stand-in for MoreMountains.Tools.MMPersistenceEvent (MoreMountains Tools): raised when the persistence manager
// moves data between memory, scene objects and file.
namespace MoreMountains.Tools
{
    public enum MMPersistenceEventType
    {
        DataSavedToMemory,
        DataLoadedFromMemory,
        DataSavedFromMemoryToFile,
        DataLoadedFromFileToMemory
    }

    public struct MMPersistenceEvent
    {
        public MMPersistenceEventType PersistenceEventType;
        public string PersistenceID;

        public MMPersistenceEvent(MMPersistenceEventType eventType, string persistenceID)
        {
            PersistenceEventType = eventType;
            PersistenceID = persistenceID;
        }

        private static MMPersistenceEvent e;

        public static void Trigger(MMPersistenceEventType eventType, string persistenceID)
        {
            e.PersistenceEventType = eventType;
            e.PersistenceID = persistenceID;
            MMEventManager.TriggerEvent(e);
        }
    }
}
