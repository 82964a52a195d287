/*
 * Empty serializable marker type for strict flow ports that chain conversation nodes one after
 * another.
 */
using System;

[Serializable]
public class ConversationEmpty
{
}
