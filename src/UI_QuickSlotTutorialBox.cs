/*
 * Tutorial popup that shows one of its child objects and closes itself after four seconds.
 */
using UnityEngine;

public class UI_QuickSlotTutorialBox : MonoBehaviour
{
    public GameObject[] tutorialObjects;
    public Timer displayTimer = new Timer(4.0f);

    private void Update()
    {
        if (displayTimer.Update(Time.deltaTime))
        {
            Close();
        }
    }
    public void Open(int index = 0)
    {
        if (tutorialObjects.Length > 0)
        {
            // An index past the end returns before anything is shown. A negative index hides every
            // child but still opens the box.
            if (index >= tutorialObjects.Length)
            {
                return;
            }

            // Only the child at index is active, so switching tips never leaves two visible.
            for (int i = 0; i < tutorialObjects.Length; i++)
            {
                if (i == index)
                {
                    tutorialObjects[i].SetActive(true);
                }
                else
                {
                    tutorialObjects[i].SetActive(false);
                }
            }
        }

        // Reopening restarts the four-second countdown.
        displayTimer.SetTimer(0.0f);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        displayTimer.SetTimer(0.0f);
        gameObject.SetActive(false);
    }
}
