/*
 * Cut-scene step that starts a camera zoom change over the configured time. It continues after one
 * frame and does not wait for the zoom to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;


[CreateNodeMenu("컷씬 카메라/컷씬 카메라 줌")]
public class CutSceneSetCameraZoomNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public float zoom = 5.625f;
    public float time = 1f;

    public override IEnumerator DoMicroEvent()
    {
        Debug.Log("Cut Scene : Shake Camera");
        // A zoom within Mathf.Epsilon of TargetTracker.DefaultZoom calls ResetZoom over the same
        // time rather than setting that value explicitly.
        if(Mathf.Abs(TargetTracker.DefaultZoom - zoom) < Mathf.Epsilon)
        {
            GameCamera.Instance.targetTracker.ResetZoom(time);
        }
        else
        {
            GameCamera.Instance.targetTracker.SetZoom(zoom, time);
        }

        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }
}
