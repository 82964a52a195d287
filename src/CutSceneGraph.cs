using UnityEngine;
using XNode;

/// <summary>
/// A cut scene: nodes run one after another from the CutSceneEntryNode.
/// </summary>
[CreateAssetMenu(fileName = "New Cut Scene Graph", menuName = "CutSceneGraph")]
public class CutSceneGraph : NodeGraph
{
    /// <summary>The entry node, or null when the graph has none.</summary>
    public CutSceneNode GetCutSceneBeginNode()
    {
        foreach (Node node in nodes)
        {
            if (node is CutSceneEntryNode entry)
            {
                return entry;
            }
        }
        return null;
    }

    public CutSceneNode GetNodeByGuid(string guid)
    {
        foreach (Node node in nodes)
        {
            if (node is CutSceneNode cutSceneNode && cutSceneNode.instanceGuid == guid)
            {
                return cutSceneNode;
            }
        }
        return null;
    }
}
