/*
 * One-time pickup that unlocks a permanent status for the save. On interaction it records a save
 * flag, appends targetStatus to the comma-separated PermanentStatus string, applies the status to
 * the player at once and shows a tutorial box. Update hides the orb once the flag is set.
 */
using UnityEngine;
using Mirror;

public class ShrineOrb : MonoBehaviour
{
    /// <summary>
    /// 획득시 출력될 튜토리얼 이미지.
    /// </summary>
    [Header("Tutorial")]
    public RectTransform tutorialImagePrefab;
    public RectTransform tutorialTextPrefab;
    public LocalizedString tutorialTitle = new LocalizedString("TutorialMessageBoxTitle_ShrineOrb");

    public string targetStatus = "LEVEL_UP_INVENTORY_SLOT/1";

    private Interactable interactable;

    private void Awake()
    {
        interactable = this.GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    private void Update()
    {
        // Checked every frame, so the orb hides itself on the frame after the flag is written.
        if (SaveManager.Current.GetBool("ShrineOrbAcquired", false))
        {
            this.gameObject.SetActive(false);
            return;
        }
    }

    private void HandleInteraction(GameObject actor)
    {
        // Only a host, or a session without a NetworkPlayer, runs the pickup; pure clients ignore
        // it.
        if(NetworkPlayer.Self && !NetworkPlayer.Self.isServer)
        {
            return;
        }

        var player = actor.GetComponent<PlayerAvatar>();
        if (player)
        {
            //퀘창 오브 해제
            Debug.Log("인벤획득");
            SaveManager.Current.SetBool("ShrineOrbAcquired", true);
            string str = SaveManager.Current.GetString("PermanentStatus", "");
            // A comma is added only when entries already exist, e.g. "A" becomes
            // "A,LEVEL_UP_INVENTORY_SLOT/1".
            if (!string.IsNullOrEmpty(str))
            {
                str += ",";
            }
            str += targetStatus;
            SaveManager.Current.SetString("PermanentStatus", str);
            StatusInstance statusEntity = StatusDatabase.CreateStatusEntity(targetStatus);
            statusEntity.SetTarget(player);
            statusEntity.ApplyStatus();
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenImageYes(tutorialTitle.ToString(), tutorialImagePrefab, tutorialTextPrefab, null);
        }
    }
}
