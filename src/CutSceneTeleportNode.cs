/*
 * Cutscene node that sends the observed player to a named floor's spawn point, passing its flags
 * straight to MoveFloor. It then waits until the dungeon manager's per-player position map shows
 * that player on the target floor. MoveNext follows the "to" port.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 플레이어/컷씬 플레이어 텔레포트", 1000)]
public class CutSceneTeleportNode : CutSceneNode
{
    public string floorName;

    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public string spawnPointID = "HAHA";

    public bool recordHistory = true;
    public bool allowSave = true;
    public bool keepPrevFloor = false;
    public bool stopSnare = false;

    public override IEnumerator DoMicroEvent()
    {
        // targetFloor.guid is read with no null check, so floorName is expected to resolve to a
        // floor.
        var targetFloor = DungeonManager.Instance.FindFloorByName(floorName);
        // 이동 실행
        DungeonManager.Instance.MoveFloor(GameCamera.Instance.Observer, targetFloor.guid, spawnPointID, 0, recordHistory, allowSave, keepPrevFloor, false);
        if( stopSnare)
        {
            GameCamera.Instance.Observer.StopSnare(false);
        }
        // 끝날때까지 대기
        while (true)
        {
            // The map is keyed by the observer's network id. A missing entry or a different floor
            // guid both yield a frame and retry; the loop only breaks on the target's guid.
            if (DungeonManager.Instance.eachPlayersPosition.TryGetValue(GameCamera.Instance.Observer.netIdentity.netId, out string floorGuid) &&
                floorGuid == targetFloor.guid)
            {
                break;
            }
            else
            {
                yield return null;
            }
        }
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
