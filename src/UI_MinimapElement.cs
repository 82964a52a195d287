/*
 * Minimap icon that swaps its image to a grayscale material when marked used, and to no material
 * otherwise.
 */
using UnityEngine;

public class UI_MinimapElement : UIBase
{
    public Animator2D_UI animator2D;
    public Material grayscaleMaterial;

    public void SetUsed(bool value)
    {
        if (animator2D)
        {
            animator2D.image.material = value ? grayscaleMaterial : null;
        }
    }
}
