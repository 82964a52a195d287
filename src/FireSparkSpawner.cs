using UnityEngine;

/// <summary>
/// Scatters floating fire sparks around the camera on floors that burn. SetActive turns the
/// spawning on or off; sparks already out fly on until they are gone.
/// </summary>
public class FireSparkSpawner : MonoBehaviour
{
    public GameObject sparkFxPrefab;
    public float spawnInterval = 0.15f;
    public Vector2 spawnArea = new Vector2(20f, 12f);

    public bool IsActive { get; private set; }
    private float timer;

    public void SetActive(bool active)
    {
        IsActive = active;
        timer = 0f;
    }

    private void Update()
    {
        if (!IsActive || !sparkFxPrefab)
        {
            return;
        }

        timer += Time.deltaTime;
        while (timer >= spawnInterval)
        {
            timer -= spawnInterval;
            var offset = new Vector3(Random.Range(-0.5f, 0.5f) * spawnArea.x, Random.Range(-0.5f, 0.5f) * spawnArea.y);
            SpriteFx.Pool.Spawn(sparkFxPrefab, transform.position + offset);
        }
    }
}
