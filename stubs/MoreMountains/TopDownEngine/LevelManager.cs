// Stand-in for MoreMountains.TopDownEngine.LevelManager (MoreMountains TopDownEngine): the level's singleton. Holds the
// player characters (those found in the scene), raises LevelStart
// on Start and loads other levels.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class LevelManager : MMSingleton<LevelManager>
    {
        protected readonly List<Character> _players = new List<Character>();

        /// <summary>The player characters of the level.</summary>
        public List<Character> Players
        {
            get
            {
                _players.RemoveAll(character => character == null);
                if (_players.Count == 0)
                {
                    CollectPlayers();
                }
                return _players;
            }
        }

        protected virtual void Start()
        {
            CollectPlayers();
            if (Players.Count > 0)
            {
                MMCameraEvent.Trigger(MMCameraEventTypes.SetTargetCharacter, Players[0]);
                MMCameraEvent.Trigger(MMCameraEventTypes.StartFollowing);
            }
            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.LevelStart, null);
        }

        /// <summary>Fills Players with the player characters in the scene.</summary>
        protected virtual void CollectPlayers()
        {
            _players.Clear();
            foreach (Character character in FindObjectsOfType<Character>(true))
            {
                if (character.CharacterType == Character.CharacterTypes.Player)
                {
                    _players.Add(character);
                }
            }
        }

        /// <summary>Ends the level and loads the named one.</summary>
        public virtual void GotoLevel(string levelName)
        {
            TopDownEngineEvent.Trigger(TopDownEngineEventTypes.LevelEnd, null);
            MMSceneLoadingManager.LoadScene(levelName);
        }
    }
}
