/*
 * Two small boolean holders: Trigger is a one-shot flag that IsTriggered reads and clears, and
 * NestedBoolean counts SetValue(true) against SetValue(false) calls so nested on/off requests
 * balance.
 */
using UnityEngine;

public class Trigger
{
    private bool value;

    public Trigger()
    {
        value = false;
    }

    public Trigger(bool val)
    {
        value = val;
    }

    public void SetValue(bool value = true)
    {
        this.value = value;
    }

    public bool IsTriggered()
    {
        if (value)
		{
            value = false;
            return true;
        }
		else
            return false;
    }
}

[System.Serializable]
public struct NestedBoolean
{
    [SerializeField] private int counter;

    public void SetValue(bool value)
    {
        // Calls must pair up: true, true, false leaves 1 and stays true; an extra false drives the
        // counter negative, so more trues are needed before it reads true.
        counter += value ? 1 : -1;
    }

    public bool IsTrue()
    {
        return counter > 0;
    }
    
    public bool IsFalse()
    {
        return counter <= 0;
    }

    public NestedBoolean(int value)
    {
        counter = value;
    }

    public static NestedBoolean Default
    {
        get { return False; }
    }

    public static NestedBoolean False
    {
        get { return new NestedBoolean(0); }
    }

    public static NestedBoolean True
    {
        get { return new NestedBoolean(1); }
    }
}
