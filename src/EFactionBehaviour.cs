/// <summary>
/// Another name for the ERelationBehaviour values that RuntimeFactionManager.GetRelationBehaviour
/// returns; Enemy is Hostile.
/// </summary>
public static class EFactionBehaviour
{
    public const ERelationBehaviour Enemy = ERelationBehaviour.Hostile;
}
