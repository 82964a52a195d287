/*
 * Asks the actor's PlayerAvatar to open the world map from this board's position; other actors are
 * ignored.
 */
using UnityEngine;

public class QuestSelectionBoard : MonoBehaviour
{
    public void OpenQuestSelectionBoard(GameObject actor)
    {
        var avatar = actor.GetComponent<PlayerAvatar>();
        if(!avatar)
        {
            return;
        }
        avatar.RequestWorldMap(transform.position, -1, true);
    }
}
