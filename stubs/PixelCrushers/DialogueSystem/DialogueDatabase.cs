// Stand-in for PixelCrushers.DialogueSystem.DialogueDatabase (Dialogue System): the asset with the actors,
// the quests and the conversations. The host or a test fills it.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueDatabase : ScriptableObject
    {
        public List<Actor> actors = new List<Actor>();

        public List<Item> items = new List<Item>();

        public List<Conversation> conversations = new List<Conversation>();

        /// <summary>The actor with this name, or null.</summary>
        public Actor GetActor(string actorName)
        {
            return actors.Find(actor => actor.Name == actorName);
        }

        /// <summary>The conversation with this title, or null.</summary>
        public Conversation GetConversation(string conversationTitle)
        {
            return conversations.Find(conversation => conversation.Title == conversationTitle);
        }
    }
}
