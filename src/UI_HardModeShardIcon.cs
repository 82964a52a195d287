/*
 * Drives one shard tile in the hard-mode panel. Set stores the shard, a callback and the owning
 * panel. It also picks the background and pressed/selected sprites by shard type, builds one level
 * pip per possible level and refreshes the display. Hovering, selecting or clicking the tile
 * passes the shard to the callback. Releasing the left or right pointer button asks the panel to
 * raise or lower a shard level by one. UpdateDisplayLevel reads the saved level, lights the
 * matching pips and shows the summed step increase.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_HardModeShardIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IDragHandler, ISelectHandler
{
    public UI_BratavexButton shardButton;
    public TextMeshProUGUI shardNameText;
    public AutoScrollRect autoScrollRect;

    public TextMeshProUGUI displayLevelText;

    public LocalizedString displayLevelString = new LocalizedString("");

    /// <summary>
    /// Index 0 is the normal background and index 1 the sprite for the pressed and selected states.
    /// </summary>
    public Sprite[] demonSprites = new Sprite[2];
    public Sprite[] worldSprites = new Sprite[2];
    public Sprite[] planSprites = new Sprite[2];

    public Image backgroundImage;

    /// <summary>
    /// Indexed by the integer value of the shard type, so the order of this array must follow
    /// EHardModeShardType.
    /// </summary>
    public GameObject[] levelIconOrigins;
    public Transform levelIconParent;

    List<GameObject> levelIcons = new List<GameObject>();

    HardModeShardEntity shard;
    System.Action<HardModeShardEntity> onClick;

    UI_HardModePanel hardModePanel;

    public void OnSelect(BaseEventData eventData)
    {
        onClick?.Invoke(shard);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        onClick?.Invoke(shard);
        autoScrollRect.StartAutoScroll( true );
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        autoScrollRect.StopAutoScroll( true );
    }

    /// <summary>
    /// Left release adds a level and right release removes one; the change goes through the panel,
    /// not through this tile.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if ( eventData.button == PointerEventData.InputButton.Left )
        {
            hardModePanel.ChangeShardLevel(1);
        }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            hardModePanel.ChangeShardLevel(-1);
        }
    }

    /// <summary>
    /// Because this object has a drag handler, drags that start on the icon go to this empty method
    /// instead of to a drag handler higher up the hierarchy.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
    }
    public void Set(HardModeShardEntity shard,System.Action<HardModeShardEntity> onClick,UI_HardModePanel hardModePanel)
    {
        this.hardModePanel= hardModePanel;
        this.shard= shard;
        this.onClick= onClick;

        var spriteState= new SpriteState();
        switch ( shard.shardType )
        {
            case EHardModeShardType.Demon:
                backgroundImage.sprite= demonSprites[0];
                spriteState.pressedSprite= demonSprites[1];
                spriteState.selectedSprite=demonSprites[1];
                break;

            case EHardModeShardType.World:
                backgroundImage.sprite=worldSprites[0];
                spriteState.pressedSprite= worldSprites[1];
                spriteState.selectedSprite=worldSprites[1];
                break;

            case EHardModeShardType.Plan:
                backgroundImage.sprite= planSprites[0];
                spriteState.pressedSprite= planSprites[1];
                spriteState.selectedSprite=planSprites[1];
                break;
        }

        shardButton.spriteState= spriteState;

        for ( int i = 0; i< shard.shardMaxLevel; i++ )
        {
            var obj= Instantiate(
                levelIconOrigins[(int)shard.shardType],
                levelIconParent);
            // Clones are activated explicitly, so the template objects themselves can stay
            // inactive.
            obj.SetActive(true);
            levelIcons.Add(obj);
        }

        UpdateDisplayLevel();

        // The delegate reads this.onClick when the button fires, so it uses whichever callback is
        // stored at that moment.
        shardButton.onClick.AddListener( delegate { this.onClick?.Invoke(shard ); } );
    }

    public void UpdateDisplayLevel()
    {
        shardNameText.text= shard.aName.ToString();

        var currentLevel = SaveManager.Current.GetInt($"HardModeShard_{shard.shardKey}_Level");

        int currentStage = 0;
        for (int i = 0; i< shard.shardMaxLevel; i++ )
        {
            // This is the same as i < currentLevel. With level 2 and stepIncreasePerLevel {1,2,3},
            // pips 0 and 1 light up and currentStage becomes 3, shown in red.
            if ( i <= currentLevel - 1 )
            {
                levelIcons[i].transform.GetChild(0).gameObject.SetActive( true );
                currentStage += shard.stepIncreasePerLevel[i];
            }
            else
            {
                levelIcons[i].transform.GetChild(0).gameObject.SetActive( false );
            }
        }

        if ( currentStage > 0 )
        {
            displayLevelText.text= currentStage.ToString();
            displayLevelText.color= Color.red;
        }
        else
        {
            // At level 0, the first level's step increase is shown in gray as a preview.
            displayLevelText.text = shard.stepIncreasePerLevel[0].ToString();
            displayLevelText.color= Color.gray;
        }
    }
}
