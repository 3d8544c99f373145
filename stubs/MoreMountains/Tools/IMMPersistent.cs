// Stand-in for MoreMountains.Tools.IMMPersistent (MoreMountains Tools): an object whose state the persistence
// manager saves and restores by guid.
namespace MoreMountains.Tools
{
    public interface IMMPersistent
    {
        string GetGuid();
        string OnSave();
        void OnLoad(string data);
        bool ShouldBeSaved();
    }
}
