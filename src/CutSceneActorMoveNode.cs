/*
 * Walks a cutscene actor toward a target Transform one frame at a time until it is within
 * stopDistance, then continues to the to port. A UnitAvatar actor is steered each frame, through
 * PlayerLocalDataStorage when present and otherwise only while the Mirror server is active. Its
 * UnitAI_NewBasic counter externalCommandReceived is raised for the walk and lowered on arrival or
 * in ForceStopMicroEvent, and added records whether this node still owes that decrement. A
 * ScenarioProp actor is given the destination, moves itself, and is polled through
 * IsCutSceneMoving. cachedAvatar and cachedPlayer let ForceStopMicroEvent halt a walk cut short.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 배우/컷씬 배우 움직임", 1000)]
public class CutSceneActorMoveNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata cutSceneActor;

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public Transform targetPosition;

    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;
    
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    /// <summary>
    /// Arrival radius in world units; a ScenarioProp using pathfinding gets at least 0.26.
    /// </summary>
    public float stopDistance = 0.09375f;
    /// <summary>
    /// True while this node has incremented the AI's externalCommandReceived and not yet
    /// decremented it, so repeated runs do not add twice.
    /// </summary>
    private bool added = false;
    
    private UnitAvatar cachedAvatar;
    private PlayerLocalDataStorage cachedPlayer;
    public bool lookAtDirection = false;
    
    [Header("Scenario Prop Option")]
    public bool ignoreArrivalWait = false;

    #region Main
    public override IEnumerator DoMicroEvent() {
        var target = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        var position = GetInputValue<Transform>("targetPosition");
        if(!target) yield break;
        if(target.TryGetComponent<UnitAvatar>(out var avatar)) {
            cachedAvatar = avatar;
            if(!position) yield break;
            var ai = target.GetComponent<UnitAI_NewBasic>();
            if(ai) {
                if(!added) {
                    ai.externalCommandReceived++;
                    added = true;
                }
            } 
            
            // Without a player component, the avatar receives commands only on the active Mirror
            // server.
            if(Mirror.NetworkServer.active) {
                avatar.StopRun();
            }
            PlayerLocalDataStorage playerAvatar = null;
            if(avatar.TryGetComponent<PlayerLocalDataStorage>(out playerAvatar)) {
                 cachedPlayer = playerAvatar;
                 playerAvatar.StopRun();
                 playerAvatar.StopRunningCountdown();
            }

            while(true) {
                // Recomputed every frame, so a moving target is followed. dir is not normalized
                // and is passed to Move as is.
                var dir = (position.position - target.transform.position);
                if(dir.magnitude < stopDistance) {
                    if(playerAvatar) {
                        playerAvatar.Stop();
                    }
                    else if(Mirror.NetworkServer.active) {
                        avatar.Stop();
                    }
                    // Releases the AI counter taken above, returning it to its earlier value.
                    if(ai) {
                        if(added) {
                            ai.externalCommandReceived--;
                            added = false;
                        }
                        
                        ai = null;
                        playerAvatar = null;
                    }
                    break;
                }  
                else {
                    if(playerAvatar) {
                        playerAvatar.Move(dir);
                        // Places the aim object 3 units ahead along the walk direction. For
                        // example, dir (2,0) from an avatar at (0,0) puts it at (3,0).
                        if(lookAtDirection) playerAvatar.Avatar.NetworkaimObject.transform.position = avatar.transform.position + dir.normalized * 3f;
                    }
                    else if(Mirror.NetworkServer.active) {
                        avatar.Move(dir);
                        if(lookAtDirection) avatar.ForceAimToPosition(avatar.transform.position + dir.normalized * 3f);
                    }
                }
                
                yield return null;
            }
        }
        else if(target.TryGetComponent<ScenarioProp>(out var scenarioProp)) {
            // Scenario Objects
            float reachDist = stopDistance;
            
            if (scenarioProp.IsUsingPathfinding)
            {
                // Pathfinding props stop no closer than 0.26. For example, the default 0.09375
                // becomes 0.26, while 0.5 stays 0.5.
                reachDist = Mathf.Max(stopDistance, 0.26f);
            }
            
            if(!position) yield break;
            scenarioProp.SetCutSceneMoving(true, lookAtDirection, position.position, reachDist);

            // Wait for movement to finish
            while(scenarioProp.IsCutSceneMoving) {
                 // Ends the wait while the prop still reports moving, so it keeps going on its own
                 // while the graph continues.
                 if (ignoreArrivalWait) break;
                 yield return null;
            }
        }
        else {
            yield return null;
        }
        // Cleared after a finished move so a later ForceStopMicroEvent does not stop an actor this
        // node no longer drives.
        cachedAvatar = null;
        cachedPlayer = null;
    }
    
    /// <summary>
    /// Undoes an interrupted walk: it drops the AI counter if this node still holds it, then stops
    /// the actor, preferring the player component.
    /// </summary>
    public override void ForceStopMicroEvent() {
        base.ForceStopMicroEvent();
        
        // 이동을 멈추거나 제어권을 해제합니다.
        // 여기서는 간단히 이동 명령을 멈추는 것으로 처리합니다.
        if (added && cachedAvatar) {
            var ai = cachedAvatar.GetComponent<UnitAI_NewBasic>();
            if (ai) ai.externalCommandReceived--;
        }
        added = false;
        if (cachedPlayer) {
            cachedPlayer.Stop();
        }
        else if (cachedAvatar) {
            cachedAvatar.Stop();
        }
        cachedAvatar = null;
        cachedPlayer = null;
    }
    #endregion;


    #region OtherMethods
    public override CutSceneNode MoveNext() { // UpdateNode를 대체하는 함수
        var connectedPort = GetOutputPort("to").Connection;

        // 연결된 노드가 있으면 해당 노드 호출
        if (connectedPort != null) {
            return connectedPort.node as CutSceneNode;
        }

        return null;
    }
    #endregion;
}
