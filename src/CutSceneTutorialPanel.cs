/*
 * Cutscene node that opens the multi-image tutorial message box with a localized title and
 * parallel arrays of image and text prefabs. It yields one frame and moves on without waiting for
 * the box to close. MoveNext follows the "to" port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/튜토리얼 메시지 박스", 1000)]
public class CutSceneTutorialPanel : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public LocalizedString titleText = new LocalizedString("TutorialMessageBoxTitle_Greatsword");
    /// <summary>
    /// Both arrays start empty, so an unconfigured node passes empty arrays to Open rather than
    /// null.
    /// </summary>
    public RectTransform[] tutorialImagePrefabs = new RectTransform[0];
    public RectTransform[] tutorialTextPrefabs = new RectTransform[0];


    public override IEnumerator DoMicroEvent()
    {
        Debug.Log("Cut Scene : Shake Camera");
        UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(titleText.ToString(), tutorialImagePrefabs, tutorialTextPrefabs);
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        var port = GetOutputPort("to").Connection;
        if (port != null)
        {
            var node = port.node as CutSceneNode;
            return node;
        }
        else
        {
            return null;
        }
    }
}
