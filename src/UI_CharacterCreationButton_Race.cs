using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Race choice of the character creation panel. Choosing it marks it and shows the race's
/// scenario in the panel's tooltip; cancelling unmarks it and lets the tooltip go.
/// </summary>
public class UI_CharacterCreationButton_Race : UIBase, IUITooltipOpener
{
    [SerializeField]
    private Button button;

    public TextMeshProUGUI nameText;
    public GameObject chosenMark;

    public RaceEntity Race { get; private set; }

    public Button Button => button ? button : (button = GetComponent<Button>());

    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    private LocalizedString raceName;
    private LocalizedString raceDescription;

    /// <summary>
    /// The race's name and scenario are the texts of "Race_ID_Name" and "Race_ID_Description".
    /// </summary>
    public void SetRace(RaceEntity race)
    {
        Race = race;
        raceName = new LocalizedString($"Race_{race.id}_Name");
        raceDescription = new LocalizedString($"Race_{race.id}_Description");

        if (nameText)
            nameText.text = raceName.ToString();

        CancelChoose();
    }

    public void Choose()
    {
        if (chosenMark)
            chosenMark.SetActive(true);

        UI_SimpleCharacterCreationPanel panel = GetComponentInParent<UI_SimpleCharacterCreationPanel>();
        UI_CommonTooltip tooltip = panel && panel.tooltip ? panel.tooltip : UIManager.Instance.GetElement<UI_CommonTooltip>();

        if (tooltip && Race)
            tooltip.Open(this, rectTransform, Vector2.zero, new RaceEntity.ScenarioTooltip(raceName, raceDescription));
    }

    public void CancelChoose()
    {
        if (chosenMark)
            chosenMark.SetActive(false);

        Showing = false;
    }
}
