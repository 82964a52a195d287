/// <summary>
/// Applies buffPrefab at strength 1 as soon as the skill starts and then despawns at once. When the
/// caster's PARTYBUFF stat is positive, each multiplayer entry within 10 units of the caster gets
/// the buff, with the caster passed along; otherwise only the caster gets it.
/// </summary>
public class ActiveSkill_Buff : ActiveSkill
{
    public CharacterBuff buffPrefab;

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        int isPartyBuff = NetworkCaster.GetCustomStatUnsafe("PARTYBUFF");
        if (isPartyBuff > 0)
        {
            //파티원 전체에게 버프.
            foreach (var item in PlayerSpawner.MultiplayerList)
            {
                if (item)
                {
                    var distance = (item.transform.position - NetworkCaster.transform.position).magnitude;
                    // Distance is measured in full 3D positions, and the bound is strict, so a
                    // player exactly 10 units away is left out.
                    if (distance < 10f)
                        item.PlayerAvatar.ApplyBuff(buffPrefab, 1f, NetworkCaster);
                }
            }
        }
        else
        {
            NetworkCaster.ApplyBuff(buffPrefab, 1f);
        }

        //즉시 버프.
        Despawn();
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        // "#.#" keeps at most one decimal and drops the point when there is none: 2.5 gives "2.5"
        // and 3 gives "3".
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("DURATION", buffPrefab.defaultDuration.ToString("#.#")),
        };
    }
}
