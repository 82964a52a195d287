/*
 * One save-slot button. InitializeProfile builds a rich-text summary from SaveData. Before the
 * prologue is cleared, it shows the name and a prologue marker. After that, it shows the name, the
 * sapphire usage percent, the death count and the save date. PrintEmpty and PrintLoadError cover
 * empty and unreadable slots. Select and delete are forwarded to the parent panel, while the
 * Do…Action methods toggle the highlight image.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SaveProfileButton : MonoBehaviour
{
    public string slotName = "SLOT1";

    public TextMeshProUGUI profileInfoText;
    public Image selectedImage;
    public UI_SaveProfilePanel parentPanel;
    public GameObject deleteButton;

    public LocalizedString saveLocationHeader = new LocalizedString("SaveProfile_Location");
    public LocalizedString usedSapphireHeader = new LocalizedString("SaveProfile_UsedSapphire");
    public LocalizedString retryCountHeader = new LocalizedString("SaveProfile_RetryCount");
    public LocalizedString lastSavedHeader = new LocalizedString("SaveProfile_LastSaved");
    public LocalizedString doingPrologueHeader = new LocalizedString("SaveProfile_DoingPrologue");
    public LocalizedString nameHeader = new LocalizedString("SaveProfile_Name");

    public void PrintEmpty()
    {
        profileInfoText.text = "";
        deleteButton.SetActive(false);
    }

    public void PrintLoadError()
    {
        profileInfoText.text = $"<color=red>LOAD ERROR</color>";
        deleteButton.SetActive(true);
    }

    public void InitializeProfile(SaveData data, TreeShopItemEntity[] treeShopItemEntities)
    {
        // Null data clears the text but leaves the delete button in its previous state.
        if (data == null)
        {
            profileInfoText.text = "";
            return;
        }

        // A missing DestinySwitch_PrologueClear key selects the short prologue summary.
        if (!data.HasKey("DestinySwitch_PrologueClear"))
        {
            StringBuilder sb = new StringBuilder();

            // The localized headers are inserted into the interpolated strings through string
            // conversion and wrapped in angle brackets.
            sb.AppendLine($"<{nameHeader}>");
            sb.AppendLine($"<color=green>{data.GetString("PlayerName", "-")}</color>");
            sb.AppendLine($"");

            sb.AppendLine($"<color=green>{doingPrologueHeader}</color>");

            // Trim drops the trailing newline left by the last AppendLine.
            profileInfoText.text = sb.ToString().Trim();
        }
        else
        {
            int totalSapphire = 0;
            int maxSapphire = 0;

            // Usage counts purchases against max quantities over enabled items outside the Boss
            // and Auto groups. For example, 30 bought out of 120 prints "25%".
            foreach (var t in treeShopItemEntities)
            {
                if (t.isEnabled && t.group != TreeShopItemEntity.EGroup.Boss && t.group != TreeShopItemEntity.EGroup.Auto)
                {
                    maxSapphire += t.maxQuantity;
                    int purchasedCount = data.GetInt($"TreeShopItem_{t.id}_PurchasedCount", 0);
                    totalSapphire += purchasedCount;
                }
            }

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine($"<{nameHeader}>");
            stringBuilder.AppendLine($"<color=green>{data.GetString("PlayerName", "-")}</color>");
            stringBuilder.AppendLine($"");

            stringBuilder.AppendLine($"<{usedSapphireHeader}>");
            stringBuilder.AppendLine($"<color=green>{((float)totalSapphire / (float)maxSapphire).ToString("0%")}</color>");
            stringBuilder.AppendLine($"");

            stringBuilder.AppendLine($"<{retryCountHeader}>");
            stringBuilder.AppendLine($"<color=green>{data.GetInt("DeathCount", 0)}</color>");
            stringBuilder.AppendLine($"");

            stringBuilder.AppendLine($"<{lastSavedHeader}>");
            stringBuilder.AppendLine($"<color=green>{data.GetString("SaveDate", "???")}</color>");

            profileInfoText.text = stringBuilder.ToString().Trim();
        }

        // The delete button is shown for any non-null data, whichever summary was built.
        deleteButton.SetActive(true);
    }

    public void SelectProfile()
    {
        parentPanel.SelectProfile(this);
    }

    public void DeleteProfile()
    {
        parentPanel.DeleteProfile(this);
    }

    public void DoProfileSelectAction()
    {
        selectedImage.gameObject.SetActive(true);
    }

    public void DoProfileDeselectAction()
    {
        selectedImage.gameObject.SetActive(false);
    }
}
