using UnityEngine;

/// <summary>
/// The cannon demon's shell falling onto its target point. Every peer makes its own; it drops
/// from startHeight over fallTime and, on landing, has its cannon demon explode there (the demon
/// deals the damage on the server and plays the effects on clients).
/// </summary>
public class CannonDemonProjectile : MonoBehaviour
{
    public Unit_CannonDemon cannonDemon;

    public float fallTime = 0.5f;
    public float startHeight = 8f;
    public Transform body;

    private float elapsed;

    private void Start()
    {
        UpdateHeight();
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        UpdateHeight();

        if (elapsed >= fallTime)
        {
            if (cannonDemon)
            {
                cannonDemon.Explode(transform.position);
            }
            Destroy(gameObject);
        }
    }

    private void UpdateHeight()
    {
        if (body)
        {
            float t = fallTime > 0 ? Mathf.Clamp01(elapsed / fallTime) : 1f;
            // Falls faster and faster, as under gravity.
            body.localPosition = new Vector3(0, startHeight * (1f - t * t), 0);
        }
    }
}
