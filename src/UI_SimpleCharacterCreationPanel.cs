/*
 * Character creation screen. Each opening rebuilds one button per race from RaceDatabase, and at
 * most one race can be chosen at a time. CreateCharacter asks for confirmation with a name box,
 * then fades out and closes. Choosing a race plays the create button's Start animation, while
 * opening resets it. BackToTitle fades out before loading the title scene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using FMODUnity;

public class UI_SimpleCharacterCreationPanel : UIBase
{
    PlayerSpawner currentSpawner;
    public ScrollRect tooltipScroll;
    public UI_CommonTooltip tooltip;
    public RectTransform raceContentsZone;
    public Animator createCharacterButton;
    public GameObject raceButtonPrefab;
    UI_CharacterCreationButton_Race selectedRaceButton;

    public LocalizedString needToSelectRaceWarning = new LocalizedString("");
    List<UI_CharacterCreationButton_Race> raceButtons = new List<UI_CharacterCreationButton_Race>();

    public LocalizedString confirm = new LocalizedString("");
    public List<LocalizedString> randomPlayerNamePool = new List<LocalizedString>();

    private void Update()
    {
        if (tooltip.IsOpened)
        {
            float value = tooltipScroll.verticalNormalizedPosition;
            // The tooltip auto-scrolls downward at 0.061 normalized units per second, so going
            // from top (1) to bottom (0) takes about 16 seconds; only the upper bound is clamped
            // here.
            value -= Time.deltaTime * 0.061f;
            if (value >= 1f)
            {
                value = 1f;
            }
            tooltipScroll.verticalNormalizedPosition = value;
        }
    }

    public void Initialize(PlayerSpawner spawner)
    {
        currentSpawner = spawner;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        // Buttons from the previous opening are destroyed first so races are not listed twice.
        foreach (var button in raceButtons)
        {
            Destroy(button.gameObject);
        }
        raceButtons.Clear();

        foreach (RaceEntity race in RaceDatabase.GetAll())
        {
            var raceElement = Instantiate(raceButtonPrefab, raceContentsZone);
            UI_CharacterCreationButton_Race button = raceElement.GetComponent<UI_CharacterCreationButton_Race>();
            button.SetRace(race);
            // The lambda captures this iteration's button, so each listener reports its own race
            // button.
            button.Button.onClick.AddListener(() => RaceButtonClicked(button));
            raceButtons.Add(button);
        }

        if (raceButtons.Count > 0)
        {
            defaultSelectable = raceButtons[0].gameObject;
        }

        selectedRaceButton = null;
        createCharacterButton.SetTrigger("Reset");

        SoundManager.Instance.StopBGM();
    }

    public void CreateCharacter()
    {
        if(!selectedRaceButton)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(needToSelectRaceWarning.ToString(),2.5f, false);
            return;
        }

        LocalizedString randomBaseName = null;
        // GetRandom is only called on a non-empty pool; otherwise the suggested name stays empty.
        if (randomPlayerNamePool.Count > 0)
            randomBaseName = randomPlayerNamePool.GetRandom();

        string baseName = "";
        if(randomBaseName != null)
        {
            baseName = randomBaseName.ToString();
        }

        // The input box is prefilled with the random name. Confirming fades out with the NextFloor
        // screen and closes the panel when the fade ends.
        UIManager.Instance.GetElement<UI_MessageBox_InputYesNo>().Open(confirm.ToString(), (string name) => 
        {
            ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.NextFloor, () =>
            {
                Close();
            }, blackBackground : false, scale : 0.5f);
        }, null, baseName);
    }

    public void RaceButtonClicked(UI_CharacterCreationButton_Race button)
    {
        if (!button)
            return;

        // Every button is cancelled before the new one is chosen, so only one race shows as
        // selected.
        foreach (var b in raceButtons)
            b.CancelChoose();

        selectedRaceButton = button;
        selectedRaceButton.Choose();

        createCharacterButton.SetTrigger("Start");
    }

    public void BackToTitle()
    {

        ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () =>
        {
            SceneManager.LoadScene("Title");
        });
    }
}
