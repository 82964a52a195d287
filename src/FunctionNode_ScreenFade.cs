/*
 * Starts a screen fade from a conversation. After the base step it asks ScreenFader to fade out,
 * passing the auto fade-in flag, the wait time, the speed and the warm-up time, and then sets the
 * fade colour. MoveNext follows the to port without waiting for the fade to end.
 */
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/화면 스크린 페이드", 700)]
public class FunctionNode_ScreenFade : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;

    public Color fadeColor = Color.white;
    public float fadingSpeed = 1f;
    public bool autoFadeIn = true;
    public float watiTime = 1f;
    public float warmUpTime = 0f;

    public override System.Collections.IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, null, autoFadeIn, watiTime, fadingSpeed,warmUpTime);
        ScreenFader.Instance.SetFadeColor(fadeColor, false);
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }

}
