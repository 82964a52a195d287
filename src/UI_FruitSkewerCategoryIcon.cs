using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One combo category of the fruit skewer panel: its plus button adds a fruit (+1) and its minus
/// button an ice fruit (-1) of the category to the skewer. It shows how many of each are on the
/// skewer, a limit message when no more fit, and the sapphire bonus mark.
/// </summary>
public class UI_FruitSkewerCategoryIcon : MonoBehaviour
{
    public Image categoryIcon;
    public TextMeshProUGUI categoryNameText;

    public Button plusButton;
    public Button minusButton;
    public TextMeshProUGUI plusCountText;
    public TextMeshProUGUI minusCountText;

    public GameObject limitMessageBox;
    public GameObject sapphireBonusObj;

    private UI_FruitSkewerPanel parentPanel;
    private ItemCategoryEntity category;

    private void Awake()
    {
        if (plusButton)
            plusButton.onClick.AddListener(AddPlusFruit);

        if (minusButton)
            minusButton.onClick.AddListener(AddMinusFruit);
    }

    public void Initialize(UI_FruitSkewerPanel parentPanel, ItemCategoryEntity category)
    {
        this.parentPanel = parentPanel;
        this.category = category;

        if (categoryIcon)
            categoryIcon.sprite = category.categoryIcon;

        if (categoryNameText)
            categoryNameText.text = category.Name;

        if (sapphireBonusObj)
            sapphireBonusObj.SetActive(false);

        SetLimitMessageBox(false);
        SetSelectedCount(0, 0);
    }

    public void AddPlusFruit()
    {
        AddFruit(1);
    }

    public void AddMinusFruit()
    {
        AddFruit(-1);
    }

    private void AddFruit(int value)
    {
        if (!parentPanel || !category)
            return;

        parentPanel.AddFruit(category.id, value);
        parentPanel.UpdateEffectInfo();
    }

    public void ActivateSapphireBonus()
    {
        if (sapphireBonusObj)
            sapphireBonusObj.SetActive(true);
    }

    public void SetSelectedCount(int plusCount, int minusCount)
    {
        if (plusCountText)
            plusCountText.text = plusCount > 0 ? plusCount.ToString() : "";

        if (minusCountText)
            minusCountText.text = minusCount > 0 ? minusCount.ToString() : "";
    }

    public void SetLimitMessageBox(bool value)
    {
        if (limitMessageBox)
            limitMessageBox.SetActive(value);
    }

    /// <summary>
    /// Locks the button of the sign the category already leans to (1 the plus button, -1 the
    /// minus button), leaving only the cancelling one; 0 locks both.
    /// </summary>
    public void LockButton(int lockedSign)
    {
        if (plusButton)
            plusButton.interactable = lockedSign < 0;

        if (minusButton)
            minusButton.interactable = lockedSign > 0;
    }

    public void UnlockButton()
    {
        if (plusButton)
            plusButton.interactable = true;

        if (minusButton)
            minusButton.interactable = true;
    }
}
