/*
 * Fades the canvas group out while the world map panel is open and back in otherwise, at 4 alpha
 * per second, so a full fade takes about 0.25 s.
 */
using UnityEngine;

public class UI_MultiplayerCursorPool : UIBase
{
    public CanvasGroup canvasGroup;

    private void Update()
    {
        if(UIManager.Instance == null)
        {
            return;
        }

        UI_NewWorldMapPanel worldMapPanel = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();
        if(worldMapPanel != null && worldMapPanel.IsOpened)
        {
            if(canvasGroup.alpha > 0)
            {
                canvasGroup.alpha -= Time.deltaTime * 4f;
            }
        }
        else
        {
            if(canvasGroup.alpha < 1)
            {
                canvasGroup.alpha += Time.deltaTime * 4f;
            }
        }
    }
}
