/*
 * Shows a short-lived ping marker for a player. Start records where it was spawned and plays the
 * optional creation sound, Update destroys the object when the three-second life timer reports
 * true, and LateUpdate places the marker each frame at the spawn point clamped inside the camera's
 * orthographic view. Because the stored point is never changed, the marker slides back to its true
 * spot when the camera moves close enough.
 */
using FMODUnity;
using UnityEngine;

public class MultiplayerPing : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public StudioEventEmitter createSoundEvent;
    public Sprite[] playerCursorByIdx = new Sprite[0];

    public Timer pingLifeTimer = new Timer(3f);

    Vector3 createPos;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Saved once, since LateUpdate overwrites transform.position with a clamped copy.
        createPos = transform.position;

        if(createSoundEvent)
        {
            createSoundEvent.Play();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(pingLifeTimer.Update(Time.deltaTime))
        {
            Destroy(gameObject);
        }
    }

    void LateUpdate()
    {
        // With no GameCamera the transform is left where it is.
        Vector3 pos = createPos;

        if (GameCamera.Instance)
        {
            float verticalSize = GameCamera.Instance.Camera.orthographicSize;
            float horizontalSize = verticalSize * GameCamera.Instance.Camera.aspect;

            var cameraPos = GameCamera.Instance.transform.position;

            pos.x = Mathf.Clamp(pos.x, cameraPos.x - horizontalSize + 0.3125f, cameraPos.x + horizontalSize - 0.3125f);
            pos.y = Mathf.Clamp(pos.y, cameraPos.y - verticalSize + 0.3125f, cameraPos.y + verticalSize - 0.3125f);
            
            transform.position = pos;
        }
    }

    public void SetCursor(int playerIdx)
    {
        // Called from outside to give the ping the sprite for a player index.
        spriteRenderer.sprite = playerCursorByIdx.SafeRandomAccess(playerIdx, ArrayExtensions.ERandomAccessType.Clamp);
    }
}
