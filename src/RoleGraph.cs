using System.Collections.Generic;
using UnityEngine;
using XNode;

/// <summary>
/// An NPC's roles (StartRoleNode chains it runs by itself) and its conversation (from the
/// ConversationEntryNode). A copy is bound to the NPC that plays it; while a conversation panel
/// shows it, CurrentTalkingPanel is that panel.
/// </summary>
[CreateAssetMenu(fileName = "New Role Graph", menuName = "RoleGraph")]
public class RoleGraph : NodeGraph
{
    /// <summary>The NPC this copy of the graph is bound to.</summary>
    public UnitAI_NewBasic Self { get; private set; }

    /// <summary>The panel showing this graph's conversation, or null outside a conversation.</summary>
    public UI_ConversationPanel CurrentTalkingPanel { get; private set; }

    public void Bind(UnitAI_NewBasic self)
    {
        Self = self;
    }

    /// <summary>
    /// The conversation starts on the panel: the nodes that act on the unit talked to (the quest acceptor, the
    /// receiver or target of the remove-item, kill and teleport nodes) get the listening unit; an input linked to
    /// another node still wins.
    /// </summary>
    public void StartTalking(UI_ConversationPanel panel, UnitAvatar listening)
    {
        CurrentTalkingPanel = panel;
        foreach (Node node in nodes)
        {
            switch (node)
            {
                case FunctionNode_AcceptQuest accept: accept.questAcceptor = listening; break;
                case FunctionNode_AcceptDestinyQuest acceptDestiny: acceptDestiny.questAcceptor = listening; break;
                case FunctionNode_RemoveItem remove: remove.receive = listening; break;
                case FunctionNode_Kill kill: kill.obj = listening; break;
                case FunctionNode_Teleport teleport: teleport.obj = listening; break;
            }
        }
    }

    public void StopTalking()
    {
        CurrentTalkingPanel = null;
    }

    /// <summary>The start of the conversation, or null when the graph has none.</summary>
    public ConversationNode GetRootNode()
    {
        foreach (Node node in nodes)
        {
            if (node is ConversationEntryNode entry)
            {
                return entry;
            }
        }
        return null;
    }

    public List<StartRoleNode> GetRoles()
    {
        List<StartRoleNode> roles = new List<StartRoleNode>();
        foreach (Node node in nodes)
        {
            if (node is StartRoleNode role)
            {
                roles.Add(role);
            }
        }
        return roles;
    }
}
