/*
 * Starts a screen fade-in at fadingSpeed and moves on after one frame without waiting for the fade
 * to end. Following nodes therefore run while the fade is still in progress.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 화면 페이드인 이벤트
/// </summary>
[CreateNodeMenu("컷씬 효과/컷씬 화면 페이드 인", 1000)]
public class CutSceneFadeInNode : CutSceneNode
{
    /// <summary>
    /// Passed straight to ScreenFader.FadeIn, which decides how it maps to timing.
    /// </summary>
    public float fadingSpeed = 1f;

	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;
	
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        ScreenFader.Instance.FadeIn(fadingSpeed);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }
    #endregion
}
