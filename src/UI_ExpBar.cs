/*
 * Fills the current-experience bar from the connected LevelController's Ratio every frame and
 * leaves it unchanged while disconnected. The gross-experience bar is only emptied in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_ExpBar : UIBase, IUIPlayerSettable
{
    public Image currentExpImage;
    public Image grossExpImage;
    private LevelController levelController;

    protected override void Awake()
    {
        base.Awake();
        grossExpImage.fillAmount = 0;
    }

    private void Update()
    {
        if (levelController)
        {
            currentExpImage.fillAmount = levelController.Ratio;
        }
    }

    public void Connect(GameObject playerObject)
    {
        levelController = playerObject.GetComponent<LevelController>();
    }

    public void Disconnect()
    {
        levelController = null;
    }
}
