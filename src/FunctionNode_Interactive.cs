/*
 * Triggers every Interactable near an actor. After the base step it reads the actor from its port
 * or field and overlaps a circle above the actor. It then calls Interactive, passing the actor's
 * GameObject, on each hit other than the actor itself, and MoveNext follows the to port.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/상호작용", 700)]
public class FunctionNode_Interactive : ConversationNode
{
    /// <summary>
    /// Added to the actor's position to place the circle's centre; with the default (0,2,0), an
    /// actor at (5,1,0) is checked around (5,3,0).
    /// </summary>
    public Vector3 offset = new Vector3(0, 2, 0);

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] 
    public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] 
    public ConversationEmpty to;

    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)] 
    public UnitAvatar actor;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        UnitAvatar actor = GetInputValue("actor", this.actor);
        if (actor)
        {
            Debug.Log($"{actor} : 상호작용 {actor.transform.position + offset}");
            // A zero direction and zero distance make the cast a plain overlap test of radius 2 at
            // the offset point.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(actor.transform.position + offset, 2f, Vector3.zero, 0f);
            foreach (var hit in hits) 
            {
               
                // The actor's own collider can fall inside the circle, so it is skipped to keep
                // the actor from interacting with itself.
                if(hit.transform == actor.transform) continue;
                
                var interactable= hit.transform.GetComponent<Interactable>();
                if (interactable)
                {
                    interactable.Interactive(actor.gameObject);
                }
            }               
        }
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
