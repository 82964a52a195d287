/*
 * Cut-scene step that sets the game camera's ambient light color to the configured color, white by
 * default. It then waits one frame and continues to the node on its "to" port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 라이트/컷씬 카메라 라이트 색상 변경")]
public class CutSceneSetCameraAmbientLight : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public Color lightColor = new Color(1f, 1f, 1f);

    public override IEnumerator DoMicroEvent()
    {
        GameCamera.Instance.SetCameraAmbientLightColor(lightColor);

        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
