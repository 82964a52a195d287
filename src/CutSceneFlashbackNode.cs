/*
 * Opens the flashback UI with the configured image prefabs and fade durations. It holds the cut
 * scene until that screen closes, then waits one more frame before MoveNext follows "to".
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 화면 과거 회상 이벤트
/// </summary>
[CreateNodeMenu("컷씬 효과/컷씬 화면 과거 회상", 1000)]
public class CutSceneFlashbackNode : CutSceneNode
{
    [Header("페이드 속도 설정")]
    [Tooltip("페이드 아웃 지속 시간 (초)")]
    public float fadeOutDuration = 1f;
    
    [Tooltip("페이드 인 지속 시간 (초)")]
    public float fadeInDuration = 1f;

    public GameObject[] flashbackImagePrefabs;
    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        // A null or empty array skips the flashback, so the UI is never opened with nothing to
        // show.
        if(flashbackImagePrefabs == null || flashbackImagePrefabs.Length == 0)
        {
            yield break; // 이미지 프리팹이 없으면 종료
        }
        UIManager.Instance.GetElement<UI_FlashbackScreen>().Open(flashbackImagePrefabs, fadeOutDuration, fadeInDuration);
        // Polling IsOpened every frame keeps this node blocked while the screen stays open. It
        // resumes the frame after IsOpened turns false.
        while (UIManager.Instance.GetElement<UI_FlashbackScreen>().IsOpened)
        {
            yield return null;
        }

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
