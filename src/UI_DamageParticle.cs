/*
 * Pooled floating damage number that drifts right while its rising speed decays under gravity.
 * After the 0.33-second timer it fades by alphaSpeed per second and returns to the pool at zero
 * alpha. OnSpawn resets motion, timer and alpha for each reuse.
 */
using UnityEngine;
using TMPro;

public class UI_DamageParticle : UI_ObjectPoolable
{   
    public float baseAlpha = 1.0f;
    public float alphaSpeed = 2.0f;
    protected TextMeshProUGUI text;
    protected float alpha;

    float rightWeight = 1;
    float upWeight = 1;
    float gravityScale = 1;

    protected Timer destroyTimer = new Timer(0.33f, false);
    
    protected override void Awake()
    {
        base.Awake();
        text = GetComponent<TextMeshProUGUI>();
    }

    protected virtual void Update()
    {
        Move();

        if (destroyTimer.Update(Time.deltaTime))
        {
            alpha -= Time.deltaTime * alphaSpeed;
            if (alpha <= 0f)
            {
                alpha = 0f;
                UIManager.Pool.Despawn(this);
            }
        }

        // Alpha is written every frame, overriding the alpha of the color given to SetDamage.
        var color = text.color;
        color.a = alpha;

        text.color = color;
    }

    protected virtual void Move()
    {
        // upWeight starts at 1 and drops by 1 per second, so the text rises for one second and
        // then sinks; horizontal speed stays at 0.66 per second.
        upWeight -= Time.deltaTime * gravityScale;
        transform.Translate(rightWeight * Time.deltaTime * 0.66f, upWeight * Time.deltaTime, 0);
    }

    public override EUIObjectPoolingParent GetParent()
    {
        return EUIObjectPoolingParent.World;
    }

    public override void OnSpawn()
    {
        destroyTimer.SetTimer(0f);
        alpha = baseAlpha;
        rightWeight = 1;
        upWeight = 1;
        gravityScale = 1;
    }

    public override void OnDespawn()
    {
        
    }

    public virtual void SetDamage(string damage, Color color)
    {
        text.text = damage;
        text.color = color;
    }
}
