using UnityEngine;

/// <summary>
/// The armadillo's core flying into the golem. Every client makes its own; it flies to the golem
/// slot and is gone once it gets there. Only the server's core carries the AI, which it tells
/// that the core is in the slot (InGolemSlot, or InGolemSlot_DramaticDie for the dramatic-death
/// core).
/// </summary>
public class ArmadilloGolemCore : MonoBehaviour
{
    [Header("Flight")]
    public float flySpeed = 8f;
    public float arcHeight = 1.5f;

    public bool isDramaticDieCore;

    private Vector3 startPosition;
    private Vector3 slotPosition;
    private bool sayGolem;
    private UnitAI_MadArmadillo ai;
    private float flightTime;
    private float elapsed;

    public void SetSlot(Vector3 slotPosition, bool sayGolem, UnitAI_MadArmadillo ai)
    {
        startPosition = transform.position;
        this.slotPosition = slotPosition;
        this.sayGolem = sayGolem;
        this.ai = ai;
        flightTime = Mathf.Max(0.1f, Vector3.Distance(startPosition, slotPosition) / flySpeed);
        elapsed = 0f;
    }

    private void Update()
    {
        if (flightTime <= 0f)
        {
            return;
        }

        elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(elapsed / flightTime);
        // A parabola over the straight line: highest halfway, back on the line at both ends.
        transform.position = Vector3.Lerp(startPosition, slotPosition, t) + Vector3.up * (arcHeight * 4f * t * (1f - t));

        if (t >= 1f)
        {
            flightTime = 0f;
            if (ai)
            {
                if (isDramaticDieCore)
                {
                    ai.InGolemSlot_DramaticDie();
                }
                else
                {
                    ai.InGolemSlot(sayGolem);
                }
            }
            Destroy(gameObject);
        }
    }
}
