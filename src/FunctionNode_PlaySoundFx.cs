/*
 * Plays a one-shot FMOD event from the conversation. After the base step it creates an instance of
 * path, attaches it to the transform from GetFocusTarget, starts it and releases it, then MoveNext
 * follows the to port.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/Sound FX 재생", 700)]
[Node.NodeWidth(240)]
public class FunctionNode_PlaySoundFx : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public EventReference path;
    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        EventInstance ev = RuntimeManager.CreateInstance(path);
        RuntimeManager.AttachInstanceToGameObject(ev, GetFocusTarget(), null);
        ev.start();
        // Release lets FMOD free the instance once it stops, so the sound keeps playing without
        // this node holding the handle.
        ev.release();
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
