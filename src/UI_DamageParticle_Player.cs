/*
 * Player damage number that fades in at 7.5 alpha per second before its destroy timer starts. Its
 * scale follows alpha between 0.25 and 0.5, e.g. half of baseAlpha gives 0.375.
 */
using UnityEngine;

public class UI_DamageParticle_Player : UI_DamageParticle
{
    int entryState = 0;

    protected override void Update()
    {
        Move();

        if (entryState == 0)
        {
            alpha += Time.deltaTime * 7.5f;
            // Alpha is clamped and entryState advances, so the timer only counts after the
            // fade-in.
            if (alpha > baseAlpha)
            {
                alpha = baseAlpha;
                entryState++;
            }
        }
        else if (destroyTimer.Update(Time.deltaTime))
        {
            alpha -= Time.deltaTime * alphaSpeed;
            if (alpha <= 0f)
            {
                alpha = 0f;
                UIManager.Pool.Despawn(this);
            }
        }

        var scaleRatio = alpha / baseAlpha;
        var size = Mathf.Lerp(0.25f, 0.5f, scaleRatio);
        rectTransform.localScale = new Vector3(size, size, 1);

        var color = text.color;
        color.a = alpha;

        text.color = color;
    }

    public override void OnSpawn()
    {
        base.OnSpawn();
        entryState = 0;
        alpha = 0f;
        rectTransform.localScale = new Vector3(0.25f, 0.25f, 1);
    }
}
