/*
 * Runs a cutscene graph as a UI panel; SetCutSceneGraph must be called before opening, since
 * OnOpened hides the HUD, opens the letterbox and starts the coroutine over that graph. The
 * coroutine walks the nodes from the begin node, waiting on each node's micro event before moving
 * on. Meanwhile Update feeds frame time to the current node. When no node remains, the coroutine
 * closes the panel, which restores the HUD, the letterbox and the camera target.
 */
using UnityEngine;

/// <summary>
/// [File Purpose] 시네마틱 대화/연출 이벤트 중 화면에 대사나 이벤트 UI를 표시하는 패널입니다.
/// </summary>
public class UI_CutSceneConversationEventPanel : UIBase
{
    public UIRoot hud;
    public UI_EventLetterBox letterBox;

    CutSceneGraph currentGraph;
    CutSceneNode currentNode;

    private void Update()
    {
        if (currentNode)
        {
            currentNode.UpdateEvent(Time.deltaTime);
        }
    }

    public override void OnOpened()
    {
        base.OnOpened();
        if (hud)
        {
            hud.MakeVisible(false);
        }
        if (letterBox)
        {
            letterBox.Open();
        }

        StartCoroutine(StartCutSceneCoroutine(currentGraph));
    }

    public override void Close()
    {
        base.Close();
        GameCamera.Instance.targetTracker.ResetTempTarget();
        if (hud)
        {
            hud.MakeVisible(true);
        }
        if (letterBox)
        {
            letterBox.Close();
        }
    }

    public void SetCutSceneGraph(CutSceneGraph graph)
    {
        currentGraph = graph;
    }

    System.Collections.IEnumerator StartCutSceneCoroutine(CutSceneGraph graph)
    {
        Debug.Log("Cut Scene Conversation Event");

        currentNode = graph.GetCutSceneBeginNode();
        while (currentNode)
        {
            yield return currentNode.DoMicroEvent();
            currentNode = currentNode.MoveNext();
            // Waits one frame between nodes.
            yield return null;
        }

        currentNode = null;
        yield return null;
        Close();
    }

    public void SkipRequest()
    {
        if (currentNode)
        {
            currentNode.RequestSkip();
        }
    }
}
