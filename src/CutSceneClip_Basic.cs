using System.Collections;
using UnityEngine;

/// <summary>
/// One clip of a CutScenePlayer: plays its cut scene graph with the actors, positions and lights
/// listed here (the graph's nodes find them by ID through CutScenePlayer.Current.CurrentActors).
/// </summary>
public class CutSceneClip_Basic : MonoBehaviour, ICutSceneWithActors
{
    public CutSceneActor[] topdownObjects = new CutSceneActor[0];
    public CutScenePosition[] positions = new CutScenePosition[0];
    public CutSceneLight[] lights = new CutSceneLight[0];

    public CutSceneGraph graph;

    private CutSceneNode currentNode;

    private void Update()
    {
        if (currentNode)
        {
            currentNode.UpdateEvent(Time.deltaTime);
        }
    }

    /// <summary>Runs the graph's nodes one after another until MoveNext returns null.</summary>
    public IEnumerator CutScene()
    {
        if (!graph)
        {
            yield break;
        }
        currentNode = graph.GetCutSceneBeginNode();
        while (currentNode)
        {
            yield return currentNode.DoMicroEvent();
            currentNode = currentNode.MoveNext();
        }
        currentNode = null;
    }

    public CutSceneActor[] GetActors()
    {
        return topdownObjects;
    }

    public CutScenePosition[] GetPositions()
    {
        return positions;
    }

    public CutSceneLight[] GetLights()
    {
        return lights;
    }
}
