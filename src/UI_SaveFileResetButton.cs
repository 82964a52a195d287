/*
 * DeleteSaveFiles plays the assigned reset sound event. It does nothing when no event is assigned.
 */
using FMODUnity;
using UnityEngine;

public class UI_SaveFileResetButton : MonoBehaviour
{
    public StudioEventEmitter resetSoundEvent;

    public void DeleteSaveFiles()
    {
        if (resetSoundEvent)
        {
            resetSoundEvent.Play();
        }
    }
}
