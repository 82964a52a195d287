/*
 * Runs a cutscene graph on each client. It builds the actor list from topdownObjects and adds the
 * observed player under the ID PLAYER when no entry uses that ID. It stores the list for
 * GetActors, then walks the graph from its begin node. Each node's DoMicroEvent runs to completion
 * before MoveNext is called, until MoveNext returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkCutSceneClip_Conversation : MonoBehaviour
{
    public CutSceneActor[] topdownObjects = new CutSceneActor[0];
    public CutScenePosition[] positions = new CutScenePosition[0];
    /// <summary>
    /// Filled by CutSceneEachClient; null before the first call.
    /// </summary>
    CutSceneActor[] baked;

    // a graph that will be played at this cutscene
    public CutSceneGraph graph;

    CutSceneNode currentNode;
    public IEnumerator CutSceneEachClient()
    {
        List<CutSceneActor> actorList = new List<CutSceneActor>();
        foreach (var item in topdownObjects)
        {
            actorList.Add(item);
        }

        bool containsPlayer = false;
        foreach (var item in topdownObjects)
        {
            if (item.actorID == "PLAYER")
            {
                containsPlayer = true;
                break;
            }
        }
        if(!containsPlayer)
        {
            actorList.Add(new CutSceneActor 
            {
                actorID = "PLAYER",
                obj = GameCamera.Instance.Observer.GetComponent<TopdownActorRenderingMetadata>()
            });
        }
        
        // The list is baked before the graph starts, so GetActors returns the full list while the
        // graph runs.
        baked = actorList.ToArray();


        currentNode = graph.GetCutSceneBeginNode();
        while(currentNode)
        {
            Debug.Log("현재 노드 : " + currentNode.name);
            yield return currentNode.DoMicroEvent();
            currentNode = currentNode.MoveNext();
            // Waits one frame between consecutive nodes.
            yield return null;
        }
        yield break;
    }

    public CutSceneActor[] GetActors()
    {
        return baked;
    }

    public CutScenePosition[] GetPositions()
    {
        return positions;
    }


    public void RpcCreateFx()
    {
    }
}
