/*
 * Fills one row of the game-over damage breakdown: an optional icon shown at its sprite's own
 * size, and a localized name with its category in parentheses. It also writes the damage value
 * behind an elemental keyword sprite and sets a bar that is filled to the deal ratio and tinted by
 * element.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_GameOver_DealLabel : MonoBehaviour
{
  public TextMeshProUGUI nameText;
  public TextMeshProUGUI damageValueText;
  public UnityEngine.UI.Image iconImage;

  public Color[] colorsByElemental = new Color[4];
  public string[] spriteNamesByElemental = new string[5];
  public Image dealRatioImage;

  public void Initialize(Sprite icon, EDamageElementalType elementalType, DamageIdEntity.ECategory category, string name, float value, float dealRatio)
  {
    if (icon)
    {
      iconImage.sprite = icon;
      iconImage.rectTransform.sizeDelta = icon.rect.size;
    }

    nameText.text = name + Loc._("#SeparatorSpace") + Loc._("#ParenthesisOpen") + Loc._("DamageId_Category_" + category.ToString()) + Loc._("#ParenthesisClose");

    // The sprite name and the bar colour are both picked by the elemental enum value, and {1:0}
    // prints the damage with no decimals, so 1234.6 shows as 1235.
    damageValueText.text = string.Format("<voffset=-1.01><size=10><sprite=\"keyword\" name={0}></size></voffset>{1:0}", spriteNamesByElemental.SafeRandomAccess((int)elementalType, ArrayExtensions.ERandomAccessType.Clamp), value);

    dealRatioImage.color = colorsByElemental.SafeRandomAccess((int)elementalType, ArrayExtensions.ERandomAccessType.Clamp);
    dealRatioImage.fillAmount = dealRatio;
  }
}
