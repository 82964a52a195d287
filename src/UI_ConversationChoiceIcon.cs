/*
 * Button for one conversation choice. It shows the keyword-converted label, remembers its index in
 * the choice list, hides itself when the choice is inactive, and shows a key glyph while it is
 * selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_ConversationChoiceIcon : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public TextMeshProUGUI nameText;
	public int idxInChoices;

	public GameObject selectKeyglyph;

	public System.Action<UI_ConversationChoiceIcon> onClick;

	private void Start()
	{
		// Syncs the glyph with a selection that was made before Start ran.
		if(EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject)
		{
			selectKeyglyph.SetActive(true);
		}
	}
	private void OnDisable()
	{
		selectKeyglyph.SetActive(false);
	}

	public void Initialize(ConversationChoice choice, int idx)
    {
		nameText.text = KeywordDatabase.Convert(choice.Name.ToString(),false,false);

		this.idxInChoices = idx;

		if(!choice.IsActive)
        {
			// Hidden choices keep their index, so icon indices still line up with the original
			// choice list.
			gameObject.SetActive(false);
        }
    }

	public void Click()
	{
		onClick?.Invoke(this);
	}

    public void OnSelect(BaseEventData eventData)
    {
		selectKeyglyph.SetActive(true);
	}

    public void OnDeselect(BaseEventData eventData)
    {
		selectKeyglyph.SetActive(false);
	}
}
