using UnityEngine;

/// <summary>
/// Turns status strings into StatusInstance objects. A status string is "ID/value" (the value may
/// be negative); an id with no value gives a value of 1.
/// </summary>
public static class StatusDatabase
{
    public static StatusInstance CreateStatusEntity(string status)
    {
        if (string.IsNullOrWhiteSpace(status))
        {
            Debug.LogError("빈 스테이터스 문자열");
            return null;
        }

        var split = status.Split('/');
        int value = 1;
        if (split.Length > 1 && !int.TryParse(split[1].Trim(), out value))
        {
            Debug.LogError($"스테이터스 값 형식 오류 : {status}");
            value = 0;
        }

        return new StatusInstance(split[0], value);
    }

    public static StatusInstance CreateStatusEntity(string id, int value)
    {
        return new StatusInstance(id, value);
    }
}
