/*
 * Base for conversation steps: each runs as a coroutine through DoSomething, then names the next
 * step through MoveNext; GetValue returns null for every port.
 */
using System.Collections;
using UnityEngine;
using XNode;

public abstract class ConversationNode : RoleBaseNode
{
    public abstract ConversationNode MoveNext();
    public virtual IEnumerator DoSomething() { yield return null; }
    public virtual void RequestSkip() { }

    public virtual Transform GetFocusTarget()
    {
        return Parent.Self.transform;
    }

    public override object GetValue(NodePort port)
    {
        return null;
    }
}
