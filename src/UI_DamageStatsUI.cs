/*
 * Shows dealt damage per source and received damage for a connected player, for either the last
 * location or the accumulated totals. OnOpened picks the view, using a flag set by
 * Open_AllLocation and cleared after use. Each view copies the player's statistics into
 * SetDealState, which rebuilds the labels in descending order and fills the totals. It then
 * switches the tab highlight and titles. With no player connected, the values show as dashes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// [File Purpose] 전투 시 누적된 가한 피해(DPS) 및 받은 피해 통계를 그래프/숫자로 시각화하는 UI입니다.
/// </summary>
public class UI_DamageStatsUI : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Holds the labels built by the last SetDealState; each call destroys them all before building
    /// new ones.
    /// </summary>
    public List<UI_GameOver_DealLabel> dealLabels = new List<UI_GameOver_DealLabel>();
    
    [Header("Deal Label")]
    public RectTransform dealZone;
    public UI_GameOver_DealLabel dealLabelPrefab;
    public TextMeshProUGUI receivedDamageTitleText;
    public TextMeshProUGUI totalReceivedDamageTitleText;
    public TextMeshProUGUI receivedDamageValueText;
    public TextMeshProUGUI totalDealDamageValueText;

    public LocalizedString receivedDamageTitle = new LocalizedString("GameResult_ReceivedDamage");
    public LocalizedString receivedDamageTitle_lastLocation = new LocalizedString("GameResult_ReceivedDamage_LastLocation");
    public LocalizedString totalReceivedDamageTitle = new LocalizedString("GameResult_TotalDamageDealt");
    public LocalizedString totalReceivedDamageTitle_lastLocation = new LocalizedString("GameResult_TotalDamageDealt_LastLocation");

    private PlayerAvatar playerAvatar;

    [Header("TabButtons")]
    public GameObject currentLocationSelected;
    public GameObject allLocationSelected;

    /// <summary>
    /// Read by the next OnOpened; a plain Open shows the current-location view.
    /// </summary>
    private bool isAllLocationRequested;

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
    }

    public void Disconnect()
    {
        playerAvatar = null;
    }

    public void Open_AllLocation()
    {
        isAllLocationRequested = true;
        Open();
    }

    public override void OnOpened()
    {
        base.OnOpened();

        if (isAllLocationRequested)
        {
            AllLocationDamageButtonClick();
            isAllLocationRequested = false;
        }
        else
        {
            CurrentLocationDamageButtonClick();
        }

    }

    public override void OnClosed()
    {
        base.OnClosed();
    }

    public void SetDealState(Dictionary<DamageKey, float> dealsStatistics, float receivedDamage)
    {
        // Destroying old labels first keeps repeated tab clicks from stacking entries.
        foreach (var label in dealLabels) Destroy(label.gameObject);
        dealLabels.Clear();

        if (dealsStatistics != null)
        {
            if (dealsStatistics.Count > 0)
            {
                var orderedList = dealsStatistics.OrderByDescending(x => x.Value);
                // Bar ratios are relative to the top entry, e.g. 200 and 50 give 1 and 0.25. The
                // Count check keeps Max from throwing on an empty dictionary.
                float maxDealDmg = dealsStatistics.Values.Max();

                foreach (var deal in orderedList)
                {
                    var keyEntity = KeywordDatabase.GetDamageIdEntity(deal.Key.Id);
                    var label = Instantiate(dealLabelPrefab, dealZone);
                    dealLabels.Add(label);

                    // Ids without a keyword entry get no icon, the Unknown category and the raw id
                    // as their name.
                    if (keyEntity)
                    {
                        label.Initialize(keyEntity.icon, deal.Key.ElementalType, keyEntity.category, keyEntity.aName.ToString(), deal.Value, deal.Value / maxDealDmg);
                    }
                    else
                    {
                        label.Initialize(null, deal.Key.ElementalType, DamageIdEntity.ECategory.Unknown, deal.Key.Id, deal.Value, deal.Value / maxDealDmg);
                    }
                }
            }

            if(totalDealDamageValueText != null)
            {
                var dealDamage = dealsStatistics.Values.Sum();
                // Totals are floored for display, e.g. 1234.9 shows as 1234.
                totalDealDamageValueText.text = Mathf.FloorToInt(dealDamage).ToString();
            }
            
            receivedDamageValueText.text = Mathf.FloorToInt(receivedDamage).ToString();
        }
        else
        {
            // Null statistics come from a missing player.
            receivedDamageValueText.text = "-";
            if (totalDealDamageValueText != null)
                totalDealDamageValueText.text = "-";
        }
    }

    public void CurrentLocationDamageButtonClick()
    {
        if (playerAvatar)
        {
            // Received damage adds shield damage to plain damage.
            var dealStats = playerAvatar.dealsStatistics_LastLocation.ToDictionary(x => x.Key, x => x.Value);
            SetDealState(dealStats, playerAvatar.receivedDamage_LastLocation + playerAvatar.receivedShieldDamage_LastLocation);
        }
        else
        {
            SetDealState(null, 0);
        }

        currentLocationSelected.SetActive(true);
        allLocationSelected.SetActive(false);

        receivedDamageTitleText.text = receivedDamageTitle_lastLocation.ToString();
        totalReceivedDamageTitleText.text = totalReceivedDamageTitle_lastLocation.ToString();
    }

    public void AllLocationDamageButtonClick()
    {
        if (playerAvatar)
        {
            var dealStats = playerAvatar.dealsStatistics.ToDictionary(x => x.Key, x => x.Value);
            SetDealState(dealStats, playerAvatar.receivedDamage + playerAvatar.receivedShieldDamage);
        }
        else
        {
            SetDealState(null, 0);
        }

        currentLocationSelected.SetActive(false);
        allLocationSelected.SetActive(true);

        receivedDamageTitleText.text = receivedDamageTitle.ToString();
        totalReceivedDamageTitleText.text = totalReceivedDamageTitle.ToString();
    }
}
