/*
 * Draws a health bar for the UnitAvatar set through SetTarget, polling its hp, MaxHp and Shield
 * every frame. The fill amounts update every frame. The text label and spare-HP zone refresh only
 * when the whole-number hp, max hp or shield changes. HP above the maximum appears in a separate
 * spare zone, and a burst effect plays when that zone empties. A visible guide element hides
 * itself once its timer reports completion.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_HPBar : UIBase
{
    UnitAvatar target;
    public bool scaleByMaxHP = false;
    public RectTransform backgroundImage;
    public TextMeshProUGUI valueText;
    public Image valueImage;
    public Image shieldValueImage;
    public Image carrotHeartImage;

    public Image spareHpZone;
    public TextMeshProUGUI spareHpValue;
    public UI_HPBarSpareFx spareFx;

    public RectTransform spareHpGuide;
    public Timer spareHpGuideShowTimer= new Timer(4);

    int lastHp, lastMaxHp, lastShield;

    void Update()
    {
        // guide용 타이머
        if ( spareHpGuide && spareHpGuide.gameObject.activeSelf )
        {
            if ( spareHpGuideShowTimer.Update(Time.deltaTime) )
            {
                spareHpGuide.gameObject.SetActive(false);
            }
        }

        if ( !target )
            return;

        float shield = target.Shield;
        float hp = target.hp;
        float maxHp = target.MaxHp;

        float currentHp = hp + shield;
        float maxCurrentHp = (maxHp+shield);

        // Width follows max HP plus 4, kept between 17 and 9999: max HP 50 gives 54, and max HP 10
        // gives 17.
        if ( scaleByMaxHP )
        {
            backgroundImage.sizeDelta
                = new Vector2(Mathf.Clamp(maxHp+4 , 17, 9999), backgroundImage.sizeDelta.y);
        }

        // Both fills share the denominator max HP plus shield. With hp 30, max 50 and shield 10,
        // the value bar shows 40/60 and the shield bar 10/60.
        valueImage.fillAmount= currentHp / maxCurrentHp;
        shieldValueImage.fillAmount= shield / maxCurrentHp;

        int currentHpInt = (int)hp;
        // A living unit with zero, negative or sub-1 hp still shows 1; only a dead unit shows 0.
        if ( currentHpInt <= 0 )
            currentHpInt= 1;

        if ( target.IsDead )
            currentHpInt = 0;

        int maxHpInt = (int)maxHp;
        int shieldInt= (int)shield;

        if ( shieldInt < 0 )
            shieldInt = 0;
        // The last values always hold the previous frame's values, so the text and spare zone are
        // rewritten only when a value changes.
        if (   lastHp != currentHpInt
            || lastMaxHp != maxHpInt
            || lastShield != shieldInt)
        {
            if(valueText)
            {
                if ( shieldInt > 0 )
                    valueText.text = $"{Mathf.Min( currentHpInt, maxHpInt)}/{maxHpInt} (+{shieldInt})";
                else
                    valueText.text = $"{Mathf.Min( currentHpInt, maxHpInt)}/{maxHpInt}";
            }

            // 여분의 체력 칸을 사용합니다.
            if ( currentHpInt > maxHpInt)
            {
                // The excess over max goes into the spare zone: hp 60 with max 50 shows (10).
                var realHp = currentHpInt - maxHpInt;

                if (spareHpZone)
                {
                    spareHpValue.text = $"({realHp})";

                    spareHpZone.gameObject.SetActive(true);
                }
            }
            else
            {
                if (spareHpZone)
                {
                    // The burst plays only when the zone goes from visible to hidden, placed 2
                    // units right of the zone.
                    if ( spareHpZone.gameObject.activeSelf && spareFx)
                    {
                        var pos = spareHpZone.rectTransform.anchoredPosition;
                        spareFx.Boom( new Vector2(pos.x + 2, pos.y));
                    }
                    spareHpZone.gameObject.SetActive(false);
                }
            }

        }

        lastHp= currentHpInt;
        lastMaxHp= maxHpInt;
        lastShield= shieldInt;
    }

    public void SetTarget( UnitAvatar t)
    {
        target = t;
    }

    public void SetCarrotHeart( bool value )
    {
        carrotHeartImage.gameObject.SetActive(value);
    }
}
