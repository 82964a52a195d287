/*
 * Completes once the player's current floor has a name in allowedFloorNames; that floor is found
 * through DungeonManager by the avatar's network id. floorTimer is advanced only on updates spent
 * on an allowed floor, and Archive runs when the timer's Update reports done.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestCheckMethod_IsInTheFloor : QuestCheckMethod
{
    public List<string> allowedFloorNames = new List<string>();

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (DungeonManager.Instance.eachPlayersPosition.TryGetValue(Controller.Avatar.netIdentity.netId, out string floorNextTeleportID)
            && DungeonManager.Instance.generatedFloors.TryGetValue(floorNextTeleportID, out FloorData floorData))
        {
            if (allowedFloorNames.Contains(floorData.name) && floorTimer.Update(Time.deltaTime))
            {
                Archive();
            }
        }
    }
    private Timer floorTimer = new Timer(2f);
}
