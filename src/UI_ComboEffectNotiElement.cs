/*
 * A self-destroying notification that shows a combo category's icon and plays its enable sound.
 * When the category's combo prefab has a ComboEffectBase, it lists the effects for the reached
 * count and colours the title and background by tier. The tier is the number of effect thresholds
 * that the count meets.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ComboEffectNotiElement : MonoBehaviour
{
	public TextMeshProUGUI categoryNameText;
	public TextMeshProUGUI effectText;
	public Image iconImage;
	public Sprite[] effectTierBG=new Sprite[0];
	public Image effectBGImage;

	public float destroyTime = 4;

    private void Update()
    {
		// Counts down in scaled time, and the element removes itself once destroyTime reaches
		// zero.
		destroyTime -= Time.deltaTime;
		
		if(destroyTime <= 0)
        {
			Destroy(this.gameObject);
        }
    }

    public void Initialize(UnitAvatar avatar , string categoryName, int effectCount)
	{
		var category = ItemDatabase.FindItemCategory(categoryName);
		iconImage.sprite = category.categoryIcon;
		if(category.enableSound.IsNull == false)
        {
			FMODUnity.RuntimeManager.PlayOneShot(category.enableSound);
		}

		if (category.comboEffectPrefab.TryGetComponent<ComboEffectBase>(out var comboEffect))
		{
			var effectList = comboEffect.BuildEffectData(avatar, true, false);

			List<int> sortingList = new List<int>();
			foreach (var i in effectList)
			{
				// Only the entry whose key equals effectCount supplies the effect text; if none
				// matches, the text keeps its prefab value.
				if (i.Key == effectCount)
				{
					effectText.text = string.Join(", ", i.Value).TrimEnd();
				}
				sortingList.Add(i.Key);
			}
			sortingList.Sort();

			// The tier is the count of thresholds at or below effectCount; for example, keys 2, 4
			// and 6 with a count of 5 give idx 2.
			var idx = 0;
			foreach(var i in sortingList)
            {
				if(effectCount < i)
                {
					break;
                }
				idx++;
            }
			// The background index is the tier minus one.
			effectBGImage.sprite = effectTierBG.SafeRandomAccess(idx-1, ArrayExtensions.ERandomAccessType.Clamp);

			// Tiers above 5 get no colour tag, so endColor is empty too and the markup stays
			// balanced.
			string startColor = idx switch
			{
				0 => "<color=grey>",
				1 => $"<color={BratavexUtility.ToHex(ItemDatabase.CommonColor)}>",
				2 => "<color=#99FFBD>",
				3 => $"<color={BratavexUtility.ToHex(ItemDatabase.UncommonColor)}>",
				4 => $"<color={BratavexUtility.ToHex(ItemDatabase.RareColor)}>",
				5 => $"<color={BratavexUtility.ToHex(ItemDatabase.LegendColor)}>",
				_ => ""
			};
			string endColor = string.IsNullOrEmpty(startColor) ? "" : "</color>";


			categoryNameText.text = $"{startColor}{category.categoryName} ({effectCount}){endColor}";
		}
		else
        {
			categoryNameText.text = category.categoryName.ToString() + $" ({effectCount})";
			effectBGImage.sprite = null;

			effectText.text = "";
		}



    }
}
