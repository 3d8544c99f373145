// Stand-in for MoreMountains.TopDownEngine.LevelManager (MoreMountains TopDownEngine): the level's singleton. Holds the
// player characters (those listed in SceneCharacters, else the player characters found in the scene), raises LevelStart
// on Start and loads other levels.
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class LevelManager : MMSingleton<LevelManager>
    {
        [Header("Characters")]
        public List<Character> SceneCharacters = new List<Character>();

        [Header("Level")]
        public string LoadingSceneName = "";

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

        protected override void Awake()
        {
            base.Awake();
            CollectPlayers();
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

        /// <summary>Fills Players from SceneCharacters, else from the player characters in the scene.</summary>
        protected virtual void CollectPlayers()
        {
            _players.Clear();
            if (SceneCharacters != null)
            {
                foreach (Character character in SceneCharacters)
                {
                    if (character != null)
                    {
                        _players.Add(character);
                    }
                }
            }
            if (_players.Count > 0)
            {
                return;
            }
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
            if (string.IsNullOrEmpty(LoadingSceneName))
            {
                MMSceneLoadingManager.LoadScene(levelName);
            }
            else
            {
                MMSceneLoadingManager.LoadScene(levelName, LoadingSceneName);
            }
        }
    }
}
