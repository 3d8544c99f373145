// Stand-in for PixelCrushers.DialogueSystem.Actor (Dialogue System): an actor of the dialogue database,
// with the portrait sprites that the dialogue UI shows for it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>Receives a portrait sprite.</summary>
    public delegate void AssignSpriteDelegate(Sprite sprite);

    [Serializable]
    public class Actor
    {
        public int id;

        public string Name;

        /// <summary>The main portrait.</summary>
        public Sprite spritePortrait;

        /// <summary>Further portraits (e.g. one per look of the character).</summary>
        public List<Sprite> spritePortraits = new List<Sprite>();

        /// <summary>Hands the main portrait to the callback (at once: nothing is loaded asynchronously here).</summary>
        public void AssignPortraitSprite(AssignSpriteDelegate assignSprite)
        {
            assignSprite?.Invoke(spritePortrait);
        }
    }
}
