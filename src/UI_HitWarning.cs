/*
 * Flashes a hit warning for the connected player. Connect subscribes to the UnitAvatar's
 * client-side damage and snare events. Each event opens the panel at full opacity and plays the
 * open sound. Update then fades the panel out and closes it.
 */
using UnityEngine;
using FMODUnity;

public class UI_HitWarning : UIBase, IUIPlayerSettable
{
    public StudioEventEmitter hitOpenSound;

    public void Connect(GameObject playerObject)
    {
        unitAvatar= playerObject.GetComponent<UnitAvatar> ();
        unitAvatar.OnDamagedClientside += HandlePlayerDamaged;
        unitAvatar.OnSnaredClientside += HandlePlayerSnared;
    }
    /// <summary>
    /// Must follow Connect, since it unsubscribes from the stored avatar.
    /// </summary>
    public void Disconnect()
    {
        unitAvatar.OnDamagedClientside -= HandlePlayerDamaged;
        unitAvatar.OnSnaredClientside -= HandlePlayerSnared;

        unitAvatar= null;
    }
    UnitAvatar unitAvatar;
    void Update()
    {
        if ( IsOpened )
        {
            // Alpha drops by 3 per second, so a full flash lasts about a third of a second.
            CanvasGroup.alpha -= Time.deltaTime*3;
            if ( CanvasGroup.alpha <= 0 )
            {
                CanvasGroup.alpha = 0;
                Close();
            }
        }
    }

    public override void OnOpened()
    {
        base.OnOpened();
        CanvasGroup.alpha=1;
    }

    void HandlePlayerSnared()
    {
        Open();
        hitOpenSound.Play();
    }
    void HandlePlayerDamaged(DamageData damage)
    {
        Open ();
        hitOpenSound.Play();
    }
}
