/*
 * Choice dialog with one button per name. Open clones a template button under the content
 * transform for each name, binds each clone to its position in the sequence, and then opens the
 * box. A click passes that index to the stored callback and closes. OnClosed and every new Open
 * destroy the clones, so buttons never pile up between uses.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MessageBox_List : UI_MessageBox
{
    public TextMeshProUGUI text;
    public Button buttonOrigin;
    public Transform content;

    private List<Button> listButtons = new List<Button>();

    private event Action<int> ClickButton;

    public override void OnClosed()
    {
        base.OnClosed();
        ClickButton = null;

        foreach (var button in listButtons)
        {
            Destroy(button.gameObject);
        }
        listButtons.Clear();
    }

    public void Open(string message, Action<int> onClickList, IEnumerable<string> elementNames)
    {
        text.text = message;
        ClickButton = onClickList;

        foreach (var button in listButtons)
        { 
            Destroy(button.gameObject);
        }
        // Clearing here as well as in OnClosed keeps a reopen without a close from stacking old
        // buttons on top of the new ones.
        listButtons.Clear();

        var idx = 0;
        foreach (var elementName in elementNames)
        {
            var button = Instantiate(buttonOrigin, content);
            // Each clone is activated explicitly, whatever the template's own active state.
            button.gameObject.SetActive(true);

            // A per-iteration copy gives each listener its own index; for example, the third name
            // yields 2.
            var idxCopy = idx;
            button.onClick.AddListener(() => ClickListButton(idxCopy));

            // The box opens only below, so its new button is not active in the hierarchy yet.
            var textComp = button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (textComp)
            {
                textComp.text = elementName;
            }

            listButtons.Add(button);
            idx++;
        }

        Open();
    }

    public void ClickListButton(int idx)
    {
        ClickButton?.Invoke(idx);
        Close();
    }
}
