/*
 * Shows one hard-mode reward row. SetRewardEntity fills in the stage number and a reward
 * description from a HardModeRewardEntity. SetRewardState then switches the row between upcoming,
 * current-stage and cleared visuals and text colors. SetRewardState reads the stored entity, so
 * SetRewardEntity must be called first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_HardModeRewardListIcon : MonoBehaviour
{
    public Color rewardColor = Color.gray;
    public Color clearRewardColor = Color.blue;
    public Color limitRewardColor = Color.white;


    public TextMeshProUGUI stepText;
    public TextMeshProUGUI rewardText;

    public GameObject clearStateBackground;
    public GameObject clearStateOverlay;
    public GameObject clearIcon;

    public GameObject limitStateBackground;

    public GameObject preRewardNotice;

    public LocalizedString passivePointText= new LocalizedString("UI_HardModeListIcon_PassivePoint");


    HardModeRewardEntity rewardEntity;
    public HardModeRewardEntity RewardEntity => rewardEntity;

    public void SetRewardEntity(HardModeRewardEntity entity)
    {
        rewardEntity= entity;

        stepText.text = entity.stage.ToString();

        switch (entity.rewardType)
        {
            case EHardModeRewardType.PassivePoint:
                // Loc.Convert puts the point count in place of the POINT placeholder in the
                // localized text.
                rewardText.text = Loc.Convert( passivePointText.ToString(), "POINT", entity.rewardPassivePoint.ToString() );
                break;

            case EHardModeRewardType.StatueInstance:
                // status holds a name and a count separated by '/'. If the count does not parse,
                // the method returns and rewardText keeps its previous value.
                var values = entity.status.Split('/');
                if ( !int.TryParse( values[1],out var num )) return;
                var status = StatusDatabase.CreateStatusEntity( values[0],num );
                rewardText.text = status.ToString();
                break;
        }
    }
    public void SetRewardState(  bool isCleared, int currentStage )
    {
        preRewardNotice.SetActive( false );

        limitStateBackground.SetActive(false );

        clearStateBackground.SetActive( false );
        clearStateOverlay.SetActive( false );
        clearIcon.SetActive( false );

        // 0 means upcoming, 1 means the current stage not yet cleared, and 2 means cleared. A
        // cleared reward stays 2 even when its stage equals currentStage.
        int stateValue = 0;
        var textColor = rewardColor;

        if ( isCleared )
        {
            stateValue= 2;
            textColor= clearRewardColor;

        }
        else if ( currentStage == rewardEntity.stage )
        {
            stateValue= 1;
            textColor= limitRewardColor;
        }

        switch(stateValue)
        {
            case 0:
                preRewardNotice.SetActive( true);
                break;

            case 1:
                limitStateBackground.SetActive( true );
                break;

            case 2:
                clearStateBackground.SetActive( true );
                clearStateOverlay.SetActive( true );
                clearIcon.SetActive( true);
                break;
        }

        stepText.color = textColor;
        rewardText.color= textColor;

        // Upcoming rewards hide their description and show preRewardNotice instead.
        rewardText.gameObject.SetActive( stateValue != 0 );
    }
}
