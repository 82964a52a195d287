/*
 * A pooled ground-world indicator that follows its owner each frame. Its two images are filled in
 * proportion to the owner's guard angle, and it is rotated toward where the owner looks plus a
 * guard offset. Despawning clears the owner and empties both fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ShieldDefenseRange : UI_ObjectPoolable
{
    UnitAvatar owner;

    public Image l;
    public Image r;

    Sprite defaultSprite;

    private void Start() {
        // Captured at Start so that passing null to SetCustomSprite restores the original sprite.
        defaultSprite = l.sprite;
    }

    void LateUpdate() {
        if (owner) {
            transform.position = owner.transform.position;

            // The guard angle is clamped to 0–360 degrees and mapped to a 0–1 fill, so 90 degrees
            // gives 0.25.
            float fillAmount = Mathf.Clamp(owner.guardAngle, 0f, 360f) / 360f;

            l.fillAmount = fillAmount;
            r.fillAmount = fillAmount;

            transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(owner.CurrentLookingPosition, owner.transform.position) + owner.guardAngleOffset);
        }
    }

    /// <summary>
    /// Until this is called, or after a despawn, LateUpdate leaves the transform unchanged.
    /// </summary>
    public void Initialize(UnitAvatar parent) {
        owner = parent;
    }

    public void SetCustomSprite(Sprite sprite) {
        if (sprite == null)
        {
            l.sprite = defaultSprite;
            r.sprite = defaultSprite;
        }
        else
        {
            l.sprite = sprite;
            r.sprite = sprite;
        }
    }

    public override EUIObjectPoolingParent GetParent() {
        return EUIObjectPoolingParent.GroundWorld;
    }

    public override void OnDespawn() {
        owner = null;
        l.fillAmount = 0;
        r.fillAmount = 0;
    }

    public override void OnSpawn() {
    }
}
