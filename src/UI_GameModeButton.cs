/*
 * Button element that stores the race entity passed to Initialize.
 */
using UnityEngine;

public class UI_GameModeButton : UIBase
{
    private RaceEntity raceEntity;

    public void Initialize(RaceEntity raceEntity)
    {
        this.raceEntity = raceEntity;
    }

    public void StartGame()
    {

    }
}
