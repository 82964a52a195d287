/*
 * Spins this object around Z with the day cycle while holding the moon upright, and fades the
 * cached flare sprites by a curve over the same time value.
 */
using UnityEngine;

public class SunAndMoon : MonoBehaviour
{
    public DayCycle dayCycle;
    public AnimationCurve offset;
    public Transform moon;
    public AnimationCurve flareAlpha;
    public Transform flares;
    
    SpriteRenderer[] flaresRenderer;

    void Start()
    {
        flaresRenderer = flares.GetComponentsInChildren<SpriteRenderer>();
    }
    
    void Update()
    {
        // A time change of 1 is a full turn, with the curve adding degrees; for example, time 0.25
        // gives -90 plus the offset at 0.25.
        transform.eulerAngles = new Vector3(0, 0, - dayCycle.currentTime * 360f + offset.Evaluate(dayCycle.currentTime));
        moon.eulerAngles = Vector3.zero;

        foreach (var item in flaresRenderer)
        {
            item.color = new Color(item.color.r, item.color.g, item.color.b, flareAlpha.Evaluate(dayCycle.currentTime));
        }
    }

    public void SetActiveFlares(bool active)
    {
        flares.gameObject.SetActive(active);
    }
}
