/*
 * Runs one of a fixed set of named game commands taken from a text field during a cut scene. The
 * function string is split on single spaces: the first token picks the command, and later tokens
 * are its arguments. After the command, the node waits 0.1 seconds, and MoveNext follows the "to"
 * connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 커스텀 트리거 이벤트
/// </summary>
[CreateNodeMenu("컷씬 기타/컷씬 커스텀 스크립트", 1000)]
public class CutSceneCustomScript : CutSceneNode
{
    [TextArea]
    public string function = "";

    [Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;

    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    #region CutScene Logics

    public override IEnumerator DoMicroEvent()
    {
        // Splitting on ' ' keeps empty tokens. "ChangeChapter 2" gives ["ChangeChapter", "2"], and
        // an empty string gives one empty token, which falls through to the warning branch.
        string[] methods = function.Split(' ');

        //완전 간편화
        if(methods[0] == "SetActiveProp")
        {

        }
        else if(methods[0] == "Save")
        {
            SaveManager.Save(true, false);
        }
        else if(methods[0] == "Chapter1Complete")
        {
            AchievementManager.UnlockAchievement("CHAPTER_1_COMPLETE");
        }
        else if(methods[0] == "Chapter2Complete")
        {
            AchievementManager.UnlockAchievement("CHAPTER_2_COMPLETE");
        }
        else if(methods[0] == "SteamAchievement")
        {
            // Takes exactly one argument, the achievement id; any other token count is silently
            // ignored.
            if(methods.Length == 2)
            {
                AchievementManager.UnlockAchievement(methods[1]);
            }
        }
        else if (methods[0] == "UpdateMainQuestProgress")
        {
	        if (CombatManager.Instance)
	        {
		        // The quest-progress and potion commands both read the local data storage from the
		        // current player. They do nothing if CombatManager or the component is absent.
		        var storage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
		        if (storage)
		        {
			        storage.UpdateMainQuestProgress();
		        }
	        }
        }
        else if (methods[0] == "UpdateStartingPotionCount")
        {
	        if (CombatManager.Instance)
	        {
		        var storage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
		        if (storage)
		        {
			        storage.UpdateLv1PotionCount();
		        }
	        }
        }
        else if (methods[0] == "ChangeChapter")
        {
	        var storage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
	        if (storage)
	        {
		        // The second token is parsed as the chapter number; for example, "ChangeChapter 2"
		        // passes 2.
		        storage.ChangeChapter(int.Parse(methods[1]));
	        }
        }
        else if (methods[0] == "ShowSapphireIndicator")
        {
	        UIManager.Instance.GetElement<UI_SapphireIndicator>().Show();
        }
        else if (methods[0] == "EarlyAccessEnd")
        {
	        if (methods.Length == 2 && int.TryParse(methods[1], out int phase))
	        {
		        // Shows the popup once per phase. It requires the current EAPhase to be at most
		        // the given phase and no saved flag for that phase, then sets the flag so a later
		        // run of the same command skips the popup.
		        if (DungeonManager.EAPhase <= phase && !SaveManager.Current.GetBool("EarlyAccessPhase" + phase, false))
		        {
			        SaveManager.Current.SetBool("EarlyAccessPhase" + phase, true);
			        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenEarlyAccessPopup();
		        }
	        }
        }
        else if (methods[0] == "ReviveSelf")
        {
	        if (CombatManager.Instance)
	        {
		        PlayerAvatar _avatar = CombatManager.Instance.CurrentPlayer;
		        // Revives only while the player is dead and the game-over label is not open.
		        if (_avatar && _avatar.IsDead && UIManager.Instance)
		        {
			        var gameOverLabel = UIManager.Instance.GetElement<UI_GameOverLabel>();
			        if (gameOverLabel && !gameOverLabel.IsOpened)
			        {
				        _avatar.CmdRevive(1.0f);
			        }
		        }
	        }
        }
        else
        {
	        Debug.LogWarning("Custom cmd Does not found");
        }

        // Every branch, including the unknown-command warning, ends with this 0.1 second scaled
        // wait.
        yield return new WaitForSeconds(0.1f);
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }
	#endregion
}
