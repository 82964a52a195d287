/*
 * One row of the passive-point panel, for a single PassiveEntity and player avatar. Initialize
 * copies the entity's art, color and perk icons, then shows the avatar's current points.
 * UpdatePointUI rewrites the point text and a stat summary scaled by points, and lights the perk
 * markers at 5, 10 and 20 points. AddPoint refuses while the dungeon flag is set, unless test mode
 * is on; otherwise it calls the avatar to add points and records the expected total in lastPoint.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_PassiveElement : MonoBehaviour
{
    public GameObject defaultSelectable;
    public Material grayMaterial;
    /// <summary>
    /// This is captured from lv5PerkBG in Initialize. It serves as the unlocked material for all
    /// three perk backgrounds, and grayMaterial serves as the locked one.
    /// </summary>
    private Material defaultMaterial;
    
    public LocalizedString cannotAddPointString = new LocalizedString("UI_PassivePanel_CannotAddPoint");

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI pointText;
    public TextMeshProUGUI statText;
    public Image headImage;
    public Image labelImage;
    public Image add1ButtonImage;
    public Image add5ButtonImage;
    public Image addMinus1ButtonImage;
    public Image addMinus5ButtonImage;

    public Image lv5PerkBG;
    public TextMeshProUGUI lv5PerkGuideText;
    
    public Image lv10PerkBG;
    public TextMeshProUGUI lv10PerkGuideText;
    
    public Image lv20PerkBG;
    public TextMeshProUGUI lv20PerkGuideText;

    public PlayerAvatar avatar;
    public PassiveEntity passiveEntity;
    public int lastPoint;

    public void Initialize(PlayerAvatar avatar, PassiveEntity passiveEntity)
    {
        this.avatar = avatar;
        this.passiveEntity = passiveEntity;
        
        headImage.sprite = passiveEntity.iconImage;
        if(headImage.sprite)
        {
            headImage.rectTransform.sizeDelta = new Vector2(headImage.sprite.rect.width, headImage.sprite.rect.height);
        }
        
        nameText.text = passiveEntity.aName.ToString();
        pointText.color = passiveEntity.mainColor;
        labelImage.color = passiveEntity.mainColor;
        
        add1ButtonImage.sprite = passiveEntity.add1ButtonImage;
        add5ButtonImage.sprite = passiveEntity.add5ButtonImage;
        addMinus1ButtonImage.sprite = passiveEntity.addMinus1ButtonImage;
        addMinus5ButtonImage.sprite = passiveEntity.addMinus5ButtonImage;

        defaultMaterial = lv5PerkBG.material;
        // The UnityEngine.Object converts to bool, so the background is active only when a perk
        // prefab is assigned.
        lv5PerkBG.gameObject.SetActive(passiveEntity.lv5PerkPrefab);
        if (passiveEntity.lv5PerkPrefab)
        {
            var metadata = passiveEntity.lv5PerkPrefab.GetComponent<PassiveObjectMetadata>();
            // A prefab without PassiveObjectMetadata leaves the background with no sprite.
            lv5PerkBG.sprite = metadata ? metadata.icon : null;
        }

        lv10PerkBG.gameObject.SetActive(passiveEntity.lv10PerkPrefab);
        if (passiveEntity.lv10PerkPrefab)
        {
            var metadata = passiveEntity.lv10PerkPrefab.GetComponent<PassiveObjectMetadata>();
            lv10PerkBG.sprite = metadata ? metadata.icon : null;
        }
        
        lv20PerkBG.gameObject.SetActive(passiveEntity.lv20PerkPrefab);
        if (passiveEntity.lv20PerkPrefab)
        {
            var metadata = passiveEntity.lv20PerkPrefab.GetComponent<PassiveObjectMetadata>();
            lv20PerkBG.sprite = metadata ? metadata.icon : null;
        }

        var point = avatar.GetPassiveStat(passiveEntity.id);
        UpdatePointUI(point);

        lastPoint = point;
    }

    public void UpdatePointUI(int point)
    {
        pointText.text = point.ToString();

        StringBuilder builder = new StringBuilder();

        foreach (var statName in passiveEntity.addStats)
        {
            var status = StatusDatabase.CreateStatusEntity(statName);
            // Each stat's base value is multiplied by the point count: a base of 2 at 3 points
            // shows 6. The status is created fresh on each call, so the scaling never compounds.
            status.SetValue(status.Value * point);
            builder.AppendLine(status.ToString(false, false, true));
        }
        
        // Trim drops the line break left by the last AppendLine.
        statText.text = builder.ToString().Trim();
        
        // The thresholds are inclusive. At 5 points only the level 5 perk lights; at 10 points
        // both the level 5 and level 10 perks light.
        lv5PerkGuideText.color = point >= 5 ? Color.white : Color.gray;
        lv10PerkGuideText.color = point >= 10 ? Color.white : Color.gray;
        lv20PerkGuideText.color = point >= 20 ? Color.white : Color.gray;
        
        lv5PerkBG.material = point >= 5 ? defaultMaterial : grayMaterial;
        lv10PerkBG.material = point >= 10 ? defaultMaterial : grayMaterial;
        lv20PerkBG.material = point >= 20 ? defaultMaterial : grayMaterial;
    }

    public void AddPoint(int amount)
    {
        // Adding is blocked only when "IsInDungeon" exists and is nonzero, and test mode is off. A
        // missing key allows it.
        if (DungeonManager.Instance.dungeonEnvironment.TryGetValue("IsInDungeon", out var v) && v != 0 && !ScreenFader.Instance.IsTestMode)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(cannotAddPointString.ToString(), 3f, false);
            return;
        }
        
        // The expected total is computed before the avatar call; for example, 4 points plus 5
        // gives lastPoint 9. No clamp is applied here, and negative amounts pass through
        // unchanged.
        var point = avatar.GetPassiveStat(passiveEntity.id) + amount;
        avatar.CmdAddPassiveStat(passiveEntity.id, amount, false);
        lastPoint = point;
    }
}
