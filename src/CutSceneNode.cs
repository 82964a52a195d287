using System;
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// Base of the cut scene steps. A player runs DoMicroEvent as a coroutine, calls UpdateEvent each
/// frame while it runs, then follows MoveNext (null ends the scene). RequestSkip hurries the step,
/// ForceStopMicroEvent ends it early (e.g. when the server moves on). instanceGuid names the node
/// across peers.
/// </summary>
public abstract class CutSceneNode : Node
{
    [SerializeField, HideInInspector]
    private string guid = "";

    public string instanceGuid
    {
        get
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }
            return guid;
        }
    }

    public abstract CutSceneNode MoveNext();

    public virtual IEnumerator DoMicroEvent()
    {
        yield return null;
    }

    public virtual void UpdateEvent(float deltaTime)
    {
    }

    public virtual void RequestSkip()
    {
    }

    public virtual void ForceStopMicroEvent()
    {
    }
}
