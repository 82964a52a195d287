/*
 * While a gamepad rather than keyboard and mouse is in use, it keeps this object on the selected
 * UI element and spawns pooled cursor effects around it whenever the timer fires. Otherwise it
 * parks the object off-screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_ControllerCursorFx : MonoBehaviour
{
	public GameObject fxPrefab;

	public UI_CursorFx[] pooled = new UI_CursorFx[0];
	public Timer fxTimer = new Timer();

	int poolCount = 0;

    private void Update()
    {
        if(ControlsChangeHandler.Current && !ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
        {
			if(EventSystem.current.currentSelectedGameObject)
            {
				transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
				// Uses unscaled delta time, so the spawn rhythm ignores the game's time scale, and
				// pool slots are reused in turn.
				if (fxTimer.Update(GameTimeManager.UnscaledDeltaTime))
                {
					pooled[poolCount].Spawn();
					// Each effect gets a random offset within 12 units of the cursor.
					pooled[poolCount].transform.position = transform.position + Random.insideUnitSphere * 12;
					poolCount++;
					if(poolCount >= pooled.Length)
                    {
						poolCount = 0;
                    }
                }
			}
        }
		else
        {
			transform.position = new Vector3(-9999, -999);
        }
    }
}
