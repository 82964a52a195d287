/*
 * Each public method passes its call straight to the same-named method on itemController, so that
 * field must be assigned before any of these methods runs.
 */
using UnityEngine;

public class ItemControlAnimator : MonoBehaviour
{
    public ItemController itemController;

    public void BeginThrowAnimation()
    {
        itemController.BeginThrowAnimation();
    }

    public void EndThrowAnimation()
    {
        itemController.EndThrowAnimation();
    }

    public void ThrowAnimation()
    {
        itemController.ThrowAnimation();
    }

    public void BeginActionAnimation()
    {
        itemController.BeginActionAnimation();
    }

    public void EndActionAnimation()
    {
        itemController.EndActionAnimation();
    }

    public void DrinkPotionAnimation()
    {
        itemController.DrinkPotionAnimation();
    }

    public void UseScrollAnimation()
    {
        itemController.UseScrollAnimation();
    }
}
