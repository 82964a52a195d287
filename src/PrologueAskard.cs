/*
 * Scripts the Askard prologue set-piece. Start makes the animator move from IDLE to LOOP with no
 * condition, StartAction spawns the attack effect and turns off the rain ambience, and NextScene
 * fades the screen out before sending the observed player to the configured floor and spawn point.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrologueAskard : MonoBehaviour
{
    public string floorName = "PrologueTree";
    public string spawnPointID = "STARTINGPOINT";
    public Animator2D_Basic animator2D;
    public Transform fxPos;
    public GameObject attackFxPrefab;
    
    void Start()
    {
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "LOOP", new (() => true), true),
        };

        animator2D.SetTransition(transitions);
    }

    public void StartAction()
    {
        SpriteFx.Pool.Spawn(attackFxPrefab, fxPos.position, null);
        GameCamera.Instance.rainControl.SetRainAmbient(false);
    }

    public void NextScene()
    {
        // Everything in the callback runs only after the fade completes.
        ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () => 
        {
            PlayerInputController.Instance.enabled = true;
            PlayerAvatar player = GameCamera.Instance.Observer;
            // The player's inventory is cleared and health restored before the floor move.
            player.Inventory.ForceRemoveAll();
            player.Revive(player.MaxHp);

            // floorName must match an existing floor, since data.guid is read without a null
            // check.
            FloorData data = DungeonManager.Instance.FindFloorByName(floorName);
            DungeonManager.Instance.MoveFloor(player, data.guid, spawnPointID, 0, true, true, false, false);
            CombatManager.Instance.PeaceMode = false;
        }, true, 1, 2, 2);
    }
}
