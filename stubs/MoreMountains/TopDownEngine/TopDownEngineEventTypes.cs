// Stand-in for MoreMountains.TopDownEngine.TopDownEngineEventTypes (MoreMountains TopDownEngine): the kinds of level and
// game events.
namespace MoreMountains.TopDownEngine
{
    public enum TopDownEngineEventTypes
    {
        SpawnCharacterStarts,
        LevelStart,
        LevelComplete,
        LevelEnd,
        Pause,
        UnPause,
        PauseNoMenu,
        PlayerDeath,
        SpawnComplete,
        RespawnStarted,
        RespawnComplete,
        StarPicked,
        GameOver,
        CharacterSwap,
        CharacterSwitch,
        Repaint,
        TogglePause
    }
}
