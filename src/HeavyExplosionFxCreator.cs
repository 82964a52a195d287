using System.Collections;
using UnityEngine;

/// <summary>
/// The local visual of a heavy explosion: it sets off count blasts in a widening ring around
/// itself, interval apart, then removes itself.
/// </summary>
public class HeavyExplosionFxCreator : MonoBehaviour
{
    public GameObject explosionFxPrefab;
    public int count = 6;
    public float interval = 0.05f;
    public float radius = 1.5f;

    private IEnumerator Start()
    {
        for (int i = 0; i < count; i++)
        {
            if (explosionFxPrefab)
            {
                float distance = count > 1 ? radius * i / (count - 1) : 0f;
                Vector3 offset = (Vector3)(Random.insideUnitCircle.normalized * distance);
                SpriteFx.Pool.Spawn(explosionFxPrefab, transform.position + offset);
            }
            yield return new WaitForSeconds(interval);
        }
        Destroy(gameObject);
    }
}
