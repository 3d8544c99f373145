using MoreMountains.Tools;

/// <summary>
/// Define the struct of Player trigger enter / exit Events
/// </summary>
public struct PlayerOnRoomEvent
{
    public bool playerOnRoom;
    
    /// <summary>
    /// Static instance reused by Trigger so each enter or exit sends a copy of it.
    /// </summary>
    static PlayerOnRoomEvent e;
    
    public PlayerOnRoomEvent(bool _playerOnRoom) {
        playerOnRoom = _playerOnRoom;
    }
    
    public static void Trigger(bool _playerOnRoom) {
        e.playerOnRoom = _playerOnRoom;
        MMEventManager.TriggerEvent(e);
    }
}
