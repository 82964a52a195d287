/*
 * Keeps a world-space SpriteRenderer cursor 1.2 units above a networked player and hides it for a
 * server holding exactly one connection. The position is clamped inside the camera's visible
 * orthographic area, so players off-screen appear pinned at the edge. Every time the one-second
 * timer reports true, the sprite is picked again from currentPlayerIdx.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerCursor_Transform : MonoBehaviour
{
    public PlayerSpawner playerTransform;
    public SpriteRenderer image;
    public Sprite[] playerCursorByIdx = new Sprite[0];

    Timer idxCursorTimer = new Timer(1f);

    // Update is called once per frame
    void LateUpdate()
    {
        if (playerTransform)
        {
            if(playerTransform.isServer && NetworkServer.connections.Count == 1)
            {
                image.enabled = false;
            }
            else
            {
                image.enabled = true;
            }

            // With no GameCamera this unclamped position is used as it is.
            Vector3 pos = playerTransform.transform.position + new Vector3(0, 1.2f, 0);

            if (GameCamera.Instance)
            {
                var cameraPos = GameCamera.Instance.transform.position;

                if (Mathf.Abs(pos.x - cameraPos.x) > 200f ||
                   Mathf.Abs(pos.y - cameraPos.y) > 200f)
                {
                    // A player more than 200 units from the camera on either axis sends the cursor
                    // to this fixed far-off world point.
                    pos = new Vector3(-400, -400);
                }
                else
                {
                    float verticalSize = GameCamera.Instance.Camera.orthographicSize;
                    float horizontalSize = verticalSize * GameCamera.Instance.Camera.aspect;

                    // The 0.3125 inset keeps the cursor that far inside each edge of the view.
                    pos.x = Mathf.Clamp(pos.x, cameraPos.x - horizontalSize + 0.3125f, cameraPos.x + horizontalSize - 0.3125f);
                    pos.y = Mathf.Clamp(pos.y, cameraPos.y - verticalSize + 0.3125f, cameraPos.y + verticalSize - 0.3125f);
                }
            }
            
            transform.position = pos;

            if(idxCursorTimer.Update(Time.deltaTime))
            {
                SetCursor(playerTransform.currentPlayerIdx);
            }
        }
    }

    public void SetCursor(int playerIdx)
    {
        image.sprite = playerCursorByIdx.SafeRandomAccess(playerIdx, ArrayExtensions.ERandomAccessType.Clamp);
    }
}
