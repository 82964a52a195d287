/*
 * Turns each perfect guard by the owning avatar into a burst of lightning stone effects placed
 * around it. Enabling the effect subscribes to the avatar's guard event, and disabling
 * unsubscribes. The handler ignores ordinary guards. On a perfect guard it starts a coroutine that
 * places as many stones as the current level's cloudByLevel entry, and each stone is sent to
 * clients through a ClientRpc.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class Charm_Lightning_PerfectGuard : Charm_Basic
{
    public int[] cloudByLevel = { 1, 2, 3, 4 };
    public GameObject lightningStoneFxPrefab;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string num;
        if (!showAllLevel)
        {
            var levelIdx = LevelToIdx(level);
            var value = cloudByLevel.SafeRandomAccess(levelIdx);
            num = value.ToString();
        }
        else
        {
            // With all levels shown, the text spans the first and the maxLevel entries; for
            // example, a first entry of 1 and a last of 4 gives "1→4".
            num = cloudByLevel.SafeRandomAccess(0) + "→" + cloudByLevel.SafeRandomAccess(maxLevel);
        }

        return new[] {
            new Loc.KeywordValue("CLOUD", num, GetPositiveColor(virtualLevelOffset)),
        };
    }


    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // 퍼펙트 가드시 이펙트 추가
        NetworkAvatar.OnGuardSucceeded += OnPerfectGuardSucceeded;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        // This must pair with the subscription in OnEnabledEffect, or a disabled charm would still
        // react to guards.
        NetworkAvatar.OnGuardSucceeded -= OnPerfectGuardSucceeded;
    }

    private void OnPerfectGuardSucceeded(DamageInstance damage, bool perfectGuard)
    {
        // 퍼펙트 가드 확인
        if (perfectGuard)
        {
            Debug.Log("퍼펙트 가드 먹구름");
            StartCoroutine(AddCloudCoroutine(NetworkAvatar, cloudByLevel.SafeRandomAccess(CurrentLevelToIdx())));
        }
    }
    /// <summary>
    /// Shared result buffer for the overlap test. Only whether the count is zero is read, so two
    /// slots are enough.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[2];
    IEnumerator AddCloudCoroutine(UnitAvatar avatar, int value)
    {
        // The origin is captured once, so stones stay around where the guard happened even if the
        // avatar moves during the waits.
        Vector3 startPos = avatar.transform.position;
        for (int i = 0; i < value;)
        {
            const int maxTry = 100;
            int nTry;
            var pos = startPos;
            for (nTry = maxTry; nTry > 0; nTry--)
            {
                pos = startPos + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1.5f, 2.5f);
                // A cast with zero direction and zero distance works as an overlap test for a
                // 0.25-radius circle against blocking layers.
                var count = Physics2D.CircleCastNonAlloc(pos, 0.25f, Vector2.zero, hits, 0, CombatManager.BlockCharacterLayerMask);
                if (count == 0)
                    break;
            }

            // nTry reaches zero only when all 100 tries hit something. In that case the stone
            // falls back to a point within 0.25 of the origin.
            if (nTry <= 0)
                pos = startPos + (Vector3)UnityEngine.Random.insideUnitCircle * 0.25f;

            RpcCreateStoneFx(pos);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.2f));
            i += 1;
        }

        yield return new WaitForSeconds(0.6f);
    }

    [ClientRpc]
    public void RpcCreateStoneFx(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(lightningStoneFxPrefab, pos);
    }
}
