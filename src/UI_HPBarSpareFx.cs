using UnityEngine;

/// <summary>
/// Burst played where the spare hp zone of the HP bar empties; it hides itself when its clip ends.
/// </summary>
public class UI_HPBarSpareFx : UIBase
{
    public Animator2D_UI animator;

    public void Boom(Vector2 anchoredPosition)
    {
        gameObject.SetActive(true);
        rectTransform.anchoredPosition = anchoredPosition;

        if (animator)
            animator.SetEntryState();
    }

    private void LateUpdate()
    {
        if (!animator || animator.IsStateEnded)
            gameObject.SetActive(false);
    }
}
