using UnityEngine;

/// <summary>
/// Row of tabs: each button has its content object at the same index; selecting a tab shows only
/// its content and marks only its button active.
/// </summary>
public class UI_Tab : MonoBehaviour
{
    public UI_TabButton[] tabButtons = new UI_TabButton[0];
    public GameObject[] tabContents = new GameObject[0];

    /// <summary>
    /// Selects the tab at idx (clamped to the tabs there are); selectable is what the controller
    /// should select for it.
    /// </summary>
    public void SelectTab(int idx, out GameObject selectable)
    {
        int count = Mathf.Max(tabButtons.Length, tabContents.Length);
        int current = count > 0 ? Mathf.Clamp(idx, 0, count - 1) : 0;

        for (int i = 0; i < tabContents.Length; i++)
        {
            if (tabContents[i])
                tabContents[i].SetActive(i == current);
        }

        selectable = null;
        for (int i = 0; i < tabButtons.Length; i++)
        {
            if (!tabButtons[i])
                continue;

            tabButtons[i].SetActivated(i == current);

            if (i == current)
                selectable = tabButtons[i].Selectable;
        }
    }
}
