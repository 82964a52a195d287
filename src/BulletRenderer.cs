using UnityEngine;

/// <summary>
/// The sprites of a bullet. In multiplayer a party member's bullets (ownerIndex 0) fade unless
/// the PartyMemberFX option is off, and the local player's own (ownerIndex 1) fade only when MyFX
/// is on; -1 keeps them opaque.
/// </summary>
public class BulletRenderer : MonoBehaviour
{
    public SpriteRenderer[] renderers = new SpriteRenderer[0];
    public float transparentAlphaOnMultiplayer = 0.3f;

    private Color[] defaultColors;

    void Awake()
    {
        defaultColors = new Color[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            defaultColors[i] = renderers[i] ? renderers[i].color : Color.white;
        }
    }

    public void SetTransparentOnMultiplayer(int ownerIndex)
    {
        if (defaultColors == null) Awake();

        bool fade = IsFadedOnMultiplayer(ownerIndex);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (!renderers[i]) continue;

            Color color = defaultColors[i];
            if (fade) color.a *= transparentAlphaOnMultiplayer;
            renderers[i].color = color;
        }
    }

    public static bool IsFadedOnMultiplayer(int ownerIndex)
    {
        if (ownerIndex < 0) return false;
        if (!OptionsBinding.Instance) return true;

        return ownerIndex == 1
            ? OptionsBinding.Instance.Options.GetInt("MyFX", 0) != 0
            : OptionsBinding.Instance.Options.GetInt("PartyMemberFX", 1) != 0;
    }
}
