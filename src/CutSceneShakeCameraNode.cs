/*
 * Cut-scene step that starts a camera shake at the input Transform's position, of the chosen shake
 * type, lasting time seconds. The shake vector comes from shakeAngle and is scaled by shakePower,
 * and the step continues after one frame without waiting for the shake to end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 카메라/컷씬 카메라 흔들기")]
public class CutSceneShakeCameraNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public Transform shakePosition;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public float time = 1f;
    public float shakeAngle = 0f;
    public float shakePower = 0.1f;
    public EShakeCameraType type = EShakeCameraType.Impact;

    public override IEnumerator DoMicroEvent()
    {
        Debug.Log("Cut Scene : Shake Camera");
        Transform shakePos = GetInputValue<Transform>("shakePosition");
        // The shake offset is the vector for shakeAngle multiplied by shakePower, and the position
        // comes from the connected shakePosition input.
        GameCamera.Instance.targetTracker.CreateCameraShaking(shakePos.position, type, BratavexUtility.GetVector2FromAngle(shakeAngle) * shakePower, time);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
