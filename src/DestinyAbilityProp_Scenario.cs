/*
 * Plays sound and screen effects for a destiny-ability prop. A start sound plays once when the
 * object starts. PlayParticles adds a faint white screen flash and a second sound, and Destroy
 * removes the whole GameObject.
 */
using FMODUnity;
using UnityEngine;

public class DestinyAbilityProp_Scenario : MonoBehaviour
{
    public EventReference startFxEvent;

    public EventReference particleFxEvent;

    public ParticleSystem[] particleSystems = new ParticleSystem[0];

    private void Start()
    {
        if (!startFxEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(startFxEvent, transform.position);
        }
    }

    public void PlayParticles()
    {
        if ((bool)UIManager.Instance)
        {
            UI_FlashScreen element = UIManager.Instance.GetElement<UI_FlashScreen>();
            if ((bool)element)
            {
                // An alpha of 1/16 (0.0625) keeps the white flash faint.
                element.Flash(new Color(1f, 1f, 1f, 1f / 16f), 1.6f, EFlashScreenTImeType.SCALED);
            }
        }
        if (!particleFxEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(particleFxEvent, transform.position);
        }
    }

    public void Destroy()
    {
        Object.Destroy(base.gameObject);
    }
}
