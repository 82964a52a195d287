/// <summary>
/// Another name for the ERelationBehaviour values that UnitAI_NewBasic.GetRelation returns.
/// </summary>
public static class EUnitRelation
{
    public const ERelationBehaviour Hostile = ERelationBehaviour.Hostile;
}
