using UnityEngine;

public class TreeShopItemEntity : ScriptableObject
{
}
