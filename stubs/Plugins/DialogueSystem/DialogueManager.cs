// Stand-in for the PixelCrushers Dialogue System: conversations are content that is not here, so only which one runs is kept.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    // A dialogue database asset; the stand-in holds no conversations.
    public class DialogueDatabase : ScriptableObject { }

    public static class DialogueManager
    {
        // The title of the running conversation, or null.
        public static string ActiveConversation { get; private set; }
        public static bool IsConversationActive { get { return ActiveConversation != null; } }
        public static string Language { get; private set; }

        public static void StartConversation(string title) { ActiveConversation = title; }
        public static void StopConversation() { ActiveConversation = null; }
        public static void SetLanguage(string language) { Language = language; }
    }
}
