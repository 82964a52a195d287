/// <summary>
/// Serializable pair of a status effect id and its float power.
/// </summary>
[System.Serializable]
public struct StatusEffectOptions
{
    public string id;
    public float power;
}
