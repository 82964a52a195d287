/*
 * Flashes a colour over the screen through the UI flash element, using time with scaled timing. It
 * continues after one frame, so the flash overlaps the following nodes.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 화면 플래쉬 이벤트
/// </summary>
[CreateNodeMenu("컷씬 효과/컷씬 화면 플래쉬", 1000)]
public class CutSceneFlashNode : CutSceneNode
{
    /// <summary>
    /// Defaults to white at 30 percent alpha, so the flash tints the scene rather than covering it.
    /// </summary>
    public Color color = new Color(1, 1, 1, 0.3f);

    public float time = 1f;

	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;
	
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(color, time, EFlashScreenTImeType.SCALED);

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
