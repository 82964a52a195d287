/*
 * Empty serializable marker type; strict ports of this type join a choice phase to its options.
 */
using System;
using UnityEngine;

[Serializable]
public class ConversationChoiceOutput
{
}
