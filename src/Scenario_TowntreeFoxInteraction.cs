/*
 * Replaces the fox's normal dialogue with the chapter-4 start cut scene while the tree talk
 * destiny switch is on and the find-destiny accept switch is not.
 */
using UnityEngine;

public class Scenario_TowntreeFoxInteraction : Interactable_NPC
{
    public override void Interactive(GameObject actor)
    {
        Debug.Log("Scenario_TowntreeFoxInteraction: Interactive");

        // 챕터4 끝나는 시점에서는 퀘스트 진행
        if (!SwitchManager.GetDestinySwitch("Chapter4_FindDestiny_Accept") &&
            SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3_TreeTalk"))
        {
            SearchablePositionProp prop = SearchablePositionProp.FindByGuid("CHAPTER4STARTCUTSCENE");

            // If no prop carries that ID or it has no CutScenePlayer, the interaction does
            // nothing.
            if (prop && prop.TryGetComponent(out CutScenePlayer player))
            {
                player.PlayCutScene();
            }
        }
        // 대화
        else
        {
            base.Interactive(actor);
        }
    }
}
