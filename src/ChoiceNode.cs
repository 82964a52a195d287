/*
 * One option under a choice phase; the phase reads its label and active flag, and MoveNext follows
 * nextNode once this option is picked.
 */
using XNode;

[CreateNodeMenu("Choice Node", 800)]
[Node.NodeTint("#FFFF00")]
[NodeWidth(280)]
public class ChoiceNode : ConversationNode
{
    [Node.Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationChoiceOutput fromSelector;

    [Node.Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty nextNode;

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("nextNode").Connection.node as ConversationNode;
    }

    /// <summary>
    /// Read with true as the fallback, so an unconnected port leaves the option enabled.
    /// </summary>
    [Node.Input(typeConstraint = TypeConstraint.Strict)]
    public bool active = true;
    public LocalizedString choiceName = new LocalizedString("");
}
