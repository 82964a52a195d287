/*
 * Keeps a UI Image over a networked player's head in screen space and hides it for a server
 * holding exactly one connection. LateUpdate turns the world position into normalized screen
 * anchors, and every time the one-second timer reports true it passes the player's
 * currentPlayerIdx to SetCursor.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerCursor : MonoBehaviour
{
    public PlayerSpawner playerTransform;
    public Image image;
    public Sprite[] playerCursorByIdx = new Sprite[0];

    /// <summary>
    /// Set in Awake, and only valid if this object's transform is a RectTransform.
    /// </summary>
    RectTransform rectTransform;

    Timer idxCursorTimer = new Timer(1f);

    void Awake()
    {
        rectTransform = transform as RectTransform;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (playerTransform)
        {
            // The image shows only when the player is not the server or the server has more than
            // one connection.
            if(playerTransform.isServer && NetworkServer.connections.Count == 1)
            {
                image.enabled = false;
            }
            else
            {
                image.enabled = true;
            }

            Vector3 pos = playerTransform.transform.position + new Vector3(0, 1, 0);
            // Stays at (0, 0), the lower-left corner, when no GameCamera exists.
            Vector2 pivot = new Vector2();

            if (GameCamera.Instance)
            {
                var cameraPos = GameCamera.Instance.transform.position;

                if (Mathf.Abs(pos.x - cameraPos.x) > 200f ||
                   Mathf.Abs(pos.y - cameraPos.y) > 200f)
                {
                    // Anchors outside the 0..1 range put the cursor off-screen for players more
                    // than 200 units away on either axis.
                    pivot = new Vector2(-2, -2);
                }
                else
                {
                    float verticalSize = GameCamera.Instance.Camera.orthographicSize;
                    float horizontalSize = verticalSize * GameCamera.Instance.Camera.aspect;

                    // Example: camera at (0, 0), orthographicSize 5 and aspect 16/9 give
                    // horizontalSize of about 8.89, so x is held within about ±8.58 and a player
                    // at x = 20 is drawn at the right edge.
                    pos.x = Mathf.Clamp(pos.x, cameraPos.x - horizontalSize + 0.3125f, cameraPos.x + horizontalSize - 0.3125f);
                    pos.y = Mathf.Clamp(pos.y, cameraPos.y - verticalSize + 0.3125f, cameraPos.y + verticalSize - 0.3125f);

                    // Dividing pixel coordinates by the screen size gives the normalized values
                    // that anchors use.
                    pivot = (Vector2)GameCamera.Instance.Camera.WorldToScreenPoint(pos) / new Vector2(Screen.width, Screen.height);
                }
            }

            rectTransform.anchorMax = pivot;
            rectTransform.anchorMin = pivot;
            // Equal min and max anchors with a zero offset put the rect's pivot on that exact
            // point.
            rectTransform.anchoredPosition = Vector2.zero;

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
