using UnityEngine;

/// <summary>
/// Fades the crosshair in over 0.5 seconds while shrinking it from twice its size to normal.
/// </summary>
public class LibraryGuardCrosshair : MonoBehaviour
{
    public SpriteRenderer[] renderers = new SpriteRenderer[0];

    private float timer;

    // Start is called before the first frame update
    void Start()
    {
        // Starting fully transparent keeps a full-alpha frame from showing before the first
        // Update.
        foreach(var renderer in renderers) {
            renderer.color = new Color(1, 1, 1, 0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The 2x rate reaches 1 after 0.5 s; clamping holds alpha at 1 and scale at 1 from then
        // on.
        timer += Time.deltaTime * 2f;
        if (timer > 1f)
            timer = 1f;

        foreach (var renderer in renderers) {
            renderer.color = new Color(1, 1, 1, timer);
        }

        // At timer 0.25 the scale is 1.75.
        transform.localScale = Vector3.one * Mathf.Lerp(2f, 1, timer);
    }
}
