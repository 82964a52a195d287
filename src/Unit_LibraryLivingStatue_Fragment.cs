/*
 * A debris piece launched when enabled. It gets a random upward speed and a horizontal drift, and
 * its child's local Y fakes height while the root slides across the ground. When the child reaches
 * height 0, it moves to the Ground sorting layer and stops rotating. After the randomised
 * destroyTimer, it fades the sprite and shadow and destroys itself.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Unit_LibraryLivingStatue_Fragment : MonoBehaviour
{
    public Transform child;
    public SortingGroup sortingGroup;
    public SpriteRenderer shadowRenderer;
    public float velocityMultiplier = 1;
    public float yForce = 4;
    public float gravityMultiplier = 1;
    public Timer destroyTimer = new Timer(3, false, false);
    private float yVelocity;
    private Vector3 randVelocity;
    SpriteRenderer fragmentRenderer;
    public AutoRotater autoRotater;

    public bool isDestroyOnGround = true;
    public Timer fadeTimer = new Timer(1, false, false);

    private void OnEnable()
    {
        // Launch speed is 1 to 2 times yForce; the drift is a random direction scaled by 1 to 2
        // and velocityMultiplier.
        yVelocity = yForce * UnityEngine.Random.Range(1, 2f);
        randVelocity = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1, 2f) * velocityMultiplier;
        // Scales the lifetime by 0.75 to 1.25, so pieces vanish at different moments.
        destroyTimer.time *= UnityEngine.Random.Range(.75f, 1.25f);

        fragmentRenderer = child.GetComponent<SpriteRenderer>();
    }

    private bool end;
    private void Update()
    {
        if (end == false)
        {
            // Gravity is 25 units per second squared, scaled by gravityMultiplier.
            yVelocity += -25 * Time.deltaTime * gravityMultiplier;
            Vector3 localPos = child.transform.localPosition;
            localPos.y += yVelocity * Time.deltaTime;

            // On landing, the height is clamped to 0 and end is set, so the fall code stops
            // running.
            if (localPos.y <= 0)
            {
                if (sortingGroup)
                {
                    sortingGroup.sortingLayerName = "Ground";
                }
                localPos.y = 0;
                end = true;
                if (autoRotater)
                {
                    autoRotater.enabled = false;
                }
            }
            else
            {
                // Drift applies only while airborne.
                Vector3 pos = transform.position;
                pos += randVelocity * Time.deltaTime;
                transform.position = pos;
            }
            child.transform.localPosition = localPos;
        }
        else if(isDestroyOnGround)
        {
            if(destroyTimer.Update(Time.deltaTime))
            {
                UpdateFadeAndDestroy();
            }
        }

        // When isDestroyOnGround is false, the timer counts from enable rather than from landing,
        // so the fade can start mid-air.
        if(isDestroyOnGround == false)
        {
            if (destroyTimer.Update(Time.deltaTime))
            {
                UpdateFadeAndDestroy();
            }
        }
    }

    public void SetYPos(float yPos)
    {
        child.transform.localPosition = new Vector3(0, yPos, 0);
    }

    void UpdateFadeAndDestroy()
    {
        // With no renderer there is nothing to fade, so the object is destroyed at once.
        if (fragmentRenderer == null)
        {
            Destroy(gameObject);
            return;
        }

        fadeTimer.AddTimer(Time.deltaTime);

        Color startColor = fragmentRenderer.color;
        // Lerps from the current colour rather than a saved start colour, so the fade compounds
        // each frame; the object is destroyed once alpha reaches 0.
        fragmentRenderer.color = Color.Lerp(startColor, new Color(1, 1, 1, 0), fadeTimer.Ratio);
        if (shadowRenderer != null)
        {
            shadowRenderer.color = fragmentRenderer.color;
        }

        if (fragmentRenderer.color.a <= 0)
        {
            Destroy(gameObject);
        }
    }

}
