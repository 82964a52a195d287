/*
 * Cut-scene step that tells the camera's sun-and-moon day cycle to use a custom light color. It
 * passes whether the sun is included and the transition speed, then continues after one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 라이트/컷씬 글로벌 라이트 색상 변경")]
public class CutSceneSetGlobalLightColorNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public bool applySun = true;
    public Color lightColor = new Color(1f, 1f, 1f);
    public float speed = 1f;

    public override IEnumerator DoMicroEvent()
    {
        GameCamera.Instance.sunAndMoon.dayCycle.SetCustomLightColor(lightColor, applySun, speed);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
