/*
 * Keeps the workshop closed until the related destiny quest, found by id in QuestDatabase on each
 * timer tick, becomes acceptable, then swaps in the open collider and object.
 */
using UnityEngine;

public class RabbitTownWorkshop : MonoBehaviour
{
    public DestinyQuestEntity relatedQuest;
    public Timer questCheckTimer = new Timer(1.0f);
    public Collider2D openedCollider;
    public GameObject openedGameObject;
    public Collider2D closedCollider;
    public GameObject closedGameObject;
    /// <summary>
    /// Set once and never cleared, so polling stops.
    /// </summary>
    private bool isOpened;

    void Update()
    {
        if(!isOpened)
        {
            if(questCheckTimer.Update(Time.deltaTime))
            {
                var destiny = QuestDatabase.FindDestinyQuestByID(relatedQuest.id);
                // If no quest matches the id, it stays closed.
                if(destiny != null)
                {
                    if(destiny.IsAcceptable)
                    {
                        isOpened = true;
                        openedCollider.enabled = true;
                        closedCollider.enabled = false;
                        openedGameObject.SetActive(true);
                        closedGameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
