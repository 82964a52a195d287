/*
 * Shows one selected skewer fruit, using its fruit or ice-fruit sprite by the sign of its value,
 * with category details that appear only while the icon has UI focus. DeselectFruit hands the
 * fruit back to the owning panel for removal, then has the panel rebuild its effect list. For
 * sapphire bonus fruits, ActivateSapphireBonus creates five hidden effects around the sprite, and
 * Update spawns them one after another at randomized intervals.
 */
using Febucci.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_FruitSkewerSelectedIcon : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    private UI_FruitSkewerPanel.FruitData fruitData;

    public Image icon;
    public LayoutElement layoutElement;

    private UI_FruitSkewerPanel parentPanel;

    [Header("Random Sapphire Bonus")]
    public GameObject randomSapphireBonusFxPrefab;
    public Timer randomSapphireBonusFxTimer = new Timer(0.15f);
    public Transform pooledContainer;

    /// <summary>
    /// Filled by ActivateSapphireBonus; Update cycles through it by fxIndex.
    /// </summary>
    private List<UI_CursorFx> pooled = new List<UI_CursorFx>();

    [Header("Category Info")]
    public GameObject categoryInfoObj;
    public Image categoryIcon;
    public TextMeshProUGUI categoryNameText;

    private bool isSapphireBonus = false;
    private int fxIndex = 0;

    private void Update()
    {
        // Spawns the next pooled effect in turn, wrapping back to the first. It then sets the
        // timer's Ratio to a random value from 0 to 0.5 before the next wait.
        if(isSapphireBonus && randomSapphireBonusFxTimer.Update(Time.unscaledDeltaTime))
        {
            pooled[fxIndex].Spawn();
            fxIndex += 1;
            if(fxIndex >= pooled.Count)
            {
                fxIndex = 0;
            }

            randomSapphireBonusFxTimer.Ratio = Random.Range(0f, 0.5f);
        }
    }


    public void Initialize(UI_FruitSkewerPanel parentPanel, UI_FruitSkewerPanel.FruitData fruitData)
    {
        this.fruitData = fruitData;
        this.parentPanel = parentPanel;

        var categoryEntity = ItemDatabase.FindItemCategory(fruitData.category);
        // Positive values use the fruit sprite, and zero or negative values use the ice-fruit
        // sprite. A missing sprite falls back to the category icon.
        Sprite sprite = fruitData.value > 0 ? categoryEntity.categoryFruitIcon : categoryEntity.categoryIceFruitIcon;
        if(sprite == null)
        {
            sprite = categoryEntity.categoryIcon;
        }

        icon.sprite = sprite;
        // The layout size follows the sprite's pixel rect.
        layoutElement.preferredHeight = icon.sprite.rect.height;
        layoutElement.preferredWidth = icon.sprite.rect.width;

        categoryIcon.sprite = categoryEntity.categoryIcon;
        categoryNameText.text = categoryEntity.categoryName.ToString();

        categoryInfoObj.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        categoryInfoObj.SetActive(false);

    }

    public void DeselectFruit()
    {
        // RemoveFruit destroys this object, but Unity defers destruction to the end of the frame,
        // so the next call still runs.
        parentPanel.RemoveFruit(fruitData);

        parentPanel.UpdateEffectInfo();
    }

    public void ActivateSapphireBonus()
    {
        isSapphireBonus = true;

        // Effects sit on a rectangle three quarters of the sprite's size, and index cycles 0, 1,
        // 2, 3, 0 for top, right, bottom, left, top. Example: a 100 by 80 sprite gives width 75
        // and height 60, so the top effect sits at y 30 with x between -37.5 and 37.5.
        float height = icon.sprite.rect.height * 0.75f;
        float width = icon.sprite.rect.width * 0.75f;
        int index = 0;
        for (int i = 0; i < 5; i++)
        {
            index %= 4;
            Vector3 pos;
            switch (index)
            {
                case 0:
                    pos = new Vector3(Random.Range(-width / 2f, width / 2f), height / 2f, 0f);
                    break;
                case 1:
                    pos = new Vector3(width / 2f, Random.Range(-height / 2f, height / 2f), 0f);
                    break;
                case 2:
                    pos = new Vector3(Random.Range(-width / 2f, width / 2f), -height / 2f, 0f);
                    break;
                case 3:
                    pos = new Vector3(-width / 2f, Random.Range(-height / 2f, height / 2f), 0f);
                    break;
                default:
                    pos = new Vector3(0f, 0f, 0f);
                    break;
            }
           
            var entity = Instantiate(randomSapphireBonusFxPrefab, transform.position, Quaternion.identity, pooledContainer);
            (entity.transform as RectTransform).anchoredPosition = pos;
            var cursorFxEntity = entity.GetComponent<UI_CursorFx>();
            // Kept inactive until Update spawns it.
            cursorFxEntity.gameObject.SetActive(false);
            pooled.Add(cursorFxEntity);

            index += 1;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        categoryInfoObj.SetActive(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        categoryInfoObj.SetActive(false);
    }
}
