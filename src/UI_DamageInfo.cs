/*
 * Pooled world panel showing damage, best damage, DPS and total damage. It fades in, holds while
 * the timer runs, then fades out and despawns. OnSpawn zeroes the values and restarts the timer;
 * ResetTimer restarts the hold and ForcedEnd starts the fade-out.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UI_DamageInfo : UI_ObjectPoolable
{
    public List<GameObject> bestInfos = new List<GameObject>();
    public CanvasGroup damageInfoGroup;
    public TextMeshProUGUI damageText;
    public TextMeshProUGUI damage_BestText;

    public TextMeshProUGUI dpsText;
    public TextMeshProUGUI dps_BestText;
    public TextMeshProUGUI totalDamageText;
    public Timer despawnTimer = new Timer(5f, false);

    // Update is called once per frame
    void Update()
    {
        // Until the timer's Update reports true, alpha rises by one per second; afterwards it
        // falls at the same rate, so a full fade takes one second.
        if (despawnTimer.Update(Time.deltaTime))
        {
            if (damageInfoGroup.alpha > 0f)
            {
                damageInfoGroup.alpha = Mathf.MoveTowards(damageInfoGroup.alpha, 0f, Time.deltaTime);
                if (damageInfoGroup.alpha <= Mathf.Epsilon)
                {
                    Despawn();
                }
            }
        }
        else
        {
            if (damageInfoGroup.alpha < 1f)
            {
                damageInfoGroup.alpha = Mathf.MoveTowards(damageInfoGroup.alpha, 1f, Time.deltaTime);
            }
        }
    }

    public override EUIObjectPoolingParent GetParent()
    {
        return EUIObjectPoolingParent.World;
    }

    public override void OnDespawn()
    {
        
    }

    public override void OnSpawn()
    {
        SetDamageInfo(0, 0, 0, 0, 0);
        ResetTimer();
    }

    public void SetDamageInfo(int damage, int bestDamage, float dps, float bestDps, int totalDamage)
    {
        damageText.text = damage.ToString();
        damage_BestText.text = bestDamage.ToString();

        // '0.#' prints at most one decimal, e.g. 12.34 as 12.3 and 12.0 as 12.
        dpsText.text = dps.ToString("0.#");
        dps_BestText.text = bestDps.ToString("0.#");

        totalDamageText.text = totalDamage.ToString();

        

        // Best-value widgets show only when bestDamage is positive.
        if (bestDamage > 0)
        {
            foreach (var b in bestInfos)
            {
                b.SetActive(true);
            }
        }
        else
        {
            foreach (var b in bestInfos)
            {
                b.SetActive(false);
            }
        }
    }

    public void ResetTimer()
    {
        despawnTimer.Ratio = 0f;
    }

    public void ForcedEnd()
    {
        despawnTimer.Ratio = 1f;
    }
}
