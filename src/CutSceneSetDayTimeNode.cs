/*
 * Cut-scene step that passes a normalized time of day, kept to 0–1 by the inspector slider, to
 * DungeonManager.SetTime. It then waits one frame and continues along the "to" port.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 시간 설정")]
public class CutSceneSetDayTimeNode : CutSceneNode
{
    [Range(0f, 1f)]
    public float time = 0f;

    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        DungeonManager.Instance.SetTime(time);

        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
