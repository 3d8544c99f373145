/*
 * Freezes the first player while fishing and unfreezes it when fishing ends. Initialize caches
 * that player, and both calls fetch the player themselves if the cache is still empty.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

[System.Serializable]
public class FishingCharacterHandler
{
    Character _player;

    public void Initialize()
    {
        _player = LevelManager.Instance.Players[0];
    }

    public void StartFishing()
    {
        if(_player == null )
        {
            _player = LevelManager.Instance.Players[0];
        }

        _player.Freeze();
    }

    public void FishingEnded()
    {
        if (_player == null)
        {
            _player = LevelManager.Instance.Players[0];
        }

        _player.UnFreeze();
    }
}
