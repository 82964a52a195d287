/*
 * Holds one conversation option: its localized label, whether it is offered, and the XNode node it
 * belongs to.
 */
using XNode;

[System.Serializable]
public class ConversationChoice
{
	public LocalizedString Name { get; }
	public bool IsActive { get; }
	public Node Node { get; }
    
	public ConversationChoice(LocalizedString name, bool active, Node node)
	{
		Name = name;
		IsActive = active;
		Node = node;
	}
}
