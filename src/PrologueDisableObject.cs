/*
 * Sets obj active or inactive once, as soon as switchCriteria is blank or its switch is on.
 */
using UnityEngine;

public class PrologueDisableObject : MonoBehaviour
{
    public GameObject obj;
    public bool setActive;
    public string switchCriteria = "";

    bool activated = false;

    // Update is called once per frame
    void Update()
    {
        // One-shot: after the first change the component does nothing.
        if (activated) return;

        // A blank or whitespace criteria skips the check, so the change happens on the first
        // Update.
        if (!string.IsNullOrWhiteSpace(switchCriteria) && !SwitchManager.GetSwitch(switchCriteria, false))
            return;

        activated = true;

        obj.gameObject.SetActive(setActive);
    }
}
