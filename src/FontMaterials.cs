/*
 * ScriptableObject asset, created from the asset menu, holding a list of materials, each paired
 * with a style name that defaults to Outlined.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "FontMaterialPresets")]
public class FontMaterials : ScriptableObject
{
    [System.Serializable]
    public class Pair
    {
        public Material material;
        public string style = "Outlined";
    }

    public Pair[] presets = new Pair[] { };
}
