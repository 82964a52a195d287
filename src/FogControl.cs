using UnityEngine;

/// <summary>
/// The fog layer over the camera, tinted with the floor's fog colour.
/// </summary>
public class FogControl : MonoBehaviour
{
    public SpriteRenderer[] fogRenderers = new SpriteRenderer[0];

    public void SetActive(bool active, Color color)
    {
        gameObject.SetActive(active);
        foreach (var fog in fogRenderers)
        {
            if (fog) fog.color = color;
        }
    }
}
