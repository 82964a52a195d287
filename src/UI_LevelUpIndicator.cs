using TMPro;
using UnityEngine;

/// <summary>
/// HUD badge shown while the local player has level-up rewards waiting (the count of
/// <see cref="LevelController.levelUpQueue"/>), unless another UI hides it.
/// </summary>
public class UI_LevelUpIndicator : UIBase, IUIPlayerSettable
{
    public GameObject indicator;
    public TextMeshProUGUI countText;

    private LevelController levelController;
    private bool hide;

    public void Connect(GameObject playerObject)
    {
        levelController = playerObject.GetComponent<LevelController>();
        Refresh();
    }

    public void Disconnect()
    {
        levelController = null;
        hide = false;
        Refresh();
    }

    /// <summary>
    /// Hides the badge while a UI covering it (the world map) is open.
    /// </summary>
    public void Hide(bool value)
    {
        hide = value;
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        int count = levelController ? levelController.AvailableStatPoint : 0;
        bool show = !hide && count > 0;

        if (indicator && indicator.activeSelf != show)
            indicator.SetActive(show);
        if (countText && show)
            countText.text = count.ToString();
    }
}
