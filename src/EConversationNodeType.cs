/*
 * Conversation node kinds: a spoken line, a choice, or a function.
 */
using UnityEngine;

public enum EConversationNodeType
{
    Saying,
    Choice,
    Function,
}
