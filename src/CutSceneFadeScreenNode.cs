/*
 * Fades the screen out to fadeColor through ScreenFader, optionally fading back in. It continues
 * after one frame rather than waiting for the fade to finish.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 페이드아웃 이펙트 이벤트
/// </summary>
[CreateNodeMenu("컷씬 효과/컷씬 화면 페이드", 1000)]
public class CutSceneFadeScreenNode : CutSceneNode
{
    public Color fadeColor = Color.white;
    public float fadingSpeed = 1f;
    public bool autoFadeIn = true;
    /// <summary>
    /// watiTime, fadingSpeed and warmUpTime are passed to FadeOut in that order after autoFadeIn;
    /// ScreenFader defines what each does.
    /// </summary>
    public float watiTime = 1f;
    public float warmUpTime = 0f;

	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;
	
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None,null, autoFadeIn, watiTime, fadingSpeed, warmUpTime);
        // The colour is applied right after FadeOut starts, within the same frame.
        ScreenFader.Instance.SetFadeColor(fadeColor, false);

        yield return null;
    }
    
    /// <summary>
    /// 컷씬에서 다음 이벤트 출력하도록 하는 노드
    /// </summary>
    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }
	#endregion
}
