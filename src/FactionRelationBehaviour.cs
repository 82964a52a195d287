/// <summary>
/// Older names for the ERelationBehaviour values that RuntimeFactionManager.GetRelationBehaviour
/// returns.
/// </summary>
public static class FactionRelationBehaviour
{
    public static class EInteractionBehaviour
    {
        public const ERelationBehaviour Hostile = ERelationBehaviour.Hostile;
    }
}
