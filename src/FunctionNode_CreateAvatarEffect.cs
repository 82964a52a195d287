/*
 * Spawns an effect prefab from the sprite effect pool at a unit's position, then continues along
 * to.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("Function/아바타에 이펙트 생성", 700)]
[Node.NodeTint("#2213CC")]
public class FunctionNode_CreateAvatarEffect : ConversationNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Input(typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Override)]
    public UnitAvatar avatar;

    [Output(connectionType = ConnectionType.Override)]
    public ConversationEmpty to;

    public GameObject fxPrefab;
    public Vector2 fxOffset = new Vector2(0f, 0f);

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // Connected avatar, or the field when unconnected.
        UnitAvatar avatar = GetInputValue("avatar", this.avatar);
        // The Vector2 offset gains z = 0, so (0, 1) places the effect one unit up in y from the
        // avatar.
        SpriteFx.Pool.Spawn(fxPrefab, avatar.transform.position + (Vector3)fxOffset, null);
    }

    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
