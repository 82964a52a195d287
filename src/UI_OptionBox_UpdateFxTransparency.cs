/*
 * Reapplies the transparency render mode to every follower of each player spawner in the
 * multiplayer list. Each follower receives its own NetworkLeader, and null spawners or followers
 * are skipped.
 */
using UnityEngine;

public class UI_OptionBox_UpdateFxTransparency : MonoBehaviour
{
    public void UpdateFxTransparency()
    {
        foreach (var playerSpawner in PlayerSpawner.MultiplayerList)
        {
            if (playerSpawner)
            {
                foreach (var follower in playerSpawner.PlayerAvatar.followers)
                {
                    if (follower)
                    {
                        follower.SetTransparencyRenderMode(follower.NetworkLeader);
                    }
                }
            }
        }
    }
}
