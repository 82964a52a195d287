/*
 * Item category asset editable in the Unity editor, holding its localized names, icons, set-effect
 * thresholds, combo effect prefab and enable sound. The static helpers choose which set-effect
 * entry applies for a given item count.
 */
using FMODUnity;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Item Category", menuName = "Item/Category")]
public class ItemCategoryEntity : ScriptableObject, ITooltip
{
    [Serializable]
    public class SetTarget
    {
        public int itemCount = 0;
        public string status = "";
    }

    //Category ID
    public string id = string.Empty;

    public LocalizedString categoryName = new LocalizedString("ItemCategory_Xxx");
    public Sprite categoryIcon;
    public bool requireStartUpItem = false;

    [Header("Set Effect")]
    public SetTarget[] setStatus = Array.Empty<SetTarget>();  
    [Header("Fruit")]
    public LocalizedString categoryFruitName = new LocalizedString("ItemCategory_Xxx_Fruit");


    [Header("Combo Effect")]
    public GameObject comboEffectPrefab;

    [Header("Enable Sound")]
    public EventReference enableSound;

    public Sprite categoryFruitIcon;
    public Sprite categoryIceFruitIcon;

    public string Name => categoryName.ToString();

    public string Context => "";

    //주어진 effect 중 itemCount가 가장 낮은 것
    public static int GetMinEffect(SetTarget[] effect)
    {
        // Returns the index of the smallest itemCount (the first one on ties), or -1 for an empty
        // array.
        int idx = -1;
        int minValue = int.MaxValue;
        for(int i = 0; i < effect.Length; i++)
        {
            if(effect[i].itemCount < minValue)
            {
                idx = i;
                minValue = effect[i].itemCount;
            }     
        }
        return idx;
    }

    /// <summary>
    /// Picks the entry with the largest itemCount not above currentItemCount, returning an exact
    /// match at once. E.g. with thresholds {2,4,6}, count 5 gives index 1, count 6 gives 2, and
    /// count 1 gives -1 because it is below every threshold.
    /// </summary>
    public static int GetSetTargetByItemCount(SetTarget[] effect, int currentItemCount)
    {
        int idx = -1;
        int maxValue = int.MinValue;
        int minValue = int.MaxValue;

        for (int i = 0; i < effect.Length; i++)
        {
            if (effect[i].itemCount == currentItemCount) return i;
            if (effect[i].itemCount > maxValue && effect[i].itemCount <= currentItemCount)
            {
                idx = i;
                maxValue = effect[i].itemCount;
            }
            if(effect[i].itemCount < minValue)
            {
                minValue = effect[i].itemCount;
            }
        }
        if (currentItemCount < minValue) return -1;
        return idx;
    }
}
