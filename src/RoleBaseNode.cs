using XNode;

/// <summary>
/// Base of the nodes of a RoleGraph (an NPC's roles and conversations); Parent is the graph, whose
/// Self is the NPC it is bound to.
/// </summary>
public abstract class RoleBaseNode : Node
{
    public RoleGraph Parent => graph as RoleGraph;
}
